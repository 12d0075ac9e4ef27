/*
 * Sends templated email notifications when a trigger fires, and defines the XML-serializable
 * abstract base for trigger actions. Trigger with a Trigger argument wraps that trigger's item in
 * a list and hands it to a background thread, which runs SendMail under a per-instance lock.
 * SendMail builds the SMTP client and address lists into MailInfo only once, then on every call
 * restores the stored subject and body templates, fills in the reason and per-item placeholders,
 * and passes MailInfo and a fresh MailMessage to Interfaces.SendEmail. The outcome is packed into
 * a ResourceInfo and raised through the base class's PropertyChanged event.
 */
using CommonInterfaces;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// Email action whose subject and body templates, server settings and address strings are the
    /// serialized state; MailInfo and MessageToSend are rebuilt at run time.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class EmailAction : Action
    {
        #region Private Variables
        /// <summary>
        /// Count of send attempts on this instance, written into the trace log; it is only
        /// incremented inside the lock.
        /// </summary>
        private int iEmailCounter = 0;
        /// <summary>
        /// Per-instance lock that serializes SendMail, so concurrent triggers cannot interleave
        /// edits to MailInfo and MessageToSend.
        /// </summary>
        private object oEmailLock = new object();
        #endregion

        #region Public Properties
        /// <summary>
        /// Excluded from XML, so after deserialization it holds only what is assigned elsewhere;
        /// SendMail fills its Client, To, CC and From on first use.
        /// </summary>
        [XmlIgnore]
        public Email MailInfo;
        /// <summary>
        /// Public field without XmlIgnore, so the sender account, password included, is written out
        /// by SerializeToXml.
        /// </summary>
        public ServerCredentials FromEmailAccount;
        [NonSerialized, XmlIgnore]
        public MailMessage MessageToSend;

        /// <summary>
        /// Templates that SendMail copies into MailInfo before every send, so placeholders replaced
        /// for one trigger do not stay replaced for the next.
        /// </summary>
        public string OriginalBody { get; set; }
        public string OriginalSubject { get; set; }
        public string EmailServer { get; set; }
        public int PortNumber { get; set; }
        public bool UseCredentials { get; set; }
        public bool UseSSl { get; set; }
        public string Recipients { get; set; }
        public string CC { get; set; }

        #endregion

        public EmailAction() { }

        public EmailAction(InterProcess.EmailSettingsConfiguration options) { }

        /// <summary>
        /// Serializes through an Action serializer; because Action lists EmailAction in XmlInclude,
        /// the derived type is recorded in the output and fields marked XmlIgnore are left out.
        /// </summary>
        public override string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();

            XmlWriter xmlWriter = XmlWriter.Create(sb);

            XmlSerializer ser = new XmlSerializer(typeof(Action));

            ser.Serialize(xmlWriter, this);

            return sb.ToString();
        }

        /// <summary>
        /// The overload without a Trigger has no item to report, and here it sends nothing.
        /// </summary>
        public override void Trigger(TriggerEvent trig) { }

        /// <summary>
        /// Only the trigger's own Item is reported, so the placeholder loop in SendMail runs once
        /// per send.
        /// </summary>
        public override void Trigger(TriggerEvent trig, Trigger thetrigger)
        {
            List<EItem> items = new List<EItem>() { thetrigger.Item };
            TriggerMail(trig, items);
        }

        private void TriggerMail(TriggerEvent trig, List<EItem> items)
        {
            // The send runs off the caller's thread; as a background thread it does not keep the
            // process alive, so a send still in progress at shutdown can be cut off.
            Thread thrEmail = new Thread(() => { SendMail(trig, items); } );
            thrEmail.IsBackground = true;
            thrEmail.Start();
        }

        private void SendMail(TriggerEvent trig, List<EItem> items)
        {
            // Everything below, including the one-time client setup, runs under the lock so two
            // threads never build or fill MailInfo at the same time.
            lock (oEmailLock)
            {
                // Setup runs only while Client is null, so later edits to server, port, SSL,
                // credentials or address strings take effect only once Client is cleared.
                if (MailInfo.Client == null)
                {
                    MailInfo.Client = new SmtpClient(EmailServer, PortNumber);

                    MailInfo.To = new List<MailAddress>();
                    MailInfo.CC = new List<MailAddress>();

                    if (Recipients.Length > 0) if (Recipients.Substring(Recipients.Length - 1, 1) == ",") Recipients = Recipients.Remove(Recipients.Length - 1);
                    if (!string.IsNullOrEmpty(CC)) if (CC.Substring(CC.Length - 1, 1) == ",") CC = CC.Remove(CC.Length - 1);
                    foreach (String s in Recipients.Split(';'))
                    {
                        if (s != null && s != "") MailInfo.To.Add(new MailAddress(s));
                    }
                    foreach (String s in (CC ?? "").Split(';'))
                    {
                        if (s != null && s != "") MailInfo.CC.Add(new MailAddress(s));
                    }

                    // The sender address and password are copied into MailInfo.From, which the
                    // credential branch below reads.
                    MailInfo.From.Address = FromEmailAccount.Address;
                    MailInfo.From.Password = FromEmailAccount.Password;

                    // With UseCredentials false, default credentials are turned off and no
                    // credentials are set; otherwise the sender's address and password become the
                    // network credential.
                    if (UseCredentials == false)
                    {
                        MailInfo.Client.UseDefaultCredentials = false;
                    }
                    else
                    {
                        MailInfo.Client.Credentials = new System.Net.NetworkCredential(MailInfo.From.Address, MailInfo.From.Password);
                    }

                    MailInfo.Client.EnableSsl = UseSSl;
                    MailInfo.Client.DeliveryMethod = SmtpDeliveryMethod.Network;
                }

                // A new MailMessage is built on every send, so recipients do not pile up; it
                // receives only To and CC here, while subject and body are set on MailInfo.
                MessageToSend = new MailMessage();
                foreach (MailAddress to in MailInfo.To)
                {
                    MessageToSend.To.Add(to);
                }
                foreach (MailAddress cc in MailInfo.CC)
                {
                    MessageToSend.CC.Add(cc);
                }
                MailInfo.subject = OriginalSubject;
                MailInfo.Body = OriginalBody;

                // TriggerEvent values with no case here leave "<Trigger Reason>" in the body as
                // is.
                switch (trig)
                {
                    case TriggerEvent.OnNoChange:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "No value change");
                        break;
                    case TriggerEvent.OnValueChanged:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value change");
                        break;
                    case TriggerEvent.OnValueEqualTo:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value equal to");
                        break;
                    case TriggerEvent.OnValueOutOfRange:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value out of range");
                        break;
                    case TriggerEvent.OnDisconnected:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Disconnected");
                        break;
                    case TriggerEvent.OnBadQuality:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Bad quality");
                        break;
                    case TriggerEvent.OnUncertainQuality:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Uncertain quality");
                        break;
                    case TriggerEvent.OnGood:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "All triggers back to good");
                        break;
                }
                // Placeholders take the form "<Alias.Field>"; for alias T1, "<T1.Value>" becomes
                // the item's value string. The subject only has its Name placeholder replaced.
                foreach (EItem item in items)
                {
                    MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Name>", item.UserFriendlyName);

                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Name>", item.UserFriendlyName);
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Path>", item.BrowsePath);
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Quality>", item.Properties.GetQuality().ToString());
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Timestamp>", "" + item.Properties.SourceTimestamp);
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Value>", item.Properties.GetValueAsString());
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Name>", item.Server.UserFriendlyName);
                    // A null ProgID is shown as "N/A".
                    if (item.Server.ProgID == null) MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server ProgID>", "N/A");
                    else MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server ProgID>", item.Server.ProgID);
                    try
                    {
                        // Start time and uptime are queried only for OPCServer items; if the
                        // status call throws, the error is logged and both placeholders say the
                        // server is not operating.
                        if (item.Server is OPCServer)
                        {
                            Opc.Da.ServerStatus status = (item.Server as OPCServer).CheckServerStatus();
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "" + status.StartTime);
                            // Uptime is the TimeSpan from start to now; a server started 2.5 hours
                            // ago prints as "02:30:00" followed by a fraction of a second.
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "" + (DateTime.Now - status.StartTime));
                        }
                        else
                        {
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "N/A");
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "N/A");
                        }
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("Caught an exception in the SendMail(TriggerEvent trig) method. Exception: " + e);
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "OPC server is not currently operating");
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "OPC server is not currently operating");
                    }
                    // Computer details come from the server's Computer; when it is null every
                    // computer placeholder becomes "N/A".
                    if (item.Server.Computer != null)
                    {
                        try
                        {
                            String addresses = "";
                            // Addresses are joined with ", ", so two addresses A and B give "A,
                            // B"; if enumeration throws, the placeholder stays unreplaced.
                            foreach (System.Net.IPAddress add in item.Server.Computer.IPAddresses)
                            {
                                if (addresses != "") addresses += ", ";
                                addresses += add;
                            }
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer IP Address>", addresses);
                        }
                        catch { }
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Name>", item.Server.Computer.UserFriendlyName);
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Start Time>", "" + item.Server.Computer.StartTime);
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Uptime>", "" + (DateTime.Now - item.Server.Computer.StartTime));
                    }
                    else
                    {
                        try
                        {
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer IP Address>", "N/A");
                        }
                        catch { }
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Name>", "N/A");
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Start Time>", "N/A");
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Uptime>", "N/A");

                    }
                }
                bool worked = false;
                String exceptionMessage = "";
                ResourceInfo info = null;
                // The report names the first item's server and computer, or "N/A" for both when
                // the list is empty.
                if (items.Count() == 0)
                {
                    info = new ResourceInfo("N/A", "N/A");
                }
                else
                {
                    info = new ResourceInfo(items[0].Server.UserFriendlyName, items[0].Server.Computer == null ? "N/A" : items[0].Server.Computer.UserFriendlyName);
                }
                info.Source = GetType().Name;
                try
                {
                    Debugging.LogTrace.WriteImportantInfo("21090903 - Triggering Mail. Stack Trace: " + iEmailCounter++);
                    // The result text and the worked flag both come from SendEmail; the fixed
                    // ErrorCode is set only when the call returns without throwing.
                    exceptionMessage = Interfaces.SendEmail(null, MailInfo, MessageToSend, false, out worked);
                    info.ErrorCode = 2264924160;
                }
                catch (Exception e)
                {
                    exceptionMessage = "Caught an exception in WatchDog.Send(TriggerEvent trig). Exception: " + e;
                    // On an exception the error code is the HRESULT of that exception, cast to
                    // uint, and worked keeps its initial false.
                    info.ErrorCode = (uint)Marshal.GetHRForException(e);
                }
                info.Description = exceptionMessage;
                info.Date = DateTime.Now;
                // The message level follows only the worked flag, not the error code.
                if (worked) info.MessageLevel = ResourceInfo.Level.Information;
                else info.MessageLevel = ResourceInfo.Level.Error;
                // The ResourceInfo itself is passed as the sender with null event arguments, so
                // subscribers must read the result from the sender.
                OnPropertyChanged(info, null);
            }
        }

        internal override void Create() { }
    }

    /// <summary>
    /// XmlInclude lists each derived action, so a serializer built for Action can write and read
    /// any of them.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ArchiveAction))]
    [XmlInclude(typeof(SynchronizeAction))]
    [XmlInclude(typeof(RedundancyAction))]
    [XmlInclude(typeof(ReconnectAction))]
    [XmlInclude(typeof(PlaySoundAction))]
    [XmlInclude(typeof(EmailAction))]
    public abstract class Action
    {
        public abstract void Trigger(TriggerEvent trig);
        public abstract void Trigger(TriggerEvent trig, Trigger thetrigger);
        internal abstract void Create();
        /// <summary>
        /// Default serializer for every action; it uses the base type so the XmlInclude list
        /// decides which derived types are accepted.
        /// </summary>
        public virtual string SerializeToXml()
        {
            System.Text.StringBuilder input = new StringBuilder();
            System.Xml.XmlWriter output = System.Xml.XmlWriter.Create(input);
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(Action));
            x.Serialize(output, this);
            return input.ToString();
        }

        /// <summary>
        /// Marked NonSerialized for the backing field, so subscribers are not carried along by
        /// binary serialization; XmlSerializer does not write events.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invokes the event only when it has subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            PropertyChanged?.Invoke(sender, edata);
        }
    }
}

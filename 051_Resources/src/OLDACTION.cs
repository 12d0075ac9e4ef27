/*
 * Runs a configurable set of reactions when a monitoring trigger fires: email, a sound, starting a
 * program, and signals for archiving, CSV snapshot or sync, writing a value, and server reconnect,
 * disconnect or alternate connection. Trigger checks each enabled flag in a fixed order and calls
 * one handler per flag. Email is built and sent on a background thread under a lock, filling
 * placeholders in a stored subject and body from the monitored items. Most other handlers do no
 * work themselves; they raise PropertyChanged with a name that a listener elsewhere acts on.
 * ReadXml and WriteXml persist the enabled flags as child elements, and Create must run before
 * mail is sent so that MessageToSend holds its recipients.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Debugging;
using Opc.Da;

namespace Resources;

public class OLDACTION
{
	[Serializable]
	[XmlRoot(ElementName = "Action")]
	public class ExpertAction : Action
	{
		public delegate object GetValueforItem(string sPath);

		/// <summary>
		/// Not part of XML output; the player files are supplied through the constructor or
		/// ReloadSounds.
		/// </summary>
		[XmlIgnore]
		[NonSerialized]
		public Sounds Sounds;

		/// <summary>
		/// Serialized with the action; TriggerArchive reads its Choice and Trigger reads its
		/// Enabled flag.
		/// </summary>
		public Archive XMLArchive;

		/// <summary>
		/// Holds the SMTP client, sender, recipients and the working subject and body that SendMail
		/// rewrites on each send; it must be set before a mail trigger fires.
		/// </summary>
		[XmlIgnore]
		public Email MailInfo;

		[XmlIgnore]
		[NonSerialized]
		public MailMessage MessageToSend;

		/// <summary>
		/// Monitored items whose alias placeholders are filled in mail text; SendMail needs this
		/// list to be non-null.
		/// </summary>
		[XmlIgnore]
		public List<EItem> items;

		/// <summary>
		/// Counts send attempts for the log only; it is incremented inside the email lock, and the
		/// logged number is the value before the increment, so the first mail logs 0.
		/// </summary>
		private int iEmailCounter;

		/// <summary>
		/// Serializes SendMail runs, because each run overwrites the shared MailInfo subject and
		/// body before sending.
		/// </summary>
		private object oEmailLock = new object();

		public bool ExecuteFile { get; set; }

		public string FileName { get; set; }

		public bool PlaySound { get; set; }

		public bool ReconnectServer { get; set; }

		public bool DisconnectServer { get; set; }

		public bool AlternateServerConnection { get; set; }

		public bool CSVSnapshot { get; set; }

		public bool WriteOutput { get; set; }

		public string WriteValue { get; set; }

		[XmlIgnore]
		public EItem OutputItem { get; set; }

		public bool CSVSync { get; set; }

		[XmlIgnore]
		public EServer CSVServer { get; set; }

		public int iCSVSnapshotWaitAfter { get; set; }

		public bool SendEmail { get; set; }

		public string OriginalBody { get; set; }

		public string OriginalSubject { get; set; }

		public string EmailServer { get; set; }

		public int PortNumber { get; set; }

		public string FromPassword { get; set; }

		public bool UseCredentials { get; set; }

		public bool UseSSl { get; set; }

		public string Recipient { get; set; }

		public string CC { get; set; }

		/// <summary>
		/// Chains to the list constructor with no items and then to the full constructor with a
		/// default Sounds value.
		/// </summary>
		public ExpertAction()
			: this((List<EItem>)null)
		{
		}

		public ExpertAction(List<EItem> items)
			: this(items, default(Sounds))
		{
		}

		public ExpertAction(List<EItem> items, Sounds sounds)
		{
			// All action flags start false, so an action read back from XML only turns on what its
			// elements enable.
			this.items = items;
			SendEmail = false;
			PlaySound = false;
			ExecuteFile = false;
			// A fresh archive built with false and the default ArchiveChoice; ReadXml may later
			// fill it from an Archive element.
			XMLArchive = new Archive(false, default(ArchiveChoice));
			Sounds = sounds;
		}

		public void ReloadSounds(Sounds sounds)
		{
			Sounds = sounds;
		}

		/// <summary>
		/// The Trigger argument is ignored; only the event kind decides what runs.
		/// </summary>
		public override void Trigger(TriggerEvent trig, Trigger thetrigger)
		{
			Trigger(trig);
		}

		/// <summary>
		/// Handlers run in the order written here and each is gated by its own flag, so several
		/// reactions can fire for one event; mail returns at once because it sends on its own
		/// thread.
		/// </summary>
		public override void Trigger(TriggerEvent trig)
		{
			if (SendEmail)
			{
				TriggerMail(trig);
			}
			if (PlaySound)
			{
				TriggerSound(trig);
			}
			if (ExecuteFile)
			{
				TriggerFileExecution(trig);
			}
			if (XMLArchive.Enabled)
			{
				TriggerArchive(trig);
			}
			if (ReconnectServer)
			{
				TriggerReconnectServer(trig);
			}
			if (DisconnectServer)
			{
				TriggerDisconnectServer(trig);
			}
			if (AlternateServerConnection)
			{
				TriggerAlternateServerConnection(trig);
			}
			if (CSVSnapshot)
			{
				TriggerCSVSnapshot(trig);
			}
			if (CSVSync)
			{
				TriggerCSVSync(trig);
			}
			if (WriteOutput)
			{
				WriteToValue(trig);
			}
		}

		private void TriggerSound(TriggerEvent trig)
		{
			System.Media.SoundPlayer player;
			// Only allGood picks the Good sound; every other event, including change or noChange,
			// plays the Bad sound.
			if (trig == TriggerEvent.allGood)
			{
				player = new System.Media.SoundPlayer(Sounds.Good);
			}
			else
			{
				player = new System.Media.SoundPlayer(Sounds.Bad);
			}
			player.Play();
			// When the player plays from a stream, rewinding it lets the same stream play from the
			// start on a later trigger.
			if (player.Stream != null)
			{
				player.Stream.Seek(0L, SeekOrigin.Begin);
			}
		}

		private void TriggerMail(TriggerEvent trig)
		{
			// Logs the full stack so each mail can be traced to the code path that fired it.
			LogTrace.WriteImportantInfo("21090901 - Triggering Mail. Stack Trace: " + Environment.StackTrace.ToString());
			// A background thread keeps Trigger from waiting on SMTP and does not keep the process
			// alive on exit.
			new System.Threading.Thread(delegate()
			{
				SendMail(trig);
			})
			{
				IsBackground = true
			}.Start();
		}

		private void SendMail(TriggerEvent trig)
		{
			lock (oEmailLock)
			{
				// The SMTP client is created once from EmailServer and PortNumber and then reused;
				// later changes to those properties or to credentials have no effect on an
				// existing client.
				if (MailInfo.Client == null)
				{
					MailInfo.Client = new SmtpClient(EmailServer, PortNumber);
					if (!UseCredentials)
					{
						MailInfo.Client.UseDefaultCredentials = false;
					}
					else
					{
						// The login name is the sender address held in MailInfo.From, paired with
						// FromPassword.
						MailInfo.Client.Credentials = new System.Net.NetworkCredential(MailInfo.From.Address, FromPassword);
					}
					MailInfo.Client.EnableSsl = UseSSl;
					MailInfo.Client.DeliveryMethod = SmtpDeliveryMethod.Network;
				}
				// Subject and body restart from the stored templates on each send, so placeholders
				// filled for an earlier mail never leak into this one.
				MailInfo.subject = OriginalSubject;
				MailInfo.Body = OriginalBody;
				// Fills the single <Trigger Reason> placeholder with text for the event; an event
				// without a case here leaves the placeholder as written.
				switch (trig)
				{
				case TriggerEvent.noChange:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "No value change");
					break;
				case TriggerEvent.change:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value change");
					break;
				case TriggerEvent.equals:
				{
					string reason = "Value equal to";
					// With exactly one item the reason includes its value, for example "Value
					// equal to 42"; with several items the value is left out.
					if (items.Count == 1)
					{
						reason = "Value equal to " + items[0].Properties.GetValueAsString();
					}
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", reason);
					break;
				}
				case TriggerEvent.outOfRange:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value out of range");
					break;
				case TriggerEvent.disconnected:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Disconnected");
					break;
				case TriggerEvent.bad:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Bad quality");
					break;
				case TriggerEvent.uncertain:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Uncertain quality");
					break;
				case TriggerEvent.allGood:
					MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "All triggers back to good");
					break;
				}
				// Each item's placeholders use its alias as prefix, so with alias T1 the text
				// <T1.Value> becomes that item's current value; placeholders for aliases not in
				// the list stay unchanged.
				foreach (EItem item in items)
				{
					MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Name>", item.UserFriendlyName);
					MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Path>", item.BrowsePath);
					// The subject shows the quality from GetQuality directly, while the body shows
					// the quality bits of an OPC Quality built from it, so the two can read
					// differently.
					MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Quality>", item.Properties.GetQuality().ToString());
					MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Timestamp>", item.Properties.SourceTimestamp.ToString());
					MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Value>", item.Properties.GetValueAsString());
					MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".OPC Server Name>", item.Server.UserFriendlyName);
					MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Name>", item.UserFriendlyName);
					MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Path>", item.BrowsePath);
					MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Quality>", new Quality((short)item.Properties.GetQuality()).QualityBits.ToString());
					MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Timestamp>", item.Properties.SourceTimestamp.ToString());
					MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Value>", item.Properties.GetValueAsString());
					MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Name>", item.Server.UserFriendlyName);
					// A server with no ProgID shows N/A instead of an empty value.
					if (item.Server.ProgID == null)
					{
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server ProgID>", "N/A");
					}
					else
					{
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server ProgID>", item.Server.ProgID);
					}
					try
					{
						// Start time and uptime come from a live status query for OPC servers;
						// uptime is the time since the reported start, printed as a TimeSpan such
						// as 1.02:03:04.
						if (item.Server is OPCServer)
						{
							ServerStatus status = (item.Server as OPCServer).CheckServerStatus();
							MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", status.StartTime.ToString());
							MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", (DateTime.Now - status.StartTime).ToString());
						}
						else
						{
							MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "N/A");
							MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "N/A");
						}
					}
					catch (Exception ex)
					{
						LogTrace.WriteError("Caught an exception in the SendMail(TriggerEvent trig) method. Exception: " + ex.ToString());
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "OPC server is not currently operating");
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "OPC server is not currently operating");
					}
					if (item.Server.Computer != null)
					{
						try
						{
							string ipList = "";
							System.Net.IPAddress[] ipAddresses = item.Server.Computer.IPAddresses;
							// Addresses are joined with a comma and a space between them; if
							// reading the address list throws, the IP placeholder is left in the
							// text.
							foreach (System.Net.IPAddress iPAddress in ipAddresses)
							{
								if (ipList != "")
								{
									ipList += ", ";
								}
								ipList += iPAddress.ToString();
							}
							MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer IP Address>", ipList);
						}
						catch
						{
						}
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Name>", item.Server.Computer.UserFriendlyName);
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Start Time>", item.Server.Computer.StartTime.ToString());
						// Computer uptime is measured from its StartTime to the local clock at the
						// moment of sending.
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Uptime>", (DateTime.Now - item.Server.Computer.StartTime).ToString());
					}
					else
					{
						try
						{
							MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer IP Address>", "N/A");
						}
						catch
						{
						}
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Name>", "N/A");
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Start Time>", "N/A");
						MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Uptime>", "N/A");
					}
				}
				bool sentOK = false;
				string result = "";
				ResourceInfo resourceInfo = null;
				// The result record names the first item's server and computer; with no items both
				// are N/A.
				if (items.Count() == 0)
				{
					resourceInfo = new ResourceInfo("N/A", "N/A");
				}
				else
				{
					resourceInfo = new ResourceInfo(items[0].Server.UserFriendlyName, (items[0].Server.Computer == null) ? "N/A" : items[0].Server.Computer.UserFriendlyName);
				}
				// The runtime type name, ExpertAction here, marks where the record came from.
				resourceInfo.Source = GetType().Name;
				try
				{
					LogTrace.WriteImportantInfo("21090902 - Triggering Mail. Email Count: " + iEmailCounter++);
					try
					{
						LogTrace.WriteImportantInfo("21090902.1 - Triggering Mail. To: " + MailInfo.To.ToString());
					}
					catch (Exception)
					{
					}
					try
					{
						LogTrace.WriteImportantInfo("21090902.2 - Triggering Mail. CC: " + MailInfo.CC.ToString());
					}
					catch (Exception)
					{
					}
					try
					{
						LogTrace.WriteImportantInfo("21090902.3 - Triggering Mail. To: " + MailInfo.To.ToString());
					}
					catch (Exception)
					{
					}
					try
					{
						LogTrace.WriteImportantInfo("21090902.4 - Triggering Mail. CC: " + MailInfo.CC.ToString());
					}
					catch (Exception)
					{
					}
					// The returned text becomes the record description and sentOK sets its level;
					// the fixed code below is stored whenever this call returns without throwing.
					result = Interfaces.SendEmail((object)null, MailInfo, MessageToSend, false, out sentOK);
					resourceInfo.ErrorCode = 2264924160u;
				}
				catch (Exception ex2)
				{
					result = "Caught an exception in WatchDog.Send(TriggerEvent trig). Exception: " + ex2.ToString();
					// On an exception the record carries the HRESULT that the runtime maps from
					// it, and sentOK stays false so the level becomes Error.
					resourceInfo.ErrorCode = (uint)Marshal.GetHRForException(ex2);
				}
				resourceInfo.Description = result;
				resourceInfo.Date = DateTime.Now;
				if (sentOK)
				{
					resourceInfo.MessageLevel = ResourceInfo.Level.Information;
				}
				else
				{
					resourceInfo.MessageLevel = ResourceInfo.Level.Error;
				}
				// Hands the result record to listeners as the sender, with no event arguments.
				OnPropertyChanged(resourceInfo, null);
			}
		}

		private void TriggerFileExecution(TriggerEvent trig)
		{
			// Which events start the file depends on the numeric order of TriggerEvent members;
			// those from noChange to uncertain inclusive qualify.
			if (trig >= TriggerEvent.noChange && trig <= TriggerEvent.uncertain)
			{
				bool retry = true;
				bool startSucceed = false;
				// Every path through the body sets retry to false, so the program is started at
				// most once per trigger.
				do
				{
					try
					{
						Process process = new Process();
						process.StartInfo.FileName = FileName;
						process.Start();
						startSucceed = true;
						// ExitCode is read only when the process has already ended, without waiting
						// for it. A non-zero code is logged and the program is not started again; an
						// exception ends the loop after one log entry.
						int exitCode = process.HasExited ? process.ExitCode : 0;
						if (exitCode != 0)
						{
							retry = false;
							LogTrace.WriteError("16062101 - There was a problem trying to start the process. Exception: " + exitCode);
						}
						else
						{
							retry = false;
						}
					}
					catch (Exception ex)
					{
						// StartSucceed tells whether the failure came before or after the process
						// started.
						LogTrace.WriteError("16062102 - There was a problem trying to start the process. StartSucceed: " + startSucceed + ". Exception: " + ex);
						retry = false;
					}
				}
				while (retry);
			}
		}

		private void TriggerArchive(TriggerEvent trig)
		{
			// Both choices map events the same way: any problem event asks listeners to archive
			// and allGood asks them to stop; other Choice values raise nothing.
			switch (XMLArchive.Choice)
			{
			case ArchiveChoice.archiveOnCondition:
				switch (trig)
				{
				case TriggerEvent.noChange:
				case TriggerEvent.change:
				case TriggerEvent.equals:
				case TriggerEvent.outOfRange:
				case TriggerEvent.disconnected:
				case TriggerEvent.bad:
				case TriggerEvent.uncertain:
					OnPropertyChanged(this, new PropertyChangedEventArgs("Archive"));
					break;
				case TriggerEvent.allGood:
					OnPropertyChanged(this, new PropertyChangedEventArgs("StopArchive"));
					break;
				}
				break;
			case ArchiveChoice.archiveOnDuration:
				switch (trig)
				{
				case TriggerEvent.noChange:
				case TriggerEvent.change:
				case TriggerEvent.equals:
				case TriggerEvent.outOfRange:
				case TriggerEvent.disconnected:
				case TriggerEvent.bad:
				case TriggerEvent.uncertain:
					OnPropertyChanged(this, new PropertyChangedEventArgs("Archive"));
					break;
				case TriggerEvent.allGood:
					OnPropertyChanged(this, new PropertyChangedEventArgs("StopArchive"));
					break;
				}
				break;
			}
		}

		private void TriggerCSVSnapshot(TriggerEvent trig)
		{
			try
			{
				// Each event is logged through the error channel so it shows in the log regardless
				// of the information level.
				LogTrace.WriteError("18060105 - Trigger CSV Snapshot: " + trig.ToString());
			}
			catch (Exception ex)
			{
				LogTrace.WriteError("18060106 - There was an exception: " + ex.Message);
			}
			// Problem events ask listeners for a snapshot; allGood raises ItemOkay instead, the
			// name shared by all the signal handlers below.
			switch (trig)
			{
			case TriggerEvent.noChange:
			case TriggerEvent.change:
			case TriggerEvent.equals:
			case TriggerEvent.outOfRange:
			case TriggerEvent.disconnected:
			case TriggerEvent.bad:
			case TriggerEvent.uncertain:
				OnPropertyChanged(this, new PropertyChangedEventArgs("CSVSnapshot"));
				break;
			case TriggerEvent.allGood:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
				break;
			}
		}

		private void WriteToValue(TriggerEvent trig)
		{
			try
			{
				LogTrace.WriteError("18071001 - Trigger CSV Sync: " + trig.ToString());
			}
			catch (Exception ex)
			{
				LogTrace.WriteError("18071002 - There was an exception: " + ex.Message);
			}
			// Listeners perform the write on WriteValue, presumably using the WriteValue text and
			// OutputItem held on this action.
			switch (trig)
			{
			case TriggerEvent.noChange:
			case TriggerEvent.change:
			case TriggerEvent.equals:
			case TriggerEvent.outOfRange:
			case TriggerEvent.disconnected:
			case TriggerEvent.bad:
			case TriggerEvent.uncertain:
				OnPropertyChanged(this, new PropertyChangedEventArgs("WriteValue"));
				break;
			case TriggerEvent.allGood:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
				break;
			}
		}

		private void TriggerCSVSync(TriggerEvent trig)
		{
			try
			{
				LogTrace.WriteError("18071001 - Trigger CSV Sync: " + trig.ToString());
			}
			catch (Exception ex)
			{
				LogTrace.WriteError("18071002 - There was an exception: " + ex.Message);
			}
			switch (trig)
			{
			case TriggerEvent.noChange:
			case TriggerEvent.change:
			case TriggerEvent.equals:
			case TriggerEvent.outOfRange:
			case TriggerEvent.disconnected:
			case TriggerEvent.bad:
			case TriggerEvent.uncertain:
				OnPropertyChanged(this, new PropertyChangedEventArgs("CSVSync"));
				break;
			case TriggerEvent.allGood:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
				break;
			}
		}

		private void TriggerReconnectServer(TriggerEvent trig)
		{
			try
			{
				LogTrace.WriteError("16061406 - Trigger Reconnect Server: " + trig.ToString());
			}
			catch (Exception ex)
			{
				LogTrace.WriteError("16100301 - There was an exception: " + ex.Message);
			}
			// The reconnect itself happens in whatever listener handles the ReconnectServer name.
			switch (trig)
			{
			case TriggerEvent.noChange:
			case TriggerEvent.change:
			case TriggerEvent.equals:
			case TriggerEvent.outOfRange:
			case TriggerEvent.disconnected:
			case TriggerEvent.bad:
			case TriggerEvent.uncertain:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectServer"));
				break;
			case TriggerEvent.allGood:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
				break;
			}
		}

		private void TriggerDisconnectServer(TriggerEvent trig)
		{
			try
			{
				LogTrace.WriteError("22011701 - Trigger Disconnect Server: " + trig.ToString());
			}
			catch (Exception ex)
			{
				LogTrace.WriteError("22011702 - There was an exception: " + ex.Message);
			}
			switch (trig)
			{
			case TriggerEvent.noChange:
			case TriggerEvent.change:
			case TriggerEvent.equals:
			case TriggerEvent.outOfRange:
			case TriggerEvent.disconnected:
			case TriggerEvent.bad:
			case TriggerEvent.uncertain:
				OnPropertyChanged(this, new PropertyChangedEventArgs("DisconnectServer"));
				break;
			case TriggerEvent.allGood:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
				break;
			}
		}

		private void TriggerAlternateServerConnection(TriggerEvent trig)
		{
			try
			{
				LogTrace.WriteError("16061406 - Trigger alternate connection to server: " + trig.ToString());
			}
			catch (Exception ex)
			{
				LogTrace.WriteError("16100301 - There was an exception: " + ex.Message);
			}
			switch (trig)
			{
			case TriggerEvent.noChange:
			case TriggerEvent.change:
			case TriggerEvent.equals:
			case TriggerEvent.outOfRange:
			case TriggerEvent.disconnected:
			case TriggerEvent.bad:
			case TriggerEvent.uncertain:
				OnPropertyChanged(this, new PropertyChangedEventArgs("AlternateServerConnection"));
				break;
			case TriggerEvent.allGood:
				OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
				break;
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the children of the current Action element; an empty element leaves all flags at
		/// their current values.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			bool isEmpty = reader.IsEmptyElement;
			reader.Read();
			if (isEmpty)
			{
				return;
			}
			// Child elements may come in any order, and elements with other names are skipped by
			// the Read below.
			while (reader.IsStartElement())
			{
				switch (reader.Name)
				{
				case "Reconnect":
					// bool.Parse throws when the Enabled attribute is missing, so each known
					// element needs one.
					ReconnectServer = bool.Parse(reader.GetAttribute("Enabled"));
					break;
				case "Disconnect":
					DisconnectServer = bool.Parse(reader.GetAttribute("Enabled"));
					break;
				case "AlternateServerConnection":
					AlternateServerConnection = bool.Parse(reader.GetAttribute("Enabled"));
					break;
				case "CSVSnapshot":
					CSVSnapshot = bool.Parse(reader.GetAttribute("Enabled"));
					// int.Parse throws when Waittime is missing, so a CSVSnapshot element needs
					// both attributes.
					iCSVSnapshotWaitAfter = int.Parse(reader.GetAttribute("Waittime"));
					break;
				case "ExecuteFile":
					ExecuteFile = bool.Parse(reader.GetAttribute("Enabled"));
					FileName = reader.GetAttribute("FileName");
					break;
				case "PlaySound":
					PlaySound = bool.Parse(reader.GetAttribute("Enabled"));
					break;
				case "Archive":
					// The archive reads its own element; the Read that follows moves on to the
					// next sibling.
					XMLArchive.ReadXml(reader);
					break;
				case "Email":
					throw new NotImplementedException("Email");
				}
				reader.Read();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// The caller has already opened the element; the xsi:type attribute lets a reader pick
			// ExpertAction as the concrete type.
			writer.WriteAttributeString("xsi", "type", null, "ExpertAction");
			// Each element is written only when its flag is true, so a false flag is simply absent
			// and reads back as the constructor default of false.
			if (ReconnectServer)
			{
				writer.WriteStartElement("Reconnect");
				writer.WriteAttributeString("Enabled", ReconnectServer.ToString());
				writer.WriteEndElement();
			}
			if (DisconnectServer)
			{
				writer.WriteStartElement("Disconnect");
				writer.WriteAttributeString("Enabled", DisconnectServer.ToString());
				writer.WriteEndElement();
			}
			if (AlternateServerConnection)
			{
				writer.WriteStartElement("AlternateServerConnection");
				writer.WriteAttributeString("Enabled", AlternateServerConnection.ToString());
				writer.WriteEndElement();
			}
			if (CSVSnapshot)
			{
				writer.WriteStartElement("CSVSnapshot");
				writer.WriteAttributeString("Enabled", CSVSnapshot.ToString());
				writer.WriteAttributeString("Waittime", iCSVSnapshotWaitAfter.ToString());
				writer.WriteEndElement();
			}
			if (ExecuteFile)
			{
				writer.WriteStartElement("ExecuteFile");
				writer.WriteAttributeString("Enabled", ExecuteFile.ToString());
				// FileName must be non-null when ExecuteFile is true, since ToString is called on
				// it.
				writer.WriteAttributeString("FileName", FileName.ToString());
				writer.WriteEndElement();
			}
			if (PlaySound)
			{
				writer.WriteStartElement("PlaySound");
				writer.WriteAttributeString("Enabled", PlaySound.ToString());
				writer.WriteEndElement();
			}
			// The archive writes its own element only when it is enabled.
			if (XMLArchive.Enabled)
			{
				XMLArchive.WriteXml(writer);
			}
			if (SendEmail)
			{
				throw new NotImplementedException("SendEmail Action");
			}
		}

		/// <summary>
		/// Builds the recipient list only when email is enabled; Recipient must then be non-null,
		/// and CC must be non-null as well.
		/// </summary>
		internal override void Create()
		{
			if (!SendEmail)
			{
				return;
			}
			MessageToSend = new MailMessage();
			// Entries separated by semicolons are added one by one; blank entries such as the one
			// between two adjacent semicolons are skipped, while non-blank entries are added
			// untrimmed.
			string[] addresses = Recipient.Split(new char[1] { ';' });
			foreach (string recipient in addresses)
			{
				if (recipient.Trim() != "")
				{
					MessageToSend.To.Add(recipient);
				}
			}
			// A blank CC skips the CC list entirely; otherwise it is split and filtered like the
			// recipients.
			if (CC.Trim() != "")
			{
				addresses = CC.Split(new char[1] { ';' });
				foreach (string ccAddress in addresses)
				{
					if (ccAddress.Trim() != "")
					{
						MessageToSend.CC.Add(ccAddress);
					}
				}
			}
		}

		public override string SerializeToXml()
		{
			throw new NotImplementedException();
		}
	}
}

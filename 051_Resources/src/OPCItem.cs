/*
 * Wraps one OPC DA item: it is built from a browse element or from XML, reads its value from the
 * server, removes itself from its subscription, turns server error codes into readable
 * descriptions, and saves itself as XML attributes. All incoming data ends up in the Properties
 * object. The constructor and UpdateItemValues pass property lists through the array or collection
 * overloads of SetProperties. Read passes a value result through SetProperties(ItemValueResult)
 * and SetValue. Every path finishes in the SetProperties(ItemProperties) override, which hands the
 * result to the base class. Handle and Subscription must both be set before Read or Delete can
 * reach the server.
 */
using CsvHelper.Configuration.Attributes;
using Debugging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Opc;
using Opc.Da;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// An item resource that also implements IXmlSerializable, so its ReadXml and WriteXml must
    /// stay in step: every attribute WriteXml emits under a given name is the one ReadXml looks up.
    /// </summary>
    [Serializable]
    [XmlRoot("Item")]
    public class OPCItem : EItem, IXmlSerializable
    {
        /// <summary>
        /// Property ID codes matched against ItemProperty.ID.Code in the two property-list
        /// overloads of SetProperties; any code not listed here lands in the default branch and is
        /// only logged.
        /// </summary>
        private static class PropertyIDs
        {
            public const int Datatype = 1;
            public const int Value = 2;
            public const int Quality = 3;
            public const int Timestamp = 4;
            public const int Writeable = 5;
            public const int ServerScanRate = 6;
            public const int Description = 101;
            public const int DDEItemName = 5003;
        }

        /// <summary>
        /// Parameterless constructor with no parent or server, used when the item is rebuilt
        /// through ReadXml; ReadXml then fills in the names and Properties.
        /// </summary>
        internal OPCItem() : base(null,null) { }

        /// <summary>
        /// Builds the item from a browse result; a null element yields an item with no names and an
        /// empty DirectoryPath beyond what the base sets up.
        /// </summary>
        public OPCItem(Resource parent, Opc.Da.BrowseElement element) : base(parent, null)
        {
            if (element != null)
            {
                UserFriendlyName = element.Name;
                BrowsePath = element.ItemName;
                // DirectoryPath has to be filled (parent path first, then this item) before
                // FindSeparator runs, because FindSeparator searches it for the first OPCBranch
                // entry.
                if (parent != null)
                    DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), element.Name));
                if (Server != null)
                {
                    // The separator found here is written to the shared Server first and then
                    // copied back, so every item under the same server ends up using the last
                    // separator detected; when none is detected both keep their current value.
                    string s = FindSeparator(BrowsePath);
                    if (s != null)
                    {
                        Server.DirectoryPathSeparator = s;
                        DirectoryPathSeparator = Server.DirectoryPathSeparator;
                    }
                }
                // Properties delivered with the browse element are applied at once, so no separate
                // property request is needed when the server supplied them.
                if (element.Properties != null && element.Properties.Length > 0)
                {
                    SetProperties(element.Properties);
                }
            }
        }

        /// <summary>
        /// Removes the name of the first OPCBranch in DirectoryPath from the front of the browse
        /// path and returns the character that follows as a one-character string. For example, with
        /// branch "Plant", BrowsePath "Plant.Tank1" and name "Tank1", the remainder ".Tank1" gives
        /// ".". It returns null when nothing is left or the remainder equals the friendly name, as
        /// with BrowsePath "Tank1".
        /// </summary>
        private string FindSeparator(string browsepath)
        {
            foreach (BrowseObject branch in DirectoryPath.Where(b => b.ResourceType == typeof(OPCBranch)))
            {
                try
                {
                    // Any exception from the prefix test or removal is swallowed, and the path is
                    // then checked unchanged.
                    if (browsepath.StartsWith(branch.Name)) browsepath = browsepath.Remove(0, branch.Name.Length);
                }
                catch (Exception) { }
                // The break means only the first OPCBranch in DirectoryPath is ever considered,
                // even when several are present.
                break;
            }
            return browsepath == UserFriendlyName || browsepath.Length == 0 ? null : char.ToString(browsepath[0]);
        }

        /// <summary>
        /// Result handle from the server; Read wraps it in the Opc.Da.Item it sends, and Delete
        /// does nothing while it is null.
        /// </summary>
        internal Opc.Da.ItemResult Handle { get; set; } = null;

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Turns an exception into a ResourceInfo entry and returns its description. The error code
        /// comes from the OPC result when the exception is a ResultIDException; otherwise it is the
        /// HRESULT that Marshal maps the exception to. Server and Server.Computer must be non-null,
        /// because the ResourceInfo is built from their names before anything else.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo ri = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            ri.Source = GetType().Name;
            ri.MessageLevel = Resources.ResourceInfo.Level.Error;
            if (e is ResultIDException)
                ri.ErrorCode = (uint)((e as ResultIDException).Result.Code);
            else
                ri.ErrorCode = (uint)Marshal.GetHRForException(e);

            // The uint code is cast to int in the default unchecked context, so the bits are
            // reinterpreted: 0x80004005 is stored as -2147467259.
            Properties.ResultID = (int)ri.ErrorCode;

            // Each recognised code gets a fixed description and then breaks to the queue-and-log
            // steps after the switch. The two server-specific cases jump to default when the
            // server does not match.
            switch (ri.ErrorCode)
            {
                case 0x80020005:
                    ri.Description = "Item (" + UserFriendlyName + ") type is a mismatch, please make sure the type is correct.";
                    break;
                case 0xC0040006:
                    // This case appends with += to a Description that starts out however
                    // ResourceInfo's constructor left it, while most other cases overwrite it.
                    ri.Description += "OPC Expert tried to read/write to the item called \"" + UserFriendlyName + "\", but failed.";
                    ri.Description += Environment.NewLine + "Cause: This is likely because the <" + Environment.UserName + "> user account does not have sufficient read/write permissions on the " + Server.UserFriendlyName + " OPC server on " + Server.Computer.UserFriendlyName + ".";
                    ri.Description += Environment.NewLine + "Suggested action: Ensure the <" + Environment.UserName + "> user account has read/write permissions on the " + Server.UserFriendlyName + " OPC server.";
                    break;

                case 0xC0040004: //The server cannot convert the data between the requested data type and the canonical data type
                    ri.Description = "Write operation failed for " + UserFriendlyName + ". The server cannot convert the data between the requested data type and the canonical data type";
                    break;

                case 0x80004005:
                    ri.Description = "The operation failed.  ";
                    // For a ResultIDException the exception's message is shown; any other
                    // exception gets the current stack trace of this call instead.
                    if (e is Opc.ResultIDException)
                        ri.Description += "Message from error: " + Environment.NewLine + (e is Opc.ResultIDException ? (e as Opc.ResultIDException).Message : null);
                    else
                        ri.Description += Environment.StackTrace.ToString();
                    break;

                case 0x80004003:
                    ri.Description = "The operation failed. Cause unknown. " + Environment.StackTrace.ToString();
                    break;

                case 0xC0040007:
                    ri.Description += "Problem: OPC Expert is unable to use the item called \"" + UserFriendlyName + "\".";
                    ri.Description += Environment.NewLine;
                    ri.Description += Environment.NewLine + "Probable cause:";
                    ri.Description += Environment.NewLine + "\t- This is not a real item and used only as a hint or note to the user";
                    ri.Description += Environment.NewLine + "\t- Item is not valid because the OPC server did not format it properly";
                    ri.Description += Environment.NewLine + "\t- Item is no longer available in the OPC server (may have been deleted)";
                    ri.Description += Environment.NewLine;
                    ri.Description += Environment.NewLine + "Suggested actions:";
                    ri.Description += Environment.NewLine + "\t- Refresh OPC Expert's view of the OPC server";
                    ri.Description += Environment.NewLine + "\t- If you are connected to the OPC server via OPC tunneling software";
                    ri.Description += Environment.NewLine + "\t\t- Consider a direct OPC connection without the tunnel";
                    ri.Description += Environment.NewLine + "\t\t- The OPC tunnel does not support the specific item type of <ITEM-TYPE>";
                    ri.Description += Environment.NewLine + "\t\t- The OPC tunnel may not support this specific item type";
                    break;

                case 0x8002000A:
                    ri.Description = "The value is out of range.";
                    break;

                case 0x80040200:
                    ri.Description = "The source server may not be connected.";
                    break;

                case 0xE0000001:
                    // Applies only to one ProgID, compared case-insensitively by lowercasing both
                    // sides; any other server falls through to the generic default handling.
                    if (Server.ProgID.ToLower() == "MCS.OPCServer.3".ToLower())
                    {
                        ri.Description = string.Format("Problem: OPC Expert could not subscribe to items in the Metso Automation maxDNA OPC Server.");
                        ri.Description += string.Format(Environment.NewLine);
                        ri.Description += string.Format("Cause: The most likely cause for this problem is your copy of maxDNA does");
                        ri.Description += string.Format("not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                        ri.Description += string.Format(Environment.NewLine);
                        ri.Description += string.Format("Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");

                    }
                    else goto default;

                    break;
                case 0xC004080C:
                    // Matches when the server's AppID equals one OPCServer value, compared as
                    // lowercased strings; otherwise control jumps to default.
                    if (Server.AppID.ToString().ToLower() == OPCServer.DeltaV.ToString().ToLower())
                    {
                        ri.Description = string.Format("Problem: OPC Expert could not subscribe to item " + UserFriendlyName + " in " + Server.Description + " (" + Server.ProgID + ").");
                        ri.Description += string.Format(Environment.NewLine);
                        ri.Description += string.Format("Cause: You are connecting to Emerson DeltaV. This OPC server is not licensed for enough (or any) OPC items. ");
                        ri.Description += string.Format("Note: DeltaV OPC server is installed properly.");
                        ri.Description += string.Format(Environment.NewLine);
                        ri.Description += string.Format("Suggested action: Check the number of items licensed for the DeltaV OPC server. Note: you do not require a license for OPC Mirror.");
                        ri.Description += string.Format(Environment.NewLine);
                        // Asks the server for its own text for the result code in the server's
                        // locale. Any failure, including a Pointer that is not an Opc.Da.Server,
                        // is ignored and the description stays as built.
                        try
                        {
                            if (e is Opc.ResultIDException)
                            {
                                ri.Description += (Server.Pointer as Opc.Da.Server).GetErrorText(
                                    (Server.Pointer as Opc.Da.Server).Locale,
                                    (e as Opc.ResultIDException).Result
                                    );
                            }
                        }
                        catch (Exception) { }
                        break;
                    }
                    else
                    {

                        goto default;
                    }

                // The generic path builds its text from the base class with bSendMessage false,
                // appends the server's own error text when it can be fetched, and returns right
                // away. As a result, unrecognised codes are never queued, logged or sent from this
                // method, even when bSendMessage is true.
                default:
                    {
                        string errorCodeDescription = null;
                        try
                        {
                            if (e is Opc.ResultIDException)
                            {
                                errorCodeDescription = (Server.Pointer as Opc.Da.Server).GetErrorText(
                                    (Server.Pointer as Opc.Da.Server).Locale,
                                    (e as Opc.ResultIDException).Result
                                    );
                            }
                        }
                        catch (Exception) { }
                        ri.Description = base.CheckException(e, false);
                        if (errorCodeDescription != null)
                        {
                            ri.Description += Environment.NewLine + "OPC Server replied with: " + errorCodeDescription;
                        }
                        return ri.Description;
                    }
            }

            // Only recognised codes reach here; the entry is added through EnqueueIfUnique and the
            // description is written to the error log before any message is sent.
            this.ResourceInfo.EnqueueIfUnique(ri);
            LogTrace.WriteError(
                    "OPCItem.cs CheckException method defines this error as: " + Environment.NewLine + ri.Description);
            if (bSendMessage)
            {
                SendMessage();
            }
            return ri.Description;
        }

        /// <summary>
        /// Reads this one item synchronously. The request item carries the handle, this object as
        /// ClientHandle, and BrowsePath as ItemName. An exception from the server is reported
        /// without a message and leaves the result null, so the current Properties is returned
        /// unchanged.
        /// </summary>
        public override ItemProperties Read()
        {
            Opc.Da.Item[] items = new Opc.Da.Item[1];
            items[0] = new Opc.Da.Item(Handle);
            items[0].ClientHandle = this;
            items[0].ItemName = BrowsePath;
            Opc.Da.ItemValueResult[] tmpresult = null;

            try
            {
                tmpresult = (Server.Pointer as Opc.Da.Server).Read(items);
            }
            catch (Exception exception)
            {
                CheckException(exception, false);
            }

            if (tmpresult == null || tmpresult.Length == 0)
                return Properties;

            // A failed result is reported through CheckException, but the first result is still
            // applied below, so its quality and ResultID reach Properties as well.
            foreach (Opc.Da.ItemValueResult res in tmpresult)
            {
                if (res.ResultID != Opc.ResultID.S_OK)
                    CheckException(new ResultIDException(res.ResultID), false);
            }

            SetProperties(tmpresult[0]);
            return Properties;
        }

        /// <summary>
        /// Removes the item from its subscription. ResultID is set to failure first, so every early
        /// exit leaves the item marked as failed. The early exits are a missing Handle, a missing
        /// Subscription or an exception, and none of them reaches base.Delete.
        /// </summary>
        public override void Delete()
        {
            bool bDeleted = false;
            Properties.ResultID = unchecked((int)0x80004005); //E_FAIL

            if (Handle == null) return;
            if (Subscription == null) return;

            try
            {
                // RemoveItems is given a one-element list holding only this item, and its bool
                // result decides which branch runs.
                bDeleted = Subscription.RemoveItems(new List<EItem>() { this });
            }
            catch (Exception exception)
            {
                CheckException(exception, false);
                LogTrace.WriteInfo("item " + UserFriendlyName + " is false 4");
                Active = false;
                return;
            }
            // On success the item is reset: ResultID is OK, it is inactive and disconnected, and
            // the Subscription link is cleared, so a second Delete returns early at the
            // Subscription check.
            if (bDeleted)
            {
                Properties.ResultID = (int)ResultID.S_OK.Code;
                LogTrace.WriteInfo("item " + UserFriendlyName + " is false 3");
                Active = false;
                State = EItem.ItemState.Disconnected;
                Subscription = null;
            }
            else
                CheckException(new ResultIDException(new Opc.ResultID(Properties.ResultID)), false);

            base.Delete();
        }

        /// <summary>
        /// Final stage for every SetProperties overload in this class before the base class stores
        /// the values.
        /// </summary>
        public override void SetProperties(ItemProperties props)
        {
            // DataType is refreshed from the value's runtime type only when the quality equals
            // Good, so a bad or uncertain reading cannot change the recorded type.
            if (props.Value != null)
            {
                if (new Opc.Da.Quality((short)props.GetQuality()) == Quality.Good)
                {
                    props.DataType = props.Value.GetType();
                }
            }

            /*Problem with opc server returning unusable quality codes*/
            if (Server.AppID == OPCServer.GEWindEnergy && (props.GetQuality() == (uint)Opc.Da.qualityBits.bad || props.GetQuality() == (uint)Opc.Da.qualityBits.badNotConnected))
                props.SetQuality((uint)Opc.Da.qualityBits.good);
            // For one particular OPCServer AppID, bad and bad-not-connected qualities are
            // rewritten to good before the base class sees them.
            base.SetProperties(props);
        }

        /// <summary>
        /// Refreshes an existing item from a new browse result. The name is always replaced, but
        /// BrowsePath only when the OPCBrowse20 option is off, so with that option on the
        /// previously stored path is kept.
        /// </summary>
        internal void UpdateItemValues(Opc.Da.BrowseElement element)
        {
            LogTrace.WriteMethodLog(true, "UpdateItemValues(Opc.Da.BrowseElement element)");
            
            UserFriendlyName = element.Name;

            if (!Server.Options.OPCBrowse20)
                BrowsePath = element.ItemName;
            Opc.Da.ItemPropertyCollection props = new Opc.Da.ItemPropertyCollection();

            // A null property array makes the null-conditional comparison false, so null and empty
            // are both just logged and the current Properties are left untouched.
            if (element.Properties?.Count() > 0)
            {
                // The browse array is copied into an ItemPropertyCollection so that the collection
                // overload, which also logs failed properties, handles it.
                element.Properties?.ToList().ForEach(p => props.Add(p));

                SetProperties(props);
            }
            else
            {
                LogTrace.WriteInfo("18101501 - The properties coming through UpdateItemValues were empty. For Item: " + UserFriendlyName);
            }
            LogTrace.WriteMethodLog(false, "UpdateItemValues(Opc.Da.BrowseElement element)");
        }


        /// <summary>
        /// Applies a read result. A new ItemProperties is built from the current Properties, the
        /// result's quality, ResultID, timestamp and converted value are set on it, and the update
        /// counter goes up by one.
        /// </summary>
        public void SetProperties(Opc.Da.ItemValueResult props)
        {
            ItemProperties tmpiProps = new ItemProperties(Properties);

            // The type is inferred from the value only when no usable type is known yet
            // (UnknownType, NoReply or null) and the value has a non-empty string form, so a type
            // the server already reported is not replaced here.
            if ((tmpiProps.DataType == typeof(UnknownType)
                || tmpiProps.DataType == typeof(NoReply)
                || tmpiProps.DataType == null)
                && props.Value != null && props.Value.ToString() != "")
            {
                LogTrace.WriteInfo("18101204 - Setting the datatype through the SetProperties for " + UserFriendlyName + "");
                tmpiProps.DataType = props.Value.GetType();
            }

            tmpiProps.SetQuality((uint)props.Quality.QualityBits);
            tmpiProps.ResultID = props.ResultID.Code;
            if (tmpiProps.ResultID != ResultID.S_OK.Code)
                LogTrace.WriteError("24100450 - Item result ID: " + tmpiProps.ResultID.ToString() + "");

            tmpiProps.SourceTimestamp = props.Timestamp;
            tmpiProps.Value = SetValue(props.Value);
            // UpdateCount is one more than the current Properties, so each applied read result
            // increases it by exactly one; NaturalOrder is carried over so ordering does not
            // change on update.
            tmpiProps.UpdateCount = Properties.UpdateCount + 1;
            tmpiProps.NaturalOrder = Properties.NaturalOrder;
            SetProperties(tmpiProps);
        }

        /// <summary>
        /// Converts a value before it is stored. A null value is logged and returns null. Arrays
        /// whose type name contains '*' are copied into ordinary zero-based arrays of the same
        /// element type, and any other value is returned as is.
        /// </summary>
        private object SetValue(object oValue)
        {
            object oResult = new object();

            if (oValue == null)
            {
                LogTrace.WriteError("The value for item " + BrowsePath + " is NULL.");
                return null;
            }

            // In .NET a one-dimensional array that is not a zero-based vector has a type name such
            // as System.Int32[*]; only those arrays enter the switch, while normal arrays like
            // System.Int32[] pass through unchanged.
            if (oValue.GetType().IsArray && oValue.GetType().ToString().Contains('*'))
                switch (oValue.GetType().GetElementType().ToString())
                {
                    case "System.Boolean":
                        {
                            Array tSrc = oValue as Array;
                            // Each case rejects arrays of more than one dimension. It then shifts
                            // indices by the lower bound: for bounds 1..3 the length is 3, and
                            // source index 1 goes to result index 0 and index 3 to index 2.
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            bool[] tResult = new bool[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (bool)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Byte":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            byte[] tResult = new byte[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (byte)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.SByte":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            sbyte[] tResult = new sbyte[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (sbyte)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Char":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            char[] tResult = new char[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (char)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Decimal":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            decimal[] tResult = new decimal[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (decimal)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Double":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            double[] tResult = new double[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (double)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Single":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            float[] tResult = new float[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (float)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Int32":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            int[] tResult = new int[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (int)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.UInt32":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            uint[] tResult = new uint[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (uint)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Int64":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            long[] tResult = new long[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (long)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.UInt64":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            ulong[] tResult = new ulong[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (ulong)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    // Object arrays are copied element by element without a cast, so mixed element
                    // types are kept as they are.
                    case "System.Object":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            object[] tResult = new object[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.Int16":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            Int16[] tResult = new Int16[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (Int16)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.UInt16":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            UInt16[] tResult = new UInt16[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (UInt16)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    case "System.String":
                        {
                            Array tSrc = oValue as Array;
                            if (tSrc.Rank != 1) throw new ArgumentException();
                            string[] tResult = new string[tSrc.GetLength(0)];
                            for (int i = tSrc.GetLowerBound(0); i <= tSrc.GetUpperBound(0); i++)
                                tResult[i - tSrc.GetLowerBound(0)] = (string)tSrc.GetValue(i);
                            oResult = tResult;
                            break;
                        }
                    // Element types without a case here are logged as not converted.
                    default:
                        {
                            string typeString = oValue.GetType().GetElementType().ToString();
                            LogTrace.WriteError("17033001 - This type has not been handle for array conversion: " + typeString);
                        }
                        break;

                }
            else
                oResult = oValue;


            return oResult;
        }

        /// <summary>
        /// Applies a property collection from the server. Successful properties update DataType,
        /// Value, quality, timestamp, Writeable and Description by ID; failed ones are logged for
        /// some IDs and otherwise ignored. The changes are made on the object taken from Properties
        /// and then passed to the ItemProperties override.
        /// </summary>
        public void SetProperties(Opc.Da.ItemPropertyCollection props)
        {
            ItemProperties tmpiProps = Properties;
            // The collection is enumerated through its ArrayList type, so each element is cast to
            // Opc.Da.ItemProperty by the foreach.
            ArrayList tmpHack = props;

            foreach (Opc.Da.ItemProperty prop in tmpHack)
            {
                if (prop.ResultID.Succeeded())
                {
                    switch (prop.ID.Code)
                    {
                        case PropertyIDs.Datatype:
                            if (prop.Value == null)
                                LogTrace.WriteInfo("       -NULL value returned (no reply from opc server)");
                            else
                            {
                                LogTrace.WriteInfo("        -Type was returned: " + prop.Value.ToString());
                                try
                                {
                                    // Type.GetType returns null for a name it cannot find, leaving
                                    // DataType null; only a name that makes it throw is mapped to
                                    // UnknownType.
                                    tmpiProps.DataType = Type.GetType(prop.Value.ToString());
                                }
                                catch (Exception)
                                {
                                    tmpiProps.DataType = typeof(UnknownType);
                                    LogTrace.WriteInfo("        -Type was returned but unable to cast to a known type: " + prop.Value.ToString());
                                }
                            }
                            break;
                        case PropertyIDs.Value:
                            // A missing value is shown as "N/A" instead of null.
                            if (prop.Value == null)
                                tmpiProps.Value = "N/A"; //Nothing to display
                            else
                                tmpiProps.Value = prop.Value;
                            break;
                        case PropertyIDs.Quality:
                            // A missing quality is treated as Bad rather than leaving the previous
                            // quality in place.
                            if (prop.Value != null)
                                tmpiProps.SetQuality((uint)((Opc.Da.Quality)prop.Value).QualityBits);
                            else
                                tmpiProps.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                            break;
                        case PropertyIDs.Timestamp:
                            if (prop.Value != null)
                                tmpiProps.SourceTimestamp = (DateTime)prop.Value;
                            break;
                        case PropertyIDs.Writeable:
                            // The item counts as writeable only when the access rights equal
                            // exactly readWritable or writable; a missing value means read-only.
                            if (prop.Value == null)
                                tmpiProps.Writeable = false;
                            else
                                tmpiProps.Writeable = (((int)prop.Value == ((int)Opc.Da.accessRights.readWritable)) || ((int)prop.Value == ((int)Opc.Da.accessRights.writable)));
                            break;
                        // Scan rate and the DDE name are recognised on purpose so that they do not
                        // reach the default branch and its warnings.
                        case PropertyIDs.ServerScanRate:
                            break;
                        case PropertyIDs.Description:
                            if (prop.Value == null)
                                tmpiProps.Description = "";
                            else
                                tmpiProps.Description = prop.Value.ToString();
                            break;
                        case PropertyIDs.DDEItemName:
                            break;
                        // Any property ID outside PropertyIDs is only logged as a warning with its
                        // ID, description, data type and value, and nothing is stored.
                        default:
                            LogTrace.WriteWarning("Item " + BrowsePath + " has a custom property.  OPC Expert will ignore this property (this is not an error condition).");
                            LogTrace.WriteWarning("prop.ID: " + prop.ID.ToString());
                            LogTrace.WriteWarning("prop.Description: " + prop.Description);
                            LogTrace.WriteWarning("prop.DataType: " + prop.DataType?.ToString());
                            LogTrace.WriteWarning("prop.Value: " + prop.Value?.ToString());
                            break;
                    }
                }
                else //property result failed
                {
                    // Failed properties are only logged; the stored values for that ID keep what
                    // they had before.
                    switch (prop.ID.Code)
                    {
                        case PropertyIDs.Datatype:
                            LogTrace.WriteError("18101201 - Failed to grab the property for item: " + UserFriendlyName);
                            string tmpString = "Datatype";
                            LogTrace.WriteError("18101204 - Property Description: " + tmpString);
                            LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.Value:
                            LogTrace.WriteError("18101201 - Failed to grab the property for item: " + UserFriendlyName);
                            tmpString = "Item Value";
                            LogTrace.WriteError("18101204 - Property Description: " + tmpString);
                            LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.Quality:
                            tmpString = "Item Quality";
                            LogTrace.WriteError("18101204 - Property Description: " + tmpString);
                            LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.Timestamp:
                            tmpString = "Item Timestamp";
                            break;
                        case PropertyIDs.Writeable:
                            tmpString = "Item Access Rights";
                            LogTrace.WriteError("18101204 - Property Description: " + tmpString);
                            LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.ServerScanRate:
                            tmpString = "Server scan rate";

                            break;
                        case PropertyIDs.Description:
                            tmpString = "Item Description";
                            break;
                        case PropertyIDs.DDEItemName:
                            tmpString = "DDE Access Name";
                            break;
                        default:
                            tmpString = "Custom property";
                            break;
                    }
                } // end else fail
            }// end foreach
            // The accumulated changes go through the ItemProperties override even when every
            // property failed, so the Good-quality type refresh and the base class update still
            // run.
            SetProperties(tmpiProps);

        } // end SetProperties


        /// <summary>
        /// This function is complementary to SetProperties. 
        /// It applies the properties passed in with a browse element.
        /// </summary>
        /// <param name="properties"></param>
        private void SetProperties(Opc.Da.ItemProperty[] properties)
        {
            // An empty array returns before the final SetProperties call, so the override and base
            // class are not run at all.
            if (properties.Count() == 0)
                return;
            // Same ID mapping as the collection overload, except that failed properties are
            // skipped without any log entry.
            ItemProperties tmpiProps = Properties;

            foreach (Opc.Da.ItemProperty prop in properties)
            {
                if (prop.ResultID.Succeeded())
                {
                    switch (prop.ID.Code)
                    {
                        case PropertyIDs.Datatype:

                            if (prop.Value == null)
                                LogTrace.WriteInfo("       -NULL value returned (no reply from opc server)");
                            else
                            {
                                LogTrace.WriteInfo("        -Type was returned: " + prop.Value.ToString());
                                try
                                {
                                    tmpiProps.DataType = Type.GetType(prop.Value.ToString());
                                }
                                catch (Exception)
                                {
                                    tmpiProps.DataType = typeof(UnknownType);
                                    LogTrace.WriteInfo("        -Type was returned but unable to cast to a known type: " + prop.Value.ToString());
                                }
                            }
                            break;
                        case PropertyIDs.Value:
                            if (prop.Value == null)
                                tmpiProps.Value = "N/A"; //Nothing to display
                            else
                                tmpiProps.Value = prop.Value;
                            break;
                        case PropertyIDs.Quality:
                            if (prop.Value != null)
                                tmpiProps.SetQuality((uint)((Opc.Da.Quality)prop.Value).QualityBits);
                            else
                                tmpiProps.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                            break;
                        case PropertyIDs.Timestamp:
                            if (prop.Value != null)
                                tmpiProps.SourceTimestamp = (DateTime)prop.Value;
                            break;
                        case PropertyIDs.Writeable:
                            if (prop.Value == null)
                                tmpiProps.Writeable = false;
                            else
                                tmpiProps.Writeable = (((int)prop.Value == ((int)Opc.Da.accessRights.readWritable)) || ((int)prop.Value == ((int)Opc.Da.accessRights.writable)));
                            break;
                        case PropertyIDs.ServerScanRate:
                            break;
                        case PropertyIDs.Description:
                            if (prop.Value == null)
                                tmpiProps.Description = "";
                            else
                                tmpiProps.Description = prop.Value.ToString();
                            break;
                        case PropertyIDs.DDEItemName:
                            break;
                        default:
                            LogTrace.WriteWarning("Item " + BrowsePath + " has a custom property.  OPC Expert will ignore this property (this is not an error condition).");
                            LogTrace.WriteWarning("prop.ID: " + prop.ID.ToString());
                            LogTrace.WriteWarning("prop.Description: " + prop.Description);
                            LogTrace.WriteWarning("prop.DataType: " + prop.DataType?.ToString());
                            LogTrace.WriteWarning("prop.Value: " + prop.Value?.ToString());
                            break;
                    }
                }
            }
            // Passes the updated properties on once, after all entries have been applied.
            SetProperties(tmpiProps);
        }

        /// <summary>
        /// Requests this item's properties from the server as a one-item batch, with false as the
        /// second argument, and returns that call's result. Server must be an OPCServer for the
        /// call to be reached.
        /// </summary>
        public bool GetProperties()
        {
            LogTrace.WriteInfo("Entering GetProperties for the " + UserFriendlyName + " item");

            return ((Server as OPCServer).GetItemProperties(new List<EItem>() { this }, false));
        }


        /// <summary>
        /// IXmlSerializable allows null here, since this type provides no schema of its own.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the item from the attributes WriteXml emits. Properties is replaced by a fresh
        /// ItemProperties, so any earlier values are gone. Boolean.Parse throws when Writeable is
        /// missing or not "True"/"False", while a missing UpdateRate leaves the value
        /// ItemProperties starts with.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            BrowsePath = reader.GetAttribute("ID");
            Properties = new ItemProperties();
            // The type name is resolved with Type.GetType, so a name it cannot find gives a null
            // DataType rather than an error.
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                Properties.UpdateRate = Int32.Parse(reader.GetAttribute("UpdateRate"));
            // Items loaded from XML are marked as validated straight away.
            Properties.Validated = true;
        }

        /// <summary>
        /// Uses the base class CSV output without change.
        /// </summary>
        public override string GetCSV()
        {
            return base.GetCSV();
        }

        /// <summary>
        /// Writes the item as attributes only, with no child elements. Name comes from
        /// GetOriginalName, while ReadXml stores that attribute into UserFriendlyName.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("Name", GetOriginalName);
            writer.WriteAttributeString("ID", BrowsePath);
            // A null DataType is written as the UnknownType name, so the DataType attribute is
            // always present when ReadXml looks it up.
            if (Properties.DataType != null)
                writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            else
                writer.WriteAttributeString("DataType", typeof(UnknownType).ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            // UpdateRate is left out when it is -1, and ReadXml then keeps the value
            // ItemProperties starts with instead of parsing one.
            if (!(Properties.UpdateRate == -1)) //we never want "-1" to happen here "-1 is a placeholder
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }

    }
}

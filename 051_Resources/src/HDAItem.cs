/*
 * Turns one historical-data browse element into an item: the constructor copies the element's name
 * and item path, builds the directory path from the parent's, and works out the path separator
 * from that path. Server errors go through CheckException, which maps a result code to text for
 * the user, queues it on the item and logs it, and passes codes it does not know to
 * DescribeUnhandledError. GetProperties asks the server for the item's properties and feeds them
 * through SetProperties, which fills in a missing data type from the value. Delete detaches the
 * item from its subscription and records the outcome in Properties.ResultID.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Debugging;
using Opc;
using Opc.Da;
using Opc.Hda;
using Exception = System.Exception;
using OpcRcw.Da;
using Resources.Extensions;

#endregion

namespace Resources {
    [Serializable]
    public class HDAItem : EItem {
        /// <summary>
        /// HRESULT codes compared with info.ErrorCode in CheckException; each has its own
        /// description text there, and any other code goes to DescribeUnhandledError.
        /// </summary>
        private const uint E_POINTER = 0x80004003;
        private const uint E_FAIL = 0x80004005;
        private const uint DISP_E_TYPEMISMATCH = 0x80020005;
        private const uint DISP_E_OVERFLOW = 0x8002000A;
        private const uint OPC_E_BADTYPE = 0xC0040004;
        private const uint OPC_E_BADRIGHTS = 0xC0040006;
        private const uint OPC_E_INVALIDITEMID = 0xC0040007;
        private const uint E_SERVER_SPECIFIC = 0xE0000001;

        /// <summary>
        /// Values stored in Properties.ResultID by Delete; ResultFailed has the same bits as
        /// E_FAIL, so a failed removal reported through CheckException gets the E_FAIL text.
        /// </summary>
        private const int ResultFailed = unchecked((int)0x80004005);
        private const int ResultOk = 0;

        /// <summary>
        /// Property IDs matched against prop.ID.Code in GetProperties; PropertyDataType and
        /// PropertyResultId are matched only so they are skipped instead of being logged as custom
        /// properties.
        /// </summary>
        private const int PropertyDataType = 1;
        private const int PropertyValue = 2;
        private const int PropertyQuality = 3;
        private const int PropertyTimestamp = 4;
        private const int PropertyAccessRights = 5;
        private const int PropertyFriendlyName = 6;
        private const int PropertyDescription = 101;
        private const int PropertyResultId = 5003;

        public Opc.Hda.Item Handle;
        private object testvalue;

        /// <summary>
        ///     Calculated End Time of aggregate calculation
        /// </summary>
        public TimeSpan CalculatedEndAt;

        /// <summary>
        ///     Calculated Time span of AggregateRead
        /// </summary>
        public TimeSpan CalculatedTimespan;

        /// <summary>
        ///     Calculated Aggregate value during read
        /// </summary>
        public Opc.Hda.Aggregate CalculatedAggregate;

        #region CTOR

        /// <summary>
        /// With a null element only the base constructor runs, so names, paths and state keep the
        /// base defaults; otherwise the element name serves as friendly name and alias, and its
        /// item name as browse path.
        /// </summary>
        public HDAItem(Resource parent, Opc.Hda.BrowseElement element)
            : base(parent, null) {
            if (element != null) {
                UserFriendlyName = element.Name;
                Alias = UserFriendlyName;
                BrowsePath = element.ItemName;
                Properties.UpdateRate = 1;

                /// User friendly name is taken from the backing item in a standard EItem.
                /// In this case the backing item does not actually have a user friendly name,
                /// so it is taken from the function parameter. The separator is not yet known,
                /// so the actual browse path cannot be constructed. The browse name is used instead.
                if (parent != null) DirectoryPath.AddRange(parent.DirectoryPath);
                // The item's own entry is appended after the parent's entries, so FindSeparator,
                // called below, can find the parent branch name in this list.
                DirectoryPath.Add(new BrowseObject(GetType(), element.Name));

                BrowsePath = element.ItemName;

                // The separator is written to the server first and then copied to the item, so
                // later items of the same server that have no branch entry get it back as
                // FindSeparator's fallback.
                if (Server != null) {
                    Server.DirectoryPathSeparator = FindSeparator(BrowsePath);
                    DirectoryPathSeparator = Server.DirectoryPathSeparator;
                }

                Handle = null;
                _State = ItemState.Disconnected;
            }
        }

        #endregion

        #region Event Handling Function
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata) {
            base.OnPropertyChanged(sender,edata);
        }
        #endregion
        
        /// <summary>
        /// Takes the code from the OPC result when e is a ResultIDException, otherwise from the
        /// HRESULT the runtime maps to e. Codes with their own text are queued on ResourceInfo,
        /// logged and, if bSendMessage is set, sent; unknown codes return early through
        /// DescribeUnhandledError, so for them this method neither queues, logs nor sends.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage) {
            ResourceInfo info = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;
            if (e is ResultIDException)
                info.ErrorCode = (uint)(e as ResultIDException).Result.Code;
            else
                info.ErrorCode = (uint)Marshal.GetHRForException(e);
            switch(info.ErrorCode) {

                case DISP_E_TYPEMISMATCH:
                    info.Description = "Item (" + UserFriendlyName +
                                               ") type is a mismatch, please make sure the type is correct.";
                    break;

                    case E_FAIL:
                        //E_FAIL - The operation failed. Cause unknown.
                        info.Description = "The operation failed. Cause unknown.";
                        break;

                case E_POINTER:
                        info.Description = "The operation failed. Cause unknown.";
                    break;

                case DISP_E_OVERFLOW:
                    info.Description = "The value \"" + testvalue + "\" is out of range.";
                    break;

                case OPC_E_BADTYPE:
                    info.Description = "Write operation failed for " + UserFriendlyName +
                                               ". The server cannot convert the data between the requested data type and the canonical data type";
                    break;

                case OPC_E_BADRIGHTS:
                    // Unlike most cases, this text is appended to Description and names the
                    // current Windows user, the server and the server's computer.
                    info.Description += String.Format("OPC Expert tried to read/write to the item called \"{0}\", but failed.", UserFriendlyName);
                    info.Description += String.Format(Environment.NewLine + "Cause: This is likely because the <{0}> user account does not have sufficient read/write permissions on the {1} OPC server on {2}.", Environment.UserName, Server.UserFriendlyName, Server.Computer.UserFriendlyName);
                    info.Description += String.Format(Environment.NewLine + "Suggested action: Ensure the <{0}> user account has read/write permissions on the {1} OPC server.", Environment.UserName, Server.UserFriendlyName);
                    break;
                case OPC_E_INVALIDITEMID:
                    //E_INVALIDITEMID - Item error textual message
                    info.Description += "Problem: OPC Expert is unable to use the item called \"" + UserFriendlyName + "\".";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Probable cause:";
                    info.Description += Environment.NewLine + "\t- This is not a real item and used only as a hint or note to the user";
                    info.Description += Environment.NewLine + "\t- Item is not valid because the OPC server did not format it properly";
                    info.Description += Environment.NewLine + "\t- Item is no longer available in the OPC server (may have been deleted)";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested actions:";
                    info.Description += Environment.NewLine + "\t- Refresh OPC Expert's view of the OPC server";
                    info.Description += Environment.NewLine + "\t- If you are connected to the OPC server via OPC tunneling software";
                    info.Description += Environment.NewLine + "\t\t- Consider a direct OPC connection without the tunnel";
                    info.Description += Environment.NewLine + "\t\t- The OPC tunnel does not support the specific item type of <ITEM-TYPE>";
                    info.Description += Environment.NewLine + "\t\t- The OPC tunnel may not support this specific item type";

                    break;

                // Only a server whose ProgID matches the literal, compared case-insensitively
                // through ToLower, gets the licensing text; any other server with this code is
                // handled as an unknown code.
                case E_SERVER_SPECIFIC:
                    if (Server.ProgID.ToLower() == "MCS.OPCServer.3".ToLower()) {
                        info.Description = string.Format("Problem: OPC Expert could not subscribe to items in the Metso Automation maxDNA OPC Server.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Cause: The most likely cause for this problem is your copy of maxDNA does");
                        info.Description += string.Format("not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");
                    } else {
                        return DescribeUnhandledError(e, info);
                    }
                    break;

                default:
                    return DescribeUnhandledError(e, info);
            }
            this.ResourceInfo.EnqueueIfUnique(info);
            LogTrace.WriteError("HDAItem.cs CheckException method defines this error as: " + Environment.NewLine +
                                info.Description);
            if (bSendMessage)
                SendMessage();
            return info.Description;
        }

        /// <summary>
        ///     Builds the description of an error that has no specific text, adding the server's own error text if available.
        /// </summary>
        private string DescribeUnhandledError(Exception e, ResourceInfo info) {
            string returnstring = null;
            // Server text is requested only for OPC result exceptions; any failure here, including
            // a server pointer that is not an Opc.Da.Server, leaves returnstring null and is
            // swallowed, so the base description is still returned.
            try {
                if (e is ResultIDException) {
                    Opc.Server opcServer = Server.Pointer as Opc.Da.Server;
                    returnstring = opcServer.GetErrorText(opcServer.Locale, ((ResultIDException)e).Result);
                }
            }
            catch (Exception) {}
            // The base builds the main text without sending a message; the server's own text, when
            // found, is appended on a new line.
            info.Description = base.CheckException(e, false);
            if (returnstring != null) {
                info.Description += Environment.NewLine + "OPC Server replied with: " + returnstring;
            }
            return info.Description;
        }

        /// <summary>
        /// Returns the cached properties without calling the server, so values are only as fresh as
        /// the last GetProperties or SetProperties.
        /// </summary>
        public override ItemProperties Read() {
            return Properties;
        }

        public override void Delete() {
            bool ok = false;
            // ResultID is set to failed first, so each early return below leaves the item marked
            // as not removed.
            this.Properties.ResultID = ResultFailed;
            // Without a subscription there is nothing to remove, and base.Delete is not called.
            if (Subscription == null)
                return;
            try {
                ok = Subscription.RemoveItems(new List<EItem>() { this });
            } catch (Exception e) {
                CheckException(e,false);
                Active = false;
                return;
            }
            if (ok) {
                this.Properties.ResultID = ResultOk;
                Active = false;
                State = ItemState.Disconnected;
                Subscription = null;
            } else {
                // Properties.ResultID still holds ResultFailed here, so the wrapped result lands
                // on the E_FAIL case in CheckException; base.Delete still runs afterwards.
                CheckException(new ResultIDException(new ResultID(Properties.ResultID)),false);
            }
            base.Delete();
        }
        public override void SetProperties(ItemProperties props) {
            // A placeholder data type is replaced by the value's runtime type: a NoReply item
            // whose value is 3.5 becomes typeof(double); a null value keeps the placeholder.
            if ((props.DataType == typeof(UnknownType) || props.DataType == typeof(NoReply)) && props.Value != null)
                props.DataType = props.Value.GetType();
            base.SetProperties(props);
        }
        /// <summary>
        /// Returns true when the server reports success for the item as a whole, even if single
        /// properties failed; exceptions from the server call reach the caller unchanged.
        /// </summary>
        public bool GetProperties() {
            LogTrace.WriteInfo("Entering GetProperties for the " + UserFriendlyName + " item");
            bool retval = false;
            // One identifier is built, with this item as client handle and the browse path as item
            // name, so the result array is read at index 0.
            Opc.ItemIdentifier[] ids = new Opc.ItemIdentifier[1];
            Opc.ItemIdentifier id = new Opc.ItemIdentifier();
            id.ClientHandle = this;
            id.ItemName = BrowsePath;
            ids[0] = id;
            ItemPropertyCollection propsout;
            try {
                // Server.Pointer is used as an Opc.Da.Server; the null property list and the true
                // flag ask for all properties together with their values.
                propsout = (Server.Pointer as Opc.Da.Server).GetProperties(ids, null, true)[0];
            } catch (Exception) {
                throw;
            }
            if (propsout.ResultID.Succeeded()) {
                retval = true;
                ItemProperties props = this.Properties;
                // Properties whose own result failed are skipped, leaving the earlier value in
                // place.
                foreach (Opc.Da.ItemProperty prop in propsout) {
                    if (prop.ResultID.Succeeded()) // skip this property if result is bad
                    {
                        switch (prop.ID.Code) {
                            // Writeable is true only when the access rights equal the writeable or
                            // read-writeable value; read-only or missing rights give false.
                            case PropertyAccessRights:
                                if (prop.Value == null) // QuickOPC bug when OPC Server doesn't return the prop value
                                    props.Writeable = false;
                                else
                                    props.Writeable = ((int)prop.Value == (int)OpcRcw.Da.OPCACCESSRIGHTS.OPC_WRITEABLE) ||
                                                      ((int)prop.Value == (int)OpcRcw.Da.OPCACCESSRIGHTS.OPC_READWRITEABLE);
                                break;
                            case PropertyDataType:
                                break;
                            // Both the description and the friendly-name properties write
                            // props.Description, so whichever comes later in the collection wins.
                            case PropertyDescription:
                            case PropertyFriendlyName:
                                if (prop.Value == null) // QuickOPC bug when OPC Server doesn't return the prop value
                                    props.Description = "";
                                else
                                    props.Description = (prop.Value).ToString();
                                break;
                            case PropertyResultId:
                                break;
                            case PropertyValue:
                                // A missing value is stored as the text N/A rather than left null.
                                if (prop.Value == null)
                                    props.Value = "N/A";
                                else
                                    props.Value = prop.Value;
                                break;
                            case PropertyQuality:
                                // A missing quality is recorded as bad quality.
                                if (prop.Value != null) {
                                    props.SetQuality((uint)((Opc.Da.Quality)prop.Value).QualityBits);
                                } else {
                                    props.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);  
                                }
                                break;
                            case PropertyTimestamp:
                                // A missing timestamp keeps the earlier source timestamp.
                                if (prop.Value != null)
                                    props.SourceTimestamp = (DateTime)prop.Value;
                                break;
                            // Any other property code is only logged, never stored.
                            default:
                                LogTrace.WriteWarning("Item " + BrowsePath +
                                                       " has a custom property." +
                                                       "  OPC Expert will ignore this property (this is not an error condition).");
                                LogTrace.WriteWarning("prop.ID: " + prop.ID.ToString());
                                LogTrace.WriteWarning("prop.Description: " + prop.Description);
                                LogTrace.WriteWarning("prop.DataType: " + prop.DataType);
                                LogTrace.WriteWarning("prop.Value: " + prop.Value);
                                break;
                        } // end switch
                    } // end check result
                }
                // The data-type property is never copied above, so DataType keeps its earlier
                // value; if that is null it becomes NoReply, which SetProperties then replaces
                // with the value's type: a returned value 42 ends as typeof(int), while a missing
                // value leaves N/A and so typeof(string).
                if (props.DataType == null) {
                    LogTrace.WriteWarning("Datatype was not returned for the " + UserFriendlyName + " item.");
                    props.DataType = typeof(NoReply);
                }
                SetProperties(props);
            } else {
                retval = false;
            }
            LogTrace.WriteInfo("Leaving GetProperties for the " + UserFriendlyName + " item");
            return retval;
        }

        /// <summary>
        ///     Attempts to determine the separator used for the browse path.
        /// </summary>
        /// <param name="browsepath"></param>
        /// <returns></returns>
        private string FindSeparator(string browsepath) {
            bool stripped = false;
            // Only the first OPCBranch entry of DirectoryPath is used: its name length is cut from
            // the start of the browse path and the next character is taken as separator. With
            // branch Area1 and path Area1.Pump.Flow, five characters are removed and the result is
            // a period.
            foreach (BrowseObject stub in  DirectoryPath.Where(b => b.ResourceType == typeof(OPCBranch))) {
                browsepath = browsepath.Remove(0, stub.Name.Length);
                stripped = true;
                break;
            }
            // With no branch entry the server's current separator is kept.
            if (!stripped)
                return Server.DirectoryPathSeparator;

            // The browse path must be longer than the branch name, or reading position 0 throws.
            string retval = Char.ToString(browsepath[0]);
            return retval;
        }
    }
}

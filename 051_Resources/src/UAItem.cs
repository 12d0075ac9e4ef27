/*
 * Wraps one OPC UA node as an item in the resource tree. It is built either from a browse
 * ReferenceDescription or from XML, keeps the node id and node class as strings, and rebuilds a
 * ReferenceDescription from them when needed. New values come in through several SetProperties
 * overloads (subscription DataValues, grouped notification batches, a read VariableNode, or a
 * ConditionState), and each hands the updated properties to the base SetProperties. Browse fills
 * the Attributes dictionary with child items keyed by node id string; child enumeration, the
 * watchdog lookup and the calculation helpers all depend on it. CheckException turns exceptions
 * into ResourceInfo messages by error code and falls back to the base handler for codes it does
 * not handle.
 */
using Debugging;
using OpcRcw.Comn;
using OpcRcw.Da;
using Opc.Ua;
using Opc.Ua.Client;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using CommonInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using LiteInterfaces;

namespace Resources
{
    /// <summary>
    /// Serialization goes through IXmlSerializable, so the XML form is whatever WriteXml writes and
    /// ReadXml reads back under the element name "Item".
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class UAItem : EItem, IXmlSerializable
    {
        #region
        /// <summary>
        /// Cached node reference. It is excluded from serialization, so when it is null the Item
        /// getter rebuilds it from m_nodeid and m_nodeclass.
        /// </summary>
        [NonSerialized]
        ReferenceDescription m_item;
        /// <summary>
        /// Monitored item of the subscription this item belongs to. Only assembly code assigns it,
        /// through the internal setter of MonitoredItem.
        /// </summary>
        [NonSerialized]
        MonitoredItem m_monitoredItem;
        /// <summary>
        /// String form of the NodeId. It is the key prefix for the watchdog attribute and is
        /// written to XML as "ID".
        /// </summary>
        string m_nodeid;
        /// <summary>
        /// Name of a NodeClass enum member. The Item getter parses it with Enum.Parse, so it must
        /// hold a valid member name by the time Item is first read.
        /// </summary>
        string m_nodeclass;
        /// <summary>
        /// Reads the watchdog settings from the child attribute keyed by the node id plus
        /// ".Trigger", whose value is an XML string; for node id "ns=2;s=Tank1" the key is
        /// "ns=2;s=Tank1.Trigger". A missing child or an empty value yields a default WatchDog. The
        /// child must already be in Attributes, which only Browse fills.
        /// </summary>
        public WatchDog RemoteWatchdog
        {
            get
            {
                if (Attributes.ContainsKey(m_nodeid + ".Trigger"))
                {
                    EItem watchdog_attribute = Attributes[m_nodeid + ".Trigger"];
                    if (String.IsNullOrEmpty(watchdog_attribute.Properties.Value as String))
                        return new Resources.WatchDog();
                    
                    // A new serializer is built on every read. Malformed XML in the attribute
                    // value makes Deserialize throw, and a root of another type makes the "as"
                    // cast return null.
                    var serializer = new XmlSerializer(typeof(WatchDog));
                    using (var reader = XmlReader.Create(new StringReader(watchdog_attribute.Properties.Value as string)))
                    {
                        WatchDog wd = serializer.Deserialize(reader) as WatchDog;
                        return wd;
                    }
                }
                return new Resources.WatchDog();
            }
            private set { }
        }
        /// <summary>
        /// Creates the ReferenceDescription on first use when m_item is null, for example after the
        /// parameterless constructor. Both BrowseName and DisplayName come from UserFriendlyName.
        /// </summary>
        public ReferenceDescription Item
        {
            get
            {
                if (null == m_item)
                {
                    m_item = new ReferenceDescription
                    {
                        NodeId = new ExpandedNodeId(m_nodeid),
                        BrowseName = new QualifiedName(UserFriendlyName),
                        DisplayName = new LocalizedText(this.UserFriendlyName),
                        NodeClass = (NodeClass)Enum.Parse(typeof(NodeClass), m_nodeclass)
                    };
                }
                return m_item;
            }
        }
        public virtual MonitoredItem MonitoredItem { get { return m_monitoredItem; } internal set { m_monitoredItem = value; } }
        /// <summary>
        /// Reads through m_monitoredItem directly, so reading Filter before a monitored item has
        /// been assigned throws NullReferenceException.
        /// </summary>
        public MonitoringFilter Filter { get { return m_monitoredItem.Filter; } }
        /// <summary>
        /// Child items keyed by NodeId string. Browse adds to it, and the formula refresh paths
        /// clear it before they repopulate it.
        /// </summary>
        Dictionary<string, EItem> Attributes = new Dictionary<string, EItem>();
        
        public MonitoringMode CurrentMode { get; set; } = MonitoringMode.Disabled;
        [field: NonSerialized]
        public FilterDefinition FilterDefinition { get; set; } = new FilterDefinition();
        // internal (transient) vars used for keeping track of calculation (formula) items
        private string b_formula = null;
        /// <summary>
        /// Only GetCalculationAttributes sets this, and only to true, when it finds a child named
        /// "Formula". Nothing in this class resets it to false.
        /// </summary>
        private bool b_hasformula = false;
        /// <summary>
        /// Set only once a check has run while connected, so calls made while disconnected keep
        /// retrying the check.
        /// </summary>
        private bool b_formula_check_done = false;
        /// <summary>
        /// HasFormula(bool) and GetCsvRecord share this flag, so whichever runs first uses up the
        /// single automatic refresh; after that, the other refreshes only when asked to poll.
        /// </summary>
        private bool b_formula_item_first_poll = false;
        private UAItem b_formulaitem = null;
        private UAItem b_recorditem = null;
        #endregion
        #region Constructors
        /// <summary>
        /// Used for XML deserialization. It leaves the item empty until ReadXml calls Initialize.
        /// </summary>
        internal UAItem() : base(null, null) { }

        public UAItem(Resource parent, ReferenceDescription item) : base(parent, null)
        {
            Initialize(item);
        }

        /// <summary>
        /// Accepts a null item. In that case only the directory path and the status-code setting
        /// are applied, and the name, node id and node class are left as they were.
        /// </summary>
        internal void Initialize(ReferenceDescription item)
        {
            // Set base data
            m_item = item;

            // copy directory path branches from server
            if (Parent != null) this.DirectoryPath.AddRange(Parent.DirectoryPath);
            // The display name may be null; the null-conditional chain then passes null as the
            // branch label.
            DirectoryPath.Add(new BrowseObject(this.GetType(), item?.DisplayName?.Text));

            // As UAServer uses a poller - it always uses the result code as the quality
            if (this.Properties != null)
                this.Properties.UseStatusCode = true;

            // Copy in all of the item metadata
            if (item != null)
            {
                UserFriendlyName = item.DisplayName?.Text;
                m_nodeid = item.NodeId.ToString();
                // Calling ToString on a byte[] identifier would give the array type name and not a
                // usable id, so the full NodeId string is used as BrowsePath instead.
                if (item.NodeId.Identifier is byte[])
                    BrowsePath = item.NodeId.ToString();
                else
                    BrowsePath = item.NodeId.Identifier?.ToString();

                // This also changes the caller's ReferenceDescription. A node with no class is
                // therefore handled as a Variable from here on, including in m_nodeclass.
                if (item.NodeClass == NodeClass.Unspecified)
                    item.NodeClass = NodeClass.Variable;
                m_nodeclass = item.NodeClass.ToString();
            }
        }
        /// <summary>
        /// Always returns true; it does not query the server.
        /// </summary>
        public bool HasHistoricalData()
        {
            // Assume it does!
            return true;
        }
        /// <summary>
        /// Browses only when there are no children yet and this item sits under the "_Calculations"
        /// branch with a path starting "Calculation.". It then scans the children by original name.
        /// "Csv Entry" sets both the input holder and the record holder. When several children
        /// match, the last one in dictionary order wins.
        /// </summary>
        private void GetCalculationAttributes()
        {
            if (Attributes.Count == 0)
            {
                // If connected to an expert type server and we have calculations, browse the item - this will get our formula and input items:
                if (Server.IsExpertPlugin() && Parent.BrowsePath == "_Calculations" && this.BrowsePath.StartsWith("Calculation."))
                    Browse();
            }
            // Check our attributes for the calculations
            Attributes.Values.ToList().ForEach(attribute =>
            {
                // Children that are not UAItem instances are skipped.
                var a = (attribute as Resources.UAItem);
                if (a != null)
                {
                    if (a.GetOriginalName == "Formula")
                    {
                        b_formulaitem = a;
                        b_hasformula = true;
                    }
                    else if (a.GetOriginalName == "Items")
                    {
                        m_calculation_inputs = a;
                    }
                    else if (a.GetOriginalName == "Csv Entry")
                    {
                        m_calculation_inputs = a;
                        b_recorditem = a;
                    }
                }
            });
        }
        /// <summary>
        /// Runs the calculation scan at most once per item, and only after it has been able to run
        /// while connected. The cached result comes back on every later call.
        /// </summary>
        public bool HasFormula()
        {
            // Check if this is a formula type item
            if (!b_formula_check_done)
            {
                // Only run this once per item
                if (Server != null && Server.Connected)
                {
                    GetCalculationAttributes();
                    b_formula_check_done = true;
                }
            }

            // Return observation
            return b_hasformula;
        }
        private EItem m_calculation_inputs = null;
        /// <summary>
        /// Returns the string[] held by the calculation inputs child after refreshing it from the
        /// server. It returns null when there is no formula, when no inputs child is found, or when
        /// the value is not a string array. The holder may also be the "Csv Entry" child set by
        /// GetCalculationAttributes.
        /// </summary>
        public string[] GetInputItems()
        {
            if (HasFormula())
            {
                if (Attributes.Count == 0)
                {
                    // Only browse when we're asked for the Formula / Inputs. Don't browse just
                    // because we have a formula. Calculation inputs could be pre-configured and
                    // we don't need to keep browsing a potentially high volume of calcs
                    Browse();
                }
                if (m_calculation_inputs == null)
                {
                    // The fallback search only looks for a child named "Items".
                    m_calculation_inputs = Attributes.Values.FirstOrDefault(i => (i as UAItem)?.GetOriginalName == "Items");
                }
                if (m_calculation_inputs == null)
                    return null;

                // A failed refresh is logged and not rethrown. The last cached value of the inputs
                // child is still checked below.
                try
                {
                    // Refresh the Calculation inputs
                    Server.GetItemProperties(new List<EItem>() { m_calculation_inputs }, true);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError($"An error occurred in GetInputItems . Error: {ex}");
                }

                if (m_calculation_inputs.Properties.Value is string[] inputs)
                {
                    // Return a list of items which are parseable
                    return inputs;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the formula text. With poll, it first clears and rescans the children; the
        /// rescan browses again only under the "_Calculations" conditions in
        /// GetCalculationAttributes. The formula child is refreshed from the server on poll or on
        /// the first call.
        /// </summary>
        public string HasFormula(bool poll = false)
        {
            // Check if this is a formula type item
            if (HasFormula())
            {
                try
                {
                    if (poll)
                    {
                        // Refresh the attributes of the calculation (clear and repopulate them)
                        Attributes.Clear();
                        GetCalculationAttributes();
                    }
                    if (poll || !b_formula_item_first_poll)
                    {
                        // Refresh the formula: always do a poll when asked or if we haven't done so at least once
                        b_formula_item_first_poll = true;
                        Server.GetItemProperties(new List<EItem>() { b_formulaitem }, true);
                    }
                }
                catch (Exception) { }
                // Gives null when no "Formula" child was found.
                b_formula = b_formulaitem?.Properties?.Value?.ToString();
            }
            return b_formula;
        }
        /// <summary>
        /// Returns the parsed CSV calculation record held by the "Csv Entry" child, or null when
        /// there is no formula or the XML does not parse.
        /// </summary>
        public CsvCalculationFile GetCsvRecord(bool poll = false)
        {
            CsvCalculationFile csv_record = null;
            // Check if this is a formula type item
            if (HasFormula())
            {
                try
                {
                    // Unlike HasFormula(bool), this calls Browse directly on poll or when there
                    // are no children. Because Attributes is then non-empty, the following
                    // GetCalculationAttributes only scans and does not browse again.
                    if (poll || Attributes.Count == 0)
                    {
                        // Refresh the attributes of the calculation (clear and repopulate them)
                        Attributes.Clear();
                        Browse();
                        GetCalculationAttributes();
                    }
                    if (poll || !b_formula_item_first_poll)
                    {
                        // Refresh the formula: always do a poll when asked or if we haven't done so at least once
                        b_formula_item_first_poll = true;
                        Server.GetItemProperties(new List<EItem>() { b_recorditem }, true);
                    }
                }
                catch (Exception) { }
                var xml = b_recorditem?.Properties?.Value?.ToString();
                // The bool result is ignored; csv_record is the only thing returned.
                CsvCalculationFile.TryParseXml(xml, out csv_record);
            }
            return csv_record;
        }

        #endregion
    #region Subscription methods
        /// <summary>
        /// Applies one subscription or poll value to the item properties. The value is either the
        /// raw DataValue value or, when an extension property name has been set, that property of
        /// the encodeable body. With compare_timestamps, the previous and new source timestamps go
        /// to InternalSetValue together with the value. Timestamps, quality and a ResultID of 0 are
        /// then applied before the base SetProperties runs.
        /// </summary>
        internal void SetProperties(DataValue dataValue, bool compare_timestamps = false)
        {
            var originalValue = Properties;
            if (compare_timestamps)
            {
                if (!String.IsNullOrEmpty(extensionpropertymodifier))
                {
                    // Set the value to match the extension object property type
                    originalValue.InternalSetValue(GetExtensionProperty(extensionpropertymodifier, dataValue), Properties.SourceTimestamp, dataValue.SourceTimestamp);
                }
                else
                {
                    originalValue.InternalSetValue(dataValue.Value, Properties.SourceTimestamp, dataValue.SourceTimestamp);
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(extensionpropertymodifier))
                {
                    // Set the value to match the extension object property type
                    originalValue.Value = GetExtensionProperty(extensionpropertymodifier, dataValue);
                }
                else
                {
                    originalValue.Value = dataValue.Value;
                }
            }
            originalValue.SourceTimestamp = dataValue.SourceTimestamp;
            originalValue.ServerTimestamp = dataValue.ServerTimestamp;
            originalValue.SetQuality(dataValue.StatusCode);
            // The data type is only updated from good, non-null values, so a bad sample with a
            // null value keeps the last known type.
            if (dataValue.Value != null && StatusCode.IsGood(dataValue.StatusCode))
            {
                var newType = dataValue.Value?.GetType();
                if (originalValue.DataType != newType)
                    originalValue.DataType = newType;
            }
            originalValue.ResultID = 0;
            base.SetProperties(originalValue);
        }

        /// <summary>
        /// Uses reflection over the encodeable body's public properties. For each property it calls
        /// the first accessor whose return type matches the property type, which is the getter, and
        /// unwraps a Variant result. It returns the value whose property name equals the modifier
        /// exactly. For example, with modifier "Level", the getters run in order until the property
        /// named Level is reached. If the value is not an encodeable ExtensionObject or no name
        /// matches, the whole value is returned.
        /// </summary>
        private object GetExtensionProperty(string extensionpropertymodifier, DataValue dataValue)
        {
            if (dataValue.Value is ExtensionObject extensionObject && extensionObject.Encoding == ExtensionObjectEncoding.EncodeableObject && extensionObject.Body is IEncodeable encodeable)
                {
                    var properties = encodeable.GetType().GetProperties();
                    foreach (PropertyInfo info in properties)
                    {
                        var propertyname = info.Name;
                        object obj = null;
                        MethodInfo[] accessors = info.GetAccessors();
                        for (var i =0; i < accessors.Length;i++)
                        {
                            if(accessors[i].ReturnType == info.PropertyType)
                            {
                                obj = accessors[i].Invoke(extensionObject.Body as IEncodeable, null);
                                break;
                            }                               
                        }
                       
                        if(obj is Variant variant)
                        {
                        obj = variant.Value;
                        }

                        if (propertyname == extensionpropertymodifier)
                        {
                            return obj;
                        }
                    }
                }

            return dataValue.Value;
        }

        /// <summary>
        /// Applies the result of a node read. A null node, as passed by Read after a failure, sets
        /// the value to null but still marks the properties as validated. The data type is resolved
        /// through the session's encodeable factory, so Server.Pointer must be a Session.
        /// </summary>
        internal void SetProperties(VariableNode node)
        {
            var originalValue = Properties;

            // node.Value is a Variant; its Value is the underlying CLR object.
            originalValue.Value = node != null ? node.Value.Value : null;
            if (node != null)
            {
                // Writeable is true when the CurrentWrite bit is set in the node's access level
                // mask.
                originalValue.Writeable = (node.AccessLevel & AccessLevels.CurrentWrite) != 0;
                originalValue.DataType = Opc.Ua.TypeInfo.GetSystemType(node.DataType, (Server.Pointer as Session).Factory);
                originalValue.Description = node.Description == null ? "" : node.Description.Text;
            }
            originalValue.Validated = true;
            base.SetProperties(originalValue);
        }
        /// <summary>
        /// Refreshes the names and ids of a child that a later browse finds again. Alias is reset
        /// to the display name, while the node class and directory path stay as they were.
        /// </summary>
        internal void UpdateItemValues(ReferenceDescription child)
        {
            UserFriendlyName = child.DisplayName.Text;
            Alias = UserFriendlyName;
            m_nodeid = child.NodeId.ToString();
            BrowsePath = child.NodeId.Identifier.ToString();
        }
        /// <summary>
        /// Converts a status code to the quality number stored in buffered values. Good with code 0
        /// gives 192, any other good code is returned as is, bad codes are returned as is,
        /// uncertain gives 64, and anything else gives 0.
        /// </summary>
        uint GetQuality(StatusCode statusCode)
        {
            if (StatusCode.IsGood(statusCode))
            {
                if (statusCode.Code == 0)
                    return 192;
                else
                    return statusCode.Code;
            }
            else if (StatusCode.IsBad(statusCode))
            {
                return statusCode.Code;
            }
            else if (StatusCode.IsUncertain(statusCode))
            {
                return 64;
            }
            return 0;
        }

        /// <summary>
        /// Builds an error-level ResourceInfo for this item. A ServiceResultException supplies its
        /// status code and a message from UAServer. Other exceptions supply a ResultID code or
        /// their HRESULT, and a switch fills in the text. Codes marked unhandled are passed to the
        /// base CheckException and returned early, so they are not queued or logged here.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo info = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;

            // On this branch the item's ResultID is left unchanged; only the non-service branch
            // stores the code.
            if (e is ServiceResultException serviceException)
            {
                info.ErrorCode = serviceException.StatusCode;
                info.Description += UAServer.GetStatusCodeMessage((StatusCode)serviceException.StatusCode);
            }
            else
            {
                // The unchecked casts reinterpret a negative int as uint; for example, an HRESULT
                // of -2147467259 becomes 0x80004005 and matches the case of that value.
                if (e is Opc.ResultIDException resultException)
                    info.ErrorCode = unchecked((uint)resultException.Result.Code);
                else
                    info.ErrorCode = unchecked((uint)Marshal.GetHRForException(e));

                // The flag starts true and is cleared by the default case and by the
                // server-specific cases when the server does not match.
                bool handled = true;
                switch (info.ErrorCode)
                {
                    case 0x80020005:
                        info.Description = "Item (" + UserFriendlyName + ") type is a mismatch, please make sure the type is correct.";
                        break;
                    case 0xC0040006:
                        info.Description += string.Format("OPC Expert tried to read/write to the item called \"{0}\", but failed.", UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "Cause: This is likely because the <{0}> user account does not have sufficient read/write permissions on the {1} OPC server on {2}.", Environment.UserName, Server.UserFriendlyName, Server.Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "Suggested action: Ensure the <{0}> user account has read/write permissions on the {1} OPC server.", Environment.UserName, Server.UserFriendlyName);
                        break;
                    case 0xC0040004:
                        info.Description = "Write operation failed for " + UserFriendlyName + ". The server cannot convert the data between the requested data type and the canonical data type";
                        break;
                    case 0x80004005:
                        info.Description = "The operation failed.  ";
                        if (e is Opc.ResultIDException)
                            info.Description += "Message from error: " + Environment.NewLine + e.Message;
                        else
                            info.Description += Environment.StackTrace;
                        break;
                    case 0x80004003:
                        info.Description = "The operation failed. Cause unknown. " + Environment.StackTrace;
                        break;
                    case 0xC0040007:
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
                    case 0x8002000A:
                        info.Description = "The value is out of range.";
                        break;
                    case 0xE8190150:
                        info.Description = "OPC Expert failed to write this item because Experion does not allow users to write to this item.This item is likely a controller output variable, and users should write to a corresponding input variable.";
                        break;
                    // This text applies only when the server ProgID matches, compared
                    // case-insensitively; any other server falls through to the base handler.
                    case 0xE0000001:
                        if (Server.ProgID.ToLower() == "MCS.OPCServer.3".ToLower())
                        {
                            info.Description = "Problem: OPC Expert could not subscribe to items in the Metso Automation maxDNA OPC Server.";
                            info.Description += Environment.NewLine;
                            info.Description += "Cause: The most likely cause for this problem is your copy of maxDNA does";
                            info.Description += "not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.";
                            info.Description += Environment.NewLine;
                            info.Description += "Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.";
                        }
                        else
                            handled = false;
                        break;
                    case 0xC004080C:
                        // The application id is compared with an OPCServer enum value as lowercase
                        // strings.
                        if (Server.AppID.ToString().ToLower() == OPCServer.DeltaV.ToString().ToLower())
                        {
                            info.Description = "Problem: OPC Expert could not subscribe to the item called " + UserFriendlyName + " in " + Server.Description + " (" + Server.ProgID + ").";
                            info.Description += Environment.NewLine;
                            info.Description += "Cause: You are connecting to Emerson DeltaV. This OPC server is not licensed for enough (or any) OPC items.";
                            info.Description += "Note: DeltaV OPC server is installed properly.";
                            info.Description += Environment.NewLine;
                            info.Description += "Suggested action: Check the number of items licensed for the DeltaV OPC server. Note: you do not require a license for OPC Mirror.";
                            info.Description += Environment.NewLine;
                            // The DA server's own error text is appended on a best-effort basis,
                            // and any failure while fetching it is ignored.
                            try
                            {
                                if (e is Opc.ResultIDException idException)
                                {
                                    var daServer = Server.Pointer as Opc.Da.Server;
                                    info.Description += daServer.GetErrorText(daServer.Locale, idException.Result);
                                }
                            }
                            catch (Exception) { }
                        }
                        else
                            handled = false;
                        break;
                    case 0x80340000:
                        info.Description += "The node id \"" + UserFriendlyName + "\" does not exist in the servers address space.";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Probable cause:";
                        info.Description += Environment.NewLine + "\t- Item information is not correctly entered";
                        info.Description += Environment.NewLine + "\t- Item is not valid because the OPC server did not format it properly";
                        info.Description += Environment.NewLine + "\t- Item is no longer available in the OPC server (may have been deleted)";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Suggested actions:";
                        info.Description += Environment.NewLine + "\t- Refresh OPC Expert's view of the UA server";
                        info.Description += Environment.NewLine + "\t- Ensure the item's information was entered correctlly UA server";
                        break;
                    // Both codes share one message. The service name comes from BrowsePath split
                    // on "->": with two segments it is the first, with three or more the second
                    // (for "A->B->C" it is "B"), and otherwise it is the server name.
                    case 0x80070422:
                    case 0x80131500:
                        string serviceName;
                        string[] branches = BrowsePath.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                        if (branches.Length == 2)
                            serviceName = branches[0];
                        else if (branches.Length >= 3)
                            serviceName = branches[1];
                        else
                            serviceName = Server.UserFriendlyName;
                        info.Description += string.Format("OPC Expert could not communicate with {0} on the {1} computer.", UserFriendlyName, Server.Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("This is likely because {0} is disabled on {1}.  Repair procedure:", serviceName, Server.Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- Refer to {0}", Server.Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + "\t- Click the Start button and select \"Run...\"";
                        info.Description += Environment.NewLine + "\t- Type \"DCOMCNFG\" and click the OK button";
                        info.Description += Environment.NewLine + "\t- Refer to the \"Component Services\" window";
                        info.Description += Environment.NewLine + "\t\t- Navigate to";
                        info.Description += Environment.NewLine + "\t\t\t- Console Root";
                        info.Description += Environment.NewLine + "\t\t\t- Services (Local)";
                        info.Description += Environment.NewLine + string.Format("\t\t- In the list of services (right-hand side), find {0}", UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t\t- Right-click {0} and select Properties from the menu", UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t\t- In the \"{0} Properties\" dialog box, refer to the General tab", UserFriendlyName);
                        info.Description += Environment.NewLine + "\t\t\t- Set the \"Service type\" to \"Manual\"";
                        info.Description += Environment.NewLine + "\t\t\t- Click the OK button to accept the changes";
                        break;
                    default:
                        handled = false;
                        break;
                }

                // Unhandled codes return the base description combined with any text added here.
                if (!handled)
                {
                    info.Description += base.CheckException(e, bSendMessage);
                    return info.Description;
                }
                // Stores the handled code on the item as an int so that later checks of ResultID
                // see the failure.
                this.Properties.ResultID = unchecked((int)info.ErrorCode);
            }

            // Handled errors are queued on the resource, logged with a stack trace, and sent as a
            // message only when bSendMessage is set.
            this.ResourceInfo.EnqueueIfUnique(info);
            LogTrace.WriteError("UAItem.cs CheckException method defines this error (" + info.ErrorCode.ToString() + ") as: " + Environment.NewLine + info.Description + " Item: " + UserFriendlyName + " stack: " + Environment.StackTrace);
            if (bSendMessage)
                SendMessage();
            return info.Description;
        }

        /// <summary>
        /// Stores the whole condition object as the value, with timestamps from the condition's
        /// Time and ReceiveTime and quality from its Quality.
        /// </summary>
        internal void SetProperties(ConditionState condition)
        {
            var originalValue = Properties;

            originalValue.Value = condition;
            originalValue.SourceTimestamp = condition.Time.Value;
            originalValue.ServerTimestamp = condition.ReceiveTime.Value;
            originalValue.SetQuality(condition.Quality.Value);
            base.SetProperties(originalValue);
        }

        public override void SetProperties(ItemProperties props)
        {
            base.SetProperties(props);
        }
        #endregion
    #region Poll methods
        /// <summary>
        /// Reads the node only while connected. A failed read is reported through CheckException
        /// and then applied as a null node. When disconnected, the current properties are returned
        /// unchanged.
        /// </summary>
        public override ItemProperties Read()
        {
            if (Server.Connected)
            {
                VariableNode node = null;
                try
                {
                    // Item.NodeId is an ExpandedNodeId and is cast to a NodeId for the session
                    // read.
                    node = (Server.Pointer as Session).ReadNode((NodeId)Item.NodeId) as VariableNode;
                }
                catch (Exception e) { CheckException(e); }

                SetProperties(node);
            }
            return Properties;
        }

        /// <summary>
        /// Removes the item from its subscription. ResultID is first set to an error code, so an
        /// item that returns early for lack of an Item or a subscription keeps that code. An
        /// exception makes the item inactive and skips base.Delete. A successful removal resets
        /// ResultID to 0, disconnects the item and detaches the subscription.
        /// </summary>
        public override void Delete()
        {
            bool hasBeenDeleted = false;
            this.Properties.ResultID = unchecked((int)0x80004005); // Set to Unknown code - reset once we've got the item off the server.
            if (Item == null)
                return;
            if (Subscription == null)
                return;
            try
            {
                hasBeenDeleted = Subscription.RemoveItems(new List<EItem>() { this });
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
                Active = false;
                return;
            }
            if (hasBeenDeleted)
            {
                this.Properties.ResultID = 0; // Set back to good so its not confused with an on-going error which it isn't.
                Active = false;
                State = EItem.ItemState.Disconnected;
                Subscription = null;
            }
            else
                CheckException(new Opc.ResultIDException(new Opc.ResultID(this.Properties.ResultID)), false);

            base.Delete();
        }

        /// <summary>
        /// Handles several notifications for one monitored item. Each value is buffered as an
        /// ItemVQT with a quality from GetQuality. The last value in the group then becomes the
        /// current value through the DataValue overload. The grouping key is not used here.
        /// </summary>
        internal void SetProperties(IGrouping<uint, DataValue> monitemnotication)
        {
            Console.WriteLine("Multiple values update:");
            foreach (var item in monitemnotication)
            {
                Console.WriteLine(item.Value);
                this.BufferedValues.Enqueue(new ItemVQT((object)item.Value, GetQuality(item.StatusCode), item.SourceTimestamp, item.ServerTimestamp));
            }
            this.SetProperties(monitemnotication.Last<DataValue>(), false);
        }

        /// <summary>
        /// Returns only the direct children held in Attributes, not their descendants.
        /// </summary>
        public override List<Resource> GetChildResources()
        {
            List<Resource> resources = new List<Resource>();
            resources.AddRange(Attributes.Values.ToList().Cast<Resource>());
            return resources;
        }

        /// <summary>
        /// Depth-first listing: this item comes first, then each child followed by its own full
        /// enumeration.
        /// </summary>
        public override List<Resource> EnumerateResources()
        {
            List<Resource> resources = new List<Resource>();
            List<Resource> children = new List<Resource>();

            resources.Add(this);
            foreach (Resource resource in Attributes.Values)
            {
                children.Add(resource);
            }
            foreach (Resource child in children)
                resources.AddRange(child.EnumerateResources());

            return resources;
        }

        /// <summary>
        /// Clears the source application id from the base record.
        /// </summary>
        public override CsvFile GetRecord(List<ExcelColumns.Column> standardcolumns = null)
        {
            var csv = base.GetRecord(standardcolumns);
            if (csv.SourceAppID != null)
                csv.SourceAppID = null;
            return csv;
        }

        /// <summary>
        /// Removes every occurrence of the server AppID text from the base CSV line, in any column
        /// where it appears.
        /// </summary>
        public override string GetCSV(List<ExcelColumns.Column> standardcolumns)
        {
            var csv = base.GetCSV(standardcolumns);  
            csv = csv.Replace(Server.AppID.ToString(), "");
            return csv;
        }
    #endregion
    #region Utility methods
        /// <summary>
        /// Lists the node's references through the session and adds or updates children keyed by
        /// node id. Object, Variable and Method nodes are kept, and any other node class is
        /// ignored. Only Variable and Method children set HasItems. Children no longer on the
        /// server stay in Attributes. Browse errors are logged, Browsed is still set, and the
        /// current children are returned.
        /// </summary>
        public override List<Resource> Browse()
        {
            if (!Server.Connected)
                return new List<Resource>();

            Browser browser = new Browser(Server.Pointer as Session);
            ReferenceDescriptionCollection references = new ReferenceDescriptionCollection();
            try
            {
                LogTrace.WriteInfo($"Starting a new browse for: {this.UserFriendlyName}");
                references = browser.Browse((NodeId)Item.NodeId);
                LogTrace.WriteInfo($"Finished the browse for: {this.UserFriendlyName}");
                foreach (ReferenceDescription child in references)
                {
                    EItem uaItem = null;
                    switch (child.NodeClass.ToString())
                    {
                        case "Object":
                            if (!ItemExists(child.NodeId.ToString()))
                            {
                                uaItem = new UAItem(this, child);
                                Attributes.Add(child.NodeId.ToString(), uaItem);
                            }
                            else
                                ((UAItem)Attributes[child.NodeId.ToString()]).UpdateItemValues(child);
                            continue;
                        case "Variable":
                            if (ItemExists(child.NodeId.ToString()))
                            {
                                ((UAItem)Attributes[child.NodeId.ToString()]).UpdateItemValues(child);
                            }
                            else
                            {
                                uaItem = new UAItem(this, child);
                                Attributes.Add(child.NodeId.ToString(), uaItem);
                            }
                            this.HasItems = true;
                            continue;
                        // A Method node's own Method references are skipped.
                        case "Method":
                            // We already have this - don't re-add it
                            if (this.m_nodeclass == "Method")
                                continue;
                            if (!ItemExists(child.NodeId.ToString()))
                            {
                                uaItem = new UAItem(this, child);
                                Attributes.Add(child.NodeId.ToString(), uaItem);
                            }
                            else
                                ((UAItem)Attributes[child.NodeId.ToString()]).UpdateItemValues(child);
                            this.HasItems = true;
                            continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred browsing the branch: " + this.UserFriendlyName + ".  The error was: " + ex.ToString());
            }
            Browsed = true;
            return Attributes.Values.ToList().Cast<Resource>().ToList();
        }

        /// <summary>
        /// Looks up an Attributes key; Browse passes the child's node id string.
        /// </summary>
        protected bool ItemExists(String browsepath)
        {
            return Attributes.ContainsKey(browsepath);
        }

        public void UpdateName(string name)
        {
            this.UserFriendlyName = name;
        }
        #endregion
    #region XML Serialization
        /// <summary>
        /// Returns null, as IXmlSerializable expects when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Reads the attributes of the current "Item" element; the "Type" value is read and
        /// discarded. DataType must name a loadable type, or be the ConditionState fallback.
        /// Writeable is required, because Boolean.Parse throws on a missing value. UpdateRate,
        /// NodeClass and a nested WatchDog are optional. The rebuilt reference then goes through
        /// Initialize; for an ID of "ns=2;s=Tank.Level", BrowsePath becomes "Tank.Level".
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.GetAttribute("Type");
            this.UserFriendlyName = reader.GetAttribute("Name");
            this.Alias = reader.GetAttribute("Alias");
            this.BrowsePath = reader.GetAttribute("ID");
            Properties = new ItemProperties();
            string datatype = reader.GetAttribute("DataType");
            try
            {
                // Type.GetType with a name that is not assembly-qualified only searches the
                // calling assembly and the core library, so the ConditionState name is matched by
                // hand below.
                Properties.DataType = Type.GetType(datatype, true);
            }
            catch (Exception)
            {

                if (datatype.ToLower() == "Opc.Ua.ConditionState".ToLower())
                    Properties.DataType = typeof(Opc.Ua.ConditionState);
            }

            Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            if (!String.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                Properties.UpdateRate = Int32.Parse(reader.GetAttribute("UpdateRate"));
            ReferenceDescription item = new ReferenceDescription();
            // Without this attribute the reference keeps the Unspecified node class, which
            // Initialize turns into Variable.
            if (!String.IsNullOrEmpty(reader.GetAttribute("NodeClass")))
            {
                m_nodeclass = reader.GetAttribute("NodeClass");
                item.NodeClass = (NodeClass)Enum.Parse(typeof(NodeClass), m_nodeclass);
            }
            item.NodeId = new ExpandedNodeId(BrowsePath);
            item.BrowseName = new QualifiedName(UserFriendlyName);
            item.DisplayName = new LocalizedText(this.UserFriendlyName);

            // Deserializes the nested watchdog element, if present, and then advances the reader
            // past it.
            if (reader.ReadToDescendant(typeof(Resources.WatchDog).Name))
            {
                var serializer = new XmlSerializer(typeof(Resources.WatchDog));
                Watchdog = serializer.Deserialize(reader) as Resources.WatchDog;
                reader.Read();
            }
            // The parent is null when the item comes from the parameterless constructor, so the
            // directory path then holds only this item's own entry.
            Initialize(item);
        }

        /// <summary>
        /// Writes the attributes that ReadXml expects. NodeClass is written only for Method nodes,
        /// because any other class is read back as Variable. UpdateRate is omitted when it is -1,
        /// and the watchdog is nested only when Configured is true.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("Name", GetOriginalName);
            writer.WriteAttributeString("ID", m_nodeid);
            writer.WriteAttributeString("DataType", this.Properties.DataType?.ToString());
            writer.WriteAttributeString("Writeable", this.Properties.Writeable.ToString());
            if (m_nodeclass == NodeClass.Method.ToString())
            {
                writer.WriteAttributeString("NodeClass", m_nodeclass);
            }
            if (this.Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", this.Properties.UpdateRate.ToString());
            if (Watchdog.Configured)
            {
                var serializer = new XmlSerializer(Watchdog.GetType());
                serializer.Serialize(writer, Watchdog);
            }
        }

        #endregion

        /// <summary>
        /// When set, the DataValue overload of SetProperties stores only the named property of an
        /// encodeable extension object body instead of the whole value.
        /// </summary>
        private string extensionpropertymodifier;
        internal void SetExtensionObjectPropertyAsValue(string propertyname)
        {
            extensionpropertymodifier = propertyname;
        }
    }
}

/*
 * Wraps one node of an OPC UA server, reached through the legacy Opc.Uaold client stack, as an
 * EItem resource that can be browsed, read, written, deleted from its subscription and saved to or
 * loaded from XML. Browse fills a private dictionary of child items keyed by node id string, and
 * HasHistoricalData, GetChildResources and EnumerateResources all work from that dictionary.
 * Values arriving as DataValue, VariableNode, ConditionState or grouped notifications are copied
 * into the shared ItemProperties object before base.SetProperties is called. Exceptions are turned
 * into a ResourceInfo message with an error code and text. UAItemMimicOLD forwards its Properties
 * to a wrapped UAItemOLD and copies that item's state, quality and base-state changes onto itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Opc;
using Opcv3 = Opc.Ua;
using Opc.Ua.Client;
using System.Xml;
using System.Runtime.InteropServices;
using Resources;
using CommonInterfaces;
using Debugging;
using Resources.Extensions;
using Resources.InterProcess.Excelxml;
using Opc.Ua;
using Opc.Ua.Configuration;
using Resources.InterProcess.Excelxml.ExcelColumns;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Forms;
using Resources.ConsoleEx;
using Resources.ConsoleEx.OPCDataAccess;
using static Resources.Extensions.HistoryLogExtension;
using Opcuaold = Opc.Uaold;

namespace Resources
{
    /// <summary>
    /// Serialized through the IXmlSerializable members below under the element name "Item"; the two
    /// OPC objects are marked NonSerialized, and the node id and node class strings are kept so
    /// that Item can be rebuilt after loading.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class UAItemOLD : EItem, IXmlSerializable
    {
        /// <summary>
        /// Browse description of the node; may be null after XML loading or the parameterless
        /// constructor, in which case Item rebuilds it on first use.
        /// </summary>
        [NonSerialized]
        private Opc.Uaold.ReferenceDescription m_item;

        [NonSerialized]
        private Opc.Uaold.Client.MonitoredItem m_monitoredItem;

        /// <summary>
        /// String form of the node id; it is also the key this item has in its parent's Attributes
        /// and the "ID" written by WriteXml.
        /// </summary>
        private string m_nodeid;
        /// <summary>
        /// Name of an Opcuaold.NodeClass member, parsed back by Item and compared with "Method" in
        /// Browse.
        /// </summary>
        private string m_nodeclass;
        /// <summary>
        /// When set through SetExtensionObjectPropertyAsValue, names the extension object property
        /// whose value replaces the whole DataValue value.
        /// </summary>
        private string extensionpropertymodifier;

        /// <summary>
        /// Looks for the child attribute keyed by this node id plus ".Trigger" and deserializes its
        /// value as WatchDog XML. A missing child, or a value that is null, empty or not a string,
        /// gives a new default WatchDog; for example a child value of "" returns new WatchDog()
        /// without parsing.
        /// </summary>
        public WatchDog RemoteWatchdog
        {
            get
            {
                if (Attributes.ContainsKey(m_nodeid + ".Trigger"))
                {
                    EItem item = Attributes[m_nodeid + ".Trigger"];
                    if (string.IsNullOrEmpty(item.Properties.Value as string))
                    {
                        return new WatchDog();
                    }
                    else
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(WatchDog));

                        using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(item.Properties.Value as string)))
                        {
                            var serializedstuff = serializer.Deserialize(reader) as WatchDog;
                            return serializedstuff;
                        }
                    }
                }
                else
                    return new WatchDog();
            }
            private set
            {
            }
        }

        /// <summary>
        /// Rebuilt lazily from m_nodeid, UserFriendlyName and m_nodeclass when m_item is null;
        /// Enum.Parse needs m_nodeclass to hold a NodeClass member name, which Initialize sets
        /// whenever it receives a non-null item.
        /// </summary>
        public Opcuaold.ReferenceDescription Item
        {
            get
            {
                if (m_item == null)
                {
                    m_item = new Opc.Uaold.ReferenceDescription();
                    m_item.NodeId = new Opc.Uaold.ExpandedNodeId(m_nodeid);
                    m_item.BrowseName = new Opc.Uaold.QualifiedName(UserFriendlyName);
                    m_item.DisplayName = new Opc.Uaold.LocalizedText(UserFriendlyName);
                    m_item.NodeClass = (Opc.Uaold.NodeClass)Enum.Parse(typeof(Opc.Uaold.NodeClass), m_nodeclass);
                }
                return m_item;
            }
        }

        /// <summary>
        /// Virtual so that the mimic subclass can override it; the backing field is not serialized.
        /// </summary>
        internal virtual Opcuaold.Client.MonitoredItem MonitoredItem { get { return m_monitoredItem; } set { m_monitoredItem = value; } }

        /// <summary>
        /// Children found by Browse, keyed by NodeId.ToString(), so browsing the same node again
        /// updates entries instead of duplicating them.
        /// </summary>
        private Dictionary<string, EItem> Attributes = new Dictionary<string, EItem>();

        /// <summary>
        /// Starts as Disabled; nothing in this class changes it.
        /// </summary>
        public Opcuaold.MonitoringMode CurrentMode
        {
            get;
            set;
        } = Opcuaold.MonitoringMode.Disabled;

        internal UAItemOLD()
            : base(null, null)
        {
        }

        /// <summary>
        /// Passes a null second argument to the base constructor and does all node-specific setup
        /// in Initialize, which ReadXml and the mimic class also call.
        /// </summary>
        public UAItemOLD(Resource parent, Opcuaold.ReferenceDescription item)
            : base(parent, null)
        {
            Initialize(item);
        }

        /// <summary>
        /// Builds DirectoryPath by copying the parent's path and appending one entry for this node,
        /// so calling it twice without clearing DirectoryPath adds a second entry. A null item
        /// leaves name, node id and node class unset.
        /// </summary>
        internal void Initialize(Opcuaold.ReferenceDescription item)
        {
            m_item = item;
            if (Parent != null)
                DirectoryPath.AddRange(Parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(this.GetType(), item?.DisplayName?.Text));
            // The null check matters for the mimic subclass, whose Properties returns null while
            // its wrapped item has not been assigned yet during construction.
            if (this.Properties != null)
                this.Properties.UseStatusCode = true;
            if (item != null)
            {
                UserFriendlyName = item.DisplayName?.Text;
                m_nodeid = item.NodeId.ToString();
                // BrowsePath holds only the identifier part of the node id, while m_nodeid holds
                // the full string form.
                BrowsePath = item.NodeId.Identifier?.ToString();
                if (item.NodeClass == 0)                    //nodeclass not specified, this must be part of a historical data result which was treated as a UAItem
                    m_nodeclass = Opcuaold.NodeClass.Variable.ToString();
                else
                    m_nodeclass = item.NodeClass.ToString();
            }
        }

        /// <summary>
        /// Checks if an item has historical data
        /// </summary>
        /// <returns></returns>
        public bool HasHistoricalData()
        {
            LogTrace.WriteWarning("20100812");
            if (Attributes.Count == 0)
                Browse();
            LogTrace.WriteWarning("20100813");
            EItem resource = Attributes.Values.FirstOrDefault(att => (att as UAItemOLD).Item.ReferenceTypeId == Opcuaold.ReferenceTypeIds.HasHistoricalConfiguration);
            LogTrace.WriteWarning("20100814");
            return resource != null;
        }

        /// <summary>
        /// Fills the shared Properties from a data change: value (or the selected extension
        /// property), both timestamps, the raw status code as quality and as a StatusCode for the
        /// newer stack, and ResultID reset to 0.
        /// </summary>
        internal void SetProperties(Opcuaold.DataValue dataValue)
        {
            ItemProperties itemprops = this.Properties;

            // With a modifier set, GetExtensionProperty returns the named field from the extension
            // object, falling back to the whole value when no field matches.
            if (!string.IsNullOrEmpty(extensionpropertymodifier))
            {
                itemprops.Value = GetExtensionProperty(extensionpropertymodifier, dataValue);
            }
            else
                itemprops.Value = dataValue.Value;

            itemprops.SourceTimestamp = dataValue.SourceTimestamp;

            itemprops.ServerTimestamp = dataValue.ServerTimestamp;

            itemprops.Quality = dataValue.StatusCode.Code; //Using StatusCode will generate good, bad and uncertain quality values

            // might be a good time to fix up the Data Type if the object is not null.
            // Extra validation first to make sure that dataValue.Value is not null
            if (dataValue.Value != null &&  //if the Value is null, ToString generates an error
                !String.IsNullOrEmpty(dataValue.Value.ToString())
                && Opc.Uaold.StatusCode.IsGood(dataValue.StatusCode) //only update data type for good values, otherwise might have bad value of "Secured Application Null"
                )
            {
                // DataType follows the runtime type of the latest good, non-empty value, so an
                // Int32 value followed by a Double value changes DataType from Int32 to Double.
                Type type = dataValue.Value?.GetType();
                if (itemprops.DataType != type)
                    itemprops.DataType = type;
            }            

            itemprops.StatusCode = new Opc.Ua.StatusCode(dataValue.StatusCode.Code);
            itemprops.ResultID = 0;

            base.SetProperties(itemprops);
        }

        /// <summary>
        /// Uses reflection over the public properties of the encodeable body: for each property the
        /// accessor whose return type equals the property type is invoked, a Variant result is
        /// unwrapped, and the first property whose name equals the modifier exactly
        /// (case-sensitive) is returned. Values that are not EncodeableObject extension objects, or
        /// that have no matching property, return dataValue.Value unchanged.
        /// </summary>
        private object GetExtensionProperty(string extensionpropertymodifier, Opcuaold.DataValue dataValue)
        {
            Opcuaold.ExtensionObject extobj = dataValue.Value as Opcuaold.ExtensionObject;
            if (extobj != null && extobj.Encoding == Opcuaold.ExtensionObjectEncoding.EncodeableObject)
            {
                Opcuaold.IEncodeable encodeable = extobj.Body as Opcuaold.IEncodeable;
                if (encodeable != null)
                {
                    System.Reflection.PropertyInfo[] properties = encodeable.GetType().GetProperties();
                    foreach (System.Reflection.PropertyInfo prop in properties)
                    {
                        string name = prop.Name;
                        object value = null;
                        System.Reflection.MethodInfo[] accessors = prop.GetAccessors();
                        for (int i = 0; i < accessors.Length; i++)
                        {
                            if (accessors[i].ReturnType == prop.PropertyType)
                            {
                                value = accessors[i].Invoke(extobj.Body as Opcuaold.IEncodeable, null);
                                break;
                            }
                        }
                        if (value is Opcuaold.Variant)
                        {
                            value = ((Opcuaold.Variant)value).Value;
                        }
                        if (name == extensionpropertymodifier)
                        {
                            return value;
                        }
                    }
                }
            }
            return dataValue.Value;
        }

        /// <summary>
        /// Applies the attributes read from a VariableNode: current value, writeability from the
        /// CurrentWrite bit of AccessLevel, system type resolved through the session's encodeable
        /// factory, and description text or an empty string.
        /// </summary>
        internal void SetProperties(Opcuaold.VariableNode node)
        {
            ItemProperties itemprops = this.Properties;

            itemprops.Value = node?.Value.Value;
            itemprops.Writeable = ((node.AccessLevel & Opcuaold.AccessLevels.CurrentWrite) != 0); //Bitwise AND operation
            // Requires Server.Pointer to be an Opcuaold.Client.Session, because its Factory is
            // used to map the node's DataType id to a .NET type.
            itemprops.DataType = Opcuaold.TypeInfo.GetSystemType(node.DataType, (Server.Pointer as Opcuaold.Client.Session).Factory);
            itemprops.Description = node.Description == null ? "" : node.Description.Text;
            itemprops.Validated = true; //Although we are not technically validating the item, we still have to cause a ValidatedEvent so this flag is set by default in this call because this is the only thing that will raise a ValidatedEvent within the SetProperties call

            base.SetProperties(itemprops);
        }


        /// <summary>
        /// Refreshes the names and ids from a new browse result for an already cached child; m_item
        /// itself is not replaced here.
        /// </summary>
        internal void UpdateItemValues(Opcuaold.ReferenceDescription child)
        {
            UserFriendlyName = child.DisplayName.Text;
            Alias = UserFriendlyName;
            m_nodeid = child.NodeId.ToString();
            BrowsePath = child.NodeId.Identifier.ToString();
        }

        //General function to get Quality bits from a StatusCode.  Whenever we get a StatusCode anywhere in the UA Server implementation,
        // we should be calling this function to generate the quality bits from a status code.
        private uint GetQuality(Opcuaold.StatusCode statusCode)
        {
            if (Opc.Uaold.StatusCode.IsGood(statusCode))
            {
                //The status code is good, but Good = 0 and OPCData.Quality = 192.  192 = Good equivalent binary value.
                if (statusCode.Code == 0)
                    return 192;
                else
                    return statusCode.Code;
            }
            else if (Opc.Uaold.StatusCode.IsBad(statusCode))
            {
                //Quality is bad, the status code is passed through unchanged
                return statusCode.Code;
            }
            else if (Opc.Uaold.StatusCode.IsUncertain(statusCode))
            {
                //Uncertain, it is either Special or BadOutOfService
                return 0x40; //uncertain
            }
            else
                return 0;  //unknown
        }

        /// <summary>
        /// Classifies the newer-stack StatusCode in Properties by converting it back to an
        /// Opcuaold.StatusCode; codes that are neither good nor bad are reported as Uncertain.
        /// </summary>
        public override EItem.QualityDescription GetQuality()
        {
            Opcuaold.StatusCode statusCode = new Opcuaold.StatusCode(Properties.StatusCode.Code);
            if (Opc.Uaold.StatusCode.IsGood(statusCode))
                return EItem.QualityDescription.Good;
            else if (Opc.Uaold.StatusCode.IsBad(statusCode))
                return EItem.QualityDescription.Bad;
            else if (Opc.Uaold.StatusCode.IsUncertain(statusCode))
                return EItem.QualityDescription.Uncertain;
            else
                return EItem.QualityDescription.Uncertain;
        }

        /// <summary>
        /// Determine exception type and update item properties appropriately
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            // The message is built against this item's server and computer names and is always
            // sent at Error level.
            ResourceInfo r = new ResourceInfo(this.Server.UserFriendlyName, this.Server.Computer.UserFriendlyName);
            r.Source = this.GetType().Name;
            r.MessageLevel = Resources.ResourceInfo.Level.Error;

            // The error code comes from the service result status, from the ResultID code, or from
            // the exception's HRESULT. Casting the signed code to uint keeps its bits, so
            // -2147467259 becomes 0x80004005 and falls into the E_FAIL case.
            if (e is Opcuaold.ServiceResultException)
            {
                r.ErrorCode = (e as Opcuaold.ServiceResultException).StatusCode;
            }
            else if (e is Opc.ResultIDException)
            {
                r.ErrorCode = (uint)(e as Opc.ResultIDException).Result.Code;
            }
            else
            {
                r.ErrorCode = (uint)Marshal.GetHRForException(e);
            }

            switch (r.ErrorCode)
            {
                //Item Management Errors
                case 0x80020005:	// Type mismatch
                    r.Description = $"Item ({this.UserFriendlyName}) type is a mismatch, please make sure the type is correct.";
                    break;
                case 0xC0040006:	// Bad access rights
                    r.Description = r.Description + string.Format("OPC Expert tried to read/write to the item called \"{0}\", but failed.", UserFriendlyName);
                    r.Description = r.Description + string.Format(Environment.NewLine + "Cause: This is likely because the <{0}> user account does not have sufficient read/write permissions on the {1} OPC server on {2}.", Environment.UserName, Server.UserFriendlyName, Server.Computer.UserFriendlyName);
                    r.Description = r.Description + string.Format(Environment.NewLine + "Suggested action: Ensure the <{0}> user account has read/write permissions on the {1} OPC server.", Environment.UserName, Server.UserFriendlyName);
                    break;
                case 0xC0040004:	// Server cannot convert the data between the requested data type and the canonical data type. 
                    r.Description = $"Write operation failed for {this.UserFriendlyName}. The server cannot convert the data between the requested data type and the canonical data type";
                    break;
                case 0x80004005:	// E_FAIL
                    r.Description = $"The operation failed.  ";
                    if (e is Opc.ResultIDException)
                    {
                        r.Description = r.Description + "Message from error: " + Environment.NewLine + (e as Opc.ResultIDException)?.Message;
                    }
                    else
                    {
                        r.Description = r.Description + Environment.StackTrace.ToString();
                    }
                    break;
                case 0x80004003:
                    r.Description = "The operation failed. Cause unknown. " + Environment.StackTrace.ToString();
                    break;
                case 0xC0040007:	// Unknown item id
                    r.Description = r.Description + $"Problem: OPC Expert is unable to use the item called \"{this.UserFriendlyName}\".";
                    r.Description = r.Description + Environment.NewLine;
                    r.Description = r.Description + Environment.NewLine + "Probable cause:";
                    r.Description = r.Description + Environment.NewLine + "\t- This is not a real item and used only as a hint or note to the user";
                    r.Description = r.Description + Environment.NewLine + "\t- Item is not valid because the OPC server did not format it properly";
                    r.Description = r.Description + Environment.NewLine + "\t- Item is no longer available in the OPC server (may have been deleted)";
                    r.Description = r.Description + Environment.NewLine;
                    r.Description = r.Description + Environment.NewLine + "Suggested actions:";
                    r.Description = r.Description + Environment.NewLine + "\t- Refresh OPC Expert's view of the OPC server";
                    r.Description = r.Description + Environment.NewLine + "\t- If you are connected to the OPC server via OPC tunneling software";
                    r.Description = r.Description + Environment.NewLine + "\t\t- Consider a direct OPC connection without the tunnel";
                    r.Description = r.Description + Environment.NewLine + "\t\t- The OPC tunnel does not support the specific item type of <ITEM-TYPE>";
                    r.Description = r.Description + Environment.NewLine + "\t\t- The OPC tunnel may not support this specific item type";
                    break;

                case 0x8002000A: //Value out of range
                    r.Description = "The value is out of range.";
                    break;

                // This code and the two below it carry server-specific text; the next two only
                // apply when the server matches a particular ProgID or AppID and otherwise jump to
                // the default handling.
                case 0xE8190050:
                    r.Description = "OPC Expert failed to write this item because Experion does not allow users to write to this item." +
                        "This item is likely a controller output variable, and users should write to a corresponding input variable.";
                    break;
                case 0xE0000001:
                    if (this.Server.ProgID.ToLower() == "MCS.OPCServer.3".ToLower())     //make case insensitive
                    {
                        r.Description = string.Format($"Problem: OPC Expert could not subscribe to items in the Metso Automation maxDNA OPC Server.");
                        r.Description = r.Description + string.Format($"{Environment.NewLine}");
                        r.Description = r.Description + string.Format($"Cause: The most likely cause for this problem is your copy of maxDNA does");
                        r.Description = r.Description + string.Format($"not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                        r.Description = r.Description + string.Format($"{Environment.NewLine}");
                        r.Description = r.Description + string.Format($"Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");

                    }
                    else
                    {
                        goto default;
                    }
                    break;
                case 0xC004000C:
                    if (this.Server.AppID.ToString().ToLower() == OPCServer.DeltaV.ToString().ToLower())     //make case insensitive
                    {
                        r.Description = string.Format($"Problem: OPC Expert could not subscribe to the item called " +
                            $"{UserFriendlyName} in " +
                            $"{Server.Description} ({Server.ProgID}).");
                        r.Description = r.Description + string.Format($"{Environment.NewLine}");
                        r.Description = r.Description + string.Format($"Cause: You are connecting to Emerson DeltaV. This OPC server is not licensed " +
                        $"for enough (or any) OPC items.");
                        r.Description = r.Description + string.Format($"Note: DeltaV OPC server is installed properly.");
                        r.Description = r.Description + string.Format($"{Environment.NewLine}");
                        r.Description = r.Description + string.Format($"Suggested action: Check the number of items licensed for the DeltaV OPC server. Note: " +
                            $"you do not require a license for OPC Mirror.");
                        r.Description = r.Description + string.Format($"{Environment.NewLine}");
                        // Getting the error text needs Server.Pointer to be an Opc.Da.Server; any
                        // failure there leaves the description without that text.
                        try
                        {
                            if (e is Opc.ResultIDException)
                            {
                                r.Description = r.Description + (Server.Pointer as Opc.Da.Server).GetErrorText((Server.Pointer as Opc.Da.Server).Locale, (e as Opc.ResultIDException).Result);
                            }
                        }
                        catch (Exception)
                        {
                            //can't get error text, ignore
                        }
                    }
                    else
                    {
                        goto default;
                    }
                    break;
                // Service result exceptions get the status code message looked up through
                // UAServer; any other exception is passed to the base implementation.
                default:
                    if (e is Opcuaold.ServiceResultException)
                    {
                        r.Description = r.Description + UAServer.GetStatusCodeMessage((Opcv3.StatusCode)((e as Opcuaold.ServiceResultException).StatusCode));

                    }
                    else
                        base.CheckException(e, bSendMessage);
                    break;
            }
            // The same code is kept on the item as ResultID, so 0x80004005 is stored as
            // -2147467259; EnqueueIfUnique may drop a message that is already queued.
            Properties.ResultID = (int)r.ErrorCode;
            ResourceInfo.EnqueueIfUnique(r);
            if (bSendMessage)
            {
                this.SendMessage();
            }
            return r.Description;
        }

        internal void SetProperties(Opcuaold.ConditionState condition)
        {
            ItemProperties itemprops = this.Properties;
            itemprops.Value = condition;

            base.SetProperties(itemprops);
        }

        /// <summary>
        /// Passes the properties on to the base implementation
        /// </summary>
        /// <param name="props"></param>
        public override void SetProperties(ItemProperties props)
        {
            base.SetProperties(props);
        }

        /// <summary>
        /// Writes a single value to the resource
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override ItemProperties Write(System.Object value)
        {
            Opcuaold.RequestHeader requestheader = new Opcuaold.RequestHeader();
            Opcuaold.WriteValueCollection nodestowrite = new Opcuaold.WriteValueCollection(1); //Add in order WRITE
            Opcuaold.StatusCodeCollection results = null;
            Opcuaold.DiagnosticInfoCollection diagnosticinfos = null;
            Opcuaold.WriteValue nodetowrite = new Opcuaold.WriteValue();



            Opcuaold.Variant newvalue;
            if (value is ItemContainer)
            {
                newvalue = new Opcuaold.Variant((value as ItemContainer).Value);
            }
            else
            {
                newvalue = new Opcuaold.Variant(value);
            }
            Server.WriteItems(new List<ItemContainer>() { new ItemContainer(this, value, 0, DateTime.Now) });
            return Properties;
        }

        /// <summary>
        /// Reads a single value from the resource
        /// </summary>
        public override ItemProperties Read()
        {

            if (Server.Connected)
            {
                Opcuaold.VariableNode varnode = null;

                try
                {
                    varnode = (Server.Pointer as Opcuaold.Client.Session).ReadNode((Opcuaold.NodeId)Item.NodeId) as Opcuaold.VariableNode;
                }
                catch (Exception e)
                {
                    CheckException(e);
                    return this.Properties;
                }
                if (varnode != null)
                    SetProperties(varnode);
            }
            return this.Properties;
        }

        /// <summary>
        /// ResultID is preset to E_FAIL so that every early return and failed removal leaves a
        /// failure code; only a successful RemoveItems resets it to 0 and marks the item inactive,
        /// disconnected and without a subscription. The base Delete runs after both the success and
        /// the false-result paths, but not after an exception.
        /// </summary>
        public override void Delete()
        {
            bool flag = false;
            Properties.ResultID = -2147467259;     // E_FAIL
            if (Item == null)
                return;
            if (Subscription == null)
                return;
            try
            {
                flag = Subscription.RemoveItems(new List<EItem>() { this });
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
                Active = false;
                return;
            }
            if (flag)
            {
                Properties.ResultID = 0;
                Active = false;
                State = ItemState.Disconnected;
                Subscription = null;
            }
            else
                CheckException(new ResultIDException(new ResultID(Properties.ResultID)), false);
            base.Delete();
        }

        /// <summary>
        /// This function is called when multiple DataValues are returned for the same ServerHandle - 
        /// we need to set the properties and handle the multiple values, then call the standard SetProperties call since we
        /// don't know exactly how the developer handles OPC messages is using a delegate action
        /// </summary>
        /// <param name="monitemnotication"></param>
        internal void SetProperties(IGrouping<uint, Opcuaold.DataValue> monitemnotication)
        {
            Console.WriteLine("Multiple values update:");
            foreach (Opcuaold.DataValue value in monitemnotication)
            {
                Console.WriteLine(value.Value);

                //Add Object to return to subscription event...
                this.BufferedValues.Enqueue(new ItemVQT(value.Value, GetQuality(value.StatusCode), value.SourceTimestamp, value.ServerTimestamp));
            }

            //Finally, set the properties - this sets it to the last value
            SetProperties(monitemnotication.Last());
        }

        /// <summary>
        /// Returns only the cached children; it does not browse, so it is empty until Browse or
        /// HasHistoricalData has filled Attributes.
        /// </summary>
        public override List<Resource> GetChildResources()
        {
            List<Resource> newlist = new List<Resource>();
            newlist.AddRange(Attributes.Values.ToList().Cast<Resource>());
            return newlist;
        }

        /// <summary>
        /// Lists this item first, then each cached child followed by its own descendants, recursing
        /// depth first.
        /// </summary>
        public override List<Resource> EnumerateResources()
        {
            List<Resource> result = new List<Resource>();

            List<Resource> newlist = new List<Resource>();
            result.Add(this);
            foreach (Resource child in this.Attributes.Values)
            {
                newlist.Add(child);
            }
            foreach (Resource child in newlist)
                result.AddRange(child.EnumerateResources());
            return result;
        }
        public override CsvFile GetRecord(List<ExcelColumns.Column> standardcolumns = null)
        {
            // The source AppID is removed from the record because a data type cannot be obtained
            // from UA this way.
            CsvFile result = base.GetRecord(standardcolumns);
            if (result.SourceAppID != null)   //Can't get datatype from UA
                result.SourceAppID = null;

            return result;
        }

        /// <summary>
        /// Removes every occurrence of the server's AppID text from the CSV line produced by the
        /// base class.
        /// </summary>
        public override string GetCSV(List<ExcelColumns.Column> standardcolumns)
        {
            string csvresult = base.GetCSV(standardcolumns);
            csvresult = csvresult.Replace(Server.AppID.ToString(), "");

            return csvresult;
        }


        /// <summary>
        /// Connects first if needed, then browses this node's references. Object, Variable and
        /// Method children are added to Attributes or, if already cached under the same node id,
        /// updated in place. Variable and Method children set HasItems; Object children do not.
        /// Method children are skipped when this node is itself a Method. Browse errors are only
        /// logged, and the cached children are returned in either case.
        /// </summary>
        public override List<Resource> Browse()
        {
            if (!Server.Connected)
                Server.Connect();

            Opcuaold.Client.Browser opcbrowser = new Opcuaold.Client.Browser(Server.Pointer as Opcuaold.Client.Session);
            Opcuaold.ReferenceDescriptionCollection results = new Opcuaold.ReferenceDescriptionCollection();

            try
            {
                LogTrace.WriteInfo("Starting a new browse for: " + this.UserFriendlyName);
                results = opcbrowser.Browse((Opcuaold.NodeId)Item.NodeId);
                LogTrace.WriteInfo("Finished the browse for: " + this.UserFriendlyName);
                foreach (var child in results)
                {
                    EItem newitem = null;
                    switch (child.NodeClass.ToString())
                    {
                        case "Object":
                            if (!ItemExists(child.NodeId.ToString()))
                            {
                                newitem = new UAItemOLD(this, child);
                                Attributes.Add(child.NodeId.ToString(), newitem);
                            }
                            else
                            {
                                UAItemOLD existingitem = Attributes[child.NodeId.ToString()] as UAItemOLD;
                                existingitem.UpdateItemValues(child);
                            }

                            continue;
                        case "Variable":
                            if (!ItemExists(child.NodeId.ToString()))
                            {
                                newitem = new UAItemOLD(this, child);
                                Attributes.Add(child.NodeId.ToString(), newitem);
                            }
                            else
                            {
                                UAItemOLD existingitem = Attributes[child.NodeId.ToString()] as UAItemOLD;
                                existingitem.UpdateItemValues(child);
                            }

                            HasItems = true;
                            continue;
                        case "Method":
                            if (m_nodeclass != "Method")
                            {
                                if (!ItemExists(child.NodeId.ToString()))
                                {
                                    newitem = new UAItemOLD(this, child);
                                    Attributes.Add(child.NodeId.ToString(), newitem);
                                }
                                else
                                {
                                    UAItemOLD existingitem = Attributes[child.NodeId.ToString()] as UAItemOLD;
                                    existingitem.UpdateItemValues(child);
                                }

                                HasItems = true;
                                continue;
                            }
                            continue;
                        default:
                            continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred browsing the branch: " + this.UserFriendlyName + ".  The error was: " + ex.ToString());
            }
            return Attributes.Values.ToList().Cast<Resource>().ToList();
        }

        /// <summary>
        /// Despite the parameter name, the key checked is the node id string used by Browse.
        /// </summary>
        protected bool ItemExists(string browsepath)
        {
            return Attributes.ContainsKey(browsepath);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Restores names, BrowsePath, data type, writeability and update rate from attributes,
        /// then an optional WatchDog child element. Boolean.Parse throws if the Writeable attribute
        /// is missing, and an unknown DataType name gives a null type. The rebuilt reference has no
        /// NodeClass assigned, so Initialize records it as a Variable and, with no parent,
        /// DirectoryPath holds only this node.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.GetAttribute("Type");
            UserFriendlyName = reader.GetAttribute("Name");
            Alias = reader.GetAttribute("Alias");
            BrowsePath = reader.GetAttribute("ID");

            Properties = new ItemProperties();
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            if (!String.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));

            Opcuaold.ReferenceDescription item = new Opcuaold.ReferenceDescription();
            item.NodeId = new Opcuaold.ExpandedNodeId(BrowsePath);
            item.BrowseName = new Opcuaold.QualifiedName(UserFriendlyName);
            item.DisplayName = new Opcuaold.LocalizedText(UserFriendlyName);

            if (reader.ReadToDescendant(typeof(WatchDog).Name))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WatchDog));
                Watchdog = serializer.Deserialize(reader) as WatchDog;
                // Moves the reader past the WatchDog element once it has been deserialized.
                reader.Read();
            }

            Initialize(item);
        }

        /// <summary>
        /// Writes the attributes that ReadXml reads back; the full node id goes out as "ID", which
        /// ReadXml turns back into the node id. UpdateRate is skipped when it is -1, and the
        /// WatchDog element is only written when it is configured.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("Name", GetOriginalName);
            writer.WriteAttributeString("ID", m_nodeid);
            writer.WriteAttributeString("DataType", Properties.DataType?.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            if (Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());

            if (Watchdog.Configured)
            {
                XmlSerializer serializer = new XmlSerializer(Watchdog.GetType());
                serializer.Serialize(writer, Watchdog);
            }
        }

        /// <summary>
        /// Pass in the name of a property in the extension object to return that value from ExtObjProp
        /// </summary>
        /// <param name="propertyname"></param>
        internal void SetExtensionObjectPropertyAsValue(string propertyname)
        {
            extensionpropertymodifier = propertyname;
        }
    }

    /// <summary>
    /// Stands in for another UAItemOLD: Properties and EnableOnAdd read from the wrapped item, and
    /// the wrapped item's change events are mirrored onto this one. The class lists
    /// IXmlSerializable again, so its own ReadXml is the one called through the interface.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class UAItemMimicOLD : UAItemOLD, IXmlSerializable
    {
        /// <summary>
        /// The wrapped item; its Tag points back to this mimic once either the wrapping constructor
        /// or ReadXml has run.
        /// </summary>
        UAItemOLD expertitem;

        /// <summary>
        /// Reading needs the wrapped item to be set; setting updates both this item and the wrapped
        /// item.
        /// </summary>
        public override bool EnableOnAdd
        {
            get
            {
                return expertitem.EnableOnAdd;
            }
            set
            {
                base.EnableOnAdd = value;
                expertitem.EnableOnAdd = value;
            }
        }

        internal override Opcuaold.Client.MonitoredItem MonitoredItem { get { return base.MonitoredItem; } set { base.MonitoredItem = value; } }

        public UAItemOLD ExpertItem
        {
            get
            {
                return expertitem;
            }
            internal set
            {
                expertitem = value;
            }
        }

        //To ensure backwards compatibility - need to return the properties of the expert item, not the Mimic item - can't modify Mimic item
        public override ItemProperties Properties { get => expertitem?.Properties; internal set => expertitem.Properties = value; }

        public UAItemMimicOLD(Resource parent, Opcuaold.ReferenceDescription item)
            : base(parent, item)
        {
        }

        internal UAItemMimicOLD()
        {
        }

        /// <summary>
        /// The base constructor runs Initialize with a null item, which adds a nameless path entry;
        /// DirectoryPath is cleared afterwards so the second Initialize, using the wrapped item's
        /// reference, builds the path again with that item's name. Server must be reachable through
        /// the parent at this point for the path separator.
        /// </summary>
        public UAItemMimicOLD(Resource parent, UAItemOLD UAItemOLD)
            : base(parent, null)
        {
            expertitem = UAItemOLD;
            expertitem.Tag = this;

            expertitem.PropertyChanged += Expertitem_PropertyChanged;   //Used to monitor the underlying Expert Item and raise property changed events for Mimic (Used in the UIInterface)
            BrowsePathAlias = UAServerMimic.TrimID(UAItemOLD, Server.DirectoryPathSeparator);
            DirectoryPath.Clear();
            Initialize(UAItemOLD.Item);
        }

        /// <summary>
        /// Changes only this mimic's display name; the wrapped item keeps its own.
        /// </summary>
        public void UpdateName(string name)
        {
            UserFriendlyName = name;
        }

        /// <summary>
        /// Used to monitor the underlying item and raise the same events in the mimic object that exist in the source item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Expertitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EItem sourceitem = sender as EItem;
            switch (e.PropertyName)
            {
                case "ItemState":
                    State = sourceitem.State;
                    break;
                case "Quality":
                    SetProperties(sourceitem.Properties);
                    break;
                case "BaseState":
                    BState = sourceitem.BState;
                    break;
            }

        }

        /// <summary>
        /// Rewrites the CSV line so the ProgID is prefixed with the wrapped server's URL and
        /// "-&gt;", and this item's identifier is replaced by the wrapped item's.
        /// </summary>
        public override string GetCSV(List<ExcelColumns.Column> standardcolumns)
        {
            string csvresult = base.GetCSV(standardcolumns);
            csvresult = csvresult.Replace(Server.ProgID, expertitem.Server.Url + "->" + Server.ProgID);
            csvresult = csvresult.Replace(this.GetItemIdentifier(), expertitem.GetItemIdentifier());

            return csvresult;
        }



        /// <summary>
        /// Changes only the fields the base record filled in: the source ProgID gets the same URL
        /// prefix as in GetCSV, AppID becomes "N/A", and the item id becomes the wrapped item's
        /// identifier.
        /// </summary>
        public override CsvFile GetRecord(List<ExcelColumns.Column> standardcolumns = null)
        {
            CsvFile result = base.GetRecord(standardcolumns);
            if (result.SourceProgID != null)
                result.SourceProgID = expertitem.Server.Url + "->" + Server.ProgID;
            if (result.SourceAppID != null)
                result.SourceAppID = "N/A";
            if (result.SourceItemID != null)
                result.SourceItemID = expertitem.GetItemIdentifier();

            return result;
        }


        /// <summary>
        /// Builds a new parentless UAItemOLD from the saved names and id and wraps it before
        /// setting Properties, because the Properties setter writes into the wrapped item. Its
        /// WatchDog handling matches the base ReadXml, and it ends by hooking the wrapped item's
        /// events and initializing from its reference.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.GetAttribute("Type");
            UserFriendlyName = reader.GetAttribute("Name");
            Alias = reader.GetAttribute("Alias");
            BrowsePath = reader.GetAttribute("ID");

            Opcuaold.ReferenceDescription item = new Opcuaold.ReferenceDescription();
            item.NodeId = new Opcuaold.ExpandedNodeId(BrowsePath);
            item.BrowseName = new Opcuaold.QualifiedName(UserFriendlyName);
            item.DisplayName = new Opcuaold.LocalizedText(UserFriendlyName);

            UAItemOLD UAItem = new UAItemOLD(null, item);

            expertitem = UAItem;

            //Redundant with UAItem implementation - simplify later
            Properties = new ItemProperties();
            // This reads attributes before ReadToDescendant can move the reader onto the
            // WatchDog element, so DataType, Writeable and UpdateRate come from the item element.
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            // Boolean.Parse throws if the Writeable attribute is absent, as in the base ReadXml.
            Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            if (!String.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));

            if (reader.ReadToDescendant(typeof(WatchDog).Name))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WatchDog));
                Watchdog = serializer.Deserialize(reader) as WatchDog;
                reader.Read();
            }

            expertitem.Tag = this;

            expertitem.PropertyChanged += Expertitem_PropertyChanged;   //Used to monitor the underlying Expert Item and raise property changed events for Mimic (Used in the UIInterface)

            // Initialize appends to DirectoryPath, which the base parameterless constructor never
            // filled, so the path ends up with only this node's entry.
            Initialize(expertitem.Item);
        }


    }
}

/*
 * Wraps a bridge or calculation item (an EVirtualItem) as a plug-in device item that exposes its
 * state as a tree of child attributes and callable methods. The constructor that takes the engine
 * and the item builds all children once. It then copies the item's current value, subscribes to
 * the item's PropertyChanged event and, for CSV destinations, marks itself as a folder. Later
 * changes come in two ways: the event handler pushes new status, state, enabled and pause values
 * into the matching attributes, and SetValue or AddValueToQueue store incoming values in
 * Properties and mirror them into the BridgeValue attribute. Most updates end by refreshing the
 * ItemInformation attribute, which holds the item's information as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Expert_Server_Configuration;
using PlugIn;
using Resources;
using Resources.Extensions;
using ItemProperties = PlugIn.ItemProperties;
using ItemContainer = PlugIn.ItemContainer;

namespace Bridge
{
    /// <summary>
    /// Device item built either from plain name, ID and properties, or from a virtual item. Only
    /// the second form gets children, event wiring and a non-null Item.
    /// </summary>
    internal class BridgeItem : IDeviceItem
    {
        #region ---- Implamentation of the IDeviceItem ----

        public bool Enabled { get; set; }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Stays null when the name-and-properties constructor is used. GetAttributeItem relies on
        /// this to return null, so that instance never resolves attributes.
        /// </summary>
        public Resources.EItem Item { get { return m_item; } }

        /// <summary>
        /// Created eagerly so both constructors can assign its members directly instead of
        /// replacing the object.
        /// </summary>
        public ItemProperties Properties { get; set; } = new ItemProperties();

        /// <summary>
        /// Reference count kept by IncreaseRef and DecreaseRef; DecreaseRef never takes it below
        /// zero.
        /// </summary>
        public int Refs { get; set; } = 0;

        /// <summary>
        /// Defaults to Variable; the virtual-item constructor switches it to Folder when the
        /// destination is a CSVItem.
        /// </summary>
        public ChildType Type { get; set; } = ChildType.Variable;

        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// Top-level children keyed by their ItemID. Source and destination detail attributes are
        /// nested inside their parent attribute's own Children, not here. Dictionary.Add throws on
        /// a duplicate key, so every child ID built below must be unique within one item.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        #endregion ---- Implamentation of the IDeviceItem ----

        #region ---- Memberdata ----

        private Resources.EItem m_item = null;

        #endregion ---- Memberdata ----

        #region ---- Constructors & Destructors ----

        /// <summary>
        /// Copies only data type, value, status code and writeable flag into this item's own
        /// Properties. No attributes, methods or event subscription are created, and m_item stays
        /// null.
        /// </summary>
        public BridgeItem(string name, string itemid, ItemProperties properties)
        {
            Name = name;
            ItemID = itemid;
            Properties.DataType = properties.DataType;
            Properties.Value = properties.Value;
            Properties.StatusCode = properties.StatusCode;
            Properties.Writeable = properties.Writeable;
        }

        /// <summary>
        /// Order matters here. m_item and ItemID must be set before CreateAttributes, because
        /// GetAttributeItem builds keys from m_item and the Trigger attribute uses ItemID. The
        /// attributes must exist before SetValue, because SetValue looks up the BridgeValue
        /// attribute and calls it without a null check. The item is assumed to be an EVirtualItem,
        /// since the code casts it and dereferences the result.
        /// </summary>
        public BridgeItem(DataTransferEngine virtualserver, Resources.EItem item)
        {
            m_item = item;
            Name = item.UserFriendlyName;
            ItemID = item.GetItemIdentifier();
            Properties.DataType = item.Properties.DataType;
            // Copies only the numeric Code of the source status into the plug-in status field.
            Properties.StatusCode = item.Properties.StatusCode.Code;
            Properties.Writeable = item.Properties.Writeable;
            
            CreateAttributes(item);
            CreateMethods(virtualserver, item);
            // A non-null value goes through SetValue, which also fills the BridgeValue attribute
            // and refreshes ItemInformation. A null value just clears Properties.Value, so
            // BridgeValue keeps the null set in CreateAttributes.
            if (item.Properties.Value != null)
                SetValue(item.Properties);
            else
                Properties.Value = null;
            // From here on Item_PropertyChanged keeps the attributes in step with the virtual
            // item. No unsubscription is shown in this class.
            item.PropertyChanged += Item_PropertyChanged;
            // A bridge whose destination is a CSVItem is presented as a folder rather than a
            // variable.
            if ((item as EVirtualItem).DestinationItem is CSVItem) Type = ChildType.Folder;
        }

        /// <summary>
        /// Maps the virtual item's property names to attribute updates. Each handled case ends with
        /// UpdateItemInformation, and any other property name is ignored. The sender is cast to
        /// EVirtualItem and dereferenced, so it is expected to be the item subscribed in the
        /// constructor.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BridgeStatus":
                    // Update the bridgestatus attribute
                    var bsa = GetAttributeItem(BridgeAttribute.AttributeItems.BridgeStatus);
                    //As Enum values (eBridgeStatus: GoodGood, GoodBad, BadGood, BadBad: input side, then output side)
                    var bspbsa = new ItemProperties();
                    // Stored as the enum's ToString text, with a good status (0), result 0 and the
                    // current UTC time. This matches the string data type given to the
                    // BridgeStatus attribute at creation.
                    bspbsa.Value = (sender as EVirtualItem).BridgeStatus.ToString();
                    bspbsa.StatusCode = 0;
                    bspbsa.ResultID = 0;
                    bspbsa.SourceTimestamp = DateTime.UtcNow;

                    // The null-conditional call skips the update when the attribute cannot be
                    // resolved, for example when m_item is null.
                    bsa?.SetValue(bspbsa);

                    // Update the Updaterate attribute
                    if ((sender as EVirtualItem).BridgeStatus == EVirtualItem.eBridgeStatus.GoodGood ||
                        (sender as EVirtualItem).BridgeStatus == EVirtualItem.eBridgeStatus.GoodBad)
                    {
                        // UpdateRate is refreshed only for GoodGood and GoodBad, where the first
                        // half (input side, per the comment above) is Good. For example, BadGood
                        // leaves the attribute at its last value.
                        var uraubsa = GetAttributeItem(BridgeAttribute.AttributeItems.UpdateRate);
                        var urppbsa = new ItemProperties();
                        urppbsa.Value = (sender as EVirtualItem).Properties.UpdateRate;
                        urppbsa.StatusCode = 0;
                        urppbsa.ResultID = 0;
                        urppbsa.SourceTimestamp = DateTime.UtcNow;
                        uraubsa?.SetValue(urppbsa);
                    }

                    UpdateItemInformation();
                    break;
                case "BridgeState":
                    // Update the bridgestate attribute
                    var baasa = GetAttributeItem(BridgeAttribute.AttributeItems.BridgeState);
                    var bppaasa = new ItemProperties();
                    // Uses ToStringCached, whereas BridgeStatus above and the initial BridgeState
                    // value in CreateAttributes use ToString.
                    bppaasa.Value = (sender as EVirtualItem).BridgeState.ToStringCached();
                    bppaasa.StatusCode = 0;
                    bppaasa.ResultID = 0;
                    bppaasa.SourceTimestamp = DateTime.UtcNow;
                    baasa?.SetValue(bppaasa);
                    UpdateItemInformation();
                    break;
                case "Enabled":
                    var eattrib = GetAttributeItem(BridgeAttribute.AttributeItems.Enabled);
                    // Reads Enabled from m_item rather than from the sender and passes the bool
                    // itself, not an ItemProperties, to the attribute.
                    eattrib?.SetValue(m_item.Enabled);
                    UpdateItemInformation();
                    break;
                case "Pause":
                    var pattrib = GetAttributeItem(BridgeAttribute.AttributeItems.Paused);
                    // Listens for the property name "Pause" but reads the Paused property of the
                    // wrapped item.
                    pattrib?.SetValue((m_item as EVirtualItem).Paused);
                    UpdateItemInformation();
                    break;
                default:
                    break;
            }
        }

        #endregion ---- Constructors & Destructors ----

        #region ---- Exposed Methods ----

        /// <summary>
        /// Creates the attributes.
        /// </summary>
        /// <param name="item">The item.</param>
        private void CreateAttributes(EItem item)
        {
            // Every attribute id below has the form "<item id>.<enum text from ToStringCached>".
            // GetAttributeItem rebuilds exactly that key, so the id format and that lookup must
            // change together. Only the first input item is described as the source, and a null is
            // handled by the source helper.
            var ivi = item as EVirtualItem;
            //source and output item attributes
            CreateSourceItemAttributes(ivi, ivi.InputItems.FirstOrDefault() as EItem);
            CreateDestinationItemAttributes(ivi, ivi.DestinationItem);

            // The item property bridgestatus
            var ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = ivi.BridgeStatus.ToString();
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "Holds the current bridgestatus of the bridged item";
            var attritem = new BridgeAttribute("BridgeStatus", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.BridgeStatus.ToStringCached(), BridgeAttribute.AttributeItems.BridgeStatus, ip);
            // Each attribute is created with an initial ItemProperties and added at once. The
            // event handler and SetValue later overwrite the values through GetAttributeItem.
            Children.Add(attritem.ItemID, attritem);

            // The item property bridgestate
            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = ivi.BridgeState.ToString();
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "Holds the current bridgestate of the bridged item";
            attritem = new BridgeAttribute("BridgeState", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.BridgeState.ToStringCached(), BridgeAttribute.AttributeItems.BridgeState, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property UpdateRate
            ip = new ItemProperties();
            ip.DataType = typeof(int);
            ip.Value = ivi.Properties.UpdateRate;
            ip.StatusCode = 0;
            // One of three attributes here marked writeable, along with BridgeValue and
            // SynchronizeValues. All the others are read-only status.
            ip.Writeable = true;
            ip.Description = "Holds the update rate of the source item, which is consequently the write rate to the destination";
            attritem = new BridgeAttribute("UpdateRate", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.UpdateRate.ToStringCached(), BridgeAttribute.AttributeItems.UpdateRate, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property BridgeValue which will hold the value that is bridged
            ip = new ItemProperties();
            // Takes the bridge's own data type and starts with no value. SetValue fills it
            // whenever a value arrives.
            ip.DataType = ivi.Properties.DataType;
            ip.Value = null;
            ip.StatusCode = 0;
            ip.Writeable = true;
            ip.Description = "Holds the current value of the bridge item";
            attritem = new BridgeAttribute("BridgeValue", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.BridgeValue.ToStringCached(), BridgeAttribute.AttributeItems.BridgeValue, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property MarkForDeletion
            ip = new ItemProperties();
            ip.DataType = typeof(bool);
            ip.Value = false;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "True if the item is inactive and marked for deletion, a client can use this to determine if the item is shown or not. The item will be removed from the UA server/plugin setup upon the next restart";
            attritem = new BridgeAttribute("MarkForDeletion", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.MarkForDeletion.ToStringCached(), BridgeAttribute.AttributeItems.MarkForDeletion, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property Enabled
            ip = new ItemProperties();
            ip.DataType = typeof(bool);
            // Initial value only; the "Enabled" branch of Item_PropertyChanged keeps it current.
            ip.Value = item.Enabled;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "True if the item is enabled and currently bridging";
            attritem = new BridgeAttribute("Enabled", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.Enabled.ToStringCached(), BridgeAttribute.AttributeItems.Enabled, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property Expression
            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = (item as EVirtualItem).OriginalExpression;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "The expression of the item.  holds the formula of a calculated item";
            attritem = new BridgeAttribute("Expression", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.Expression.ToStringCached(), BridgeAttribute.AttributeItems.Expression, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property ItemType
            ip = new ItemProperties();
            ip.DataType = typeof(string);
            // The type is derived from IsBridge: true gives "Bridge", false gives "Calculation".
            ip.Value = (item as EVirtualItem).IsBridge ? "Bridge" : "Calculation";
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "The type of the item.  Bridge or Calculation";
            attritem = new BridgeAttribute("Item Type", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.ItemType.ToStringCached(), BridgeAttribute.AttributeItems.ItemType, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property Paused
            ip = new ItemProperties();
            ip.DataType = typeof(bool);
            ip.Value = (item as EVirtualItem).Paused;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "True if the item is paused (recieving input item updates but not currrently writing to destination)";
            attritem = new BridgeAttribute("Paused", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.Paused.ToStringCached(), BridgeAttribute.AttributeItems.Paused, ip);
            Children.Add(attritem.ItemID, attritem);

            // The item property Trigger
            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = string.Empty;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "The trigger in xml format if present";
            // The key is built from ItemID plus the literal ".Trigger". SetTrigger looks up that
            // same literal key, so the two must stay in step.
            attritem = new BridgeAttribute("Trigger", ItemID + ".Trigger", BridgeAttribute.AttributeItems.Trigger, ip);
            // The empty initial value is replaced immediately by the watchdog serialized to XML,
            // before the attribute is added.
            var xml = item.Watchdog.Serialize();
            attritem.SetValue(xml);
            Children.Add(attritem.ItemID, attritem);

            ip = new ItemProperties();
            ip.DataType = typeof(int);
            // Starts at -1 and is not updated anywhere in this class.
            ip.Value = -1;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "The current queue size of the buffer";
            attritem = new BridgeAttribute("BufferQueueSize", ItemID + "." + BridgeAttribute.AttributeItems.BufferQueueSize.ToStringCached(), BridgeAttribute.AttributeItems.BufferQueueSize, ip);
            Children.Add(attritem.ItemID, attritem);

            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = "";
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "The information in xml of the item.";
            attritem = new BridgeAttribute("ItemInformation", ItemID + "." + BridgeAttribute.AttributeItems.ItemInformation.ToStringCached(), BridgeAttribute.AttributeItems.ItemInformation, ip);
            Children.Add(attritem.ItemID, attritem);
            // Must come after the ItemInformation attribute is added, otherwise the lookup inside
            // finds no key. The forced variant is used so the attribute gets content even when
            // updates are disabled or PopulateItemInformation reports failure.
            ForceUpdateItemInformation();

            ip = new ItemProperties();
            ip.DataType = typeof(bool);
            ip.Value = false;
            ip.StatusCode = 0;
            ip.Writeable = true;
            ip.Description = "Used to force a read (Poll) and then a write on the item";
            attritem = new BridgeAttribute("SynchronizeValues", item.GetItemIdentifier() + "." + BridgeAttribute.AttributeItems.SynchronizeValues.ToStringCached(), BridgeAttribute.AttributeItems.SynchronizeValues, ip);
            Children.Add(attritem.ItemID, attritem);

            
        }

        /// <summary>
        /// Creates the methods.
        /// </summary>
        /// <param name="server">The server</param>
        /// <param name="item">The item</param>
        private void CreateMethods(DataTransferEngine server, EItem item)
        {
            var ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = "";
            ip.StatusCode = 0u;
            ip.Writeable = false;
            ip.Description = "Forces a read of the source item and a write to the destination item";
            // Synchronize gets the engine, the wrapped item and this wrapper so it can act on both
            // ends. The trigger methods below get only the item.
            IDeviceMethod method = new BMSynchronize("Synchronize", item.GetItemIdentifier() + ".Synchronize", server, item, this, ip);
            // The method is cast to IDeviceChild both to read its ItemID and to store it in the
            // same Children dictionary as the attributes.
            Children.Add(((IDeviceChild)method).ItemID, (IDeviceChild)method);

            // Adds a trigger to the item
            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = false;
            ip.StatusCode = 0u;
            ip.Writeable = false;
            ip.Description = "Adds a trigger to the specified archive item";
            method = new BMAddTrigger("AddTrigger", item.GetItemIdentifier() + ".AddTrigger", item, ip);
            Children.Add(((IDeviceChild)method).ItemID, (IDeviceChild)method);

            // Removes a trigger
            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = false;
            ip.StatusCode = 0u;
            ip.Writeable = false;
            ip.Description = "Removes a trigger to the specified archive item";
            method = new BMRemoveTrigger("RemoveTrigger",item.GetItemIdentifier() + ".RemoveTrigger", item, ip);
            Children.Add(((IDeviceChild)method).ItemID, (IDeviceChild)method);
        }

        /// <summary>
        /// Creates the source item attributes.
        /// </summary>
        /// <param name="virtitem">The bridge item.</param>
        /// <param name="sourceitem">The source item.</param>
        private void CreateSourceItemAttributes(EVirtualItem virtitem, EItem sourceitem)
        {
            // With no source item, the ids use just the bridge id, and the descriptive values come
            // from the bridge's own server and name. With a source item, the source item's id is
            // inserted into the prefix and five detail children are added instead of three.
            // Example: bridge "B1" with source "S1" gives parent id "B1.S1." followed by the
            // SourceItem enum text.
            string id = virtitem.GetItemIdentifier();
            //if no source item is available we create the attributes anyway so that the item saves the properties
            //for when the connection or source becomes available
            if (sourceitem == null)
            {
                BridgeAttribute ip1 = null;
                ItemProperties ip = new ItemProperties();
                ip.DataType = null;
                ip.StatusCode = 0;
                ip.SourceTimestamp = DateTime.Now;
                ip.Value = null;
                ip.Writeable = false;
                ip.Description = "Holds the Source value of the source or input item for this bridge item";
                // Only the parent "Source Item" attribute receives the virtual item as an extra
                // argument. The detail attributes are plain and nested under it.
                ip1 = new BridgeAttribute("Source Item", id + "." + BridgeAttribute.AttributeItems.SourceItem.ToStringCached(), BridgeAttribute.AttributeItems.SourceItem, ip, virtitem);
                Children.Add(ip1.ItemID, ip1);

                BridgeAttribute ip2 = null;
                ip = new ItemProperties();
                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = virtitem.Server.Computer.BrowsePath;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the computer of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Computer", id + "." + BridgeAttribute.AttributeItems.SourceComputer.ToStringCached(), BridgeAttribute.AttributeItems.SourceComputer, ip);
                // Added to the parent attribute's Children, so Browse on this item does not list
                // it directly.
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = virtitem.Server.GetOriginalName;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the Server of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Server", id + "." + BridgeAttribute.AttributeItems.SourceServer.ToStringCached(), BridgeAttribute.AttributeItems.SourceServer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = virtitem.GetOriginalName;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the name of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Name", id + "." + BridgeAttribute.AttributeItems.SourceName.ToStringCached(), BridgeAttribute.AttributeItems.SourceName, ip);
                ip1.Children.Add(ip2.ItemID, ip2);
            }
            else
            {
                // Because this prefix contains the source id, GetAttributeItem, which builds keys
                // from the bridge id alone, does not produce these keys.
                id = id + "." + sourceitem.GetItemIdentifier();
                BridgeAttribute ip1 = null;
                ItemProperties ip = new ItemProperties();
                ip.DataType = sourceitem.Properties.DataType;
                ip.Value = sourceitem.Properties.Value;
                ip.StatusCode = sourceitem.Properties.StatusCode.Code;
                ip.SourceTimestamp = sourceitem.Properties.SourceTimestamp;
                ip.Value = null;
                ip.Writeable = false;
                ip.Description = "Holds the Source value of the source or input item for this bridge item";
                ip1 = new BridgeAttribute("Source Item", id + "." + BridgeAttribute.AttributeItems.SourceItem.ToStringCached(), BridgeAttribute.AttributeItems.SourceItem, ip, virtitem);
                Children.Add(ip1.ItemID, ip1);

                BridgeAttribute ip2 = null;
                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = sourceitem.GetItemIdentifier();
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the itemd ID of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Item ID", id + "." + BridgeAttribute.AttributeItems.SourceItemID.ToStringCached(), BridgeAttribute.AttributeItems.SourceItemID, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = sourceitem.Server.Computer.BrowsePath;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the computer of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Computer", id + "." + BridgeAttribute.AttributeItems.SourceComputer.ToStringCached(), BridgeAttribute.AttributeItems.SourceComputer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = sourceitem.Server.UserFriendlyName;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the Server of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Server", id + "." + BridgeAttribute.AttributeItems.SourceServer.ToStringCached(), BridgeAttribute.AttributeItems.SourceServer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                // ReferToAlias is cleared only while UserFriendlyName is read, so the stored name
                // is the non-alias one. It is set to true afterwards whatever it was before.
                sourceitem.ReferToAlias = false;
                ip.Value = sourceitem.UserFriendlyName;
                sourceitem.ReferToAlias = true;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the name of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Name", id + "." + BridgeAttribute.AttributeItems.SourceName.ToStringCached(), BridgeAttribute.AttributeItems.SourceName, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = sourceitem?.Alias;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the alias of the source or input item for this bridge item";
                ip2 = new BridgeAttribute("Source Alias", id + "." + BridgeAttribute.AttributeItems.SourceAlias.ToStringCached(), BridgeAttribute.AttributeItems.SourceAlias, ip);
                ip1.Children.Add(ip2.ItemID, ip2);
            }
        }

        /// <summary>
        /// Creates the destination item attributes.
        /// </summary>
        /// <param name="virtitem">The bridge item.</param>
        /// <param name="destinationitem">The destination item.</param>
        private void CreateDestinationItemAttributes(EVirtualItem virtitem, EItem destinationitem)
        {
            // Mirrors CreateSourceItemAttributes for the output side. With no destination, the
            // five attributes are still created with null values so the structure exists. With a
            // destination, the prefix gains the destination id and a sixth child holds its alias.
            string id = virtitem.GetItemIdentifier();
            if (destinationitem == null)
            {
                BridgeAttribute ip1 = null;
                ItemProperties ip = new ItemProperties();
                ip.DataType = null;
                ip.Value = null;
                ip.StatusCode = 0;
                ip.SourceTimestamp = DateTime.Now;
                ip.Writeable = false;
                ip.Description = "Holds the destination value of the destination or output item for this bridge item";
                // As on the source side, only the parent attribute is given the virtual item.
                ip1 = new BridgeAttribute("Destination Item", id + "." + BridgeAttribute.AttributeItems.DestinationItem.ToStringCached(), BridgeAttribute.AttributeItems.DestinationItem, ip, virtitem);
                Children.Add(ip1.ItemID, ip1);

                BridgeAttribute ip2 = null;
                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = null;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the itemd ID of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Item ID", id + "." + BridgeAttribute.AttributeItems.DestinationItemID.ToStringCached(), BridgeAttribute.AttributeItems.DestinationItemID, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = null;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the computer of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Computer", id + "." + BridgeAttribute.AttributeItems.DestinationComputer.ToStringCached(), BridgeAttribute.AttributeItems.DestinationComputer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = null;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the Server of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Server", id + "." + BridgeAttribute.AttributeItems.DestinationServer.ToStringCached(), BridgeAttribute.AttributeItems.DestinationServer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = null;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the name of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Name", id + "." + BridgeAttribute.AttributeItems.DestinationName.ToStringCached(), BridgeAttribute.AttributeItems.DestinationName, ip);
                ip1.Children.Add(ip2.ItemID, ip2);
            }
            else
            {
                // Same id scheme as the source side: "<bridge id>.<destination id>." followed by
                // the enum text.
                id = id + "." + destinationitem.GetItemIdentifier();
                BridgeAttribute ip1 = null;
                ItemProperties ip = new ItemProperties();
                ip.DataType = destinationitem.Properties.DataType;
                ip.Value = destinationitem.Properties.Value;
                ip.StatusCode = destinationitem.Properties.StatusCode.Code;
                ip.SourceTimestamp = destinationitem.Properties.SourceTimestamp;
                ip.Value = null;
                ip.Writeable = false;
                ip.Description = "Holds the destination value of the destination or output item for this bridge item";
                ip1 = new BridgeAttribute("Destination Item", id + "." + BridgeAttribute.AttributeItems.DestinationItem.ToStringCached(), BridgeAttribute.AttributeItems.DestinationItem, ip, virtitem);
                Children.Add(ip1.ItemID, ip1);

                BridgeAttribute ip2 = null;
                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = destinationitem.GetItemIdentifier();
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the itemd ID of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Item ID", id + "." + BridgeAttribute.AttributeItems.DestinationItemID.ToStringCached(), BridgeAttribute.AttributeItems.DestinationItemID, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = destinationitem.Server.Computer.BrowsePath;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the computer of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Computer", id + "." + BridgeAttribute.AttributeItems.DestinationComputer.ToStringCached(), BridgeAttribute.AttributeItems.DestinationComputer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = destinationitem.Server.UserFriendlyName;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the Server of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Server", id + "." + BridgeAttribute.AttributeItems.DestinationServer.ToStringCached(), BridgeAttribute.AttributeItems.DestinationServer, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                // Same toggle as for the source name: read the non-alias name, then leave
                // ReferToAlias set to true.
                destinationitem.ReferToAlias = false;
                ip.Value = destinationitem.UserFriendlyName;
                destinationitem.ReferToAlias = true;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the name of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Name", id + "." + BridgeAttribute.AttributeItems.DestinationName.ToStringCached(), BridgeAttribute.AttributeItems.DestinationName, ip);
                ip1.Children.Add(ip2.ItemID, ip2);

                ip = new ItemProperties();
                ip.DataType = typeof(string);
                ip.Value = destinationitem?.Alias;
                ip.StatusCode = 0;
                ip.Writeable = false;
                ip.Description = "Holds the alias of the destination or output item for this bridge item";
                ip2 = new BridgeAttribute("Destination Alias", id + "." + BridgeAttribute.AttributeItems.DestinationAlias.ToStringCached(), BridgeAttribute.AttributeItems.DestinationAlias, ip);
                ip1.Children.Add(ip2.ItemID, ip2);
            }
        }

        /// <summary>
        /// Floors at zero. With Refs 1 it returns 0, and a further call with Refs 0 also returns 0
        /// instead of -1.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        /// <summary>
        /// No upper bound is checked.
        /// </summary>
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Dispatches on the runtime type of value, and the order of the checks decides the branch.
        /// Resources.ItemProperties and PlugIn.ItemProperties copy value, status, timestamp and
        /// result and also push into BridgeValue. ResourceInfo is stored as XML text with a status
        /// derived from its level. Any other type changes nothing but still refreshes
        /// ItemInformation. Every handled branch sets PendingPropertyUpdate so the pending change
        /// is flagged.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties)
            {
                var iv = value as Resources.ItemProperties;
                Properties.Value = iv.Value;
                // The resource status object is reduced to its numeric Code for the plug-in
                // property.
                Properties.StatusCode = (uint)iv.StatusCode.Code;
                Properties.StatusCode = (uint)iv.StatusCode.Code;
                Properties.SourceTimestamp = iv.SourceTimestamp;
                Properties.ResultID = iv.ResultID;
                Properties.PendingPropertyUpdate = true;

                // We want to set it in the triggered values attribute item
                var bvai = GetAttributeItem(BridgeAttribute.AttributeItems.BridgeValue);
                // Passes the original object on, not the copied properties. It is called without a
                // null check, so it depends on CreateAttributes having created BridgeValue and on
                // m_item being set.
                bvai.SetValue(value);
            }
            else if (value is ResourceInfo)
            {
                var ri = value as ResourceInfo;
                //Make xml string with level.server,message
                var ser = new XmlSerializer(ri.GetType());
                using (var sw = new System.IO.StringWriter())
                {
                    using (var wr = System.Xml.XmlWriter.Create(sw))
                    {
                        ser.Serialize(wr, ri);
                        // The whole serialized document becomes the item's value as a string.
                        Properties.Value = sw.ToString();
                    }
                }
                // Error and Warning both give 0x80000000 and Information gives 0. Any other level
                // leaves the previous status code in place.
                switch (ri.MessageLevel)
                {
                    case ResourceInfo.Level.Error:
                        Properties.StatusCode = 0x80000000;
                        break;
                    case ResourceInfo.Level.Warning:
                        Properties.StatusCode = 0x80000000;
                        break;
                    case ResourceInfo.Level.Information:
                        Properties.StatusCode = 0;
                        break;
                }
                Properties.SourceTimestamp = DateTime.Now;
                // The error code is cast to int and stored as the result ID.
                Properties.ResultID = (int)ri.ErrorCode;
                Properties.PendingPropertyUpdate = true;
            }
            else if (value is ItemProperties)
            {
                // Uses the PlugIn ItemProperties imported by the alias at the top, whose status is
                // copied as is with no Code conversion.
                var iv = value as ItemProperties;
                Properties.Value = iv.Value;
                Properties.StatusCode = iv.StatusCode;
                Properties.SourceTimestamp = iv.SourceTimestamp;
                Properties.ResultID = iv.ResultID;
                Properties.PendingPropertyUpdate = true;

                // We want to set it in the triggered values attribute item
                BridgeAttribute bvai = GetAttributeItem(BridgeAttribute.AttributeItems.BridgeValue);
                bvai.SetValue(value);
            }


            // Runs for every input type, including types that matched no branch above.
            UpdateItemInformation();
        }

        /// <summary>
        /// Triggered by the bridge whenevene en storend property (bridgestatus, updaterate, pause bridging,paused) has been changed
        /// </summary>
        internal void UpdateItemInformation()
        {
            // Returns without effect when the attribute cannot be resolved, which includes
            // instances built without a virtual item.
            var aurivi = GetAttributeItem(BridgeAttribute.AttributeItems.ItemInformation);
            if (aurivi == null) return;
            // Taken before PopulateItemInformation is called and serialized after it. It returns
            // early when updates are disabled, or when populating reports false, so the attribute
            // keeps its last XML.
            var ii = (Item as Resources.EVirtualItem).CurrentItemInformation;
            //only update when updates are enabled
            if (!ii.UpdatesEnabled) return;
            //only set an update when it could be collected
            var st = (Item as Resources.EVirtualItem).PopulateItemInformation();
            if (!st) return;
            string ss = ii.SerializeToXml();
            aurivi.SetValue(ss);
        }
        /// <summary>
        /// Triggered by the bridge whenevene en storend property (bridgestatus, updaterate, pause bridging,paused) has been changed
        /// </summary>
        internal void ForceUpdateItemInformation()
        {
            // Same path as UpdateItemInformation except that both guards are skipped: the
            // UpdatesEnabled flag is not checked and the populate result is ignored.
            var aurivi = GetAttributeItem(BridgeAttribute.AttributeItems.ItemInformation);
            if (aurivi == null) return;
            var ii = (Item as Resources.EVirtualItem).CurrentItemInformation;
            //force an update
            (Item as Resources.EVirtualItem).PopulateItemInformation();
            string ss = ii.SerializeToXml();
            aurivi.SetValue(ss);
        }

        /// <summary>
        /// Returns a new list of the top-level children only. Nested source and destination details
        /// are reached through their parent attribute.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        /// <summary>
        /// Retrieves the attribute item identified by the given attribute type
        /// </summary>
        /// <param name="itemtype">The specified attribute type</param>
        /// <returns>A attributeitem if found otherwise null</returns>
        public BridgeAttribute GetAttributeItem(BridgeAttribute.AttributeItems itemtype)
        {
            // Items built with the name-and-properties constructor have no m_item and always get
            // null here.
            if (m_item == null) return null;

            var id = m_item.GetItemIdentifier() + "." + itemtype.ToStringCached();
            // The dictionary indexer throws KeyNotFoundException when no child has this id, so a
            // missing attribute is an exception here and not a null. The "as" cast yields null
            // only when the child exists but is not a BridgeAttribute.
            var res = Children[id] as BridgeAttribute;

            return res;
        }

        internal void SetTrigger(WatchDog watchdog)
        {
            // Uses the same ItemID + ".Trigger" key as CreateAttributes. It throws if the key is
            // missing and casts the attribute to IDeviceItem to call SetValue with the watchdog
            // XML.
            var watchdogattr = Children[ItemID + ".Trigger"] as IDeviceItem;
            string xml = watchdog.Serialize();
            watchdogattr.SetValue(xml);
        }

        /// <summary>
        /// A ResourceInfo is serialized and buffered as a timestamped ItemContainer, and then also
        /// passed through SetValue, so it is serialized a second time there. Every other value goes
        /// straight to SetValue without being queued.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            if (value is ResourceInfo)
            {
                var ri = value as ResourceInfo;
                UInt32 msglvl = 0;
                var ser = new XmlSerializer(ri.GetType());
                object val;
                using (var sw = new System.IO.StringWriter())
                {
                    using (var wr = System.Xml.XmlWriter.Create(sw))
                    {
                        ser.Serialize(wr, ri);
                        val = sw.ToString();
                    }
                }
                switch (ri.MessageLevel)
                {
                    case ResourceInfo.Level.Error:
                        // Error sums to 0xC2 and Warning to 0xC1 (both 0x80 + 0x40 plus 2 or 1).
                        // Information, and any level not listed, leaves it at 0. These differ from
                        // the 0x80000000 status that SetValue assigns for the same levels.
                        msglvl = (0x80 + (0x40 + 0x00 + 0x02));
                        break;
                    case ResourceInfo.Level.Warning:
                        msglvl = (0x80 + (0x40 + 0x00 + 0x01));
                        break;
                    case ResourceInfo.Level.Information:
                        msglvl = 0;
                        break;
                }
                var id = new ItemContainer(this, val, msglvl, DateTime.Now);
                // The queued entry's status is set to the level computed above.
                id.StatusCode = msglvl;
                Properties.PendingPropertyUpdate = true;
                // The container is enqueued after the pending flag is set. SetValue then
                // overwrites Properties.Value and the status with its own values.
                Properties.BufferedValues.Enqueue(id);

                SetValue(value);
            }
            else
                SetValue(value);
        }
        #endregion ---- Exposed Methods ----
    }
}

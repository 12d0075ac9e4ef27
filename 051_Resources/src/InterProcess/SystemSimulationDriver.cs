/*
 * Builds a set of built-in items under a _System path and keeps their values current for clients.
 * InitializeSystemItems fills the shared static Items list according to the server type. For
 * XiServer or COMServer it makes count and time items. For Diagnostic it makes one read-write and
 * one read-only item per value type, hung under branches from CreateSystemBranches. Afterwards the
 * counter methods, Refresh and a one-second timer change item values, and they raise OnDataChanged
 * only for items whose Active flag is set. Read, enable and lookup helpers find items by
 * BrowsePath or UserFriendlyName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Opc;
using System.Threading;
using Xi.Contracts.Data;
using Resources.Extensions;
using System.Timers;
using Xi.Contracts.Constants;
using System.Security.AccessControl;
using Opc.Da;


namespace Resources.InterProcess
{
    /// <summary>
    /// Static holder for all system items and branches. Every member shares the same lists, timer
    /// and event, so this state lives for the whole process. Repeated initializations add to it
    /// rather than replacing it.
    /// </summary>
    public static class SystemSimulationDriver
    {
        /// <summary>
        /// Signature for change notices. Every raise in this class passes null as the sender and a
        /// new list holding exactly one changed item.
        /// </summary>
        public delegate void DataChanged(object sender, List<EItem> Items);
        /// <summary>
        /// Raised after a counter changes, on Refresh and on each timer tick, but only when a
        /// handler is attached and the item's Active flag is true. The counter methods and the tick
        /// handler raise it while holding the item's lock, so handlers run inside that lock and
        /// should not wait on another thread that needs the same item.
        /// </summary>
        public static event DataChanged OnDataChanged;
        /// <summary>
        /// Public and settable. Replacing the list swaps the collection that every lookup here
        /// uses, and the timer handler, counters and readers all search whatever list is current at
        /// the time of the call.
        /// </summary>
        public static List<EItem> Items { get { return m_items; } set { m_items = value; } }
        /// <summary>
        /// Backing list, created empty when the type loads. Initialization only appends to it, so
        /// calling InitializeSystemItems twice keeps the first batch and adds a second one beside
        /// it.
        /// </summary>
        static List<EItem> m_items = new List<EItem>();
        /// <summary>
        /// Backing list of branch objects. CreateSystemBranches appends the four branches it builds
        /// on each call, and nothing in this class removes them.
        /// </summary>
        static List<EBranch> systembranches = new List<EBranch>();
        public static List<EBranch> SystemBranches { get { return systembranches; } private set { systembranches = value; } }
        /// <summary>
        /// Becomes true at the end of InitializeSystemItems and InitializeFromCacheFile. Both
        /// methods write m_initialized directly, and nothing in this class sets it back to false.
        /// </summary>
        public static bool Initialized { get { return m_initialized; } private set { m_initialized = value; } }
        static bool m_initialized = false;
        /// <summary>
        /// Timer behind the DateTime item. It is wired and started only in the COMServer branch,
        /// with a 1000 ms interval. Its Elapsed events arrive on thread-pool threads, which is why
        /// TimeDateTick locks the item it writes.
        /// </summary>
        static System.Timers.Timer Datetime = new System.Timers.Timer();
        #region System Properties
        /// <summary>
        /// Names used as lookup keys. The methods compare an item's UserFriendlyName with the
        /// member's ToString(), so SysItems.ClientCount matches an item whose UserFriendlyName is
        /// "ClientCount". None of the items built by InitializeSystemItems is named TotalTagCount,
        /// so counter calls with it return -1 unless such an item is added to Items.
        /// </summary>
        public enum SysItems { DateTime = 0, ActiveTagCount = 1, ClientCount = 2, TotalTagCount = 3 };
        #endregion
        #region Initialize
        /// <summary>
        /// Creates the system items for the given server type, appends them to the shared Items
        /// list, and returns the new branches plus every item now in Items. A type matching none of
        /// the three cases adds nothing, yet still sets the initialized flag and returns the items
        /// already present. The Diagnostic path calls CreateSystemBranches first, because its items
        /// are parented to the ReadWrite and ReadOnly branches it then looks up by name.
        /// </summary>
        public static List<Resource> InitializeSystemItems(ServerType type)
        {
            // Return list. Branch objects land here only in the Diagnostic case, and all items are
            // appended after the switch.
            List<Resource> Resources = new List<Resource>();
            // A type matching no case skips straight to the AddRange after the switch.
            switch (type)
            {
                // Three read-only items described by ObjectAttributes and wrapped in XiItem with
                // no parent. Each gets the instance path "_System." plus its name, for example
                // "_System.ClientCount".
                case ServerType.XiServer:
                    // Attributes for the first item. IsLeaf set to true plus the leaf role added
                    // below mark it as a value node rather than a container, and IsWritable false
                    // declares it not writable.
                    ObjectAttributes item = new ObjectAttributes();
                    item.IsLeaf = true;
                    item.IsReadable = true;
                    item.IsWritable = false;
                    // Declared Int32, which matches the boxed int 0 set as its value below and the
                    // (int) unbox done by IncreaseCount and DecreaseCount.
                    item.DataTypeId = new TypeId(typeof(System.Int32));
                    item.Name = "ActiveTagCount";
                    item.Description = "All of the currently active items";
                    item.Roles = new List<TypeId>();
                    // The role list is created fresh for each item before the leaf role is added.
                    // A list shared between items would collect every item's roles in one place.
                    item.Roles.Add(ObjectRoleIds.OpcLeafRoleId);
                    // Instance id built from the text "DA", a null middle argument and the dotted
                    // path. The COMServer items below join their names with DataPool.Separator
                    // instead.
                    item.InstanceId = new InstanceId("DA", null, "_System." + item.Name);
                    // Null parent: these items are attached to no branch, unlike the Diagnostic
                    // items.
                    XiItem ActiveCountItem = new XiItem(null, item);
                    // Starts at the boxed int 0. The counter methods read it back with an (int)
                    // unbox, so the value must stay an int.
                    ActiveCountItem.Properties.Value = 0;
                    Items.Add(ActiveCountItem);

                    // A new ObjectAttributes for each item. Changing the name, description and id
                    // below then cannot alter what the previous item was built from, even if that
                    // item keeps a reference to it.
                    item = new ObjectAttributes();
                    item.IsLeaf = true;
                    item.IsReadable = true;
                    item.IsWritable = false;
                    item.DataTypeId = new TypeId(typeof(System.Int32));
                    item.Name = "ClientCount";
                    item.Description = "Number of clients currently connected to the server";
                    item.Roles = new List<TypeId>();
                    item.Roles.Add(ObjectRoleIds.OpcLeafRoleId);
                    item.InstanceId = new InstanceId("DA", null, "_System." + item.Name);
                    XiItem ClientCount = new XiItem(null, item);
                    // Starts at 0 as a boxed int so that IncreaseCount(SysItems.ClientCount) can
                    // unbox it.
                    ClientCount.Properties.Value = 0;
                    Items.Add(ClientCount);

                    item = new ObjectAttributes();
                    item.IsLeaf = true;
                    item.IsReadable = true;
                    item.IsWritable = false;
                    // Same pattern, but typed DateTime. Its value is a DateTime, so this item must
                    // not be passed to the int counter methods.
                    item.DataTypeId = new TypeId(typeof(System.DateTime));
                    item.Name = "DateTime";
                    item.Description = "Holds the current time in the server";
                    item.Roles = new List<TypeId>();
                    item.Roles.Add(ObjectRoleIds.OpcLeafRoleId);
                    item.InstanceId = new InstanceId("DA", null, "_System." + item.Name);
                    XiItem Time = new XiItem(null, item);
                    // Holds the time of initialization. This branch wires no timer, so the value
                    // only changes if TimeDateTick runs, and that happens only after a COMServer
                    // initialization has attached it.
                    Time.Properties.Value = DateTime.Now;
                    Items.Add(Time);
                    break;
                // Builds the same three items as Opc.Da browse elements wrapped in OPCItem, plus
                // the one-second timer that keeps DateTime current. Item names are joined with
                // DataPool.Separator, for example "_System" + separator + "ClientCount".
                case ServerType.COMServer:
                    // Leaf element: HasChildren is false and IsItem is true, unlike the container
                    // elements made in CreateSystemBranches.
                    Opc.Da.BrowseElement ActiveCountelement = new Opc.Da.BrowseElement();
                    ActiveCountelement.HasChildren = false;
                    ActiveCountelement.IsItem = true;
                    ActiveCountelement.ItemName = "_System" + DataPool.Separator + "ActiveTagCount";
                    ActiveCountelement.Name = "ActiveTagCount";
                    // Eight slots, filled at 0, 1, 2, 3, 5 and 6. Slots 4 and 7 stay null, so any
                    // code walking this array has to allow null entries.
                    ActiveCountelement.Properties = new Opc.Da.ItemProperty[8];
                    Opc.Da.ItemProperty property = new Opc.Da.ItemProperty();
                    // Canonical data type property built from a name, numeric id 1 and a namespace
                    // string.
                    property.ID = new PropertyID("dataType", 1, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Canonical Data Type";
                    property.DataType = typeof(System.Int16);
                    // The value of this property is the Type object itself, not a number or a type
                    // name.
                    property.Value = typeof(System.Int16);
                    property.ResultID = Opc.ResultID.S_OK;
                    ActiveCountelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    // Value property with a null DataType. The ItemProperties object made from the
                    // wrapped item below also sets Value to 0.
                    property.ID = new PropertyID("value", 2, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Value";
                    property.DataType = null;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    ActiveCountelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("quality", 3, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    // Quality starts as Good, and no code in this class changes it afterwards.
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    ActiveCountelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("timestamp", 4, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(System.DateTime);
                    // Timestamp taken at construction. The counter methods only write Value, so
                    // this timestamp does not follow later count changes.
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    ActiveCountelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    // Scan rate with id 6 goes into slot 5, leaving slot 4 empty. The value is 10
                    // as a float.
                    property.ID = new PropertyID("scanRate", 6, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    ActiveCountelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    // Description property with id 101, in slot 6. The same text is set again on
                    // the ItemProperties object below.
                    property.ID = new PropertyID("description", 101, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Description";
                    property.DataType = typeof(System.String);
                    property.Value = "Holds the number of active items on the server";
                    property.ResultID = Opc.ResultID.S_OK;
                    ActiveCountelement.Properties[6] = property;
                    // Wraps the element with no parent branch, so the item sits outside the
                    // Diagnostics tree.
                    OPCItem ActiveCount = new OPCItem(null, ActiveCountelement);
                    // Property object created from the wrapped item's own properties, then
                    // adjusted and passed back through SetProperties.
                    ItemProperties ActiveCountResource = new ItemProperties(ActiveCount.Properties);
                    // DataType says Int16 while Value is the boxed int 0. The counter methods
                    // unbox with (int), which works because of the stored int, not the declared
                    // type. Storing (Int16)0 here would make those casts throw
                    // InvalidCastException.
                    ActiveCountResource.DataType = typeof(Int16);
                    ActiveCountResource.Description = "Holds the number of active items on the server";
                    ActiveCountResource.Value = 0;
                    ActiveCount.SetProperties(ActiveCountResource);
                    // Appended to the shared list that the counter methods search by
                    // UserFriendlyName.
                    Items.Add(ActiveCount);


                    // Second counter, built the same way as ActiveTagCount. Only the names and
                    // description differ, and its value must also stay a boxed int.
                    Opc.Da.BrowseElement ClientCountelement = new Opc.Da.BrowseElement();
                    ClientCountelement.HasChildren = false;
                    ClientCountelement.IsItem = true;
                    ClientCountelement.ItemName = "_System" + DataPool.Separator + "ClientCount";
                    ClientCountelement.Name = "ClientCount";
                    ClientCountelement.Properties = new Opc.Da.ItemProperty[8];
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("dataType", 1, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Canonical Data Type";
                    property.DataType = typeof(System.Int16);
                    property.Value = typeof(System.Int16);
                    property.ResultID = Opc.ResultID.S_OK;
                    ClientCountelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("value", 2, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Value";
                    property.DataType = null;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    ClientCountelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("quality", 3, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    ClientCountelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("timestamp", 4, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(System.DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    ClientCountelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("scanRate", 6, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    ClientCountelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("description", 101, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Description";
                    property.DataType = typeof(System.String);
                    property.Value = "Holds the number of clients connected to the server";
                    property.ResultID = Opc.ResultID.S_OK;
                    ClientCountelement.Properties[6] = property;
                    OPCItem Clients = new OPCItem(null, ClientCountelement);
                    ItemProperties ClientsResource = new ItemProperties(Clients.Properties);
                    ClientsResource.DataType = typeof(System.Int16);
                    ClientsResource.Description = "Holds the number of clients connected to the server";
                    ClientsResource.Value = 0;
                    Clients.SetProperties(ClientsResource);
                    Items.Add(Clients);

                    // Time item: canonical type DateTime, initial value the current time, and a
                    // timer below that rewrites it each second.
                    Opc.Da.BrowseElement Timelement = new Opc.Da.BrowseElement();
                    Timelement.HasChildren = false;
                    Timelement.IsItem = true;
                    Timelement.ItemName = "_System" + DataPool.Separator + "DateTime";
                    Timelement.Name = "DateTime";
                    Timelement.Properties = new Opc.Da.ItemProperty[8];
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("dataType", 1, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Canonical Data Type";
                    property.DataType = typeof(System.DateTime);
                    property.Value = typeof(System.DateTime);
                    property.ResultID = Opc.ResultID.S_OK;
                    Timelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("value", 2, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Value";
                    property.DataType = null;
                    // Starts at the current time. The DataType of the value property stays null,
                    // as it does for the counters.
                    property.Value = System.DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Timelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("quality", 3, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Timelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("timestamp", 4, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(System.DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Timelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("scanRate", 6, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Timelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("description", 101, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Description";
                    property.DataType = typeof(System.String);
                    property.Value = "Holds the current time in the server";
                    property.ResultID = Opc.ResultID.S_OK;
                    Timelement.Properties[6] = property;
                    OPCItem TimeDate = new OPCItem(null, Timelement);
                    ItemProperties TimeDateResource = new ItemProperties(TimeDate.Properties);
                    TimeDateResource.DataType = typeof(String);
                    TimeDateResource.Description = "Holds the current time in the server";
                    // Initial value only. Once the timer starts, TimeDateTick replaces Value and
                    // SourceTimestamp with each tick's SignalTime.
                    TimeDateResource.Value = DateTime.Now;
                    TimeDate.SetProperties(TimeDateResource);
                    Items.Add(TimeDate);

                    // Attaches the tick handler with +=. Each COMServer initialization adds
                    // another handler to the same static timer, so two such calls would make each
                    // tick run TimeDateTick twice.
                    Datetime.Elapsed += new ElapsedEventHandler(TimeDateTick);

                    // 1000 ms, so the DateTime item changes about once a second.
                    Datetime.Interval = 1000;
                    // Enabling starts the timer. The first Elapsed comes one interval later, and
                    // until then the item keeps the value set above.
                    Datetime.Enabled = true;
                    break;
                // Builds the Diagnostics tree: one read-write and one read-only item for each of
                // Byte, SByte, Int32, UInt32, String, Int16, UInt16, Bool, Double, Single, Decimal
                // and Datetime, twelve in each group. Each group is then linked into its branch.
                case ServerType.Diagnostic:
                    // The branch objects go into the return list first, so it starts with the
                    // root, Diagnostics, ReadWrite and ReadOnly branches.
                    Resources.AddRange(CreateSystemBranches());
                    // Finds the branch by its friendly name. First throws
                    // InvalidOperationException if no resource matches, and the as-cast yields
                    // null if the match is not an OPCBranch.
                    OPCBranch readwrite = Resources.First(b => b.UserFriendlyName == "ReadWrite") as OPCBranch;
                    #region ReadWrite
                    // itemType is reassigned before each item and feeds that item's DATATYPE
                    // property, the DataType of its value property and its
                    // ItemProperties.DataType.
                    Type itemType = typeof(System.Byte);
                    Opc.Da.BrowseElement Byteelement = new Opc.Da.BrowseElement();
                    Byteelement.HasChildren = false;
                    Byteelement.IsItem = true;
                    // Full path built with DataPool.Separator: _System, Diagnostics, ReadWrite and
                    // Byte joined by that separator.
                    Byteelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Byte";
                    Byteelement.Name = "Byte";
                    // Nine slots, filled at 0, 1, 2, 3, 5, 6 and 7. Slots 4 and 8 stay null.
                    Byteelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    // From here on, most property ids come from the Opc.Da.Property constants
                    // instead of hand-built PropertyID values.
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    // Cast to Byte so the boxed value has the declared type. An uncast 0 would box
                    // as int.
                    property.Value = (Byte)0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable byte value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    // Combined flags, readable OR writable, stored in slot 7. The ReadOnly copies
                    // later set readable alone.
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[7] = property;
                    // Parent set to the ReadWrite branch. The item is also entered into that
                    // branch's Items collection by the loop after the last read-write item.
                    OPCItem Byteitem = new OPCItem(readwrite, Byteelement);
                    ItemProperties byteresource = new ItemProperties(Byteitem.Properties);
                    byteresource.DataType = itemType;
                    byteresource.Description = "A read/writeable byte value";
                    // Writeable true is what the loop after the read-write items filters on when
                    // attaching items to the ReadWrite branch, so it must be set before that loop
                    // runs.
                    byteresource.Writeable = true;
                    byteresource.Value = (Byte)0;
                    // Update rate 10, the same for every Diagnostic item. The element's scan-rate
                    // property above is also 10.
                    byteresource.UpdateRate = 10;
                    Byteitem.SetProperties(byteresource);
                    // Appended to the shared Items list, which both branch-linking loops and the
                    // final AddRange read.
                    Items.Add(Byteitem);

                    // Signed byte item. As with Byte, the value is cast so the boxed type is SByte
                    // rather than int.
                    itemType = typeof(System.SByte);
                    Opc.Da.BrowseElement SByteelement = new Opc.Da.BrowseElement();
                    SByteelement.HasChildren = false;
                    SByteelement.IsItem = true;
                    SByteelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "SByte";
                    SByteelement.Name = "SByte";
                    SByteelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("dataType", 1, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = (SByte)0;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable byte value";
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[7] = property;
                    OPCItem SByteitem = new OPCItem(readwrite, SByteelement);
                    ItemProperties Sbyteresource = new ItemProperties(SByteitem.Properties);
                    Sbyteresource.DataType = itemType;
                    Sbyteresource.Description = "A read/writeable byte value";
                    Sbyteresource.Writeable = true;
                    Sbyteresource.Value = (SByte)0;
                    Sbyteresource.UpdateRate = 10;
                    SByteitem.SetProperties(Sbyteresource);
                    Items.Add(SByteitem);

                    // Int32 item. The literal 0 already boxes as int, so no cast is needed for the
                    // value to match its type.
                    itemType = typeof(System.Int32);
                    Opc.Da.BrowseElement Int32element = new Opc.Da.BrowseElement();
                    Int32element.HasChildren = false;
                    Int32element.IsItem = true;
                    Int32element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Int32";
                    Int32element.Name = "Int32";
                    Int32element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Int32 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[7] = property;
                    OPCItem Int32item = new OPCItem(readwrite, Int32element);
                    ItemProperties Int32resource = new ItemProperties(Int32item.Properties);
                    Int32resource.DataType = itemType;
                    Int32resource.Description = "A read/writeable Int32 value";
                    Int32resource.Writeable = true;
                    Int32resource.Value = 0;
                    Int32resource.UpdateRate = 10;
                    Int32item.SetProperties(Int32resource);
                    Items.Add(Int32item);

                    // UInt32 item. The element's value property uses the int literal 0, while the
                    // ItemProperties value below is cast to UInt32.
                    itemType = typeof(System.UInt32);
                    Opc.Da.BrowseElement UInt32element = new Opc.Da.BrowseElement();
                    UInt32element.HasChildren = false;
                    UInt32element.IsItem = true;
                    UInt32element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "UInt32";
                    UInt32element.Name = "UInt32";
                    UInt32element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable UInt32 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[7] = property;
                    OPCItem UInt32item = new OPCItem(readwrite, UInt32element);
                    ItemProperties UInt32resource = new ItemProperties(UInt32item.Properties);
                    UInt32resource.DataType = itemType;
                    UInt32resource.Description = "A read/writeable UInt32 value";
                    UInt32resource.Writeable = true;
                    // Cast so the stored value is a UInt32 rather than an int.
                    UInt32resource.Value = (UInt32)0;
                    UInt32resource.UpdateRate = 10;
                    UInt32item.SetProperties(UInt32resource);
                    Items.Add(UInt32item);

                    // String item. Its ItemProperties value starts as the text "String value", not
                    // an empty string or zero.
                    itemType = typeof(System.String);
                    Opc.Da.BrowseElement Stringelement = new Opc.Da.BrowseElement();
                    Stringelement.HasChildren = false;
                    Stringelement.IsItem = true;
                    Stringelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "String";
                    Stringelement.Name = "String";
                    Stringelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable String value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[7] = property;
                    OPCItem Stringitem = new OPCItem(readwrite, Stringelement);
                    ItemProperties Stringresource = new ItemProperties(Stringitem.Properties);
                    Stringresource.DataType = itemType;
                    Stringresource.Description = "A read/writeable String value";
                    Stringresource.Writeable = true;
                    Stringresource.Value = "String value";
                    Stringresource.UpdateRate = 10;
                    Stringitem.SetProperties(Stringresource);
                    Items.Add(Stringitem);

                    // Int16 item. The ItemProperties value is cast to Int16 below so that the
                    // boxed value matches the declared type.
                    itemType = typeof(System.Int16);
                    Opc.Da.BrowseElement Int16element = new Opc.Da.BrowseElement();
                    Int16element.HasChildren = false;
                    Int16element.IsItem = true;
                    Int16element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Int16";
                    Int16element.Name = "Int16";
                    Int16element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType.GetType();
                    property.Value = itemType.GetType();
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Int16 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[7] = property;
                    OPCItem Int16item = new OPCItem(readwrite, Int16element);
                    ItemProperties Int16resource = new ItemProperties(Int16item.Properties);
                    Int16resource.DataType = itemType;
                    Int16resource.Description = "A read/writeable Int16 value";
                    Int16resource.Writeable = true;
                    Int16resource.Value = (Int16)0;
                    Int16resource.UpdateRate = 10;
                    Int16item.SetProperties(Int16resource);
                    Items.Add(Int16item);

                    // UInt16 item, built like Int16 with the value cast to UInt16.
                    itemType = typeof(System.UInt16);
                    Opc.Da.BrowseElement UInt16element = new Opc.Da.BrowseElement();
                    UInt16element.HasChildren = false;
                    UInt16element.IsItem = true;
                    UInt16element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "UInt16";
                    UInt16element.Name = "UInt16";
                    UInt16element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType.GetType();
                    property.Value = itemType.GetType();
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable UInt16 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[7] = property;
                    OPCItem UInt16item = new OPCItem(readwrite, UInt16element);
                    ItemProperties UInt16resource = new ItemProperties(UInt16item.Properties);
                    UInt16resource.DataType = itemType;
                    UInt16resource.Description = "A read/writeable UInt16 value";
                    UInt16resource.Writeable = true;
                    UInt16resource.Value = (UInt16)0;
                    UInt16resource.UpdateRate = 10;
                    UInt16item.SetProperties(UInt16resource);
                    Items.Add(UInt16item);


                    // Boolean item named "Bool". Both the element value and the ItemProperties
                    // value start as false.
                    itemType = typeof(System.Boolean);
                    Opc.Da.BrowseElement Boolelement = new Opc.Da.BrowseElement();
                    Boolelement.HasChildren = false;
                    Boolelement.IsItem = true;
                    Boolelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Bool";
                    Boolelement.Name = "Bool";
                    Boolelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = false;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable bool value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[7] = property;
                    OPCItem Bitem = new OPCItem(readwrite, Boolelement);
                    ItemProperties Bresource = new ItemProperties(Bitem.Properties);
                    Bresource.DataType = itemType;
                    Bresource.Description = "A read/writeable bool value";
                    Bresource.Writeable = true;
                    Bresource.Value = false;
                    Bresource.UpdateRate = 10;
                    Bitem.SetProperties(Bresource);
                    Items.Add(Bitem);

                    // Double item. The ItemProperties value is cast to Double so it boxes as
                    // double rather than int.
                    itemType = typeof(System.Double);
                    Opc.Da.BrowseElement Doubleelement = new Opc.Da.BrowseElement();
                    Doubleelement.HasChildren = false;
                    Doubleelement.IsItem = true;
                    Doubleelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Double";
                    Doubleelement.Name = "Double";
                    Doubleelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Double value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[7] = property;
                    OPCItem dub = new OPCItem(readwrite, Doubleelement);
                    ItemProperties dubresource = new ItemProperties(dub.Properties);
                    dubresource.DataType = itemType;
                    dubresource.Description = "A read/writeable Double value";
                    dubresource.Writeable = true;
                    dubresource.Value = (Double)0;
                    dubresource.UpdateRate = 10;
                    dub.SetProperties(dubresource);
                    Items.Add(dub);

                    // Single item. The ItemProperties value below is cast to Single.
                    itemType = typeof(System.Single);
                    Opc.Da.BrowseElement Singleelement = new Opc.Da.BrowseElement();
                    Singleelement.HasChildren = false;
                    Singleelement.IsItem = true;
                    Singleelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Single";
                    Singleelement.Name = "Single";
                    Singleelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Single value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[7] = property;
                    OPCItem Single = new OPCItem(readwrite, Singleelement);
                    ItemProperties Singleresource = new ItemProperties(Single.Properties);
                    Singleresource.DataType = itemType;
                    Singleresource.Description = "A read/writeable Single value";
                    Singleresource.Value = (Single)0;
                    Singleresource.Writeable = true;
                    Singleresource.UpdateRate = 10;
                    Single.SetProperties(Singleresource);
                    Items.Add(Single);

                    // Decimal item. Its ItemProperties value starts at 5, not at 0 like the other
                    // numeric items.
                    itemType = typeof(System.Decimal);
                    Opc.Da.BrowseElement Decimalelement = new Opc.Da.BrowseElement();
                    Decimalelement.HasChildren = false;
                    Decimalelement.IsItem = true;
                    Decimalelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Decimal";
                    Decimalelement.Name = "Decimal";
                    Decimalelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0d;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Decimal value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[7] = property;
                    OPCItem decimalitem = new OPCItem(readwrite, Decimalelement);
                    ItemProperties decimalresource = new ItemProperties(decimalitem.Properties);
                    decimalresource.DataType = itemType;
                    decimalresource.Description = "A read/writeable Decimal value";
                    decimalresource.Value = (Decimal)5;
                    decimalresource.Writeable = true;
                    decimalresource.UpdateRate = 10;
                    decimalitem.SetProperties(decimalresource);
                    Items.Add(decimalitem);

                    // DateTime item named "Datetime", with a lower-case t. Both values start at
                    // the current time, and no timer updates this item.
                    itemType = typeof(System.DateTime);
                    Opc.Da.BrowseElement datetimeelement = new Opc.Da.BrowseElement();
                    datetimeelement.HasChildren = false;
                    datetimeelement.IsItem = true;
                    datetimeelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadWrite" + DataPool.Separator + "Datetime";
                    datetimeelement.Name = "Datetime";
                    datetimeelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Decimal value";
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable | Opc.Da.accessRights.writable;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[7] = property;
                    OPCItem datetimeitem = new OPCItem(readwrite, datetimeelement);
                    ItemProperties datetimeresource = new ItemProperties(datetimeitem.Properties);
                    datetimeresource.DataType = itemType;
                    datetimeresource.Description = "A read/writeable Datetime value";
                    datetimeresource.Value = DateTime.Now;
                    datetimeresource.Writeable = true;
                    datetimeresource.UpdateRate = 10;
                    datetimeitem.SetProperties(datetimeresource);
                    Items.Add(datetimeitem);

                    // Attaches read-write items to their branch. The filter runs over the whole
                    // shared Items list, so every item in Items whose Writeable is true is added
                    // to the ReadWrite branch, not only the twelve just built.
                    foreach (var item2 in Items.Where(i => i.Properties.Writeable == true))
                    {
                        // Each item is entered into the branch under its GetItemIdentifier() key.
                        readwrite.Items.Add(item2.GetItemIdentifier(), item2);
                    }
                    #endregion
                    #region ReadOnly
                    // Second lookup, for the ReadOnly branch, with the same First and as-cast
                    // behaviour as the ReadWrite lookup.
                    OPCBranch readonly1 = Resources.First(b => b.UserFriendlyName == "ReadOnly") as OPCBranch;
                    // ReadOnly block: the same twelve types, paths under ReadOnly, access rights
                    // readable only, Writeable false and parent readonly1. The element variables
                    // from the read-write block are reused by assigning new BrowseElement objects
                    // to them, so the read-write items keep their own elements.
                    itemType = typeof(System.Byte);
                    Byteelement = new Opc.Da.BrowseElement();
                    Byteelement.HasChildren = false;
                    Byteelement.IsItem = true;
                    Byteelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Byte";
                    Byteelement.Name = "Byte";
                    Byteelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = (Byte)0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable byte value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    // The readable flag alone is the access difference from the read-write copy.
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Byteelement.Properties[7] = property;
                    // Parent is the ReadOnly branch found above.
                    OPCItem Byteitem1 = new OPCItem(readonly1, Byteelement);
                    ItemProperties byteresource1 = new ItemProperties(Byteitem1.Properties);
                    byteresource1.DataType = itemType;
                    byteresource1.Description = "A read only byte value";
                    // Writeable false is what places this item in the ReadOnly branch in the loop
                    // at the end of this block.
                    byteresource1.Writeable = false;
                    byteresource1.Value = (Byte)0;
                    byteresource1.UpdateRate = 10;
                    Byteitem1.SetProperties(byteresource1);
                    Items.Add(Byteitem1);

                    itemType = typeof(System.SByte);
                    SByteelement = new Opc.Da.BrowseElement();
                    SByteelement.HasChildren = false;
                    SByteelement.IsItem = true;
                    SByteelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "SByte";
                    SByteelement.Name = "SByte";
                    SByteelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = new PropertyID("dataType", 1, "http://opcfoundation.org/DataAccess/");
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = (SByte)0;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable byte value";
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    SByteelement.Properties[7] = property;
                    OPCItem SByteitem1 = new OPCItem(readonly1, SByteelement);
                    ItemProperties Sbyteresource1 = new ItemProperties(SByteitem1.Properties);
                    Sbyteresource1.DataType = itemType;
                    Sbyteresource1.Description = "A read only byte value";
                    Sbyteresource1.Writeable = false;
                    Sbyteresource1.Value = (SByte)0;
                    Sbyteresource1.UpdateRate = 10;
                    SByteitem1.SetProperties(Sbyteresource1);
                    Items.Add(SByteitem1);

                    itemType = typeof(System.Int32);
                    Int32element = new Opc.Da.BrowseElement();
                    Int32element.HasChildren = false;
                    Int32element.IsItem = true;
                    Int32element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Int32";
                    Int32element.Name = "Int32";
                    Int32element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Int32 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int32element.Properties[7] = property;
                    OPCItem Int32item1 = new OPCItem(readonly1, Int32element);
                    ItemProperties Int32resource1 = new ItemProperties(Int32item1.Properties);
                    Int32resource1.DataType = itemType;
                    Int32resource1.Description = "A read only Int32 value";
                    Int32resource1.Writeable = false;
                    Int32resource1.Value = 0;
                    Int32resource1.UpdateRate = 10;
                    Int32item1.SetProperties(Int32resource1);
                    Items.Add(Int32item1);

                    itemType = typeof(System.UInt32);
                    UInt32element = new Opc.Da.BrowseElement();
                    UInt32element.HasChildren = false;
                    UInt32element.IsItem = true;
                    UInt32element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "UInt32";
                    UInt32element.Name = "UInt32";
                    UInt32element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable UInt32 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt32element.Properties[7] = property;
                    OPCItem UInt32item1 = new OPCItem(readonly1, UInt32element);
                    ItemProperties UInt32resource1 = new ItemProperties(UInt32item1.Properties);
                    UInt32resource1.DataType = itemType;
                    UInt32resource1.Description = "A read only UInt32 value";
                    UInt32resource1.Writeable = false;
                    UInt32resource1.Value = (UInt32)0;
                    UInt32resource1.UpdateRate = 10;
                    UInt32item1.SetProperties(UInt32resource1);
                    Items.Add(UInt32item1);

                    itemType = typeof(System.String);
                    Stringelement = new Opc.Da.BrowseElement();
                    Stringelement.HasChildren = false;
                    Stringelement.IsItem = true;
                    Stringelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "String";
                    Stringelement.Name = "String";
                    Stringelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable String value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Stringelement.Properties[7] = property;
                    OPCItem Stringitem1 = new OPCItem(readonly1, Stringelement);
                    ItemProperties Stringresource1 = new ItemProperties(Stringitem1.Properties);
                    Stringresource1.DataType = itemType;
                    Stringresource1.Description = "A read only String value";
                    Stringresource1.Writeable = false;
                    // Same starting text as the read-write String item.
                    Stringresource1.Value = "String value";
                    Stringresource1.UpdateRate = 10;
                    Stringitem1.SetProperties(Stringresource1);
                    Items.Add(Stringitem1);


                    itemType = typeof(System.Int16);
                    Int16element = new Opc.Da.BrowseElement();
                    Int16element.HasChildren = false;
                    Int16element.IsItem = true;
                    Int16element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Int16";
                    Int16element.Name = "Int16";
                    Int16element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType.GetType();
                    property.Value = itemType.GetType();
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Int16 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Int16element.Properties[7] = property;
                    OPCItem Int16item1 = new OPCItem(readonly1, Int16element);
                    ItemProperties Int16resource1 = new ItemProperties(Int16item1.Properties);
                    Int16resource1.DataType = itemType;
                    Int16resource1.Description = "A read only Int16 value";
                    Int16resource1.Writeable = false;
                    Int16resource1.Value = (Int16)0;
                    Int16resource1.UpdateRate = 10;
                    Int16item1.SetProperties(Int16resource1);
                    Items.Add(Int16item1);


                    itemType = typeof(System.UInt16);
                    UInt16element = new Opc.Da.BrowseElement();
                    UInt16element.HasChildren = false;
                    UInt16element.IsItem = true;
                    UInt16element.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "UInt16";
                    UInt16element.Name = "UInt16";
                    UInt16element.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType.GetType();
                    property.Value = itemType.GetType();
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable UInt16 value";
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    UInt16element.Properties[7] = property;
                    OPCItem UInt16item1 = new OPCItem(readonly1, UInt16element);
                    ItemProperties UInt16resource1 = new ItemProperties(UInt16item1.Properties);
                    UInt16resource1.DataType = itemType;
                    UInt16resource1.Description = "A read only UInt16 value";
                    UInt16resource1.Writeable = false;
                    UInt16resource1.Value = (UInt16)0;
                    UInt16resource1.UpdateRate = 10;
                    UInt16item1.SetProperties(UInt16resource1);
                    Items.Add(UInt16item1);


                    itemType = typeof(System.Boolean);
                    Boolelement = new Opc.Da.BrowseElement();
                    Boolelement.HasChildren = false;
                    Boolelement.IsItem = true;
                    Boolelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Bool";
                    Boolelement.Name = "Bool";
                    Boolelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = false;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable bool value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Boolelement.Properties[7] = property;
                    OPCItem Bitem1 = new OPCItem(readonly1, Boolelement);
                    ItemProperties Bresource1 = new ItemProperties(Bitem1.Properties);
                    Bresource1.DataType = itemType;
                    Bresource1.Description = "A read only bool value";
                    Bresource1.Writeable = false;
                    Bresource1.Value = false;
                    Bresource1.UpdateRate = 10;
                    Bitem1.SetProperties(Bresource1);
                    Items.Add(Bitem1);

                    itemType = typeof(System.Double);
                    Doubleelement = new Opc.Da.BrowseElement();
                    Doubleelement.HasChildren = false;
                    Doubleelement.IsItem = true;
                    Doubleelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Double";
                    Doubleelement.Name = "Double";
                    Doubleelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Double value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Doubleelement.Properties[7] = property;
                    OPCItem dub1 = new OPCItem(readonly1, Doubleelement);
                    ItemProperties dubresource1 = new ItemProperties(dub1.Properties);
                    dubresource1.DataType = itemType;
                    dubresource1.Description = "A read only Double value";
                    dubresource1.Writeable = false;
                    dubresource1.Value = (Double)0;
                    dubresource1.UpdateRate = 10;
                    dub1.SetProperties(dubresource1);
                    Items.Add(dub1);

                    itemType = typeof(System.Single);
                    Singleelement = new Opc.Da.BrowseElement();
                    Singleelement.HasChildren = false;
                    Singleelement.IsItem = true;
                    Singleelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Single";
                    Singleelement.Name = "Single";
                    Singleelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Single value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Singleelement.Properties[7] = property;
                    OPCItem Single1 = new OPCItem(readonly1, Singleelement);
                    ItemProperties Singleresource1 = new ItemProperties(Single1.Properties);
                    Singleresource1.DataType = itemType;
                    Singleresource1.Description = "A read only Single value";
                    Singleresource1.Value = (Single)0;
                    Singleresource1.Writeable = false;
                    Singleresource1.UpdateRate = 10;
                    Single1.SetProperties(Singleresource1);
                    Items.Add(Single1);

                    itemType = typeof(System.Decimal);
                    Decimalelement = new Opc.Da.BrowseElement();
                    Decimalelement.HasChildren = false;
                    Decimalelement.IsItem = true;
                    Decimalelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Decimal";
                    Decimalelement.Name = "Decimal";
                    Decimalelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = 0d;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Decimal value";
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    Decimalelement.Properties[7] = property;
                    OPCItem decimalitem1 = new OPCItem(readonly1, Decimalelement);
                    ItemProperties decimalresource1 = new ItemProperties(decimalitem1.Properties);
                    decimalresource1.DataType = itemType;
                    decimalresource1.Description = "A read only Decimal value";
                    // Starts at 5, like the read-write Decimal item.
                    decimalresource1.Value = (Decimal)5;
                    decimalresource1.Writeable = false;
                    decimalresource1.UpdateRate = 10;
                    decimalitem1.SetProperties(decimalresource1);
                    Items.Add(decimalitem1);

                    itemType = typeof(System.DateTime);
                    datetimeelement = new Opc.Da.BrowseElement();
                    datetimeelement.HasChildren = false;
                    datetimeelement.IsItem = true;
                    datetimeelement.ItemName = "_System" + DataPool.Separator + "Diagnostics" + DataPool.Separator + "ReadOnly" + DataPool.Separator + "Datetime";
                    datetimeelement.Name = "Datetime";
                    datetimeelement.Properties = new Opc.Da.ItemProperty[9];
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DATATYPE;
                    property.Description = "Item Canonical Data Type";
                    property.DataType = itemType;
                    property.Value = itemType;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[0] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.VALUE;
                    property.Description = "Item Value";
                    property.DataType = itemType;
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[1] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.QUALITY;
                    property.Description = "Item Quality";
                    property.DataType = typeof(System.Int16);
                    property.Value = Opc.Da.Quality.Good;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[2] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.TIMESTAMP;
                    property.Description = "Item Timestamp";
                    property.DataType = typeof(DateTime);
                    property.Value = DateTime.Now;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[3] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.SCANRATE;
                    property.Description = "Server Scan Rate";
                    property.DataType = typeof(float);
                    property.Value = 10F;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[5] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.DESCRIPTION;
                    property.Description = "Item Description";
                    property.DataType = typeof(string);
                    property.Value = "A read/writeable Decimal value";
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[6] = property;
                    property = new Opc.Da.ItemProperty();
                    property.ID = Opc.Da.Property.ACCESSRIGHTS;
                    property.Description = "Item access rights";
                    property.DataType = typeof(Int32);
                    property.Value = Opc.Da.accessRights.readable;
                    property.ResultID = Opc.ResultID.S_OK;
                    datetimeelement.Properties[7] = property;
                    OPCItem datetimeitem1 = new OPCItem(readonly1, datetimeelement);
                    ItemProperties datetimeresource1 = new ItemProperties(datetimeitem1.Properties);
                    datetimeresource1.DataType = itemType;
                    datetimeresource1.Description = "A read only Datetime value";
                    // Set once at initialization. The timer refreshes only the _System DateTime
                    // item.
                    datetimeresource1.Value = DateTime.Now;
                    datetimeresource1.Writeable = false;
                    datetimeresource1.UpdateRate = 10;
                    datetimeitem1.SetProperties(datetimeresource1);
                    Items.Add(datetimeitem1);

                    // Attaches read-only items. It filters the whole shared Items list on
                    // Writeable false, so every other item in Items with that flag is linked to
                    // the ReadOnly branch as well.
                    foreach (var item2 in Items.Where(i => i.Properties.Writeable == false))
                    {
                        readonly1.Items.Add(item2.GetItemIdentifier(), item2);
                    }
                    #endregion

                    break;
            }

            // Appends every item in the shared list, not just those from this call. After a second
            // call, the returned list repeats the items from the first.
            Resources.AddRange(Items.Cast<Resource>());
            // Marked initialized even when the server type matched no case.
            m_initialized = true;
            // In the Diagnostic case the list holds the four branches followed by every item in
            // Items; otherwise it holds just the items.
            return Resources;
        }
        /// <summary>
        /// Cache-file path: builds the system branches only if none exist yet, sets the initialized
        /// flag and returns a new, empty list. No items are created.
        /// </summary>
        public static List<Resource> InitializeFromCacheFile(List<xmlComputer> xComputers)
        {
            List<Resource> Resources = new List<Resource>();
            // Guard against appending a second set of four branches to SystemBranches. The list
            // that CreateSystemBranches returns is dropped here.
            if (systembranches.Count == 0)
                CreateSystemBranches();

            m_initialized = true;
            // Resources is still empty at this point, so the copy and cast chain yields an empty
            // list.
            return Resources.ToList<Resource>().Cast<Resource>().ToList();
        }
        /// <summary>
        /// Builds four branches: _System, Diagnostics under it, and ReadWrite and ReadOnly under
        /// Diagnostics. It links each parent to its children, records them all in SystemBranches
        /// and returns them root first.
        /// </summary>
        static List<Resource> CreateSystemBranches()
        {
            List<Resource> Resources = new List<Resource>();
            // Root element: HasChildren true and IsItem false mark it as a container. Its name and
            // item name are both "_System".
            BrowseElement element = new BrowseElement();
            element.HasChildren = true;
            element.IsItem = false;
            element.ItemName = "_System";
            element.Name = "_System";
            // An empty, non-null property array, since branches carry no properties.
            element.Properties = new ItemProperty[] { };
            // A null parent makes this the top of the tree.
            OPCBranch mainbranch = new OPCBranch(null, element);

            element = new BrowseElement();
            element.HasChildren = true;
            element.IsItem = false;
            // The item name is written out as text with "->" between the levels.
            element.ItemName = "_System->Diagnostics";
            element.Name = "Diagnostics";
            element.Properties = new ItemProperty[] { };
            // The parent is passed into the constructor. The link from parent to child is added
            // separately below.
            OPCBranch middlebranch = new OPCBranch(mainbranch, element);

            element = new BrowseElement();
            element.HasChildren = true;
            element.IsItem = false;
            element.ItemName = "_System->Diagnostics->ReadWrite";
            element.Name = "ReadWrite";
            element.Properties = new ItemProperty[] { };
            // The ReadWrite branch. InitializeSystemItems finds it by the friendly name
            // "ReadWrite" and parents the writable diagnostic items to it.
            OPCBranch severnumberbranch = new OPCBranch(middlebranch, element);

            element = new BrowseElement();
            element.HasChildren = true;
            element.IsItem = false;
            element.ItemName = "_System->Diagnostics->ReadOnly";
            element.Name = "ReadOnly";
            element.Properties = new ItemProperty[] { };
            // The ReadOnly branch, found later by the name "ReadOnly".
            OPCBranch versionnumberbranch = new OPCBranch(middlebranch, element);

            // Child branches are keyed by GetIdentifier(). The root lists Diagnostics, and
            // Diagnostics lists both leaf branches.
            mainbranch.Branches.Add(middlebranch.GetIdentifier(), middlebranch);
            Resources.Add(mainbranch);

            middlebranch.Branches.Add(severnumberbranch.GetIdentifier(), severnumberbranch);
            middlebranch.Branches.Add(versionnumberbranch.GetIdentifier(), versionnumberbranch);

            // Order in the list is root, Diagnostics, ReadWrite, ReadOnly.
            Resources.Add(middlebranch);
            Resources.Add(severnumberbranch);
            Resources.Add(versionnumberbranch);

            // Each entry is cast to EBranch, and Cast throws InvalidCastException for any entry
            // that is not one. Each call appends four more branches to SystemBranches.
            SystemBranches.AddRange(Resources.Cast<EBranch>().ToList<EBranch>());
            return Resources;
        }
        #endregion


        #region Time and Live OPC Items
        /// <summary>
        /// Returns the current value of the DateTime item. It holds the same item lock as
        /// TimeDateTick, so a read waits while a tick is writing. First throws
        /// InvalidOperationException if no DateTime item exists.
        /// </summary>
        public static object ReadTimeDate()
        {
            lock (Items.First(d => d.UserFriendlyName == SysItems.DateTime.ToString()))
            {
                // The item is looked up again and cast to XiItem to reach its Properties.
                return (Items.First(d => d.UserFriendlyName == SysItems.DateTime.ToString()) as XiItem).Properties.Value;
            }
        }
        /// <summary>
        /// Returns the Properties of the first item whose BrowsePath equals LocalId. First throws
        /// InvalidOperationException when none matches, and no lock is taken.
        /// </summary>
        public static ItemProperties OnReadData(string LocalId)
        {
            XiItem ex = Items.First(x => (x as XiItem).BrowsePath == LocalId) as XiItem;
                return ex.Properties;
            
        }
        /// <summary>
        /// Sets Active on the first item whose BrowsePath matches. Active gates whether counter
        /// changes, Refresh and ticks raise OnDataChanged for that item. First throws
        /// InvalidOperationException if LocalId matches no item.
        /// </summary>
        public static void OnEnableListElementUpdating(bool benable, string LocalId)
        {
            Items.First(x => x.BrowsePath == LocalId).Active = benable;
        }
        #endregion
        #region Utils
        /// <summary>
        /// True when any item's BrowsePath equals LocalId. An empty Items list gives false.
        /// </summary>
        public static bool IsSystemItem(string LocalId)
        {
            return Items.Exists(x => x.BrowsePath == LocalId);
        }
        /// <summary>
        /// Membership test by List.Contains, which uses Equals, so it is reference identity unless
        /// EItem overrides Equals.
        /// </summary>
        public static bool IsSystemItem(EItem item)
        {
            return Items.Contains(item);
        }

        /// <summary>
        /// Adds one to a counter item and returns the new value, or -1 if no item has the enum
        /// member's name. The item's value must be a boxed int; passing SysItems.DateTime would
        /// make the (int) unbox throw InvalidCastException.
        /// </summary>
        public static int IncreaseCount(SysItems Item)
        {
            // FirstOrDefault, so a missing item yields null and the -1 result instead of an
            // exception.
            var item = Items.FirstOrDefault(d => d.UserFriendlyName == Item.ToString());
            if (item == null)
                return -1;
            // Locking the item makes the read, increment and write one step against other counter
            // calls on the same item. Without it, two concurrent increments from 3 could both
            // store 4 instead of 5.
            lock (item)
            {
                // Unbox to int. This works for the count items because their value is stored as a
                // boxed int.
                int value = (int)item.Properties.Value;
                value++;
                item.Properties.Value = value;
                // The notice is sent only when someone listens and the item is active, but the
                // value changes either way.
                if (OnDataChanged != null && item.Active == true)
                    OnDataChanged(null, new List<EItem>() { item });
                return value;
            }
        }
        /// <summary>
        /// Adds incrementnumber to the counter. A value of 2 with incrementnumber 3 becomes 5,
        /// which is stored, announced if the item is active, and returned. A negative argument
        /// lowers the count. The same missing-item and DateTime rules apply as for the single-step
        /// overload.
        /// </summary>
        public static int IncreaseCount(SysItems Item, int incrementnumber)
        {
            var item = Items.FirstOrDefault(d => d.UserFriendlyName == Item.ToString());
            if (item == null)
                return -1;
            lock (item)
            {
                int value = (int)item.Properties.Value;
                // Plain int addition in C#'s default unchecked context, so a result past
                // int.MaxValue wraps to a negative number rather than throwing.
                value += incrementnumber;
                item.Properties.Value = value;
                if (OnDataChanged != null && item.Active == true)
                    OnDataChanged(null, new List<EItem>() { item });
                return value;
            }
        }

        /// <summary>
        /// Re-announces an item's current state without changing it, under the same listener and
        /// Active conditions. It always returns 0 and takes no lock.
        /// </summary>
        public static uint Refresh(EItem eitem)
        {
            if (OnDataChanged != null && eitem.Active == true)
                OnDataChanged(null, new List<EItem>() { eitem });
            return 0;
        }

        /// <summary>
        /// Subtracts one from a counter and returns the new value, so 1 becomes 0. DateTime is
        /// refused up front with -1, before any lookup, because its value is not an int.
        /// </summary>
        public static int DecreaseCount(SysItems Item)
        {
            if (Item == SysItems.DateTime)
                return -1;
            var item = Items.FirstOrDefault(d => d.UserFriendlyName == Item.ToString());
            if (item == null)
                return -1;
            lock (item)
            {
                int value = (int)item.Properties.Value;
                // The count can go below zero: decrementing from 0 stores -1.
                value--;
                item.Properties.Value = value;
                if (OnDataChanged != null && item.Active == true)
                    OnDataChanged(null, new List<EItem>() { item });
                return value;
            }
        }
        /// <summary>
        /// Subtracts decrementnumber, so a value of 5 with decrementnumber 2 becomes 3. There is no
        /// check for SysItems.DateTime here, so passing it reaches the (int) unbox and throws
        /// InvalidCastException.
        /// </summary>
        public static int DecreaseCount(SysItems Item, int decrementnumber)
        {
            var item = Items.FirstOrDefault(d => d.UserFriendlyName == Item.ToString());
            if (item == null)
                return -1;
            lock (item)
            {
                int value = (int)item.Properties.Value;
                value = value - decrementnumber;
                item.Properties.Value = value;
                if (OnDataChanged != null && item.Active == true)
                    OnDataChanged(null, new List<EItem>() { item });
                return value;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Elapsed handler for the one-second timer. It writes the signal time into the DateTime
        /// item and announces it, running on a thread-pool thread.
        /// </summary>
        private static void TimeDateTick(object sender, ElapsedEventArgs e)
        {
            // First throws InvalidOperationException if no DateTime item exists. Only the
            // COMServer branch attaches this handler, and that branch also creates the item.
            EItem dts = Items.First(d => d.UserFriendlyName == SysItems.DateTime.ToString());
            // This is the same lock that ReadTimeDate and the counter methods take on their item,
            // so the value and timestamp are written together.
            lock (dts)
            {
                // SignalTime is when the timer fired, so Value and SourceTimestamp hold the same
                // instant.
                dts.Properties.Value = e.SignalTime;
                dts.Properties.SourceTimestamp = e.SignalTime;
               
                // The list passed to the handlers holds the item found by the literal name
                // "DateTime". That is the same string SysItems.DateTime.ToString() gives, so it is
                // the item just written.
                if (OnDataChanged != null && dts.Active == true)
                    OnDataChanged(null, new List<EItem>() { Items.First(d => d.UserFriendlyName == "DateTime") });
            }
        }

        #endregion
    }
}

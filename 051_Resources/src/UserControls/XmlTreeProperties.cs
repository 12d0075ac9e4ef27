/*
 * Holds the editable attributes of one XML tree node in a string-keyed dictionary and keeps them
 * in step with the node's backing resource for display in a property grid. Values come from a
 * resource through a per-attribute read switch, from an XML element, or through the property
 * setters, SetProperty and SetProperties. Setters validate and then pass values to
 * WriteItemPropertySwitch. That method stores each value in the dictionary, copies it onto the
 * resource when a case applies, and marks the hosting editor unsaved. Renaming replaces the
 * resource with a renamed copy and swaps that copy into the parent's collection.
 */
using CommonInterfaces.Modals;
using Resources;
using Resources.InterProcess_Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Resources.UserControls
{
    /// <summary>
    /// Getters and setters read and write AttributeCollection, so the grid shows the dictionary;
    /// the resource receives values only through WriteItemPropertySwitch and supplies them through
    /// ReadItemPropertySwitch or the DataType and Server getters.
    /// </summary>
    [Serializable]
    class XmlTreeProperties
    {
        #region Properties


        // ID
        [System.ComponentModel.Category("Attribute")]
        public string ItemID
        {
            // Reading ItemID inserts the node's full path when no ID is stored yet, so a fresh
            // node shows its path as its ID; this getter therefore changes the dictionary.
            get
            {
                if (!AttributeCollection.ContainsKey("ItemID"))
                    AttributeCollection.Add("ItemID", Parent.FullPath);
                return AttributeCollection["ItemID"].ToString();
            }
            set
            {
                // With no stored ID, the value is written directly and skips the uniqueness check;
                // an existing ID is replaced only through CheckItemID, and only when the text
                // differs.
                if (!AttributeCollection.ContainsKey("ItemID"))
                {
                    AttributeCollection["ItemID"] = value;
                    WriteItemPropertySwitch("ItemID", value);
                }
                else
                {
                    if(AttributeCollection["ItemID"].ToString() != value)
                        CheckItemID(value);
                }
            }
        }

        /// <summary>
        /// Value appears as text in the grid; a stored null reads as an empty string, and writes go
        /// through CheckValueDataType, which parses the text into the current DataType before
        /// storing it.
        /// </summary>
        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Value
        {
            get
            {
                if (!AttributeCollection.ContainsKey("Value"))
                    AttributeCollection.Add("Value", "");
                return AttributeCollection["Value"] == null ? "" : AttributeCollection["Value"].ToString();
            }
            set
            {
                CheckValueDataType(value);
            }
        }



        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.DisplayName("DataType")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("String")]
        [System.ComponentModel.TypeConverter(typeof(DataTypeStringConverter))]
        public string DataType
        {
            get
            {
                // With a resource attached, the type is read live from the EItem as Type.Name, for
                // example "Int32" rather than "System.Int32", and a non-EItem resource yields
                // null; without a resource the stored text is used, defaulting to "System.String".
                if (Parent?.Resource != null)
                    return (Parent.Resource as EItem)?.Properties.DataType.Name;
                else
                {
                    if (!AttributeCollection.ContainsKey("DataType"))
                        AttributeCollection.Add("DataType", "System.String");
                    return AttributeCollection["DataType"].ToString();
                }
            }
            // Assignments reach UpdateDatatype only for EItem resources, so a node with no
            // resource keeps its stored type text.
            set
            {
                // if the resource isn't an EItem, then cancel the update.
                if (!(Parent.Resource is EItem))
                    return;
                else
                    UpdateDatatype(value);
            }
        }

        /// <summary>
        /// The first read seeds Name from the tree node's Name; assignments go through
        /// UpdateItemName, which may swap the backing resource for a renamed copy.
        /// </summary>
        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Name
        {
            get
            {
                if (!AttributeCollection.ContainsKey("Name"))
                    AttributeCollection.Add("Name", Parent.Name);
                return AttributeCollection["Name"].ToString();
            }
            set
            {
                UpdateItemName(value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Computer
        {
            get
            {
                if (!AttributeCollection.ContainsKey("Computer"))
                    AttributeCollection.Add("Computer", "");
                return AttributeCollection["Computer"].ToString();
            }
            // Only code in this class can assign Computer; a new or different value is stored, and
            // the write switch does not forward it to the resource.
            private set
            {
                if (!AttributeCollection.ContainsKey("Computer") || AttributeCollection["Computer"].ToString() != value)
                    WriteItemPropertySwitch("Computer", value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Server
        {
            get
            {
                // On first read the server's user-friendly name is taken from an EItem or EBranch
                // resource; any other resource, or none, stores an empty string. The private
                // setter has an empty body, so assignments through it, including those from
                // SetProperty and SetProperties, change nothing.
                if (!AttributeCollection.ContainsKey("Server"))
                {
                    string server = "";
                    if(Parent.Resource is EItem)
                        server = (Parent.Resource as EItem).Server.UserFriendlyName;
                    else if (Parent.Resource is EBranch)
                        server = (Parent.Resource as EBranch).Server.UserFriendlyName;

                    AttributeCollection.Add("Server", server);
                }
                return AttributeCollection["Server"].ToString();
            }
            private set
            {
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.DateTimeConverter))]
        public object Timestamp
        {
            get
            {
                // Returns DateTime.MinValue when nothing usable is stored, otherwise the stored
                // value as text, so the grid's DateTimeConverter receives either a DateTime or a
                // string.
                if (!AttributeCollection.ContainsKey("Timestamp") || string.IsNullOrEmpty(AttributeCollection["Timestamp"].ToString()))
                    return DateTime.MinValue;
                else
                    return AttributeCollection["Timestamp"].ToString();
            }
            private set
            {
                if (!AttributeCollection.ContainsKey("Timestamp") || AttributeCollection["Timestamp"] != value)
                    WriteItemPropertySwitch("Timestamp", value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public bool Writeable
        {
            get
            {
                // A missing or empty entry is replaced by false before parsing, and text that
                // bool.TryParse rejects also reads as false; for example, "True" gives true and
                // "yes" gives false.
                if (!AttributeCollection.ContainsKey("Writeable") || string.IsNullOrEmpty(AttributeCollection["Writeable"].ToString()))
                    AttributeCollection["Writeable"] = false;

                bool bOut = false;
                if (bool.TryParse(AttributeCollection["Writeable"].ToString(), out bOut))
                    return bOut;
                
                return false;
            }
            set
            {   
                // if the resource isn't an EItem, then cancel the update.
                if (!(Parent?.Resource is EItem))
                    return;

                bool bOut = false;
                // Writes only when no entry exists, or when the stored text parses and differs
                // from the new value; if the stored text does not parse, the new value is not
                // written.
                if(!AttributeCollection.ContainsKey("Writeable") || (bool.TryParse(AttributeCollection["Writeable"].ToString(), out bOut) && bOut != value))
                    WriteItemPropertySwitch("Writeable", value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Path
        {
            get
            {
                // The first read seeds Path with the node's full path, or null when there is no
                // parent node.
                if (!AttributeCollection.ContainsKey("Path"))
                    AttributeCollection.Add("Path", Parent?.FullPath);
                return AttributeCollection["Path"].ToString();
            }
            // The key is ensured first so the comparison can read it; a differing value is then
            // stored, and the resource is left unchanged because the write switch does nothing for
            // Path.
            private set
            {
                if(!AttributeCollection.ContainsKey("Path"))
                    AttributeCollection.Add("Path", "");

                if (!AttributeCollection.ContainsKey("Path") || AttributeCollection["Path"].ToString() != value)
                    WriteItemPropertySwitch("Path", value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Description
        {
            get
            {
                if (!AttributeCollection.ContainsKey("Description"))
                    AttributeCollection.Add("Description", "");
                return AttributeCollection["Description"].ToString();
            }
            set
            {
                // Only a changed description is written; for an EItem resource it is also copied
                // to the item's Properties.Description.
                if (!AttributeCollection.ContainsKey("Description") || AttributeCollection["Description"].ToString() != value)
                    WriteItemPropertySwitch("Description", value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string Expression
        {
            get
            {
                if (!AttributeCollection.ContainsKey("Expression"))
                    AttributeCollection.Add("Expression", "");
                return AttributeCollection["Expression"].ToString();
            }
            set
            {
                // A changed expression is stored and, for an EVirtualItem resource, becomes its
                // OriginalExpression; other resources keep it only in the dictionary.
                if (!AttributeCollection.ContainsKey("Expression") || AttributeCollection["Expression"].ToString() != value)
                    WriteItemPropertySwitch("Expression", value);
            }
        }

        [System.ComponentModel.Category("Attribute")]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.DefaultValue("")]
        public string StartValue
        {
            get
            {
                // if the resource isn't an EItem, then cancel the update.
                if (!(Parent?.Resource is EItem))
                    return "";

                // The default comes from Functions.DefaultDataTypeValues for the current DataType,
                // so the seeded start value depends on what DataType returns at the first read.
                if (!AttributeCollection.ContainsKey("StartValue"))
                    AttributeCollection.Add("StartValue", Functions.DefaultDataTypeValues(DataType));
                return AttributeCollection["StartValue"]?.ToString();
            }
            set
            {
                // if the resource isn't an EItem, then cancel the update.
                if (!(Parent?.Resource is EItem))
                    return;

                // Stored for any EItem, but forwarded to the resource only when that resource is
                // an EVirtualItem.
                if (!AttributeCollection.ContainsKey("StartValue") || AttributeCollection["StartValue"].ToString() != value)
                    WriteItemPropertySwitch("StartValue", value);
            }
        }

        #region Browsable properties
        /// <summary>
        /// The tree node these properties describe; its Resource, FullPath, Name and TreeView
        /// supply defaults, and renames update it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public XmlTreeNode Parent { get; private set; }

        /// <summary>
        /// Set by the constructors to the ItemID present at load time; nothing in this class reads
        /// it back.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string OriginalItemID { get; set; }
        #endregion

        #region Non-Browsable properties
        /// <summary>
        /// Backing store for every attribute, keyed by attribute name; values may be strings,
        /// booleans, DateTimes, Type objects or parsed numbers depending on which path wrote them,
        /// so readers call ToString before comparing.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Dictionary<string, object> AttributeCollection { get; set; } = new Dictionary<string, object>();
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new set of properties for the provided TreeNode
        /// </summary>
        /// <param name="parent">The XmlTreeNode that these properties belong to</param>
        public XmlTreeProperties(XmlTreeNode parent)
        {
            Parent = parent;
            // Assigning DataType runs its setter, which updates the resource only when the node
            // already holds an EItem; otherwise nothing is stored until the first read inserts the
            // default.
            DataType = "System.String";
        }
        /// <summary>
        /// Creates a new set of properties for the provided TreeNode, with a given resource
        /// </summary>
        /// <param name="parent">The XmlTreeNode that these properties belong to</param>
        /// <param name="resource">The Resource that these properties update</param>
        public XmlTreeProperties(XmlTreeNode parent, Resource resource)
        {
            try
            {
                Parent = parent;
                // The dictionary is filled from the resource first; ReadItemPropertySwitch stores
                // the DataType as a Type object, which the next step replaces with the type's
                // short name.
                ReadProperties(resource);

                if (resource is EItem item)
                {
                    AttributeCollection["DataType"] = item.Properties.DataType.Name;
                }

                // Reading ItemID may seed it from the node's path; an empty result marks the node
                // so that its ID follows its path, and otherwise the ID is kept as OriginalItemID.
                if (string.IsNullOrEmpty(ItemID))
                    parent.PathGeneratesItemID = true;
                else
                    OriginalItemID = ItemID;
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so the object can be left partly filled instead of
                // the constructor throwing.
                Functions.WriteLog(ex);
            }
        }
        public XmlTreeProperties(XmlTreeNode parent, XElement element)
        {
            try
            {
                Parent = parent;
                // Every known attribute type is written, and absent XML attributes are stored as
                // empty strings, so later getters find the key and do not apply their own
                // defaults.
                foreach(var type in XmlAttributeTypes.Types)
                {
                    string value = "";
                    if (element.Attribute(type) != null)
                        value = element.Attribute(type).Value.ToString();
                    SetAttributeCollection(type, value);
                }

                // The same ID rule as the resource constructor: an empty ID makes the node's path
                // generate it.
                if (string.IsNullOrEmpty(ItemID))
                    parent.PathGeneratesItemID = true;
                else
                    OriginalItemID = ItemID;
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        void SetAttributeCollection(string attribute, object value)
        {
            try
            {
                // The key passes through XmlAttributeTypes.Convert, so names from XML and from the
                // write switch land on whatever key that conversion returns; each write is also
                // echoed to the console.
                AttributeCollection[XmlAttributeTypes.Convert(attribute)] = value;
                Console.WriteLine($"{DateTime.Now} | Set attribute: \"{attribute}\", to value: \"{value}\"");
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }
        #endregion

        #region PropertySetters
        /// <summary>
        /// Sets the value for the given attribute
        /// </summary>
        /// <param name="attribute">The attribute to change</param>
        /// <param name="value">The value to change it to</param>
        public void SetProperty(string attribute, object value)
        {
            try
            {
                // Each case assigns through the matching property so that its validation and
                // resource updates run; names not listed are ignored, and a null value throws on
                // ToString, which is caught and logged.
                switch (attribute)
                {
                    case "ItemID":
                        ItemID = value.ToString();
                        break;
                    case "Name":
                        Name = value.ToString();
                        break;
                    case "Value":
                        Value = value.ToString();
                        break;
                    case "DataType":
                        DataType = value.ToString();
                        break;
                    case "Computer":
                        Computer = value.ToString();
                        break;
                    case "Server":
                        Server = value.ToString();
                        break;
                    case "Path":
                        Path = value.ToString();
                        break;
                    case "Description":
                        Description = value.ToString();
                        break;
                    case "Timestamp":
                        // Timestamp text that does not parse as a DateTime leaves the timestamp
                        // unchanged, whereas Writeable text that does not parse sets the flag to
                        // false.
                        if (DateTime.TryParse(value.ToString(), out DateTime o))
                            Timestamp = o;
                        break;
                    case "Writeable":
                        if (bool.TryParse(value.ToString(), out bool bValue))
                            Writeable = bValue;
                        else
                            Writeable = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Sets the properties of this set of properties
        /// </summary>
        /// <param name="attributes">The attributes and values to set</param>
        public void SetProperties(Dictionary<string, object> attributes)
        {
            try
            {
                // Keys are applied in a fixed order, with Value before DataType, so Value is
                // parsed against the old type. For example, with Int32 current, {Value:"3.5",
                // DataType:"Double"} rejects 3.5 with a dialog and then switches the type to
                // Double.
                if (attributes.ContainsKey("ItemID"))
                    ItemID = attributes["ItemID"].ToString();
                if (attributes.ContainsKey("Name"))
                    Name = attributes["Name"].ToString();
                if (attributes.ContainsKey("Value"))
                    Value = attributes["Value"].ToString();
                if (attributes.ContainsKey("DataType"))
                    DataType = attributes["DataType"].ToString();
                if (attributes.ContainsKey("Computer"))
                    Computer = attributes["Computer"].ToString();
                if (attributes.ContainsKey("Server"))
                    Server = attributes["Server"].ToString();
                if (attributes.ContainsKey("Path"))
                    Path = attributes["Path"].ToString();
                if (attributes.ContainsKey("Description"))
                    Description = attributes["Description"].ToString();
                if (attributes.ContainsKey("Timestamp") && DateTime.TryParse(attributes["Timestamp"].ToString(), out DateTime o))
                    Timestamp =  o;
                // Unlike the other keys, a missing or unparseable Writeable entry is not skipped;
                // it sets Writeable to false.
                if (attributes.ContainsKey("Writeable") && bool.TryParse(attributes["Writeable"].ToString(), out bool bValue))
                    Writeable = bValue;
                else
                    Writeable = false;
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Copies another property set onto this one; empty source strings are skipped for most
        /// fields, Value and Writeable are copied every time, and Path is applied last.
        /// </summary>
        public void SetProperties(XmlTreeProperties properties)
        {
            if (!string.IsNullOrEmpty(properties.ItemID))
                ItemID = properties.ItemID;
            if (!string.IsNullOrEmpty(properties.Name))
                Name = properties.Name;
            Value = properties.Value;
            if (!string.IsNullOrEmpty(properties.DataType))
                DataType = properties.DataType;
            if (!string.IsNullOrEmpty(properties.DataType))
                DataType = properties.DataType;
            if (!string.IsNullOrEmpty(properties.Computer))
                Computer = properties.Computer;
            if (!string.IsNullOrEmpty(properties.Server))
                Server = properties.Server;
            // The source timestamp passes through its text form, so it is applied only when that
            // string parses as a DateTime.
            if (!(properties.Timestamp is null) && DateTime.TryParse(properties.Timestamp.ToString(), out DateTime timestamp))
                Timestamp = timestamp;
            Writeable = properties.Writeable;
            if (!string.IsNullOrEmpty(properties.Path))
                Path = properties.Path;
        }
        #endregion

        #region Switches
        /// <summary>
        /// Writes against the node's current resource, which may be null.
        /// </summary>
        private void WriteItemPropertySwitch(string property, object value)
            => WriteItemPropertySwitch(property, Parent?.Resource, value);

        private void WriteItemPropertySwitch(string property, Resource resource, object value)
        {
            // The value is stored before the switch, so the dictionary holds it even when no case
            // applies or the resource has the wrong type; names with no case, such as ItemID and
            // Name, change only the dictionary. If a cast below throws, the stored value stays,
            // the unsaved mark is skipped and the exception reaches the caller.
            SetAttributeCollection(property, value);
            // The casts expect the types callers supply here: string, Type, bool, int, DateTime,
            // EServer, EItem or the direction enum; any other type throws InvalidCastException.
            switch (property)
            {
                case "Computer":
                    break;
                case "Server":
                    // Only an EServer value is pushed to the resource; a server given as text
                    // stays only in the dictionary.
                    if (value is EServer serverValue)
                    {
                        if (resource is EItem eitemServer)
                            eitemServer.Server = serverValue;
                        else if (resource is EBranch ebranchServer)
                            ebranchServer.Server = serverValue;
                    }
                    break;
                case "BrowsePath":
                    resource.BrowsePath = (string)value;
                    break;
                case "UserFriendlyName":
                    break;
                case "DataType":
                    if (resource is EItem eitemDatatype1)
                        eitemDatatype1.Properties.DataType = (Type)value;
                    break;
                case "Description":
                    if (resource is EItem eitemDescription)
                        eitemDescription.Properties.Description = (string)value;
                    break;
                case "Value":
                    if (resource is EItem eitemValue)
                        eitemValue.Properties.Value = value;
                    break;
                case "Timestamp":
                    if (resource is EItem eitemTimestamp)
                        eitemTimestamp.Properties.SourceTimestamp = (DateTime)value;
                    break;
                case "Writeable":
                    if (resource is EItem eitemWriteable)
                    {
                        eitemWriteable.Properties.Writeable = (bool)value;
                        // The node icon follows the flag: the read-write image when writeable, the
                        // plain item image otherwise.
                        Parent.ImageIndex = eitemWriteable.Properties.Writeable ? ImageIndexes.ItemRW : ImageIndexes.Item;
                        Parent.SelectedImageIndex = eitemWriteable.Properties.Writeable ? ImageIndexes.ItemRW : ImageIndexes.Item;
                    }
                    break;
                case "Path":
                    break;
                case "Enabled":
                    if (resource is EItem eitemEnabled)
                        eitemEnabled.Enabled = (bool)value;
                    break;
                case "DestinationItem":
                    if (resource is EVirtualItem eviDestination)
                        eviDestination.DestinationItem = (EItem)value;
                    break;
                case "UpdateRate":
                    if (resource is EItem eiUpdateRate)
                        eiUpdateRate.Properties.UpdateRate = (int)value;
                    break;
                case "DataDirection":
                    if (resource is EVirtualItem eviDataDirection)
                        eviDataDirection.DataDirection = (EVirtualItem.Direction)value;
                    break;
                case "Expression":
                    if (resource is EVirtualItem eviExpression)
                        eviExpression.OriginalExpression = (string)value;
                    break;
                case "StartValue":
                    if (resource is EVirtualItem eviStartValue)
                        eviStartValue.StartValue = (string)value;
                    break;
            }
            PropertyChanged();
        }

        /// <summary>
        /// Copies one attribute from the resource into the dictionary; Path and any case where the
        /// resource has the wrong type leave the dictionary untouched, and objects such as Type,
        /// EItem or the direction enum are stored as they are.
        /// </summary>
        private void ReadItemPropertySwitch(string property, Resource resource)
        {
            switch (property)
            {
                case "Computer":
                    // Computer names are reached through the resource's server, so a resource with
                    // a null server throws here, and ReadProperties catches and logs the
                    // exception.
                    if (resource is EItem eitemComputer)
                        SetAttributeCollection("Computer",    eitemComputer.Server.Computer.UserFriendlyName);
                    else if (resource is EBranch ebranchComputer)
                        SetAttributeCollection("Computer", ebranchComputer.Server.Computer.UserFriendlyName);
                    break;
                case "Server":
                    if (resource is EItem eitemServer)
                        SetAttributeCollection("Server", eitemServer.Server.UserFriendlyName);
                    else if (resource is EBranch ebranchServer)
                        SetAttributeCollection("Server", ebranchServer.Server.UserFriendlyName);
                    break;
                case "BrowsePath":
                    SetAttributeCollection("BrowsePath", resource.BrowsePath);
                    break;
                case "UserFriendlyName":
                    SetAttributeCollection("UserFriendlyName", resource.UserFriendlyName);
                    break;
                case "DataType":
                    if (resource is EItem eitemDatatype)
                        SetAttributeCollection("DataType", eitemDatatype.Properties.DataType);
                    break;
                case "Description":
                    if (resource is EItem eitemDescription)
                        SetAttributeCollection("Description", eitemDescription.Properties.Description);
                    break;
                case "Value":
                    if (resource is EItem eitemValue)
                        SetAttributeCollection("Value", eitemValue.Properties.Value ?? (resource as EVirtualItem)?.StartValue);
                    break;
                case "Timestamp":
                    if (resource is EItem eitemTimestamp)
                        SetAttributeCollection("Timestamp", eitemTimestamp.Properties.SourceTimestamp);
                    break;
                case "Writeable":
                    if (resource is EItem eitemWriteable)
                        SetAttributeCollection("Writeable", eitemWriteable.Properties.Writeable);
                    break;
                case "Path":
                    break;
                case "Enabled":
                    if (resource is EItem eitemEnabled)
                        SetAttributeCollection("Enabled", eitemEnabled.Enabled);
                    break;
                case "DestinationItem":
                    if (resource is EVirtualItem eviDestination)
                        SetAttributeCollection("DestinationItem", eviDestination.DestinationItem);
                    break;
                case "UpdateRate":
                    if (resource is EItem eiUpdateRate)
                        SetAttributeCollection("UpdateRate", eiUpdateRate.Properties.UpdateRate);
                    break;
                case "DataDirection":
                    if (resource is EVirtualItem eviDataDirection)
                        SetAttributeCollection("DataDirection", eviDataDirection.DataDirection);
                    break;
                case "Expression":
                    if (resource is EVirtualItem eviExpression)
                        SetAttributeCollection("Expression", eviExpression.OriginalExpression);
                    break;
                case "StartValue":
                    if (resource is EVirtualItem eviStartValue)
                        SetAttributeCollection("StartValue", eviStartValue.StartValue);
                    break;
            }
        }

        private void ReadProperties(Resource resource)
        {
            try
            {
                // Attributes are read in the order of ResourceAttributeTypes.Types; an exception
                // on one stops the loop, so later attributes stay unread and only the log records
                // the failure.
                foreach (var type in ResourceAttributeTypes.Types)
                    ReadItemPropertySwitch(type, resource);
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }
        private void ReadProperties(CsvModbusCacheItem resource)
        {
        }

        private void CheckItemID(string item_id)
        {
            try
            {
                // Uniqueness is checked only when the node sits in an XmlTreeView; a duplicate
                // shows an error dialog and leaves the stored ID unchanged, while a node outside
                // such a view takes the ID unchecked.
                if (Parent != null && Parent.TreeView != null && (Parent.TreeView as XmlTreeView) is XmlTreeView tv)
                {
                    if (tv.CheckUniqueID(Parent, item_id))
                    {
                        // The write switch has no ItemID case, so the new ID changes only the
                        // dictionary and the unsaved flag, not the resource.
                        if (!AttributeCollection.ContainsKey("ItemID") || AttributeCollection["ItemID"].ToString() != item_id)
                            WriteItemPropertySwitch("ItemID", item_id);
                    }
                    else
                    {
                        CustomMessageBox.CustomShowDialog($"The ID \"{item_id}\" already exists, please choose another one", "Attribute error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                    WriteItemPropertySwitch("ItemID", item_id);
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        private void UpdateDatatype(string datatype)
        {
            try
            {
                if(Parent.Resource is EItem item)
                {
                    // Short names get the "System." prefix before lookup; for example, "Int32"
                    // becomes "System.Int32" and resolves to that type, while "System.Double" is
                    // used unchanged.
                    WriteItemPropertySwitch("DataType", Type.GetType(datatype.StartsWith("System.") ? datatype : $"System.{datatype}"));
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        private void UpdateItemName(string value)
        {
            try
            {
                // Nothing happens unless the name changes and the tree node has a parent tree
                // node, so top-level nodes keep their names.
                if (!AttributeCollection.ContainsKey("Name") || AttributeCollection["Name"].ToString() != value)
                {
                    if (Parent.Parent is XmlTreeNode)
                    {
                        // The resource is replaced rather than renamed: ReplaceNode builds a copy
                        // under the new name and swaps it into the parent's collection. A null
                        // result makes the next lines throw, and the logged exception leaves the
                        // node's name and resource as they were.
                        Resource new_resource = ReplaceNode(Parent.Resource, value);

                        // The view is flagged that the following node edits come from this class
                        // before Name and Text change.
                        if (Parent.TreeView is XmlTreeView)
                            (Parent.TreeView as XmlTreeView).InternalPropertyChanged = true;
                        Parent.Name = new_resource.UserFriendlyName;
                        Parent.Text = new_resource.UserFriendlyName;
                        Parent.Resource = new_resource;
                        // The ID is set to the new browse path through the ItemID setter, so a
                        // differing ID goes through the uniqueness check like a user edit.
                        ItemID = new_resource.BrowsePath;
                        WriteItemPropertySwitch("Name", new_resource.UserFriendlyName);
                        PropertyChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        private void CheckValueDataType(string value)
        {
            try
            {
                // A first value is stored as raw text without parsing, because there is nothing to
                // compare against yet.
                if (!AttributeCollection.ContainsKey("Value"))
                {
                    WriteItemPropertySwitch("Value", value);
                    return;
                }
                if (AttributeCollection["Value"].ToString() == value)
                    return;

                // DataType is matched by its short type name; with no resource the stored text,
                // "System.String" by default, matches no case and the text is stored unparsed. For
                // example, with Int32, "42" is stored as the integer 42, while "abc" shows the
                // invalid-type dialog and stores nothing.
                switch (DataType)
                {
                    case "Byte":
                        if (byte.TryParse(value, out var _Byte))
                            WriteItemPropertySwitch("Value", _Byte);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Char":
                        if (char.TryParse(value, out var _char))
                            WriteItemPropertySwitch("Value", _char);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Boolean":
                        if (bool.TryParse(value, out var _Bool))
                            WriteItemPropertySwitch("Value", _Bool);
                        else
                            InvalidDatatype(value);
                        break;
                    case "DateTime":
                        if (DateTime.TryParse(value, out var _DateTime))
                            WriteItemPropertySwitch("Value", _DateTime);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Decimal":
                        if (decimal.TryParse(value, out var _Decimal))
                            WriteItemPropertySwitch("Value", _Decimal);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Double":
                        if (double.TryParse(value, out var _Double))
                            WriteItemPropertySwitch("Value", _Double);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Int16":
                        if (Int16.TryParse(value, out var _Int16))
                            WriteItemPropertySwitch("Value", _Int16);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Int32":
                        if (Int32.TryParse(value, out var _Int32))
                            WriteItemPropertySwitch("Value", _Int32);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Int64":
                        if (Int64.TryParse(value, out var _Int64))
                            WriteItemPropertySwitch("Value", _Int64);
                        else
                            InvalidDatatype(value);
                        break;
                    case "SByte":
                        if (sbyte.TryParse(value, out var _Short))
                            WriteItemPropertySwitch("Value", _Short);
                        else
                            InvalidDatatype(value);
                        break;
                    case "Single":
                    case "Float":
                        if (Single.TryParse(value, out var _Single))
                            WriteItemPropertySwitch("Value", _Single);
                        else
                            InvalidDatatype(value);
                        break;
                    case "UInt16":
                        if (UInt16.TryParse(value, out var _UInt16))
                            WriteItemPropertySwitch("Value", _UInt16);
                        else
                            InvalidDatatype(value);
                        break;
                    case "UInt32":
                        if (UInt32.TryParse(value, out var _UInt32))
                            WriteItemPropertySwitch("Value", _UInt32);
                        else
                            InvalidDatatype(value);
                        break;
                    case "UInt64":
                        if (UInt64.TryParse(value, out var _UInt64))
                            WriteItemPropertySwitch("Value", _UInt64);
                        else
                            InvalidDatatype(value);
                        break;
                    default:
                        WriteItemPropertySwitch("Value", value);
                        break;
                }
                // The extra unsaved mark fires only when the stored value's text equals the input,
                // so "042" for Int32 is stored as 42 but skips this call; the write switch has
                // already marked the editor whenever it stored a value.
                if (AttributeCollection["Value"].ToString() == value)
                    PropertyChanged();
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Shows a modal error naming the rejected text and the current DataType; the caller stores
        /// nothing after it.
        /// </summary>
        private void InvalidDatatype(object value) => CustomMessageBox.CustomShowDialog($"Could not cast \"{value.ToString()}\" to type of \"{DataType}\". Please enter a value of valid datatype", "Invalid value type", MessageBoxButtons.OK, MessageBoxIcon.Error);

        /// <summary>
        /// Toggles the PropertyChanged event
        /// </summary>
        private void PropertyChanged()
        {
            try
            {
                // Only a SimulationTreeEditor hosting the tree view is marked unsaved; otherwise
                // nothing happens, and a missing parent node is caught and logged.
                if (Parent.TreeView?.Parent is SimulationTreeEditor editor)
                    editor.Saved = false;
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Replaces old resource with new resource.
        /// </summary>
        /// <param name="resource">Resource to change, EItem or EBranch</param>
        /// <param name="new_name">New name for resource</param>
        /// <returns>Resulting resource</returns>
        private Resource ReplaceNode(Resource resource, string new_name)
        {
            // Dispatches on the kind of resource and uses its current parent as the copy's parent;
            // a resource that is neither a branch nor an item yields null.
            if (resource is EBranch branch)
                return ReplaceNode(resource.Parent, branch, new_name);
            else if (resource is EItem item)
                return ReplaceNode(resource.Parent, item, new_name);
            return null;
        }

        /// <summary>
        /// Creates a new EBranch with the new name, and then replaces old resource with new resource inside signed parent.
        /// </summary>
        /// <param name="resource">Resource to change from</param>
        /// <param name="new_name">New name for resource</param>
        /// <returns>Resulting resource</returns>
        private Resource ReplaceNode(Resource parent, EBranch resource, string new_name)
        {
            try
            {
                
                // A deep copy is built first, then added to the parent server's or branch's
                // Branches under its browse path before the old key is removed; an entry already
                // at the new path is not overwritten.
                EBranch new_branch = CopyVirtualBranch(parent, resource, new_name);

                if (resource.Parent is EServer server)
                {
                    if (!server.Branches.ContainsKey(new_branch.BrowsePath))
                        server.Branches.Add(new_branch.BrowsePath, new_branch);
                    if (server.Branches.ContainsKey(resource.BrowsePath))
                        server.Branches.Remove(resource.BrowsePath);
                }
                else if (resource.Parent is EBranch)
                {
                    if (!(resource.Parent as EBranch).Branches.ContainsKey(new_branch.BrowsePath))
                        (resource.Parent as EBranch).Branches.Add(new_branch.BrowsePath, new_branch);
                    if ((resource.Parent as EBranch).Branches.ContainsKey(resource.BrowsePath))
                        (resource.Parent as EBranch).Branches.Remove(resource.BrowsePath);
                }
                // The copy is returned even when the parent is neither an EServer nor an EBranch,
                // in which case no collection was changed.
                return new_branch;
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Creates a new EItem with the new name, and then replaces old resource with new resource inside signed parent.
        /// </summary>
        /// <param name="resource">Resource to change from</param>
        /// <param name="new_name">New name for resource</param>
        /// <returns>Resulting resource</returns>
        private Resource ReplaceNode(Resource parent, EItem resource, string new_name)
        {
            try
            {
                // The item is treated as an EVirtualItem; for any other EItem the cast gives null,
                // the copy below throws, and the logged exception leads to a null result.
                EVirtualItem old_item = resource as EVirtualItem;
                EVirtualItem new_item = CopyEVirutalItem(parent, old_item, new_name);
                // Fields that the EVirtualItem constructor does not take are copied one by one,
                // with the same list that CopyVirtualBranch uses, so a new field must be added in
                // both places.
                new_item.DataDirection = old_item.DataDirection;
                new_item.Alias = old_item.Alias;
                new_item.Aggregate = old_item.Aggregate;
                new_item.Active = old_item.Active;
                new_item.Tag = old_item.Tag;
                new_item.ResourceInfo = old_item.ResourceInfo;
                new_item.SetPaused(old_item.Paused);

                // Swapped into the parent's Items the same way as branches: the copy is added
                // under its browse path, then the old key is removed.
                if (resource.Parent is EServer server)
                {
                    if (!server.Items.ContainsKey(new_item.BrowsePath))
                        server.Items.Add(new_item.BrowsePath, new_item);
                    if (server.Items.ContainsKey(resource.BrowsePath))
                        server.Items.Remove(resource.BrowsePath);
                }
                else if (resource.Parent is EBranch)
                {
                    if (!(resource.Parent as EBranch).Items.ContainsKey(new_item.BrowsePath))
                        (resource.Parent as EBranch).Items.Add(new_item.BrowsePath, new_item);
                    if ((resource.Parent as EBranch).Items.ContainsKey(resource.BrowsePath))
                        (resource.Parent as EBranch).Items.Remove(resource.BrowsePath);
                }
                return new_item;
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Copy a EVirtualItem from another EVirtualItem, with assigned name.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="name"></param>
        /// <returns>Copied EVirtualItem</returns>
        private EVirtualItem CopyEVirutalItem(Resource parent, EVirtualItem item, string name)
        {
            // Builds the copy through the constructor with the given parent and name, carrying
            // over inputs, data type, expression, start value, destination item and the bridge
            // flag; callers copy the remaining item state.
            return new EVirtualItem(
                parent,
                item.InputItems,
                name,
                item.Properties.DataType,
                item.OriginalExpression,
                item.StartValue,
                item.DestinationItem,
                false,
                item.bBridgeServerDisconnection);
        }

        /// <summary>
        /// Copy VirtualBranch from another one, uses the original branch's name.
        /// </summary>
        /// <param name="branch">Original branch</param>
        /// <returns>New virtual branch including all items</returns>
        private EBranch CopyVirtualBranch(Resource parent, EBranch branch) => CopyVirtualBranch(parent, branch, branch.UserFriendlyName);

        /// <summary>
        /// Copy a VirtualBranch from another one, with assigned name.
        /// </summary>
        /// <param name="original_branch">Original branch</param>
        /// <param name="branch_name">New branch name</param>
        /// <returns>New virtual branch including all items</returns>
        private EBranch CopyVirtualBranch(Resource parent, EBranch original_branch, string branch_name)
        {
            // Builds a VirtualBranch under the given parent and copies its contents recursively;
            // each EVirtualItem is recreated under the new branch, and items of other types are
            // not copied.
            VirtualBranch new_branch = new VirtualBranch(parent, branch_name);
            foreach (var item in original_branch.Items)
            {
                if (item.Value is EVirtualItem eviItem)
                {
                    EVirtualItem new_item = CopyEVirutalItem(new_branch, eviItem, eviItem.UserFriendlyName);
                    new_item.DataDirection = eviItem.DataDirection;
                    new_item.Alias = eviItem.Alias;
                    new_item.Aggregate = eviItem.Aggregate;
                    new_item.Active = eviItem.Active;
                    new_item.Tag = eviItem.Tag;
                    new_item.ResourceInfo = eviItem.ResourceInfo;
                    new_item.SetPaused(eviItem.Paused);
                    // Items are keyed by the copy's own BrowsePath rather than by the original
                    // dictionary key.
                    new_branch.Items.Add(new_item.BrowsePath, new_item);
                }
            }
            foreach (var branch in original_branch.Branches)
            {
                // Sub-branches keep their names and are copied recursively with the new branch as
                // parent, so the recursion goes as deep as the branch tree.
                EBranch new_sub_branch = CopyVirtualBranch(new_branch, branch.Value);
                new_branch.Branches.Add(new_sub_branch.BrowsePath, new_sub_branch);
            }
            // Branch-level settings are copied after the contents: alias, BState, ReferToAlias,
            // tag and resource info.
            new_branch.Alias = original_branch.Alias;
            new_branch.BState = original_branch.BState;
            new_branch.ReferToAlias = original_branch.ReferToAlias;
            new_branch.Tag = original_branch.Tag;
            new_branch.ResourceInfo = original_branch.ResourceInfo;
            return new_branch;
        }
        #endregion
    }
}

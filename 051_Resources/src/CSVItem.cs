namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Xml.Schema;
    using System.Xml;
    using System.Xml.Serialization;
    using Debugging;
    using Opc;
    using Resources.Extensions;
    using Opc.Da;
    using Opc.Ua;

    /// <summary>
    /// Values come either from file updates or from explicit writes; XML keeps only identity, data
    /// type, writable state and status-code usage.
    /// </summary>
    [Serializable]
    [XmlRootAttribute(ElementName = "Item")] //declaring the root element name to avoid the use of Type as an element name
    public class CSVItem : EItem, IXmlSerializable
    {
        /// <summary>
        /// This is different than Simulate on purpose.  Simulate was too overloaded and did not clearly state its purpose.
        /// For instance, CSVItems will update from the file no matter what if they are not being simulated.  
        /// Then again CSVItem updates can be "set" externally pending internal simulation checking.  Since each implementation
        /// can use Simulate differently, I decided a new member was needed to really track item Paused state.
        /// </summary>
        public bool Paused { get; set; } = false;

        /// <summary>
        /// Public fields that nothing in this class reads or writes.
        /// </summary>
        public DateTime _StartTime;
        public DateTime _EndTime;

        //serialization constructor
        internal CSVItem() : base(null, null) { }

        /// <summary>
        /// Creates a new <see cref="CSVItem"/> instance.
        /// </summary>
        public CSVItem(Resource parent, string name, string browsepath, ItemProperties properties) : base(parent, null)
        {
            if (name != null)
            {
                this.UserFriendlyName = name;
                this.Alias = name;
                this.BrowsePath = browsepath;
                // Needs a non-null parent whenever a name is given.
                this.DirectoryPath.AddRange(parent.DirectoryPath);
                this.DirectoryPath.Add(new BrowseObject(this.GetType(), name));
                if (properties == null)
                {
                    // Items built without properties default to string data that cannot be
                    // written.
                    Properties.DataType = "string".GetType();
                    Properties.Writeable = false;
                }
                else
                {
                    Properties = properties;
                }
                // Every named item starts at quality 192, also when properties were passed in,
                // overriding their quality.
                Properties.SetQuality(192);
                _State = ItemState.Disconnected;
            }
        }

        #region EBase members
        /// <summary>
        /// this method is an event handler for a property changed event
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Decodes an exception.
        /// </summary>
        /// <param name="e">The e to examine.</param>
        /// <param name="bSendMessage">if set to <c>true</c> [send message].</param>
        /// <returns>The exception code portion.</returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            var info = new ResourceInfo(((EBranch)this.Branch).Server.UserFriendlyName, ((EBranch)this.Branch).Server.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;
            info.ErrorCode = (uint)Marshal.GetHRForException(e);
            uint retcode = info.ErrorCode;

            info.Description += base.CheckException(e, false);
            return info.Description;
        }

        /// <summary>
        /// This method is a shallow copy routine used in creating copies of Edesigner Resources
        /// </summary>
        /// <returns> A shalow copy of the Resource.</returns>
        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// This method reads the properties of the virtual item
        /// </summary>
        public override ItemProperties Read()
        {
            return Properties;
        }

        /// <summary>
        /// This method will permanently delete the item from the system, and remove it from the datasource when the datasource is saved.
        /// </summary>
        public override void Delete()
        {
            ItemProperties props = new ItemProperties();
            // Items that were never subscribed have no subscription to remove them from.
            props.ResultID = 0;
            try
            {
                // Removal errors are ignored so the item is still dropped from the server and
                // deleted.
                Subscription?.RemoveItems(new System.Collections.Generic.List<EItem>() { this });
            }
            catch
            {
            }
            Server?.Items.Remove(this.GetItemIdentifier());
            base.Delete();
        }

        /// <summary>
        /// This method sets the value of this virtual item and raises a PropertyChange event with the user provided value.
        /// </summary>
        public override void SetProperties(ItemProperties props)
        {
            base.SetProperties(props);
        }

        internal void SetProperties(ItemUpdate item)
        {
            ItemProperties props = Properties;
            
            props.Value = item.Value;

            // The quality text must be an unsigned integer or this throws; corrupted entries carry
            // "0".
            props.SetQuality(uint.Parse(item.Quality));
            props.SourceTimestamp = (item.Timestamp);
            base.SetProperties(props);
        }

        /// <summary>
        /// This method set the item properties of this item and raises a PropertyChange event with the new value.
        /// </summary>
        /// <param name="value"></param>
        internal void SetProperties(object value, uint quality, DateTime sourcetimestamp, DateTime servertimestamp)
        {
            ItemProperties props = Properties;
            props.Value = value;
            props.SetQuality(quality);
            props.SourceTimestamp = sourcetimestamp;
            props.ServerTimestamp = servertimestamp;
            base.SetProperties(props);
        }

        /// <summary>
        /// Writes new value to the CSV Resource and updates the subscription
        /// </summary>
        public ItemProperties Write(ItemProperties newProperties)
        {
            // The new properties replace the current ones before the write, so the item shows the
            // new value even if the file write fails.
            Properties = newProperties;
            var item = new ItemContainer(this, newProperties.Value, newProperties.GetQuality(), newProperties.SourceTimestamp);
            
            ((CSVBundleServer)Server).WriteItemsUpdate(new List<ItemContainer>{item});

            return Properties;
        }

        #endregion Members



        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        #region IXmlSerializable Members (this would not be part of the interface and IXmlSerializable implementation if there were no nested properties needing access to their owner)

        /// <summary>
        /// this method is used in the deserialization process to set up a new class from an Xml file
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            reader.GetAttribute("Type");
            Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            BrowsePath = reader.GetAttribute("ID");
            Properties = new ItemProperties();
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            // Falls back to two known type names from referenced assemblies that the type lookup
            // may not find; any other unresolved name stops the load.
            if(Properties.DataType == null)
            {
                string sDataType = reader.GetAttribute("DataType");
                switch(sDataType)
                {
                    case "Opc.Ae.EventNotification":
                        Properties.DataType = typeof(Opc.Ae.EventNotification);
                        break;
                    case "Opc.Ua.ConditionState":
                        Properties.DataType = typeof(Opc.Ua.ConditionState);
                        break;
                    default:
                        LogTrace.WriteError("24040201 - Unknown datatype referenced for Calculation Item");
                        throw new ExternalException("24040201");
                }
            }
            Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            // Older XML without UseStatusCode makes the load throw.
            Properties.UseStatusCode = bool.Parse(reader.GetAttribute("UseStatusCode"));
        }

        /// <summary>
        /// this method is used in the serilization process to store the class in an Xml file
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("Name", GetOriginalName);
            //This is a LiteralString 
            writer.WriteAttributeString("ID", BrowsePath);
            // A null data type writes the attribute with no value, which cannot be resolved when
            // the XML is read back.
            writer.WriteAttributeString("DataType", Properties.DataType?.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            writer.WriteAttributeString("UseStatusCode", Properties.UseStatusCode.ToString());
        }
        #endregion

        public struct ItemUpdate
        {
            public string Alias;
            public bool CorruptedEntry;
            public bool IsSpecialQuality;
            public object Value;
            public string Quality;
            public DateTime Timestamp;
            public int MessageID;//required in case Timestamp are invalid

            /// <summary>
            /// Marks a line that could not be parsed: no alias and quality "0", so Set is false.
            /// </summary>
            public ItemUpdate(bool corruptedentry)
            {
                Value = null;
                Quality = 0.ToString();
                Timestamp = DateTime.MinValue;
                Alias = null;
                CorruptedEntry = corruptedentry;
                IsSpecialQuality = false;
                MessageID = -1;
            }

            public ItemUpdate(string alias, string value, string quality, DateTime timestamp, int iMessageID)
            {
                Value = value;
                Quality = quality;
                Timestamp = timestamp;
                Alias = alias;
                CorruptedEntry = false;
                // Quality is read as a status code; only bad codes whose flag bits match a defined
                // special quality are flagged.
                StatusCode code = new StatusCode(uint.Parse(Quality));
                if (StatusCode.IsBad(code))
                    IsSpecialQuality = Enum.IsDefined(typeof(CSVSArchiveServer.SpecialQuality), (int)code.FlagBits);
                else
                    IsSpecialQuality = false;
                MessageID = iMessageID;
            }

            /// <summary>
            /// An alias of "-1" also counts as unset.
            /// </summary>
            public bool Set => !string.IsNullOrEmpty(Alias) && Alias != "-1";

        }
    }
}

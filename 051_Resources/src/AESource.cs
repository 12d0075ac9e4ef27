namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Debugging;
    using Opc;
    using Resources.Extensions;
    using Opc.Ae;
    using Opc.Da;

    /// <summary>
    /// Serialized both through the binary formatter, where property update history is cleared
    /// first, and through the XML members below, which write only identity and a few property
    /// attributes.
    /// </summary>
    [Serializable]
    [XmlRootAttribute(ElementName = "Item")] //declaring the root element name to avoid the use of Type as an element name
    public class AESource : EItem, IXmlSerializable
    {
        /// <summary>
        /// Holds the list of event attributes used to turn an incoming event notification into a
        /// display value; with no attributes the whole notification is kept as the value.
        /// </summary>
        private DAValue valueconversion;
        /// <summary>
        /// Every property set is queued here as a shallow copy, so consumers can replay the changes
        /// made since they last drained the queue.
        /// </summary>
        private Queue<ItemProperties> propertyupdates = new Queue<ItemProperties>();

        public DAValue ValueConversion
        {
            get
            {
                return valueconversion;
            }

            set
            {
                valueconversion = value;
            }
        }

        /// <summary>
        /// The lock is taken on the current queue object and only guards the field read or swap;
        /// callers that enqueue or dequeue on the returned queue get no locking from it.
        /// </summary>
        public Queue<ItemProperties> PropertyUpdates
        {
            get
            {
                lock (propertyupdates)
                {
                    return propertyupdates;
                }
            }

            set
            {
                lock (propertyupdates)
                {
                    propertyupdates = value;
                }
            }
        }

        //serialization constructor
        internal AESource() : base(null, null) { }

        /// <summary>
        /// Creates a new <see cref="AESource"/> instance.
        /// </summary>
        public AESource(Resource parent, Opc.Ae.BrowseElement element) : base(parent, null)
        {

            // A null element leaves names, paths and data type unset, which is the case when the
            // instance is built only to be filled in later.
            if (element != null)
            {
                UserFriendlyName = element.Name;
                this.Alias = UserFriendlyName;
                BrowsePath = element.QualifiedName;
                // The directory path is the parent's path plus this source, so the parent's path
                // must already be complete when a child is created.
                if (parent != null)
                    DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), element.Name));
                this.Properties.DataType = typeof(EventNotification);
                _State = ItemState.Disconnected;
            }
            // Starts with an empty attribute list and a comma separator, so values stay as raw
            // notifications until attributes are chosen.
            valueconversion = new DAValue(new List<string>(), ',');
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
            // Requires the branch to be an EBranch whose server and computer are set; otherwise
            // the cast or the member access throws before the exception is decoded.
            var info = new ResourceInfo(((EBranch)Branch).Server.UserFriendlyName, ((EBranch)Branch).Server.Computer.UserFriendlyName);
            info.MessageLevel = Resources.ResourceInfo.Level.Error;
            info.Source = this.GetType().Name;
            // The HRESULT of the exception becomes the error code, so a COM failure keeps its
            // server-side code.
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
        /// This method returns the current properties of this Alarm & Event source item.
        /// </summary>
        public override ItemProperties Read()
        {
            return Properties;
        }

        /// <summary>
        /// This method removes the Alarm & Event source item from its subscription and deletes it.
        /// </summary>
        public override void Delete()
        {
            var success = false;
            // Starts at failure so the result stays a failure on every path that does not reach a
            // confirmed removal.
            Properties.ResultID = -2147467259; // E_FAIL

            // An inactive source is never detached from its subscription and never reaches the
            // base delete.
            if (!Active)
                return;

            try
            {
                success = Subscription.RemoveItems(new List<EItem>() { this });
            }
            catch (Exception e)
            {
                // A throwing removal marks the source inactive but skips the base delete, leaving
                // the item in place.
                CheckException(e, false);
                Active = false;
                return;
            }

            if (success)
            {
                Properties.ResultID = 0;
                Active = false;
                State = ItemState.Disconnected;
                Subscription = null;
            }
            else
            {
                // A removal that returns false is reported with the failure code set above and the
                // base delete still runs.
                CheckException(new ResultIDException(new ResultID(Properties.ResultID)), false);
            }

            base.Delete();
        }

        /// <summary>
        /// This method overrides the default setproperties with code that adds the properties to a queue used to track automatic updates of the item properties.
        /// </summary>
        public override void SetProperties(ItemProperties props)
        {
            // The copy is queued before the base call so the queued entry is a snapshot that later
            // edits to the same properties object do not change.
            PropertyUpdates.Enqueue((ItemProperties)props.ShallowCopy());
            
            base.SetProperties(props);
        }

        /// <summary>
        /// This method set the item properties of this item and raises a PropertyChange event with the new value.
        /// </summary>
        /// <param name="item"></param>
        public void SetProperties(EventNotification item)
        {
            // Changes the current properties object in place and passes it back through the
            // override, so each event also adds a queued snapshot.
            ItemProperties props = Properties;
            props.SetQuality((uint)item.Quality.QualityBits);
            props.ResultID = 0;
            props.SourceTimestamp = (item.Time);
            props.DataType = item.GetType();
            // The value is either the raw notification or the converted value, depending on the
            // attribute list.
            props.Value = SetValue(item);

            SetProperties(props);
        }

        /// <summary>
        /// Quality, time and type come from the first notification only; an empty array throws, and
        /// the stored value is the whole array.
        /// </summary>
        public void SetProperties(EventNotification[] values)
        {
            ItemProperties props = Properties;
            props.SetQuality((uint)values[0].Quality.QualityBits);
            props.ResultID = 0;
            props.SourceTimestamp = (values[0].Time);
            props.DataType = values[0].GetType();
            props.Value = values;

            SetProperties(props);
        }

        /// <summary>
        /// This method attempts to read all of the properities for this da item
        /// </summary>
        public bool GetProperties()
        {
            LogTrace.WriteInfo("Entering GetProperties for  " + UserFriendlyName + " item");

            Opc.ItemIdentifier[] ids = new Opc.ItemIdentifier[1];
            ids[0] = new Opc.ItemIdentifier();
            ids[0].ClientHandle = this;
            ids[0].ItemName = BrowsePath;

            ItemPropertyCollection properties;
            bool bSuccess = false;

            try
            {
                // The server pointer must be a DA server; any other kind makes the cast null and
                // the call throws.
                properties = (Server.Pointer as Opc.Da.Server).GetProperties(ids, null, true)[0];
            }
            catch (Exception)
            {
                throw;
            }

            // The result is true only when the request and every individual property succeed; a
            // failing property is skipped and the rest are still applied.
            if (properties.ResultID.Succeeded())
            {
                bSuccess = true;

                //loop through properties 
                ItemProperties props = Properties;
                foreach (ItemProperty prop in properties)
                {
                    //bad?

                    if (!prop.ResultID.Succeeded())
                    {
                        bSuccess = false;
                        continue;
                    }

                    switch (prop.ID.Code)
                    {
                        //data type
                        case 1:
                            if (prop.Value == null)
                                props.DataType = null;
                            else
                                props.DataType = Type.GetType(prop.Value.ToString());
                            break;
                        //value
                        case 2:
                            if (prop.Value == null)
                                props.Value = "N/A";
                            else
                                props.Value = prop.Value;
                            break;
                        //Quality
                        case 3:
                            if (prop.Value != null)
                                props.SetQuality((uint)((Opc.Da.Quality)prop.Value).QualityBits);
                            else
                                props.SetQuality((uint)(Opc.Da.Quality.Bad).QualityBits);
                            break;
                        //timestamp
                        case 4:
                            if (prop.Value != null)
                                props.SourceTimestamp=(DateTime)prop.Value;
                            break;
                        //writeable
                        case 5:
                            if (prop.Value == null)
                                props.Writeable = false;
                            else
                            {
                                // Only the access-rights values 2 and 3 count as writable.
                                props.Writeable = ((int)prop.Value == 3 || (int)prop.Value == 2);
                            }
                            break;
                        //description
                        case 6:
                        // Both property codes feed the same description field, so when both are
                        // present the later one in the collection wins.
                        case 101:
                            if (prop.Value == null)
                                props.Description = "";
                            else
                                props.Description = prop.Value.ToString();
                            break;
                        // Alarm Area Id
                        case 5003:
                            // Deliberately ignored so it is not logged as a custom property.
                            break;
                        //others
                        default:
                            LogTrace.WriteWarning("Item " + BrowsePath + " has a custom property.  OPC Expert will ignore this property (this is not an error condition).");
                            LogTrace.WriteWarning("prop.ID: " + prop.ID);
                            LogTrace.WriteWarning("prop.Description: " + prop.Description);
                            LogTrace.WriteWarning("prop.DataType: " + prop.DataType);
                            LogTrace.WriteWarning("prop.Value: " + prop.Value);
                            break;
                    }
                }

                SetProperties(props);
            }
            else
            {
                bSuccess = false;
            }

            LogTrace.WriteInfo("Leaving GetProperties for " + UserFriendlyName + " item");
            return bSuccess;
        }

        public bool Validate()
        {
            if(!Properties.Validated)
            if ((Server.Pointer as Opc.Server).iServer is OpcCom.Da20.Server)
                return ((OpcCom.Da20.Server)(Server.Pointer as Opc.Server).iServer).ElementisValid(BrowsePath);
            return true;
        }

        #endregion Members

        //use the valueconversion to set itemproperties value
        private object SetValue(EventNotification item)
        {
            // An empty attribute list keeps the notification itself as the value.
            if (valueconversion.Attributes.Count == 0)
                return item;
            else
                return ValueConversion.GetValue(item);
        }

        /// <summary>
        /// Clears the pending updates so the snapshots are not written out with the object.
        /// </summary>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            PropertyUpdates.Clear();
        }

        public XmlSchema GetSchema()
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
            // The type attribute is read and dropped because the type is resolved before this
            // method is called.
            reader.GetAttribute("Type");//ignore this attribute here since this is used for de-serializatio of different assemblies and is handled by the framework
            this.Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            BrowsePath = reader.GetAttribute("ID");
            Properties = new ItemProperties();
            // A data type name that cannot be resolved becomes null rather than failing the load.
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            // A missing or non-boolean Writeable attribute makes the load throw.
            Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            if (!String.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));
            // Loaded sources are marked validated, so Validate never queries the server for them.
            Properties.Validated=true;
        }

        /// <summary>
        /// this method is used in the serilization process to store the class in an Xml file
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            // Writes the original name rather than the alias, so a renamed alias is kept only in
            // the Alias attribute.
            writer.WriteAttributeString("Name", GetOriginalName);
            //This is a LiteralString 
            writer.WriteAttributeString("ID", BrowsePath);
            if(Properties.DataType!=null)
                writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            else
                writer.WriteAttributeString("DataType", typeof(UnknownType).ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            // The value -1 means no update rate, so the attribute is left out and reading leaves
            // the default.
            if (Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }
        #endregion
    }

}

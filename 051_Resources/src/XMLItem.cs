/*
 * Represents an item read from an XML document, holding its XML element and the branch it belongs
 * to. The constructor sets the defaults of string type, writeable and good quality, and marks the
 * item disconnected. Delete removes the item from its subscription, ignoring failures, and from
 * the server's item table; ReinitializeElement rebuilds the XML element from the first input item
 * of the virtual item held in Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Resources.Extensions;
using Debugging;
using ItemProperties = Resources.ItemProperties;

namespace Resources
{
    [Serializable]
    public class XMLItem : EItem
    {
        private const int ResultOk = 0;

        /// <summary>
        /// Left out of serialization, so after deserialization ItemElement is null until
        /// ReinitializeElement builds it again.
        /// </summary>
        [NonSerialized]
        private XElement itemelement;

        public XMLBranch GroupBranch { get; set; }

        public XElement ItemElement 
        {
            get
            {
                return itemelement;
            }

            private set
            {
                this.itemelement = value;
            }
        }
       
        #region CTOR

        /// <summary>
        /// With a null name only the base constructor runs; otherwise parent must not be null,
        /// since its directory path is copied. A null branch is logged, but construction goes on.
        /// </summary>
        public XMLItem(Resource parent, string name, XElement itemNode, XMLBranch _branch)
            : base(parent, null)
        {
            if (name != null)
            {
                this.ItemElement = itemNode;
                this.UserFriendlyName = name;
                this.Alias = name;
                this.GroupBranch = _branch;
                if (_branch == null)
                {
                    LogTrace.WriteError("this is and error");
                }

                this.BrowsePath = name;
                this.DirectoryPath.AddRange(parent.DirectoryPath);
                this.DirectoryPath.Add(new BrowseObject(this.GetType(), name));
                
                this.Properties.DataType = "string".GetType();
                //Default value is readable and writeable.
                Properties.Writeable = true;
                this.Properties.SetQuality((uint)Opc.Da.qualityBits.good);
                _State = ItemState.Disconnected;
            }
        }
        #endregion

       

        /// <summary>
        /// Ignores newProperties and returns the current properties unchanged.
        /// </summary>
        public ItemProperties Write(ItemProperties newProperties)
        {
            return Properties;
        }
        #region Event Handling Function
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata) {
            base.OnPropertyChanged(sender,edata);
        }
        #endregion

        /// <summary>
        /// Every code gets the base text; nothing is sent here, whatever bSendMessage is.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo info = new ResourceInfo(
                                    ((EBranch)Branch).Server.UserFriendlyName,
                                    ((EBranch)Branch).Server.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;
            info.ErrorCode = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);
            switch (info.ErrorCode)
            {
                default:
                    info.Description += base.CheckException(e, false);
                    return info.Description;
            }
        }

        /// <summary>
        /// Fields are copied by reference, so the copy shares reference-type fields such as the XML
        /// element with this item.
        /// </summary>
        public override object ShallowCopy()
        {
            return MemberwiseClone();
        }

        public override ItemProperties Read()
        {
            return Properties;
        }

        public override void Delete()
        {
            ItemProperties props = new ItemProperties();

            if (Subscription == null)
                return;


            props.ResultID = ResultOk;
            try
            {
                // Errors from the subscription are swallowed, so the item is still removed from
                // Server.Items and base.Delete still runs.
                Subscription.RemoveItems(new List<EItem>() {this});
            }
            catch
            {
            }
            Server.Items.Remove(this.GetItemIdentifier());
            base.Delete();
        }

        public override void SetProperties(ItemProperties props)
        {
            // Marks the current properties validated, then lets the base apply props.
            this.Properties.Validated = true;
            base.SetProperties(props);
        }

        public bool ReinitializeElement()
        {

            bool retval = false;
            // Tag must be an EVirtualItem whose first input item is an EItem; the new element
            // takes that item's alias, computer name, ProgID and server description. The method
            // returns true whenever nothing throws.
            lock (this)
            {
                itemelement = new XElement("Item",
                    new XAttribute("Name", (((Tag as EVirtualItem).InputItems[0]) as EItem).Alias),
                    new XAttribute("ComputerName",
                        (((Tag as EVirtualItem).InputItems[0]) as EItem).Server.Computer.UserFriendlyName),
                    new XAttribute("OpcServerProgID", (((Tag as EVirtualItem).InputItems[0]) as EItem).Server.ProgID),
                    new XAttribute("OpcServerName", (((Tag as EVirtualItem).InputItems[0]) as EItem).Server.Description)
                );
            }
            retval = true;


            return retval;
        }
    }
}

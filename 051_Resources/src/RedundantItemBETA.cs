/*
 * Presents one logical item held on several redundant servers as a single item. Its name, browse
 * path and children are read from the copy on the server the RedundantServer reports as current.
 * The constructor tags each copy with the wrapper and aligns their data types. Browse caches child
 * wrappers of the same type, and DeepCopy gives a clone its own deep-copied copies. The item
 * writes and reads itself as XML attributes plus an optional WatchDog child element, and has a
 * parameterless constructor for XmlSerializer. An instance read from XML holds no wrapped copies.
 */
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Resources
{
    [Serializable]
    [XmlRoot("Item")]
    public class RedundantItemBETA : EItem, IXmlSerializable
    {
        private List<EItem> m_wrappeditems = new List<EItem>();

        /// <summary>
        /// Child wrappers created by Browse, keyed by item identifier. Only RedundantItemBETA
        /// values are stored, which the cast in Browse relies on.
        /// </summary>
        private Dictionary<string, EItem> Attributes = new Dictionary<string, EItem>();

        /// <summary>
        /// Evaluated on every access, so it follows a server switch. First throws
        /// InvalidOperationException when no copy is on the current server.
        /// </summary>
        public EItem CurrentItem => m_wrappeditems.First(i => i.Server == ((RedundantServer)Server).CurrentServer);

        public List<EItem> WrappedItems => m_wrappeditems;
        /// <summary>
        /// Used by XmlSerializer. It passes a null parent and null properties, and ReadXml then
        /// fills in name, alias, path, properties and watchdog.
        /// </summary>
        public RedundantItemBETA() : base(null, null)
        {
            
        }

        public RedundantItemBETA(Resource parent, List<EItem> wrappeditems) : base(parent, wrappeditems.FirstOrDefault().Properties)
        {
            m_wrappeditems.AddRange(wrappeditems);
            UserFriendlyName = CurrentItem.UserFriendlyName;
            if (((RedundantServer)Server).IsExpertRedundancy)
            {
                List<string> browsepath = CurrentItem.BrowsePath.Split(new string[] { CurrentItem.Server.DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // The first segment is removed and then index 0 is read, so this branch needs a
                // path of at least two segments. "A/B/C/D" split on "/" gives "B/C", and "A/B"
                // gives "B".
                browsepath.RemoveAt(0);
                BrowsePath = browsepath.Count > 1 ? browsepath[0] + Server.DirectoryPathSeparator + browsepath[1] : browsepath[0];
            }
            else
                BrowsePath = CurrentItem.GetItemIdentifier();
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), CurrentItem.UserFriendlyName));
            m_wrappeditems.ForEach(e => e.Tag = this); 
            // Aligns the data type of the wrapper and of every copy with the first copy's.
            SetProperties(m_wrappeditems.First().Properties);
        }

        public override List<Resource> Browse()
        {
            List<Resource> browsedlist = CurrentItem.Browse();
            foreach (Resource browsed in browsedlist)
            {
                // An inner item that is already wrapped keeps its wrapper, as in the redundant
                // branch, so a repeated browse does not recreate it.
                if (Attributes.Values.Any(a => ((RedundantItemBETA)a).Contains(browsed as EItem)))
                    continue;
                var wrappeditems = ((RedundantServer)Server).CreateWrappedItems(browsed as EItem);
                var newItem = new RedundantItemBETA(this, wrappeditems);
                // Entries are keyed by item identifier, and a repeated browse replaces the
                // existing entry.
                Attributes[newItem.GetItemIdentifier()] = newItem;
            }
            return Attributes.Values.Cast<Resource>().ToList();
        }

        public override object DeepCopy()
        {
            List<EItem> wraplist = new List<EItem>(m_wrappeditems);
            RedundantItemBETA item = (RedundantItemBETA)base.DeepCopy();
            // The clone gets a fresh list of deep-copied items, so it shares no wrapped copy with
            // this instance.
            item.m_wrappeditems = new List<EItem>();
            foreach (EItem e in wraplist)
            {
                item.m_wrappeditems.Add((EItem)e.DeepCopy());
            }
            return item;
        }

        public bool Contains(EItem item)
        {
            return m_wrappeditems.Contains(item);
        }

        public override ItemProperties Read()
        {
            throw new NotImplementedException();
        }

        public override void Delete()
        {
            if (Subscription != null)
                Subscription.RemoveItems(new List<EItem>() { this });
            base.Delete();
        }

        public override void SetProperties(ItemProperties props)
        {
            if (this.Properties.DataType != props.DataType)
                this.Properties.DataType = props.DataType;
            // This loop runs on every call, so a copy whose type differs is set back to the
            // wrapper's type even when the wrapper's own type did not change.
            foreach (EItem item in this.WrappedItems)
            {
                if (item.Properties.DataType != this.Properties.DataType)
                    item.Properties.DataType = this.Properties.DataType;
            }
            base.SetProperties(props);
        }

        public int AddRef(EItem item)
        {
            m_wrappeditems.Add(item);
            return m_wrappeditems.Count;
        }

        internal override void Watchdog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Watchdog_PropertyChanged(sender, e);
        }

        internal void UpdateReference(EServer server)
        {
        }

        internal void UpdateItemValues(EItem item)
        {
            UserFriendlyName = item.UserFriendlyName;
            this.Alias = item.UserFriendlyName;
            this.Properties.Writeable = item.Properties.Writeable;
            this.Properties.DataType = item.Properties.DataType;
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            UserFriendlyName = reader.GetAttribute("Name");
            this.Alias = reader.GetAttribute("Alias"); 
            this.BrowsePath = reader.GetAttribute("ID");
            this.Properties = new ItemProperties();
            // The attribute holds the Type.ToString text written by WriteXml, such as
            // "System.Int32". Type.GetType returns null for names it cannot resolve without an
            // assembly qualifier.
            this.Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            // bool.Parse accepts the "True" or "False" that WriteXml writes, and throws when the
            // attribute is absent or holds any other text.
            this.Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            // The watchdog element is optional, because WriteXml writes it only when the watchdog
            // is configured.
            if (reader.ReadToDescendant(typeof(WatchDog).Name))
            {
                var serializer = new XmlSerializer(typeof(WatchDog));
                this.Watchdog = serializer.Deserialize(reader) as WatchDog;
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Alias", Alias);
            // The Name attribute comes from GetOriginalName but is read back into
            // UserFriendlyName.
            writer.WriteAttributeString("Name", this.GetOriginalName);
            writer.WriteAttributeString("ID", this.BrowsePath);
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            // The watchdog is serialized as a nested element after the attributes, so every
            // attribute has to be written first.
            if (Watchdog.Configured)
            {
                XmlSerializer serializer = new XmlSerializer(Watchdog.GetType());
                serializer.Serialize(writer, Watchdog);
            }
        }
    }
}

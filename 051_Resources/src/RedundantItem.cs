/*
 * Presents one logical item that exists on several redundant servers as a single item. The
 * constructor takes the per-server copies, sets each copy's Tag to the wrapper and aligns their
 * data types. Name, browse path and children come from whichever copy is on the server the
 * RedundantServer reports as current. Browse wraps and caches that copy's children, and DeepCopy
 * gives a clone its own copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Resources.Extensions;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Resources
{
    [Serializable]
    public class RedundantItem : EItem
    {
        /// <summary>
        /// Per-server copies of this item. The constructor needs at least one, since the base call
        /// reads the first copy's Properties, and one of them must be on the current server.
        /// </summary>
        private List<EItem> m_wrappeditems = new List<EItem>();

        /// <summary>
        /// Child wrappers created by Browse, keyed by item identifier. Only RedundantItem values
        /// are stored, which the cast in Browse relies on.
        /// </summary>
        private Dictionary<string, EItem> Attributes = new Dictionary<string, EItem>();

        /// <summary>
        /// Evaluated on every access, so it follows a server switch. First throws
        /// InvalidOperationException when no copy is on the current server.
        /// </summary>
        public EItem CurrentItem => m_wrappeditems.First(i => i.Server == ((RedundantServer)Server).CurrentServer);

        public List<EItem> WrappedItems => m_wrappeditems;

        public RedundantItem(Resource parent, List<EItem> wrappeditems) : base(parent, wrappeditems.FirstOrDefault().Properties)
        {
            m_wrappeditems.AddRange(wrappeditems);
            UserFriendlyName = CurrentItem.UserFriendlyName;
            if (((RedundantServer)Server).IsExpertRedundancy)
            {
                // Expert mode drops the first segment and keeps at most the next two, joined with
                // the wrapper's separator. "A/B/C/D" split on "/" becomes "B/C", and a one-segment
                // path "A" stays "A".
                List<string> browsepath = CurrentItem.BrowsePath.Split(new string[] { CurrentItem.Server.DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (browsepath.Count > 1)
                {
                    browsepath.RemoveAt(0);
                    BrowsePath = browsepath.Count > 1 ? browsepath[0] + Server.DirectoryPathSeparator + browsepath[1] : browsepath[0];
                }
                else
                    BrowsePath = browsepath[0];
            }
            else
                BrowsePath = CurrentItem.BrowsePath;
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            // The directory path is the parent's path plus an entry for this item under the
            // current copy's friendly name.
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
                if (Attributes.Values.Any(a => ((RedundantItem)a).Contains(browsed as EItem)))
                    continue;
                var wrappeditems = ((RedundantServer)Server).CreateWrappedItems(browsed as EItem);
                var newItem = new RedundantItem(this, wrappeditems);
                // Entries are keyed by item identifier, and a repeated identifier replaces the
                // earlier entry.
                Attributes[newItem.GetItemIdentifier()] = newItem;
            }
            return Attributes.Values.Cast<Resource>().ToList();
        }

        public override object DeepCopy()
        {
            List<EItem> wraplist = new List<EItem>(m_wrappeditems);
            RedundantItem item = (RedundantItem)base.DeepCopy();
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
                Subscription.RemoveItems(new List<EItem>() { this});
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
            // Returns the new number of copies, for example 3 after adding one to a wrapper of
            // two.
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
            // Alias is set to the friendly name as well.
            this.Alias = item.UserFriendlyName;
            this.Properties.Writeable = item.Properties.Writeable;
            this.Properties.DataType = item.Properties.DataType;
        }
    }
}

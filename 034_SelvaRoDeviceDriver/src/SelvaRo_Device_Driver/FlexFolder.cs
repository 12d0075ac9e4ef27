/*
 * A folder node in the device tree that holds child nodes keyed by ID and can search them
 * recursively. Its folder kind is carried by FlexType, while the interface's Type property returns
 * only the default ChildType and ignores assignments. Browse hands out a separate list of the
 * direct children, and FindChild descends through nested FlexFolder children depth-first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PlugIn;

namespace SelvaRo_Device_Driver
{
    [DebuggerDisplay("Type={GetType().Name} - {Name} ({ItemID})")]
    public class FlexFolder : IDeviceChild
    {
        public ChildType Type
        {
            get { return default(ChildType); }
            set { }
        }
        private string m_name;
        private string m_itemid;
        FlexItem.FlexType m_type;

        public FlexItem.FlexType FlexType
        {
            get { return m_type; }
            set { m_type = value; }
        }
        /// <summary>
        /// Keys are child IDs, which FindChild uses for its direct lookup before recursing.
        /// </summary>
        private Dictionary<string, IDeviceChild> m_children = new Dictionary<string, IDeviceChild>();
        public FlexFolder(string name, string folderid, FlexItem.FlexType foldertype)
        {
            Name = name;
            ItemID = folderid;
            m_type = foldertype;
        }
        public string ItemID
        {
            get { return m_itemid; }
            set { m_itemid = value; }
        }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public Dictionary<string, IDeviceChild> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }

        /// <summary>
        /// Returns a new list in dictionary order, so changing the list does not change Children.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        /// <summary>
        /// Tries a direct key match, then searches subfolders in enumeration order and returns the
        /// first hit; null means no match anywhere below, and a null childID throws from
        /// ContainsKey.
        /// </summary>
        internal IDeviceChild FindChild(string childID)
        {
            if (Children.ContainsKey(childID))
                return Children[childID];
            foreach (var child in Children)
            {
                if (child.Value is FlexFolder folder)
                {
                    var found = folder.FindChild(childID);
                    if (found != null)
                        return found;
                }
                else
                {
                    // For a non-folder child, this compares the folder's own ItemID, so the folder
                    // itself can be returned.
                    if (ItemID == childID)
                        return this;
                }
            }
            return null;
        }
    }
}

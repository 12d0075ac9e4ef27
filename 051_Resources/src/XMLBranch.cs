/*
 * A serializable resource-tree branch holding an XML group element and its own XML items; Browse
 * lists child branches then items, setting HasItems once items exist.
 */
using Resources.UserControls;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resources
{
    [Serializable]
    public class XMLBranch : EBranch
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized branch has a null element until
        /// ReinitializeElement rebuilds it.
        /// </summary>
        [NonSerialized]
        private XElement groupelement;
        public XElement GroupElement { get => groupelement; private set => groupelement = value; }
        public XMLBranch(Resource parent, string name, XElement groupnode) : base(parent, name)
        {
            groupelement = groupnode;
            UserFriendlyName = name;
        }
        public List<XMLItem> Items = new List<XMLItem>();
        public bool ReinitializeElement()
        {
            bool retval = false;
            lock (this)
            {
                // Replaces any earlier element with a new Turbine element whose TurbineNum child
                // holds UserFriendlyName; the method then returns true.
                groupelement = new XElement("Turbine", new XElement("TurbineNum", this.UserFriendlyName));
            }
            retval = true;
            return retval;
        }
        public override List<Resource> Browse()
        {
            List<Resource> resources = new List<Resource>();
            resources.AddRange(Branches.Values);
            resources.AddRange(Items);
            if (Items.Count > 0 && !HasItems) HasItems = true;
            return resources;
        }
    }
}

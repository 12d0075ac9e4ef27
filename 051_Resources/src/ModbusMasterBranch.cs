using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// ModbusMaster nodes represent Branches that have only Items
    /// Therefore they work as a leaf for the tree
    /// </summary>
    public class ModbusMasterBranch : EBranch
    {
        public ModbusMasterBranch(Resource parent, string sname) : base(parent, sname) { }

        //Returns the list of resources the browse function must return to OPC UA or other automation technology
        public override List<Resource> Browse()
        {
            // A new list on each call, so callers may change it without altering Items or
            // Branches.
            List<Resource> list = new List<Resource>(Items.Values);
            // Items always come before sub-branches in the returned list.
            list.AddRange(Branches.Values);
            return list;
        }
    }
}

namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// A grouping folder that never queries a server; its contents are whatever was added to it.
    /// </summary>
    [Serializable]
    public class ServerBranch : EBranch
    {
        /// <summary>
        /// Creates a new <see cref="ServerBranch"/> instance.
        /// </summary>
        public ServerBranch(Resource parent, string name) : base(parent, name)
        {
        }

        /// <summary>
        /// This method returns all the branches and items of this branch.
        /// </summary>
        /// <returns> A list of all the branches and items under the OPCServer</returns>
        public override List<Resource> Browse()
        {
            // Branches come before items, in the same order the other branches return them.
            List<Resource> resources = new List<Resource>();
            resources.AddRange(Branches.Values.Cast<Resource>());

            resources.AddRange(Items.Values.Cast<Resource>());

            //return all the elements (even new ones)
            return resources;
        }
    }
}

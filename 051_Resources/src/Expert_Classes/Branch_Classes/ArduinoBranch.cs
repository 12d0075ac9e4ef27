using Resources;

using System.ComponentModel.Design;

using Opc.Ua;




namespace Resources.Expert_Classes.Branch_Classes
{
    partial class ArduinoBranch : EBranch
    {
        /// <summary>
        /// All setup is left to the EBranch base constructor.
        /// </summary>
        public ArduinoBranch(Resource parent, string name) : base(parent, name)
        {
        }

        /// <summary>
        /// The server answers for a branch with the branch's own children (its pins).
        /// </summary>
        public override System.Collections.Generic.List<Resource> Browse()
        {
            var resources = new System.Collections.Generic.List<Resource>(Branches.Values);
            resources.AddRange(Items.Values);
            return resources;
        }
    }
}

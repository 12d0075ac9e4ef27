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
    }
}

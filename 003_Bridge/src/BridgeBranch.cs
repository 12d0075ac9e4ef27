using PlugIn;
using Resources;
using System.Collections.Generic;
using System.Linq;

namespace Bridge
{
    /// <summary>
    /// A Bridge branch is a device folder.
    /// </summary>
    internal class BridgeBranch : IDeviceChild
    {
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string ItemID { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string ServerID { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public ChildType Type { get => ChildType.Folder; set { } }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// This is set only by the EBranch constructor; it stays null for branches created from a
        /// name and browse path.
        /// </summary>
        private EBranch m_branch;
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="branch">The Bridge branch.</param>
        public BridgeBranch(EBranch branch)
        {
            // The browse path becomes the ItemID, so it is the key this folder is found under.
            Name = branch.UserFriendlyName;
            ItemID = branch.BrowsePath;
            Children = new Dictionary<string, IDeviceChild>();
            m_branch = branch;
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">The name of the branch.</param>
        /// <param name="browsepath">The browse path.</param>
        public BridgeBranch(string name, string browsepath)
        {
            // This overload builds a folder with no EBranch behind it, keeping the same empty
            // Children dictionary as the other constructor.
            Name = name;
            ItemID = browsepath;
            Children = new Dictionary<string, IDeviceChild>();
        }

        /// <summary>
        /// See <see cref="IDevice.Browse"/> for more information on this method.
        /// </summary>
        /// <returns>The device children</returns>
        public List<IDeviceChild> Browse()
        {
            // Returns a snapshot list of the children in dictionary order.
            return Children.Values.ToList();
        }
    }
}

using PlugIn;
using Resources;
using System.Collections.Generic;
using System.Linq;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    /// <summary>
    /// A plug-in node for a branch of the resource model (a Datapool or remote server's branch).
    /// </summary>
    public class RestBranch : IDeviceChild
    {
        public RestDevice Server { get; set; }
        public EBranch EBranch { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get => ChildType.Branch; set { } }
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// The friendly names from the root to this branch, joined by the branch's path separator.
        /// </summary>
        public string FullPath { get; set; }

        public RestBranch(RestDevice server, EBranch branch, string id, string name)
        {
            Server = server;
            EBranch = branch;
            ItemID = id;
            Name = name;
        }

        /// <summary>
        /// The resources under the branch, browsed from its server.
        /// </summary>
        public List<Resource> ResourceBrowse()
        {
            return EBranch.Browse();
        }

        /// <summary>
        /// The child nodes; a branch with none yet is browsed on its server first.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            if (Children.Count == 0)
            {
                foreach (Resource resource in ResourceBrowse())
                    Server.AddToChildrenHierarychy(this, resource);
            }
            return Children.Values.ToList();
        }
    }
}

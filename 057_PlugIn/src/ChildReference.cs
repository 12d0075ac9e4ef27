using System.Collections.Generic;

namespace PlugIn
{
    /// <summary>
    /// A node found by its id, with its browse path: the ancestors, root first, without the node.
    /// </summary>
    public class ChildReference
    {
        public IDeviceChild TheChild { get; set; }
        public List<IDeviceChild> BrowsePath { get; set; } = new List<IDeviceChild>();
    }
}

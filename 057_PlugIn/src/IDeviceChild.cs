using System.Collections.Generic;

namespace PlugIn
{
    /// <summary>
    /// A node of a plug-in's address space: branch, folder, item, method, argument …
    /// </summary>
    public interface IDeviceChild
    {
        /// <summary>The plug-in's id of the node, also its key in the parent's Children.</summary>
        string ItemID { get; set; }
        string Name { get; set; }
        /// <summary>The id the server shows for the node, set by the host.</summary>
        string ServerID { get; set; }
        ChildType Type { get; set; }
        uint TypeDefinition { get; set; }
        Dictionary<string, IDeviceChild> Children { get; set; }
        List<IDeviceChild> Browse();
    }

    /// <summary>
    /// A node that carries a value.
    /// </summary>
    public interface IDeviceItem : IDeviceChild
    {
        ItemProperties Properties { get; set; }
        /// <summary>Number of subscriptions that reference the item, kept by the host.</summary>
        int Refs { get; set; }
        bool Enabled { get; set; }
        int IncreaseRef();
        int DecreaseRef();
        void SetValue(object value);
    }

    /// <summary>
    /// A callable node with input and output arguments.
    /// </summary>
    public interface IDeviceMethod : IDeviceItem
    {
        List<IDeviceItem> GetInputArguments();
        List<IDeviceItem> GetOutputArguments();
        List<object> Call(List<object> arguments);
    }
}

using Org.Eclipse.Tahu.Protobuf;

namespace Resources
{
    /// <summary>
    /// This is a IEdgeNode required in the Sparkplug B Connection
    /// </summary>
    public interface ISparkplugB
    {
        /// <summary>
        /// Both members hold Tahu protobuf types, so implementers depend on the Sparkplug B schema.
        /// </summary>
        Payload.Types.Metric IMetric {get;set;}

        Payload IPayload {get;set;}
    }
}

namespace Resources.Modals
{
    /// <summary>
    /// The value is an object, so it is serialized as JSON by the receiver.
    /// </summary>
    public delegate void SendJsonAsync(string topic, object value);

    /// <summary>
    /// This is the interface for the UI display of Sparkplug B payload data in a view
    /// </summary>
    public interface IJsonTreeViewer
    {
        /// <summary>
        /// The send and receive handlers share one delegate type with a topic and a value.
        /// </summary>
        SendJsonAsync JsonSend {get;set;}

        SendJsonAsync JsonReceive {get;set;}
    }
}

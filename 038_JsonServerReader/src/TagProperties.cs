namespace Json_Server_Reader
{
    /// <summary>
    /// What a tree node shows: its topic, its payload (the server's message element or Sparkplug metrics) and the
    /// archive index of that message.
    /// </summary>
    public class TagProperties
    {
        public string Topic { get; set; }
        public object Payload { get; set; }
        public int MessageCount { get; set; }

        public TagProperties(string topic, object payload)
        {
            Topic = topic;
            Payload = payload;
        }
    }
}

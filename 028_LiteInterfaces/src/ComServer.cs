namespace LiteInterfaces
{
    /// <summary>An OPC COM server found in the registry.</summary>
    public class ComServer
    {
        public string ProgID { get; }
        public string Description { get; }
        public string Guid { get; }

        public ComServer(string progid, string description, string guid)
        {
            ProgID = progid;
            Description = description;
            Guid = guid;
        }

        public override string ToString() => string.IsNullOrEmpty(Description) ? ProgID : Description;
    }
}

using CommonInterfaces;

namespace UaServerConfiguration
{
    /// <summary>
    /// Progress payload of a connection test worker: which stage it reports, whether the stage is
    /// starting or has succeeded, and the text shown in the info window.
    /// </summary>
    public class ConnectionTestUpdate
    {
        public string result;
        public bool Starting;
        public bool Succeeded;
        public TestingStage Stage;
    }
}

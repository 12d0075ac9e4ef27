/*
 * Holds fixed identity values for three servers, each in its own static class with display and
 * service names, a description, a ProgID, a DLL file name, a URL path segment, a port and a
 * directory.
 */
namespace LiteInterfaces
{
    #region ExpertSimulationComServer

    /// <summary>
    /// As const fields, these values are copied into every assembly that reads them, so changing
    /// one means recompiling those callers too.
    /// </summary>
    public static class ExpertSimulationComServer
    {
        public const string UserFriendlyName = "Simulation Server";
        public const string ServiceName = "OPC Expert Simulation Server";
        public const string GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200713000000";
        public const string ProgID = "OPC.Expert.Simulation.Server";
        public const string Description = "OPC Expert Simulation DA Server";

        public const string DllName = "Bridge.dll";
        public const string EndPathURL = "Simulation";
        public const int Port = 57896;
        public const string Directory = "OPC Expert Simulation Server";
    }

    #endregion

    #region ExpertRestApiServer

    public static class ExpertRestApiServer
    {
        public const string UserFriendlyName = "Rest API Server";
        public const string ServiceName = "OPC Expert Rest API UA Server";
        public const string GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200722000000";
        public const string ProgID = "OPC.Expert.Rest.API.Server";
        public const string Description = "OPC Expert Rest API DA Server";

        /// <summary>
        /// The three groups use distinct ports (57896, 57900 and 59888), so their values never
        /// coincide.
        /// </summary>
        public const int Port = 57900;
        public const string DllName = "OPC Expert Rest API Plugin.dll";
        public const string EndPathURL = "RestApiServer";
        public const string Directory = "OPC Expert Rest API Server";
    }

    #endregion

    #region SelvaRoServer

    /// <summary>
    /// This group defines no GUID constant, unlike the other two.
    /// </summary>
    public static class SelvaRoServer
    {
        public const string UserFriendlyName = "SelvaRo";
        public const string ServiceName = "SelvaRo OPC UA Server";
        public const string Description = "SelvaRo OPC DA Server";
        public const string ProgID = "SelvaRo.OPC.DA.Server";

        public const string DllName = "SelvaRo.dll";
        public const string EndPathURL = "SelvaRo";
        public const int Port = 59888;
        public const string Directory = "Expert Resources";
    }

    #endregion

}

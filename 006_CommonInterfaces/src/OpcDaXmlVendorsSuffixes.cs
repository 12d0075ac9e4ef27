/*
 * Holds a fixed suffix string for one vendor's OPC DA XML server.
 */
namespace CommonInterfaces
{
    public struct OpcDaXmlVendorsSuffixes
    {
        public const string MeltelioScadaXmlDaServer = "WDP/SCAN";
    }
}

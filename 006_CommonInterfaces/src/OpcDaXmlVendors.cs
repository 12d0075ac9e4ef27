using System;
using System.Collections.Generic;

namespace CommonInterfaces
{
    public struct OpcDaXmlVendors
    {
        /// <summary>
        /// Enercon Scada Xml DA Server
        /// </summary>
        public const string EnerconScadaXmlDaServer = "Enercon Scada Xml DA Server";

        public static List<string> EnerconKnownEndpoints = new List<string>
        {
            "https://localhost:6010/WPD/SCAN",
            "http://localhost:8080/nordex/services/nordex_opc"
        };

        public static List<string> KnownEndpoints = new List<string>
        {
            "http://opcxml.demo-this.com/XmlDaSampleServer/Service.asmx"
        };

        /// <summary>
        /// Get all known endpoints for quick checking whether or not the application is running.
        /// </summary>
        public static List<string> GetKnownEndpoints()
        {
            // Returns a new list on each call, so callers can change it without touching the
            // static lists. The general endpoints come before the vendor-specific ones.
            List<string> strings = new List<string>();
            strings.AddRange(KnownEndpoints);
            strings.AddRange(EnerconKnownEndpoints);
            return strings;
        }

        /// <summary>
        /// Attempt to look up an OPC vendor by the endpoint.
        /// </summary>
        /// <param name="endpoint">endpoint to look up</param>
        public static bool FindVendor(string endpoint, out string vendor)
        {
            // The vendor stays null unless an endpoint matches, and the result is reported from
            // that value.
            vendor = null;
   
            foreach(string indx_endpoint in EnerconKnownEndpoints)
                if(indx_endpoint.ToLower() == endpoint.ToLower())
                {
                    vendor = EnerconScadaXmlDaServer;
                    return true;
                }

            return vendor != null;
        }
    }
}

/*
 * Discovers servers on a computer and reads or builds the Windows registry entries that describe
 * them. BrowseSpecific runs the per-protocol browse calls picked by a BrowseType flag mask. It
 * merges their results with servers read from the data pool cache file, then reconciles them
 * against the computer's Servers list, reusing existing instances and adding new ones. The
 * registry-reading helpers look up keys under ClassesRoot, relative to BrowsePath and IsLocal, and
 * most try the 32-bit view first and the 64-bit view only when that gives nothing usable. Two
 * static helpers assemble subkey, name and value tables used to register a server.
 */
using Microsoft.Win32;
using Resources.Extensions;
using static CommonInterfaces.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;

namespace Resources
{
    public partial class EComputer : Resource, IXmlSerializable
    {
        #region FUNCTIONS
        /// <summary>
        /// Returns the servers matching the flags in type, each being either the instance already
        /// held in Servers or a newly added one. A failing protocol does not stop the others: each
        /// exception is caught, and DA, AE and HDA fall back to manual browsing. Only the last
        /// exception stored in ex is passed to CheckException, once the whole list has been built.
        /// </summary>
        public List<EServer> BrowseSpecific(BrowseType type)
        {
            int Step = 0;
            Exception ex = null;
            var res = new List<EServer>();
            // When every bit of BrowseType.All is set, each protocol browse is attempted in a
            // fixed order. MQTT and REST are not browsed in this branch, and the Excel browse runs
            // only here.
            if ((type & BrowseType.All) == BrowseType.All)
            {
                Step = Step + 1;
                try { res.AddRange(BrowseForCSVServers()); } catch (Exception exx) { ex = exx; }
                Step = Step - 1;

                Step = Step + 1;
                // A DA browse failure is recorded and manual DA browsing is used instead; if that
                // fallback itself throws, the exception is not caught and leaves BrowseSpecific.
                try { res.AddRange(BrowseForDAServers()); } catch (Exception exx) { ex = exx; res.AddRange(this.BrowseForDAManually()); }
                Step = Step - 1;

                Step = Step + 1;
                try { res.AddRange(BrowseForAEServers()); } catch (Exception exx) { ex = exx; res.AddRange(BrowseForAEManually()); }
                Step = Step - 1;

                Step = Step + 1;
                try { res.AddRange(BrowseForExcel()); } catch (Exception exx) { ex = exx; }
                Step = Step - 1;

                Step = Step + 1;
                // Xi failures go straight to CheckException with false instead of being stored in
                // ex, so they are reported at once and never replace the exception reported at the
                // end.
                try { res.AddRange(BrowseForXiManually()); } catch (Exception exx) { CheckException(exx, false); }
                Step = Step - 1;

                Step = Step + 1;
                try { res.AddRange(BrowseForSQL()); } catch (Exception exx) { ex = exx; }
                Step = Step - 1;

                Step = Step + 1;
                try { res.AddRange(BrowseForHDAServers()); } catch (Exception exx) { ex = exx; res.AddRange(BrowseForHDAManually()); }
                Step = Step - 1;

                Step = Step + 1;
                try { res.AddRange(BrowseForUA()); } catch (Exception exx) { ex = exx; }
                Step = Step - 1;

            }
            else
            {
                // Otherwise each flag is tested on its own. For example, a mask of DA | UA runs
                // just the DA and UA browses, with the same manual fallbacks as the All branch.
                if ((type & BrowseType.HDA) == BrowseType.HDA)
                {
                    Step = Step + 1;
                    try { res.AddRange(BrowseForHDAServers()); Step = Step - 1; } catch (Exception exx) { ex = exx; res.AddRange(BrowseForHDAManually()); }
                }
                if ((type & BrowseType.CSV) == BrowseType.CSV)
                {
                    Step = Step + 1;
                    try { res.AddRange(BrowseForCSVServers()); Step = Step - 1; } catch (Exception exx) { ex = exx; }
                }
                if ((type & BrowseType.DA) == BrowseType.DA)
                {
                    Step = Step + 1;
                    try { res.AddRange(BrowseForDAServers()); Step = Step - 1; } catch (Exception exx) { ex = exx; res.AddRange(BrowseForDAManually()); }
                }
                if ((type & BrowseType.AE) == BrowseType.AE)
                {
                    Step = Step + 1;
                    try { res.AddRange(BrowseForAEServers()); Step = Step - 1; } catch (Exception exx) { ex = exx; res.AddRange(BrowseForAEManually()); }
                }
                if ((type & BrowseType.UA) == BrowseType.UA)
                {
                    Step = Step + 1;
                    try { res.AddRange(BrowseForUA()); Step = Step - 1; } catch (Exception exx) { ex = exx; }
                }
                // In this branch an Xi failure is stored in ex like the other protocols, unlike
                // the All branch, which reports it immediately.
                if ((type & BrowseType.Xi) == BrowseType.Xi)
                {
                    if ((type & BrowseType.Xi) == BrowseType.Xi) { try { res.AddRange(BrowseForXiManually()); } catch (Exception exx) { ex = exx; } }
                    Step = Step - 1;
                }
                if ((type & BrowseType.MQTT) == BrowseType.MQTT)
                {
                    if ((type & BrowseType.MQTT) == BrowseType.MQTT) { try { res.AddRange(BrowseForMQTTServers()); Step = Step - 1; } catch (Exception exx) { ex = exx; } }
                }
                if ((type & BrowseType.SQL) == BrowseType.SQL)
                {
                    Step = Step + 1;
                    try { res.AddRange(BrowseForSQL()); Step = Step - 1; } catch (Exception exx) { ex = exx; }
                }
                if ((type & BrowseType.REST) == BrowseType.REST)
                {
                    if ((type & BrowseType.REST) == BrowseType.REST) { try { res.AddRange(BrowseForRESTServers()); Step = Step - 1; } catch (Exception exx) { ex = exx; } }
                }
                if ((type & BrowseType.XMLDA) == BrowseType.XMLDA)
                {
                }
            }

            // Cached servers are filtered by their concrete type against the requested flags. For
            // example, with type = DA only OPCServer entries pass, while with All every cached
            // entry passes.
            List<EServer> returnvalue = new List<EServer>();
            // The cache file name comes from the shared configuration, so browse results from
            // earlier sessions can be offered even when a live browse fails.
            foreach (var cacheserver in this.BrowseCacheForServers(Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName))
            {
                bool toadd = false;
                if ((type & BrowseType.All) == BrowseType.All)
                    toadd = true;
                else if ((type & BrowseType.AE) == BrowseType.AE && cacheserver is AEServer)
                    toadd = true;
                else if ((type & BrowseType.CSV) == BrowseType.CSV && cacheserver is CSVBundleServer)
                    toadd = true;
                else if ((type & BrowseType.DA) == BrowseType.DA && cacheserver is OPCServer)
                    toadd = true;
                else if ((type & BrowseType.HDA) == BrowseType.HDA && cacheserver is HDAServer)
                    toadd = true;
                else if ((type & BrowseType.UA) == BrowseType.UA && cacheserver is UAServer)
                    toadd = true;
                else if ((type & BrowseType.Xi) == BrowseType.Xi && cacheserver is XiServer)
                    toadd = true;
                else if ((type & BrowseType.MQTT) == BrowseType.MQTT && cacheserver is MqttServerSubscriber)
                    toadd = true;
                else if ((type & BrowseType.REST) == BrowseType.REST && cacheserver is RestApiServer)
                    toadd = true;
                else if ((type & BrowseType.XMLDA) == BrowseType.XMLDA && cacheserver is OpcXmlServer)
                    toadd = true;
                if (toadd == true)
                {
                    // A cached server is appended only if no live result has the same identifier
                    // and the exact same type, so fresh browse results win over cached copies.
                    if (res.Exists(bs => bs.GetIdentifier() == cacheserver.GetIdentifier() && bs.GetType() == cacheserver.GetType()) == false)
                    {
                        res.Add(cacheserver);
                    }
                }
            }

            // Reconciles every result with the Servers list, so repeated browses do not create
            // duplicate server objects.
            foreach (EServer server in res)
            {
                // Any result at all marks the computer as having servers; the state is left
                // unchanged when res is empty.
                if (State != ComputerState.ServerArePresent) State = ComputerState.ServerArePresent;
                // Servers with no recorded source are tagged as found by a computer browse; cached
                // entries that already carry a source keep it.
                if (server.DiscoverySource == EServer.ServerDiscoveryType.Unknown)
                    server.DiscoverySource = EServer.ServerDiscoveryType.ComputerBrowse;
                // Matches use the ProgID identifier, compared in lower case, plus the exact
                // runtime type. For example, a result with ProgID "Vendor.Server.1" matches a held
                // server with ProgID "VENDOR.SERVER.1" of the same class.
                var online = this.Servers.FirstOrDefault((EServer s) => s.GetProgIDIdentifier().ToLower() == server.GetProgIDIdentifier().ToLower() && s.GetType() == server.GetType());
                // Several CSV bundles can share a ProgID, so a CSV match also needs equal
                // Settings, compared with ==, and an equal AppID.
                if (server is CSVBundleServer)
                {
                    online = this.Servers.FirstOrDefault((EServer s) =>
                        s.GetProgIDIdentifier().ToLower() == server.GetProgIDIdentifier().ToLower()
                        && s is CSVBundleServer
                        && (s as CSVBundleServer).Settings == (server as CSVBundleServer).Settings
                        && s.AppID == server.AppID
                        && s.GetType() == server.GetType());
                }
                // A new server is added to Servers and returned; otherwise the existing instance
                // is returned in its place, so callers keep working with the object already held.
                if (online == null)
                {
                    Servers.Add(server);
                    returnvalue.Add(server);
                }
                else
                { returnvalue.Add(online); }
            }

            // Reporting happens only after the list is complete, so servers found by the other
            // protocols are still returned when one protocol fails.
            if (ex != null) CheckException(ex, true);
            return returnvalue;
        }
        /// <summary>
        /// Returns at most one ArduinoServer, only for the local computer and only while Servers
        /// holds no ArduinoServer. The new server is not added to Servers here.
        /// </summary>
        public List<EServer> BrowseForArduino()
        {
            List<EServer> returnvalue = new List<EServer>();
            if (IsLocal == false) return returnvalue;
            if (Servers.Exists(s => s is ArduinoServer)) return returnvalue;

            // GetPortNames lists the serial port names present on this machine. A server is
            // created only if COM2 is among them, with the port set to 19200 baud, no parity, 8
            // data bits and one stop bit.
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            if (ports.Count() > 0)
            {
                if (ports.Contains("COM2"))
                {
                    System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort("COM2", 19200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
                    ArduinoServer server = new ArduinoServer(this, serialPort);
                    returnvalue.Add(server);
                }
            }

            return returnvalue;
        }
        #endregion

        #region SERVER HELPERS
        /// <summary>
        /// Builds a table of registry entries for a server, one row per entry. Column 0 holds the
        /// subkey path, column 1 the value name (empty for the default value) and column 2 the
        /// data. The array has 12 rows, or 14 when service is true, and rows are filled in order by
        /// pre-incrementing index.
        /// </summary>
        private static string[,] PopulateServerKeyArray(bool service, string host, string guid, string datasource, string progid, string description, string exepath, CommonInterfaces.Utilities.ServerConnectionType installtype)
        {
            Debugging.LogTrace.WriteMethodLog(true);

            int count = -1;

            count = 10 + 2;
            if (service) count = count + 2;

            string[,] data = new string[count, 3];


            int index = -1;

            //REGISTRYS
            string nothing = "";

            // For a remote install the method also writes to the registry directly, not just to
            // the returned table. It resolves host to its first IP address and stores it as
            // RemoteServerName under AppID\{guid} in ClassesRoot. If resolution yields no address,
            // First throws.
            if (installtype == CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_REMOTE_SERVER)
            {
                string ipaddress = (new EComputer(null, host)).ResolveIPAddresses().First().ToString();
                RegistryKey local = Registry.ClassesRoot;
                RegistryKey subkeyappid = local.CreateSubKey("AppID").CreateSubKey("{" + guid + "}");
                subkeyappid.SetValue("", description);
                subkeyappid.SetValue("RemoteServerName", ipaddress);

            }
            // Register AppId
            string localserverorservice = description;
            // The two APPID rows exist only for a service and come first; both carry the
            // description.
            if (service)
            {
                index = index + 1; data[index, 0] = (@"APPID\{" + guid + "}"); data[index, 1] = ""; data[index, 2] = localserverorservice;
                index = index + 1; data[index, 0] = (@"APPID\{" + guid + "}"); data[index, 1] = "LocalService"; data[index, 2] = localserverorservice;
            }
            // Paths are built as CLSID\{guid}, so guid is expected without braces, or they would
            // appear twice.
            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}"); data[index, 1] = ""; data[index, 2] = description;

            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}"); data[index, 1] = "OPCExpert"; data[index, 2] = installtype.ToString();
            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}"); data[index, 1] = "DataSource"; data[index, 2] = datasource;
            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}") + @"\Implemented Categories\{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}"; data[index, 1] = ""; data[index, 2] = "";
            // For a remote install this overwrites the row just filled instead of adding one, so
            // that category row becomes a RemoteServer subkey and the total row count is
            // unchanged.
            if (installtype == CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_REMOTE_SERVER)
            {
                data[index, 0] = (nothing + @"CLSID\{" + guid + "}") + @"\RemoteServer"; data[index, 1] = ""; data[index, 2] = "";
            }
            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}") + @"\Implemented Categories\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}"; data[index, 1] = ""; data[index, 2] = "";
            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}") + @"\Implemented Categories\{CC603642-66D7-48F1-B69A-B625E73652D7}"; data[index, 1] = ""; data[index, 2] = "";
            
            index = index + 1; data[index, 0] = (nothing + @"CLSID\{" + guid + "}") + @"\ProgId"; data[index, 1] = ""; data[index, 2] = progid;
            
            // These ProgID rows sit at the same root as the CLSID rows and point the ProgID back
            // to {guid}, completing the link in both directions.
            index = index + 1; data[index, 0] = progid; data[index, 1] = ""; data[index, 2] = "";
            index = index + 1; data[index, 0] = progid + @"\CLSID"; data[index, 1] = ""; data[index, 2] = "{" + guid + "}";
            
            index = index + 1; data[index, 0] = progid + @"\OPC"; data[index, 1] = ""; data[index, 2] = "";
            index = index + 1; data[index, 0] = progid + @"\OPC\Vendor"; data[index, 1] = ""; data[index, 2] = "Sample Systems Vendor";
            index = index + 1; data[index, 0] = progid + @"\OPC\Version"; data[index, 1] = ""; data[index, 2] = "7.1";

            // Checks that every allocated row was written. A mismatch is only printed to the
            // console, and the table is still returned.
            if (count != index + 1)
            { Console.WriteLine("Internal error, array size is different from array count"); }

            Debugging.LogTrace.WriteMethodLog(false);
            return data;
        }
        /// <summary>
        /// Builds a server's registry entries as RegistryKeySet objects, all strings except two
        /// binary values. Entries under CLSID\{guid}, the ProgID and APPID\{guid} are included for
        /// every install type; the Implemented Categories subkeys and OPC keys depend on
        /// installtype.
        /// </summary>
        private static List<RegistryKeySet> PopulateServerServiceKeyArray(string progid, string guid, string description, CommonInterfaces.Utilities.ServerConnectionType installtype, string StartID, string ItemPreID, string uaserverurl)
        {
            Debugging.LogTrace.WriteMethodLog(true);

            List<RegistryKeySet> data = new List<RegistryKeySet>();
            RegistryKeySet keys;

            //REGISTRYS
            string nothing = "";



            // Any leading GUIDPrefix and trailing GUIDSuffix characters are trimmed, so braces are
            // added exactly once when the paths below are formed.
            guid = guid.TrimStart(EServer.IdentifierSettings.GUIDPrefix);
            guid = guid.TrimEnd(EServer.IdentifierSettings.GUIDSuffix);

            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "", type: RegistryValueKind.String, value: description);
            data.Add(keys);// description

            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "AppID", type: RegistryValueKind.String, value: "{" + guid + "}");
            data.Add(keys);// guid



            keys = new RegistryKeySet(subkey: (@"CLSID\{" + guid + "}" + @"\ProgId"), name: "", type: RegistryValueKind.String, value: progid);
            data.Add(keys);// progid

            keys = new RegistryKeySet(subkey: (@"CLSID\{" + guid + "}" + @"\Implemented Categories"), name: "", type: RegistryValueKind.String, value: "");
            data.Add(keys);


            keys = new RegistryKeySet(subkey: progid, name: "", type: RegistryValueKind.String, value: description);
            data.Add(keys);

            keys = new RegistryKeySet(subkey: progid + @"\CLSID", name: "", type: RegistryValueKind.String, value: "{" + guid + "}");
            data.Add(keys);

            // Remote and store-and-forward installs each get a single category subkey. SOAP,
            // coffee-shop, historical and any other type fall to default, which adds three
            // category subkeys plus the OPC, vendor and version keys under the ProgID.
            switch (installtype)
            {
                case CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_REMOTE_SERVER:
                    keys = new RegistryKeySet(subkey: (nothing + @"CLSID\{" + guid + "}" + @"\Implemented Categories\{7DE5B060-E089-11d2-A5E6-000086339399}"), name: "", type: RegistryValueKind.String, value: "");
                    data.Add(keys);

                    break;
                case CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_STOREANDFORWARD_SERVER:
                    keys = new RegistryKeySet(subkey: (@"CLSID\{" + guid + "}" + @"\Implemented Categories\{58E13251-AC87-11D1-84D5-00608CB8A7E9}"), name: "", type: RegistryValueKind.String, value: "");
                    data.Add(keys);

                    break;
                case CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_SOAP_SERVER:
                case CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_COFFEESHOP_SERVER:
                case CommonInterfaces.Utilities.ServerConnectionType.OPCEXPERT_HISTORICAL_SERVER:
                default:
                    keys = new RegistryKeySet(subkey: (@"CLSID\{" + guid + "}" + @"\Implemented Categories\{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}"), name: "", type: RegistryValueKind.String, value: "");
                    data.Add(keys);

                    keys = new RegistryKeySet(subkey: (@"CLSID\{" + guid + "}" + @"\Implemented Categories\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}"), name: "", type: RegistryValueKind.String, value: "");
                    data.Add(keys);

                    keys = new RegistryKeySet(subkey: (@"CLSID\{" + guid + "}" + @"\Implemented Categories\{CC603642-66D7-48F1-B69A-B625E73652D7}"), name: "", type: RegistryValueKind.String, value: "");
                    data.Add(keys);


                    keys = new RegistryKeySet(subkey: (progid + @"\OPC"), name: "", type: RegistryValueKind.String, value: "");
                    data.Add(keys);

                    keys = new RegistryKeySet(subkey: (progid + @"\OPC\Vendor"), name: "", type: RegistryValueKind.String, value: "Sample Systems Vendor");
                    data.Add(keys);

                    keys = new RegistryKeySet(subkey: (progid + @"\OPC\Version"), name: "", type: RegistryValueKind.String, value: "7.1");
                    data.Add(keys);

                    break;
            }
            // These five values are written for every install type. The first one stores progid
            // here, whereas PopulateServerKeyArray stores installtype under the same value name;
            // DataSource takes StartID and Type takes installtype.ToString().
            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "OPCExpert", type: RegistryValueKind.String, value: progid);
            data.Add(keys);

            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "DataSource", type: RegistryValueKind.String, value: StartID);
            data.Add(keys);

            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "ItemPrefix", type: RegistryValueKind.String, value: ItemPreID);
            data.Add(keys);

            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "Type", type: RegistryValueKind.String, value: installtype.ToString());
            data.Add(keys);

            keys = new RegistryKeySet(subkey: @"CLSID\{" + guid + "}", name: "UAURL", type: RegistryValueKind.String, value: uaserverurl);
            data.Add(keys);

            keys = new RegistryKeySet(subkey: (@"APPID\{" + guid + "}"), name: "", type: RegistryValueKind.String, value: description);
            data.Add(keys);


            keys = new RegistryKeySet(subkey: (@"APPID\{" + guid + "}"), name: "LocalService", type: RegistryValueKind.String, value: description);
            data.Add(keys);

            // Each two-character string is parsed as one hexadecimal byte with Convert.ToByte base
            // 16, giving an 80-byte binary value that is stored as AccessPermission under
            // APPID\{guid}.
            byte[] perma = new string[]
            {
                    "01", "00", "04", "80", "30", "00", "00", "00", "40", "00", "00", "00", "00", "00", "00", "00",
                    "14", "00", "00", "00", "02", "00", "1c", "00", "01", "00", "00", "00", "00", "00", "14", "00",
                    "07", "00", "00", "00", "01", "01", "00", "00", "00", "00", "00", "01", "00", "00", "00", "00",
                    "01", "02", "00", "00", "00", "00", "00", "05", "20", "00", "00", "00", "20", "02", "00", "00",
                    "01", "02", "00", "00", "00", "00", "00", "05", "20", "00", "00", "00", "20", "02", "00", "00"
            }.Select(str => Convert.ToByte(str, 16)).ToArray();

            keys = new RegistryKeySet(subkey: (@"APPID\{" + guid + "}"), name: "AccessPermission", type: RegistryValueKind.Binary, value: perma);
            data.Add(keys);


            // Parsed the same way into another 80-byte array, which is stored as LaunchPermission.
            byte[] perms = new string[]
            {
                    "01", "00", "04", "80", "30", "00", "00", "00", "40", "00", "00", "00", "00", "00", "00", "00",
                    "14", "00", "00", "00", "02", "00", "1c", "00", "01", "00", "00", "00", "00", "00", "14", "00",
                    "1f", "00", "00", "00", "01", "01", "00", "00", "00", "00", "00", "01", "00", "00", "00", "00",
                    "01", "02", "00", "00", "00", "00", "00", "05", "20", "00", "00", "00", "20", "02", "00", "00",
                    "01", "02", "00", "00", "00", "00", "00", "05", "20", "00", "00", "00", "20", "02", "00", "00"
            }.Select(str => Convert.ToByte(str, 16)).ToArray();

            keys = new RegistryKeySet(subkey: (@"APPID\{" + guid + "}"), name: "LaunchPermission", type: RegistryValueKind.Binary, value: perms);
            data.Add(keys);

            Debugging.LogTrace.WriteMethodLog(false);
            return data;
        }
        #endregion

        #region API KEY
        /// <summary>
        /// Convenience overload that forwards to the four-argument AddServiceToRegistry, passing
        /// true as the last argument.
        /// </summary>
        public static void AddServiceToRegistry(string ServiceName, string Exepath, string servicearguments)
        {
            AddServiceToRegistry(ServiceName, Exepath, servicearguments, true);
        }
        #endregion

        #region REGISTRY READING
        /// <summary>
        /// This method get the EXE path of the passed AppID
        /// </summary>
        /// <param name="AppID">The APP ID you have to find an executable for</param>
        /// <returns>The name of the EXE path, or null if not found</returns>
        public string GetServerExe(string AppID)
        {
            // Scans every subkey of AppID and returns the name of the first one whose AppID value
            // equals the argument, ignoring case. The returned value is the subkey name, not a
            // path read from a value. If neither view matches, the result is null.
            RegistryKey din = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"AppID", false);
            if (din != null)
            {
                string[] names = din.GetSubKeyNames();
                foreach (string name in names)
                {
                    RegistryKey key = din.OpenSubKey(name);
                    if (key != null)
                    {
                        object keyAppid = key.GetValue("AppID");
                        if (keyAppid != null && keyAppid.ToString().ToLower() == AppID.ToLower())
                        {
                            return name; // Found it, so return.
                        }
                    }
                }
            }
            // The 64-bit view is scanned only when the 32-bit scan found no match.
            din = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"AppID", false);
            if (din != null)
            {
                string[] names = din.GetSubKeyNames();
                foreach (string name in names)
                {
                    RegistryKey key = din.OpenSubKey(name);
                    if (key != null)
                    {
                        object keyAppid = key.GetValue("AppID");
                        if (keyAppid != null && keyAppid.ToString().ToLower() == AppID.ToLower())
                        {
                            return name; // Found it, so return.
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Gets the location of the path of the InprocServer32 of the AppID (or CLSID) associated with the server. This happens if the directory includes spaces
        /// </summary>
        /// <param name="AppID">The AppID (or CLSID) that you want to look for in the registry</param>
        /// <returns>the String value of the Directory or executable, without quotes</returns>
        public string GetInProcLocation(string AppID)
        {
            // Reads the default value of CLSID\AppID\InprocServer32. AppID is appended as given,
            // so it must already have the form of the subkey name. A missing key, a missing value
            // or a logged exception leaves path empty.
            string path = "";
            try
            {
                RegistryKey app = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID + @"\InprocServer32", false);
                if (app != null)
                {
                    object pth = app.GetValue("");
                    app.Close();
                    if (pth != null)
                    {
                        path = pth.ToString();
                    }
                    else
                    {
                        path = "";
                    }
                }
                else
                {
                    path = "";
                }
            }
            catch (Exception ex)
            {
                path = "";
                Debugging.LogTrace.WriteError($@"17092601 - There was a problem trying to get the local path: ""{AppID}"". Error: {ex}");
            }
            // An empty result from the 32-bit view triggers the same read in the 64-bit view.
            if (!string.IsNullOrEmpty(path))
            {
            }
            else
            {
                try
                {
                    RegistryKey app = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID + @"\InprocServer32", false);
                    if (app != null)
                    {
                        object pth = app.GetValue("");
                        app.Close();
                        if (pth != null)
                        {
                            path = pth.ToString();
                        }
                        else
                        {
                            path = "";
                        }
                    }
                    else
                    {
                        path = "";
                    }
                }
                catch (Exception ex)
                {
                    path = "";
                    Debugging.LogTrace.WriteError($@"17092601 - There was a problem trying to get the local path: ""{AppID}"". Error: {ex}");
                }
            }
            // Quotes at both ends are stripped; for example, "C:\Program Files\x.dll" in quotes
            // becomes C:\Program Files\x.dll. Failure returns an empty string, never null.
            path = path.TrimStart('\"');
            path = path.TrimEnd('\"');
            return path;
        }
        /// <summary>
        /// Get the path of a local server, but if it is with inproc, it will be overridden by the GetInProcLocation since we don't need to edit in process.
        /// </summary>
        /// <param name="AppID">The AppID (or CLSID) that you want to look for in the registry</param>
        /// <returns>the String value of the Directory or executable, without quotes</returns>
        public string GetLocalPath(string AppID)
        {
            // Uses the same two-view lookup as GetInProcLocation, but for LocalServer32. When
            // LocalServer32 is absent it falls back to _LocalServer32 in the same view.
            string path = "";
            try
            {
                RegistryKey app = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID + @"\LocalServer32", false);
                if (app == null) app = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID + @"\_LocalServer32", false);
                if (app != null)
                {
                    object pth = app.GetValue("");
                    app.Close();
                    if (pth != null)
                    {
                        path = pth.ToString();
                    }
                    else
                    {
                        path = "";
                    }
                }
            }
            catch (Exception ex)
            { Debugging.LogTrace.WriteError($@"17092601 - There was a problem trying to get the local path: ""{AppID}"". Error: {ex}"); }
            // Only an empty result from the 32-bit view leads to the 64-bit lookup.
            if (!string.IsNullOrEmpty(path))
            {
            }
            else
            {
                try
                {
                    RegistryKey app = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID + @"\LocalServer32", false);
                    if (app == null) app = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID + @"\_LocalServer32", false);
                    if (app != null)
                    {
                        object pth = app.GetValue("");
                        app.Close();
                        if (pth != null)
                        {
                            path = pth.ToString();
                        }
                        else
                        {
                            path = "";
                        }
                    }
                    else
                    {
                        path = "";
                    }
                }
                catch (Exception ex)
                {
                    path = "";
                    Debugging.LogTrace.WriteError($@"17092601 - There was a problem trying to get the local path: ""{AppID}"". Error: {ex}");
                }
            }
            // Only quotes at the very ends are removed, so arguments after a quoted path stay. For
            // example, a quoted C:\a b\s.exe followed by -x becomes C:\a b\s.exe" -x.
            path = path.TrimStart('\"');
            path = path.TrimEnd('\"');
            return path;
        }
        /// <summary>
        /// Gets the name of the server in the DCOM Config
        /// </summary>
        public string GetDCOMConfigName(string AppID)
        {
            // Reads the default value of AppID\AppID. If that value is null, ToString throws; the
            // exception is swallowed and the result stays empty, so the 64-bit view is tried.
            RegistryKey appid = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"AppID\" + AppID, false);
            string returnvalue = "";
            try
            {
                if (appid != null)
                {
                    returnvalue = appid.GetValue("").ToString();
                    appid.Close();
                }
                else { }
            }
            catch (Exception) { }
            if (returnvalue == "")
            {
                // In the 64-bit view a missing key returns a fixed explanatory message, and a
                // failed read returns the AppID argument itself.
                appid = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"AppID\" + AppID, false);
                try
                {
                    if (appid != null)
                    {
                        returnvalue = appid.GetValue("").ToString();
                        appid.Close();
                    }
                    else
                    {
                        returnvalue = "This server does not have a proper AppID so OPC Expert could not read the information.";
                    }
                }
                catch (Exception) { returnvalue = AppID; /* If cannot find the friendly name, then use the AppID */ }
            }
            return returnvalue;
        }
        /// <summary>
        /// Gets the DCOM identity of the server
        /// </summary>
        public string GetDCOMIdentity(string AppID)
        {
            // Reads the RunAs value of AppID\AppID. A missing value makes ToString throw, which is
            // swallowed, so the 64-bit view is tried next.
            RegistryKey appid = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"AppID\" + AppID, false);
            string returnvalue = "";
            try
            {
                if (appid != null)
                {
                    returnvalue = appid.GetValue("RunAs").ToString();
                    appid.Close();
                }
                else { }
            }
            catch (Exception) { }
            if (returnvalue == "")
            {
                appid = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"AppID\" + AppID, false);
                try
                {
                    if (appid != null)
                    {
                        returnvalue = appid.GetValue("RunAs").ToString();
                        appid.Close();
                    }
                    else
                    {
                        returnvalue = "This server does not have a proper AppID so OPC Expert could not read the information.";
                    }
                }
                catch (Exception) { returnvalue = ""; }
            }
            // An identity still empty after both views becomes "System". For example, a key with
            // no RunAs value in either view yields "System", while a key absent from the 64-bit
            // view yields the fixed message instead.
            if (returnvalue == "") returnvalue = "System";
            UAServer c = new UAServer();
            return returnvalue;
        }
        /// <summary>
        /// Gets the APPID associated with the CLSID
        /// </summary>
        /// <param name="AppID">the CLSID of the server</param>
        public string GetAppID(string AppID)
        {
            // Reads the AppID value under CLSID\AppID, 32-bit view first, then 64-bit. The
            // argument itself is the fallback whenever nothing is found or a read fails.
            RegistryKey appid = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID, false);
            string returnvalue = "";
            try
            {
                if (appid != null)
                {
                    returnvalue = appid.GetValue("AppID").ToString();
                    appid.Close();
                }
                else { }
            }
            catch (Exception) { }
            if (returnvalue == "")
            {
                appid = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, @"CLSID\" + AppID, false);
                try
                {
                    if (appid != null)
                    {
                        returnvalue = appid.GetValue("AppID").ToString();
                        appid.Close();
                    }
                    else { }
                }
                catch (Exception) { returnvalue = AppID; }
            }
            // After this line the result is non-empty unless the argument was empty.
            if (returnvalue == "") returnvalue = AppID;
            return returnvalue;
        }
        /// <summary>
        /// Based on an APPID it returns the service name attached to it
        /// </summary>
        public string GetServiceName(string AppID)
        {
            // Reads LocalService under AppID\AppID in the 32-bit view only, with no 64-bit
            // fallback. The null-conditional calls return null when the key or the value is
            // missing.
            RegistryKey regnew = CommonInterfaces.Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, "AppID\\" + AppID, false);
            string name = regnew?.GetValue("LocalService")?.ToString();
            regnew?.Close();
            return name;
        }
        #endregion
    }
}

using static CommonInterfaces.Interfaces;
using Opc.Ua.Client;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.Linq;
using Trigger = Resources.Trigger;

namespace Resources.InterProcess
{
    /// <summary>
    /// Stateless static helpers: every method works only on its arguments and the objects reachable
    /// from them, and several are extension methods on List, XElement or xml model types.
    /// </summary>
    public static class ResourceTransformations
    {
        /// <summary>
        /// Converteer resources naar xml
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        public static List<xmlComputer> GetCacheItemsFromResources(this List<Resource> resources)
        {
            // The result holds one xmlComputer per distinct computer, identified by its
            // upper-cased BrowsePath in Parameters[Name]. Four passes run in order: computers,
            // servers, branches, items. Each later pass creates any missing computer and server
            // before using it, so a branch or item is placed correctly even when its ancestors are
            // absent from the input list.
            List<xmlComputer> cacheitems = new List<xmlComputer>();
            xmlComputer cacheitem;

            //computers
            foreach (Resource comp in resources.Where(r => r is EComputer))
            {
                // Case-insensitive duplicate check: CreateXmlComputer stores the name already
                // upper-cased, and both sides are upper-cased here. For example, resources with
                // BrowsePath "plc01" and "PLC01" produce a single entry.
                if (cacheitems.Exists(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToUpper() == comp.BrowsePath.ToUpper()))
                    continue;
                cacheitem = CreateXmlComputer(comp as EComputer);
                cacheitems.Add(cacheitem);
            }

            //servers
            xmlServer xserv;

            // Server pass. For each EServer, its computer node is created on first sight, and the
            // server is added under it once. Server identity is its identifier compared in lower
            // case.
            foreach (Resource serv in resources.Where(r => r is EServer))
            {
                cacheitem = new xmlComputer();
                if (!cacheitems.Exists(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToUpper() == (serv as EServer).Computer.BrowsePath.ToUpper()))
                //als de computer nog niet bestaat
                {
                    cacheitem = CreateXmlComputer((serv as EServer).Computer);
                    cacheitems.Add(cacheitem);
                }

                // This lookup cannot miss, because the computer either matched before or was just
                // added under the same upper-cased name.
                cacheitem = cacheitems.First(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToUpper() == (serv as EServer).Computer.BrowsePath.ToUpper());

                // The xml model exposes GetIdentifier as a property, while EServer has a
                // GetIdentifier() method. Both sides are lower-cased before they are compared.
                if (!cacheitem.Servers.Exists(s => s.GetIdentifier.ToLower() == (serv as EServer).GetIdentifier().ToLower()))
                //de server bestaat nog niet
                {
                    xserv = CreateXmlServer(serv as EServer);
                    cacheitem.Servers.Add(xserv);
                }
            }

            //branches
            xmlBranch xbranch;
            // Branch pass. The computer and server are resolved exactly as in the server pass.
            // AddBranches then makes sure the whole chain, from the top-level branch down to this
            // one, exists under the server, reusing any nodes already present.
            foreach (Resource branch in resources.Where(r => r is EBranch))
            {
                cacheitem = new xmlComputer();
                xserv = new xmlServer();
                xbranch = new xmlBranch();

                if (!cacheitems.Exists(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToUpper() == (branch as EBranch).Server.Computer.BrowsePath.ToUpper()))
                //als de computer nog niet bestaat
                {
                    cacheitem = CreateXmlComputer((branch as EBranch).Server.Computer);
                    cacheitems.Add(cacheitem);
                }

                cacheitem = cacheitems.First(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToUpper() == (branch as EBranch).Server.Computer.BrowsePath.ToUpper());

                if (!cacheitem.Servers.Exists(s => s.GetIdentifier.ToLower() == (branch as EBranch).Server.GetIdentifier().ToLower()))
                //de server bestaat nog niet
                {
                    xserv = CreateXmlServer((branch as EBranch).Server);
                    cacheitem.Servers.Add(xserv);
                }

                // As with the computer, this First succeeds because the server was found or added
                // just above.
                xserv = cacheitem.Servers.First(s => s.GetIdentifier.ToLower() == (branch as EBranch).Server.GetIdentifier().ToLower());

                // The returned deepest branch is not needed here; only the side effect of building
                // the branch chain matters.
                AddBranches(xserv, branch);
            }

            //items
            xmlComputer cachecomputer;
            xmlServer cacheserver;
            xmlBranch cachebranch;
            xmlItem xitem;

            // Item pass. The cast in the foreach is safe because the Where has already filtered to
            // EItem instances.
            foreach (EItem item in resources.Where(r => r is EItem))
            {
                cachecomputer = new xmlComputer();
                cacheserver = new xmlServer();
                cachebranch = new xmlBranch();

                // The existence check lower-cases and the lookup below upper-cases. Both compare
                // the same BrowsePath without regard to case.
                if (!cacheitems.Exists(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToLower() == (item as EItem).Server.Computer.BrowsePath.ToLower()))
                //als de computer nog niet bestaat
                {
                    cachecomputer = CreateXmlComputer(item.Server.Computer);
                    cacheitems.Add(cachecomputer);
                }

                cachecomputer = cacheitems.First(c => c.Parameters[xmlComputer.ParameterConstants.Name].ToUpper() == (item as EItem).Server.Computer.BrowsePath.ToUpper());

                if (!cachecomputer.Servers.Exists(s => s.GetIdentifier.ToLower() == (item as EItem).Server.GetIdentifier().ToLower()))
                //de server bestaat nog niet
                {
                    cacheserver = CreateXmlServer(item.Server);
                    cachecomputer.Servers.Add(cacheserver);
                }

                cacheserver = cachecomputer.Servers.First(s => s.GetIdentifier.ToLower() == (item as EItem).Server.GetIdentifier().ToLower());

                // AddBranches returns the xmlBranch that matches the item's direct parent branch.
                // It returns null when the item's parent is not a branch, meaning the item sits
                // directly on the server.
                cachebranch = AddBranches(cacheserver, item);

                // Passing false leaves out UpdateRate. CreateXmlItem still adds it for an
                // EVirtualItem.
                xitem = CreateXmlItem(item, false);

                if (xitem != null)
                {
                    // The item lands under its deepest branch when it has one, otherwise directly
                    // in the server's item list.
                    if (cachebranch == null)
                        cacheserver.Items.Add(xitem);
                    else
                        cachebranch.Items.Add(xitem);
                }
            }

            return cacheitems;
        }

        /// <summary>
        /// als een branch door een redundante server wordt opgezocht, wordt automatisch de naam gewijzigd door de server
        /// deze functie berekend wat die naam geworden is
        /// </summary>
        /// <param name="computername"></param>
        /// <param name="separator"></param>
        /// <param name="redundantid"></param>
        /// <returns></returns>
        public static string GetWrappedBranchIDFromRedundantID(string computername, string separator, string redundantid)
        {
            // Builds the wrapped branch ID as the computer name followed by the redundant ID with
            // its first two segments removed. Example: computername "HOSTA", separator "/",
            // redundantid "R/SRV/Area/Line" splits to [R, SRV, Area, Line], drops two to [Area,
            // Line], and returns "HOSTA/Area/Line". Exactly two segments yield "HOSTA/". With
            // fewer than two segments, the second RemoveAt throws ArgumentOutOfRangeException.
            List<string> splitted = redundantid.Split(new string[] { separator }, StringSplitOptions.None).ToList();
            splitted.RemoveAt(0);
            splitted.RemoveAt(0);
            string result = computername + separator + string.Join(separator, splitted.ToArray());

            return result;
        }

        /// <summary>
        /// Converteer een xmlserver naar een server onder de gegeven computer
        /// </summary>
        /// <param name="computer"></param>
        /// <param name="serv"></param>
        /// <returns></returns>
        public static EServer GetServerFromXmlServer(EComputer computer, xmlServer serv)
        {
            // Dispatches on the stored Type parameter to build the matching EServer subclass under
            // the given computer. An unrecognised type returns null before the computer is
            // changed. Every recognised type then goes through the shared tail below:
            // deduplication by UserFriendlyName, state update, DiscoverySource and Alias.
            EServer server = null;

            if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(OPCServer).Name)
            {
                string progid = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ProgID) ? serv.Parameters[xmlServer.ParameterConstants.ProgID] : "";
                string instance = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.Name) ? serv.Parameters[xmlServer.ParameterConstants.Name] : "";
                Opc.URL url = new Opc.URL("opcda://" + (computer.IsLocal ? computer.BrowsePath : computer.UserFriendlyName) + "/" + progid + "/{" + serv.Parameters[xmlServer.ParameterConstants.GUID] + "}");
                Opc.Da.Server opcserver = new Opc.Da.Server(new OpcCom.Factory(), url);
                opcserver.sProgId = progid;
                try
                {
                    // Three-step fallback for the class id. First the stored GUID is parsed. If
                    // that throws, the class id is resolved from the ProgID on the host. If that
                    // also throws, a default Guid is used so that construction can continue.
                    opcserver.gClsid = new Guid(serv.Parameters[xmlServer.ParameterConstants.GUID]);
                }
                catch (Exception)
                {
                    try
                    {
                        opcserver.gClsid = CommonInterfaces.Interfaces.GUIDFromProgID(computer.IsLocal ? computer.BrowsePath : computer.UserFriendlyName, opcserver.sProgId);
                    }
                    catch (Exception)
                    {
                        opcserver.gClsid = new Guid();
                    }
                }

                // Strips a trailing " (progid)" suffix from the stored display name. Example:
                // instance "Line Server (My.Prog.1)" with progid "My.Prog.1" becomes "Line
                // Server".
                instance = instance.Replace(" (" + progid + ")", "");
                opcserver.Description = instance;
                server = new OPCServer(computer, opcserver);
                try
                {
                    // Each optional setting is parsed in its own try block, so a malformed value
                    // affects only that setting. A missing key gives 0 or false. A value that
                    // fails to parse leaves the property as the constructor set it.
                    server.iConnectionWaitTime = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ConnectionWait) ? int.Parse(serv.Parameters[xmlServer.ParameterConstants.ConnectionWait]) : 0;
                }
                catch (Exception)
                {
                }
                try
                {
                    server.iMaxAmountofItemsSubcription = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.MaxItemsSub) ? int.Parse(serv.Parameters[xmlServer.ParameterConstants.MaxItemsSub]) : 0;
                }
                catch (Exception)
                {
                }
                try
                {
                    server.bReconnectFailtoAdd = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ReconnectFailtoAdd) ? bool.Parse(serv.Parameters[xmlServer.ParameterConstants.ReconnectFailtoAdd]) : false;
                }
                catch (Exception)
                {
                }
            }
            else
            if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(OpcXmlServer).Name)
            {
                string progid = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ProgID) ? serv.Parameters[xmlServer.ParameterConstants.ProgID] : "";
                string instance = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.Name) ? serv.Parameters[xmlServer.ParameterConstants.Name] : "";
                // Same layout as the DA case but with the opcxml scheme and factory. Here the GUID
                // is parsed with no fallback, so a malformed GUID throws out of this method.
                Opc.URL url = new Opc.URL("opcxml://" + (computer.IsLocal ? computer.BrowsePath : computer.UserFriendlyName) + "/" + progid + "/{" + serv.Parameters[xmlServer.ParameterConstants.GUID] + "}");
                Opc.Da.Server opcserver = new Opc.Da.Server(new OpcXml.Factory(), url);
                opcserver.sProgId = progid;
                opcserver.gClsid = new Guid(serv.Parameters[xmlServer.ParameterConstants.GUID]);
                instance = instance.Replace(" (" + progid + ")", "");
                opcserver.Description = instance;
                server = new OpcXmlServer(computer, opcserver);
                try
                {
                    server.iConnectionWaitTime = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ConnectionWait) ? int.Parse(serv.Parameters[xmlServer.ParameterConstants.ConnectionWait]) : 0;
                }
                catch (Exception)
                {
                }
                try
                {
                    server.iMaxAmountofItemsSubcription = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.MaxItemsSub) ? int.Parse(serv.Parameters[xmlServer.ParameterConstants.MaxItemsSub]) : 0;
                }
                catch (Exception)
                {
                }
                try
                {
                    server.bReconnectFailtoAdd = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ReconnectFailtoAdd) ? bool.Parse(serv.Parameters[xmlServer.ParameterConstants.ReconnectFailtoAdd]) : false;
                }
                catch (Exception)
                {
                }
            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(ArduinoServer).Name)
            {
                //     Instance of the object
                string Url = serv.Parameters.ContainsKey(xmlServer.ParameterConstants.ProgID) ? serv.Parameters[xmlServer.ParameterConstants.ProgID] : "";
                // The ProgID parameter holds the serial port name. The port is opened with fixed
                // settings of 19200 baud, no parity, 8 data bits and one stop bit. A missing
                // ProgID gives an empty port name.
                System.IO.Ports.SerialPort arduino = new System.IO.Ports.SerialPort(Url, 19200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
                server = new ArduinoServer(computer, arduino);
            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(XiServer).Name)
            {
                // Xi servers need both the Name and URL parameters; either one missing throws from
                // the indexer.
                Xi.Contracts.Data.ServerEntry se = new Xi.Contracts.Data.ServerEntry();
                se.ServerDescription = new Xi.Contracts.Data.ServerDescription();
                se.ServerDescription.ServerName = serv.Parameters[xmlServer.ParameterConstants.Name];
                se.ServerDescription.ServerDiscoveryUrl = serv.Parameters[xmlServer.ParameterConstants.URL];

                server = new XiServer(computer, se);
            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(UAServer).Name)
            {
                // The UA server is described by a single discovery URL and an application name,
                // both read from the parameters.
                Opc.Ua.ApplicationDescription ad = new Opc.Ua.ApplicationDescription();
                ad.DiscoveryUrls = new Opc.Ua.StringCollection();
                ad.DiscoveryUrls.Add(serv.Parameters[xmlServer.ParameterConstants.URL]);
                ad.ApplicationName = new Opc.Ua.LocalizedText(serv.Parameters[xmlServer.ParameterConstants.Name]);
                server = new UAServer(computer, ad);

            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(MqttServerSubscriber).Name)
            {
                //create the server
                string subscribe = serv.Parameters.ContainsKey("OriginalStringOptions") ? serv.Parameters["OriginalStringOptions"] : serv.Parameters[xmlServer.ParameterConstants.Options];
                // The raw "OriginalStringOptions" text is preferred over Options when both are
                // stored. Options must exist when the raw key is absent.
                server = new MqttServerSubscriber(computer, serv.Parameters[xmlServer.ParameterConstants.URL], subscribe);

            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(RestApiServer).Name)
            {
                //create the server
                string subscribe = serv.Parameters.ContainsKey("OriginalStringOptions") ? serv.Parameters["OriginalStringOptions"] : serv.Parameters[xmlServer.ParameterConstants.Options];
                // The REST server reads its options the same way as the MQTT subscriber above,
                // preferring the raw options string.
                server = new RestApiServer(computer, serv.Parameters[xmlServer.ParameterConstants.URL], subscribe);

            }

            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(RedundantServer).Name)
            {
                //redundant mag pas aangemaakt worden als de andere al bestaan
                List<EServer> wrappedservers = new List<EServer>();
                // Each wrapped server is rebuilt recursively. One whose Location equals this
                // computer's BrowsePath reuses this computer. Any other gets a new EComputer with
                // a null network, named by its Location.
                foreach (xmlServer xs in (serv as xmlRedundantServer).Servers.ToList())
                {
                    if (xs.Parameters[xmlServer.ParameterConstants.Location] == computer.BrowsePath)
                        wrappedservers.Add(GetServerFromXmlServer(computer, xs));
                    else
                        wrappedservers.Add(GetServerFromXmlServer(new EComputer(null, xs.Parameters[xmlServer.ParameterConstants.Location]), xs));
                }

                RedundantServer.FailOverMode failover = (RedundantServer.FailOverMode)Enum.Parse(typeof(RedundantServer.FailOverMode), serv.Parameters[xmlRedundantServer.ParameterConstants.FailOverMode]);
                bool promotetoprimary = bool.Parse(serv.Parameters[xmlRedundantServer.ParameterConstants.PromoteToPrimary]);

                throw new NotImplementedException();
            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(EVirtualServer).Name)
            {
                // A virtual server is created with no backing source; its branches are restored
                // later through the VirtualBranch case of GetBranchFromXmlBranch.
                server = new EVirtualServer(computer, null);
            }
            else if (serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVReadServer).Name || serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVBundleServer).Name || serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVSArchiveServer).Name)
            {
                // CSV servers are stored as a complete serialized object in the RawXml parameter.
                // The concrete type is chosen from the Type name and deserialized with
                // XmlSerializer. The deserialized object has no link to its host, so Parent and
                // Computer are set afterwards.
                var resultsettingsFilePath = new CSVSettings();
                string foundra = serv.Parameters[xmlServer.ParameterConstants.RawXml];

                var type = serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVBundleServer).Name ? typeof(CSVBundleServer)
                    : serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVReadServer).Name ? typeof(CSVReadServer)
                    : serv.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVSArchiveServer).Name ? typeof(CSVSArchiveServer) : null;

                System.Xml.Serialization.XmlSerializer resultmessage = new System.Xml.Serialization.XmlSerializer(type);
                XDocument xdoc = XDocument.Parse(foundra);

                using (var reader = xdoc.CreateReader())
                {
                    server = (resultmessage.Deserialize(reader)) as EServer;
                }

                server.Parent = computer;
                server.Computer = computer;
            }
            else
                return null;

            // If the computer already knows a server with the same UserFriendlyName, that existing
            // instance is kept and returned, and the one built above is dropped. This means
            // loading the same cache twice does not duplicate servers.
            EServer originalserver = computer.Servers.Find(t => t.UserFriendlyName == server.UserFriendlyName);
            // Server already discovered
            if (originalserver == null)
                //the computer has not yet discovered this server
                computer.Servers.Add(server);
            else
                server = originalserver;

            // Tell the computer that this server is among the servers found via a catalog.
            if (computer.State != EComputer.ComputerState.ServerArePresent)
                computer.State = EComputer.ComputerState.ServerArePresent;

            // This is set on reused servers as well, so any server matched from the cache is
            // reported as coming from the cache file.
            server.DiscoverySource = EServer.ServerDiscoveryType.CacheFile;

            // Alias is copied only when the key exists. CreateXmlServer always writes it, though
            // its value may be null.
            if (serv.Parameters.ContainsKey(xmlServer.ParameterConstants.Alias))
            {
                server.Alias = serv.Parameters[xmlServer.ParameterConstants.Alias];
            }

            return server;
        }

        /// <summary>
        /// get the xml servertype based on the eserver type
        /// </summary>
        /// <param name="serv"></param>
        /// <returns></returns>
        public static string GetServerType(EServer serv)
        {
            // Returns the short type name, for example "OPCServer", or null for a null server.
            // This is the same string that GetServerFromXmlServer compares against
            // typeof(...).Name.
            if (serv == null)
                return null;

            Type myType = serv.GetType();

            return myType.Name;
        }

        /// <summary>
        /// Maak xml server bestand
        /// </summary>
        /// <param name="eServer"></param>
        /// <returns></returns>
        public static xmlServer CreateXmlServer(EServer eServer)
        {
            // Every server gets Type, Location and Alias; the remaining keys depend on the exact
            // runtime type. Matching uses GetType() equality, so a subclass of a listed type does
            // not match its base and falls through to the NotImplementedException at the end. A
            // redundant server is given an xmlRedundantServer so that its wrapped servers can be
            // nested.
            xmlServer serv = null;

            if (eServer is RedundantServer)
                serv = new xmlRedundantServer();
            else
                serv = new xmlServer();

            serv.Parameters.Add(xmlServer.ParameterConstants.Type, GetServerType(eServer));
            serv.Parameters.Add(xmlServer.ParameterConstants.Location, eServer.Computer.BrowsePath);
            serv.Parameters.Add(xmlServer.ParameterConstants.Alias, eServer.Alias);

            //Opc Da server
            if (eServer.GetType() == typeof(OPCServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.GUID, eServer.AppID.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.ProgID);
                serv.Parameters.Add(xmlServer.ParameterConstants.ConnectionWait, eServer.iConnectionWaitTime.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.MaxItemsSub, eServer.iMaxAmountofItemsSubcription.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ReconnectFailtoAdd, eServer.bReconnectFailtoAdd.ToString());
            }
            // ExpertXi 
            else if (eServer.GetType() == typeof(XiServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName.ToUpper().Replace(" (" + eServer.Url.ToUpper() + ")", ""));
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.GetIdentifier());
            }
            //OpcUa Server        
            else if (eServer.GetType() == typeof(UAServer))
            {
                string name = eServer.UserFriendlyName;
                if (eServer.UserFriendlyName.LastIndexOf('(') != -1)
                    name = eServer.UserFriendlyName.Substring(0, eServer.UserFriendlyName.LastIndexOf('(') - 1);

                serv.Parameters.Add(xmlServer.ParameterConstants.Name, name);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.GetIdentifier());
            }
            //Arduino Server
            else if (eServer.GetType() == typeof(ArduinoServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.GetIdentifier());
            }
            //Redundantserver
            else if (eServer.GetType() == typeof(RedundantServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // Failover mode and promotion flag are read from the options, which are cast to
                // RedundantServerOptions. The wrapped servers are serialized recursively into
                // nested entries, which GetXmlServer reads back from its Server child elements.
                serv.Parameters.Add(xmlRedundantServer.ParameterConstants.FailOverMode, (eServer.Options as RedundantServer.RedundantServerOptions).FailoverMode.ToString());
                serv.Parameters.Add(xmlRedundantServer.ParameterConstants.PromoteToPrimary, (eServer.Options as RedundantServer.RedundantServerOptions).PromoteToPrimary.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.ProgID);

                foreach (EServer serve in (eServer as RedundantServer).Servers)
                    (serv as xmlRedundantServer).Servers.Add(CreateXmlServer(serve));
            }
            // VirtualServer              
            else if (eServer.GetType() == typeof(EVirtualServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
            }
            //DataTransferenginge
            else if (eServer.GetType() == typeof(DataTransferEngine))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
            }
            // CSVServer              
            else if (eServer.GetType() == typeof(CSVBundleServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // Makes sure the stored path contains ".oea". Example: "C:\data\plant" is stored
                // as "C:\data\plant.oea". The test is Contains, not EndsWith, so "plant.oea.bak"
                // is stored unchanged.
                if ((eServer as CSVBundleServer).Settings.FilePath.Contains(".oea"))
                {
                    serv.Parameters.Add(xmlServer.ParameterConstants.URL, (eServer as CSVBundleServer).Settings.FilePath);
                }
                else
                {
                    serv.Parameters.Add(xmlServer.ParameterConstants.URL, (eServer as CSVBundleServer).Settings.FilePath + ".oea");
                }
            }
            // CSVServer              
            else if (eServer.GetType() == typeof(CSVReadServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // Same ".oea" rule as the bundle server, applied to the read server's settings
                // path.
                if ((eServer as CSVReadServer).Settings.FilePath.Contains(".oea"))
                {
                    serv.Parameters.Add(xmlServer.ParameterConstants.URL, (eServer as CSVReadServer).Settings.FilePath);
                }
                else
                {
                    serv.Parameters.Add(xmlServer.ParameterConstants.URL, (eServer as CSVReadServer).Settings.FilePath + ".oea");
                }
            }
            // CSVSArchiveServer              
            else if (eServer.GetType() == typeof(CSVSArchiveServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // The archive server stores its settings path as it is, with no ".oea" adjustment.
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, (eServer as CSVSArchiveServer).Settings.FilePath);
            }

            //HDA Server
            else if (eServer.GetType() == typeof(HDAServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.ProgID);
                serv.Parameters.Add(xmlServer.ParameterConstants.GUID, eServer.AppID.ToString());
            }

            //SQLArchiveServer
            else if (eServer.GetType() == typeof(SQLArchiveServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // The SQL archive server is stored by name and connection URL only.
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, (eServer as SQLArchiveServer).Url);
            }
            //MqttserverSubscriber
            else if (eServer.GetType() == typeof(MqttServerSubscriber))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.Url);
                // The raw option string is saved under Options. On load, GetServerFromXmlServer
                // reads it back when no "OriginalStringOptions" key is present.
                serv.Parameters.Add(xmlServer.ParameterConstants.Options, (eServer as MqttServerSubscriber).OriginalStringOptions);
            }

            //MqttserverPublisher
            else if (eServer.GetType() == typeof(MqttServerPublisher))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.Url);
            }

            //UaServerMimic
            else if (eServer.GetType() == typeof(UAServerMimic))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.Url);
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.ProgID);
            }

            //AzureServer
            else if (eServer.GetType() == typeof(AzureServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.Url);
            }

            //CSVBundle Server
            else if (eServer.GetType() == typeof(CSVBundleServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.Url);
            }

            //RestApi Server
            else if (eServer.GetType() == typeof(RestApiServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.URL, eServer.Url);
                // Like the MQTT subscriber, the REST server keeps its raw option string so that it
                // can be rebuilt with the same options.
                serv.Parameters.Add(xmlServer.ParameterConstants.Options, (eServer as RestApiServer).OriginalStringOptions);
            }

            //ASConfiguration Server
            else if (eServer.GetType() == typeof(AEServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // The AE server stores the same keys as the DA server except MaxItemsSub.
                serv.Parameters.Add(xmlServer.ParameterConstants.GUID, eServer.AppID.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.ProgID);
                serv.Parameters.Add(xmlServer.ParameterConstants.ConnectionWait, eServer.iConnectionWaitTime.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ReconnectFailtoAdd, eServer.bReconnectFailtoAdd.ToString());
            }

            //OpcXml Server
            else if (eServer.GetType() == typeof(OpcXmlServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                serv.Parameters.Add(xmlServer.ParameterConstants.GUID, eServer.AppID.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.ProgID);
                serv.Parameters.Add(xmlServer.ParameterConstants.ConnectionWait, eServer.iConnectionWaitTime.ToString());
                serv.Parameters.Add(xmlServer.ParameterConstants.ReconnectFailtoAdd, eServer.bReconnectFailtoAdd.ToString());
            }

            //modbus Server
            else if (eServer.GetType() == typeof(ModbusMasterServer))
            {
                serv.Parameters.Add(xmlServer.ParameterConstants.Name, eServer.UserFriendlyName);
                // The Modbus server stores its BrowsePath under the ProgID key.
                serv.Parameters.Add(xmlServer.ParameterConstants.ProgID, eServer.BrowsePath);
            }
            else
                throw new NotImplementedException("The server type: " + eServer.GetType().Name + " has not been implemented for saving in the cache file yet.");

            return serv;
        }

        /// <summary>
        /// creeër xmlcomputer object
        /// </summary>
        /// <param name="computer"></param>
        /// <returns></returns>
        public static xmlComputer CreateXmlComputer(EComputer computer)
        {
            // The name is upper-cased when stored; lookups elsewhere upper-case the other side to
            // compare against it.
            xmlComputer c = new xmlComputer();

            string name = computer.BrowsePath.ToUpper();
            if (name == null)
                return c;

            c.Parameters.Add(xmlComputer.ParameterConstants.Name, name);
            return c;
        }

        /// <summary>
        /// Get xmlcomputer out of xml element
        /// </summary>
        /// <param name="xcomputer"></param>
        /// <returns></returns>
        public static xmlComputer GetXmlComputer(this XElement xcomputer)
        {
            xmlComputer c = new xmlComputer();
            // Reads the Name attribute with its original case, unlike CreateXmlComputer. The
            // attribute must be present, because Value is read directly.
            string name = xcomputer.Attribute(xmlComputer.ParameterConstants.Name).Value;
            if (name == null)
                return c;

            c.Parameters.Add(xmlComputer.ParameterConstants.Name, name);
            return c;
        }

        /// <summary>
        /// get xmlserver out of xml element
        /// </summary>
        /// <param name="xserver"></param>
        /// <returns></returns>
        public static xmlServer GetXmlServer(this XElement xserver)
        {
            // Uses xmlRedundantServer when the Type attribute names RedundantServer. First throws
            // InvalidOperationException when there is no Type attribute. Every attribute is copied
            // into Parameters under its local name, so XML attribute names and parameter keys are
            // the same strings.
            xmlServer serv = null;
            // load the xml servers
            if (xserver.Attributes(xmlServer.ParameterConstants.Type).First().Value == typeof(RedundantServer).Name)
                serv = new xmlRedundantServer();
            else
                serv = new xmlServer();

            foreach (XAttribute att in xserver.Attributes())
            {
                serv.Parameters.Add(att.Name.LocalName, att.Value); //add the parameters
            }

            //load the wrapped servers
            if (serv is xmlRedundantServer)
            {
                // Nested Server elements of a redundant server are read recursively as its wrapped
                // servers.
                foreach (XElement xs in xserver.Elements(xmlServer.ParameterConstants.Server).ToList())
                {
                    (serv as xmlRedundantServer).Servers.Add(GetXmlServer(xs));
                }
            }

            //load the branches tot the server
            foreach (XElement branch in xserver.Elements(xmlBranch.ParameterConstants.Branch).Where(child => child.Parent == xserver).ToList())
            {
                // AddChildItems returns null for a branch that has no ID, and that null is still
                // added to Branches. CreateCSVChildResources skips such entries.
                xmlBranch xbranch = AddChildItems(branch);

                serv.Branches.Add(xbranch);
            }

            //load the items to the server
            foreach (XElement item in xserver.Elements(xmlItem.ParameterConstants.Item).Where(child => child.Parent == xserver).ToList())
            {
                xmlItem xitem = new xmlItem();

                // Items with an empty ID are skipped. The ID attribute itself must exist, because
                // Value is read directly.
                if (item.Attribute(xmlItem.ParameterConstants.ID).Value == null || item.Attribute(xmlItem.ParameterConstants.ID).Value.Length == 0)
                    continue; // check if the id exists

                foreach (XAttribute att in item.Attributes())
                    xitem.Parameters.Add(att.Name.LocalName, att.Value);

                //check if there is a watchdog, if so add the watchdog to the parameters
                if (item.HasElements)
                {
                    // When the item has any child elements, its first WatchDog child is kept as an
                    // XML string. If there are children but none is a WatchDog, First throws.
                    XElement wd = item.Elements(xmlItem.ParameterConstants.WatchDog).First();
                    xitem.Watchdog = wd.ToString();
                }

                serv.Items.Add(xitem);
            }

            return serv;
        }

        /// <summary>
        /// Creating a branch to a server will create all the parent branches of that branch as well.
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public static xmlBranch AddChildItems(XElement branch)
        {
            // Recursively builds an xmlBranch from a Branch element, including its direct child
            // branches and items; nested levels are handled by the recursion.
            xmlBranch xbranch = new xmlBranch();

            // A missing ID attribute or an empty ID value makes the whole branch, with its
            // subtree, return null.
            if (branch.Attribute(xmlBranch.ParameterConstants.ID)?.Value == null || branch.Attribute(xmlBranch.ParameterConstants.ID)?.Value.Length == 0)
                return null;

            foreach (XAttribute att in branch.Attributes())
                xbranch.Parameters.Add(att.Name.LocalName, att.Value);

            foreach (var childBranch in branch.Elements(xmlBranch.ParameterConstants.Branch).Where(b => b.Parent == branch).ToList())
            {
                xbranch.Branches.Add(AddChildItems(childBranch));
            }

            // Items inside the branch follow the same rules as server-level items in GetXmlServer:
            // empty IDs are skipped and the first WatchDog child is stored as text.
            foreach (XElement child in branch.Elements(xmlItem.ParameterConstants.Item).Where(i => i.Parent == branch).ToList()
            )
            {
                xmlItem xitem = new xmlItem();

                if (child.Attribute(xmlItem.ParameterConstants.ID).Value == null || child.Attribute(xmlItem.ParameterConstants.ID).Value.Length == 0)
                    continue; // check if the id exists

                foreach (XAttribute att in child.Attributes())
                    xitem.Parameters.Add(att.Name.LocalName, att.Value);

                //check if there is a watchdog, if so add the watchdog to the parameters
                if (child.HasElements)
                {
                    XElement wd = child.Elements(xmlItem.ParameterConstants.WatchDog).First();
                    xitem.Watchdog = wd.ToString();
                }

                xbranch.Items.Add(xitem);
            }

            return xbranch;
        }

        /// <summary>
        /// Get xmlserver out of xml element
        /// </summary>
        /// <param name="xserver"></param>
        /// <returns></returns>
        public static xmlServer GetXmlCSVServer(XElement xserver)
        {
            // A variant of GetXmlServer that also reads Subscription elements with their items.
            // Wrapped servers of a redundant entry are read with GetXmlServer, so their
            // subscriptions are not loaded.
            xmlServer serv = null;
            // load the xml servers
            if (xserver.Attributes(xmlServer.ParameterConstants.Type).First().Value == typeof(RedundantServer).Name)
                serv = new xmlRedundantServer();
            else
                serv = new xmlServer();

            foreach (XAttribute att in xserver.Attributes())
            {
                serv.Parameters.Add(att.Name.LocalName, att.Value); //add the parameters
            }

            //load the wrapped servers
            if (serv is xmlRedundantServer)
            {
                foreach (XElement xs in xserver.Elements(xmlServer.ParameterConstants.Server).ToList())
                {
                    (serv as xmlRedundantServer).Servers.Add(GetXmlServer(xs));
                }
            }

            //load the branches tot the server
            foreach (XElement branch in xserver.Elements(xmlBranch.ParameterConstants.Branch).Where(child => child.Parent == xserver).ToList())
            {
                xmlBranch xbranch = AddChildItems(branch);
                serv.Branches.Add(xbranch);
            }

            //load the subscriptions to the server
            foreach (XElement subscription in xserver.Elements(xmlSubscription.ParameterConstants.Subscription).Where(child => child.Parent == xserver).ToList())
            {
                // Each subscription copies its attributes as parameters and then collects its
                // direct Item children, applying the same ID and watchdog rules.
                xmlSubscription xsub = new xmlSubscription();

                foreach (XAttribute att in subscription.Attributes())
                {
                    xsub.Parameters.Add(att.Name.LocalName, att.Value); //add the parameters
                }

                foreach (XElement item in subscription.Elements(xmlItem.ParameterConstants.Item).Where(child => child.Parent == subscription).ToList())
                {
                    xmlItem xitem = new xmlItem();

                    if (item.Attribute(xmlItem.ParameterConstants.ID).Value == null || item.Attribute(xmlItem.ParameterConstants.ID).Value.Length == 0)
                        continue; // check if the id exists

                    foreach (XAttribute att in item.Attributes())
                        xitem.Parameters.Add(att.Name.LocalName, att.Value);

                    //check if there is a watchdog, if so add the watchdog to the parameters
                    if (item.HasElements)
                    {
                        XElement wd = item.Elements(xmlItem.ParameterConstants.WatchDog).First();
                        xitem.Watchdog = wd.ToString();
                    }

                    xsub.Items.Add(xitem);
                }

                serv.Subscriptions.Add(xsub);
            }

            //load the items to the server
            foreach (XElement item in xserver.Elements(xmlItem.ParameterConstants.Item).Where(child => child.Parent == xserver).ToList())
            {
                xmlItem xitem = new xmlItem();

                if (item.Attribute(xmlItem.ParameterConstants.ID).Value == null || item.Attribute(xmlItem.ParameterConstants.ID).Value.Length == 0)
                    continue; // check if the id exists

                foreach (XAttribute att in item.Attributes())
                    xitem.Parameters.Add(att.Name.LocalName, att.Value);

                //check if there is a watchdog, if so add the watchdog to the parameters
                if (item.HasElements)
                {
                    XElement wd = item.Elements(xmlItem.ParameterConstants.WatchDog).First();
                    xitem.Watchdog = wd.ToString();
                }

                serv.Items.Add(xitem);
            }

            return serv;
        }

        /// <summary>
        /// New method to create the csv resources. because we now use 2 resource tree structures( items/subscriptions), 
        /// we need to have a different approach for the csv servers. csv servers do not get a cache file anymore.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="branch"></param>
        /// <param name="resources"></param>
        /// <returns></returns>
        public static EBranch CreateCSVChildResources(Resource parent, xmlBranch branch, List<Resource> resources)
        {
            // Sets the Type parameter of the passed xmlBranch to CSVBranch, changing the caller's
            // object, so GetBranchFromXmlBranch builds a CSVBranch whatever was stored. The branch
            // is appended to resources before its items and children, so resources ends up in
            // pre-order.
            branch.Parameters[xmlBranch.ParameterConstants.Type] = typeof(CSVBranch).Name;
            EBranch eBranch = GetBranchFromXmlBranch(parent, branch);
            resources.Add(eBranch);

            foreach (xmlItem citem in branch.Items)
            {
                // Every item under a CSV branch becomes a CSVItem, built from its Name and ID
                // parameters; both must be present.
                EItem item = new CSVItem(eBranch, citem.Parameters[xmlItem.ParameterConstants.Name],
                      citem.Parameters[xmlItem.ParameterConstants.ID], new ItemProperties());

                if (citem.Parameters.ContainsKey(xmlItem.ParameterConstants.Alias))
                    item.Alias = citem.Parameters[xmlItem.ParameterConstants.Alias];

                // A missing DataType defaults to string. A stored name that Type.GetType cannot
                // resolve leaves DataType null here, unlike GetItemFromXmlItem, which falls back
                // to string.
                if (citem.Parameters.ContainsKey(xmlItem.ParameterConstants.DataType))
                    item.Properties.DataType = Type.GetType(citem.Parameters[xmlItem.ParameterConstants.DataType]);
                else
                    item.Properties.DataType = typeof(string);
                // UseStatusCode is true only when the key exists and parses as true; a present but
                // non-boolean value throws FormatException.
                item.Properties.UseStatusCode = citem.Parameters.ContainsKey(xmlItem.ParameterConstants.UseStatusCode) && bool.Parse(citem.Parameters[xmlItem.ParameterConstants.UseStatusCode]);

                eBranch.Items.Add(item.GetItemIdentifier(), item);
                resources.Add(item);
            }

            foreach (var cchildbranch in branch.Branches)
            {
                // Null entries come from AddChildItems rejecting a branch without an ID; skipping
                // them avoids dereferencing null.
                if (cchildbranch == null)
                {
                    // invalid XML
                    continue;
                }

                cchildbranch.Parameters[xmlBranch.ParameterConstants.Type] = typeof(CSVBranch).Name;

                var newchild = CreateCSVChildResources(eBranch, cchildbranch, resources);

                // A child whose identifier is already present is not linked again. Its resources
                // were still appended by the recursive call above.
                if (!eBranch.Branches.ContainsKey(newchild.GetIdentifier()))
                    eBranch.Branches.Add(newchild.GetIdentifier(), newchild);
            }

            return eBranch;
        }

        /// <summary>
        /// Converts xmlcomputers into resources
        /// </summary>
        /// <param name="cachecomputers"></param>
        /// <param name="localcomputer"></param>
        /// <param name="entirenetwork"></param>
        /// <returns></returns>
        public static List<Resource> GetResourcesFromCacheResources(this List<xmlComputer> cachecomputers, EComputer localcomputer, ENetwork entirenetwork)
        {
            // Rebuilds live resources per cached computer. The local computer, matched by
            // BrowsePath without regard to case, is reused and is not added to the result. Other
            // computers are looked up in entirenetwork, created and registered there if missing,
            // and then added to the result.
            List<Resource> resources = new List<Resource>();
            foreach (var cachecomputer in cachecomputers)
            {
                try
                {
                    //Inladen van de gehele cache bestand
                    EComputer computer = null;
                    EServer serve = null;

                    // Computers marked IsNull are skipped entirely.
                    if (!cachecomputer.IsNull)
                    {
                        if (localcomputer.BrowsePath.ToUpper() != cachecomputer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper())
                        {
                            computer = entirenetwork.Computers.FirstOrDefault(c => c.BrowsePath.ToUpper() == cachecomputer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper());
                            if (computer == null)
                            {
                                EComputer newcomputer = new EComputer(entirenetwork, cachecomputer.Parameters[xmlComputer.ParameterConstants.Name]);
                                entirenetwork.Computers.Add(newcomputer);
                                computer = newcomputer;
                            }
                            resources.Add(computer);
                        }
                        else
                            computer = localcomputer;

                        //alle server per computer
                        foreach (xmlServer serv in cachecomputer.Servers)
                        {
                            // A null server means an unrecognised Type; it is skipped together
                            // with its branches and items.
                            serve = ResourceTransformations.GetServerFromXmlServer(computer, serv);
                            if (serve == null)
                                continue;

                            // Adds whatever the server itself enumerates. Its branches and items
                            // are added afterwards from the cache.
                            resources.AddRange(serve.EnumerateResources());

                            //alle branches per computer
                            foreach (var branch in serv.Branches)
                            {
                                // The branch subtree is built recursively and then registered on
                                // the server under its identifier.
                                var newbranch = CreateChildResources(serve, branch, resources);
                                serve.Branches.Add(newbranch.GetIdentifier(), newbranch);
                            }

                            //alle items per computer
                            foreach (var item in serv.Items)
                            {
                                // GetItemFromXmlItem has already attached the item to the server's
                                // Items; here it is only added to the flat result.
                                var eitem = GetItemFromXmlItem(serve, item);

                                resources.Add(eitem);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failing computer and the number of cached computers, then rethrows.
                    // This aborts the whole load, and the partial list is never returned.
                    Debugging.LogTrace.WriteError("An error occurred in LoadCacheItems() cacheitem: " + cachecomputer.ToString() + " . cacheitems: " + cachecomputers.Count().ToString() + ". Error: " + ex.ToString());
                    throw;
                }
            }

            return resources;
        }

        /// <summary>
        /// Add branches to a branch.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="branch"></param>
        /// <param name="resources"></param>
        /// <returns></returns>
        public static EBranch CreateChildResources(Resource parent, xmlBranch branch, List<Resource> resources)
        {
            // Depth-first construction. The branch is appended first, then its items, then each
            // child subtree, so resources is in pre-order. Items attach themselves to the branch
            // inside GetItemFromXmlItem.
            EBranch ebranch = GetBranchFromXmlBranch(parent, branch);
            resources.Add(ebranch);

            foreach (var citem in branch.Items)
            {
                EItem item = GetItemFromXmlItem(ebranch, citem);
                resources.Add(item);
            }

            foreach (var cchildbranch in branch.Branches)
            {
                var newchild = CreateChildResources(ebranch, cchildbranch, resources);

                if (!ebranch.Branches.ContainsKey(newchild.GetIdentifier()))
                    ebranch.Branches.Add(newchild.GetIdentifier(), newchild);
            }
            return ebranch;
        }

        /// <summary>
        /// Gets the apt branch type out op xmlbranch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public static EBranch GetBranchFromXmlBranch(Resource parent, xmlBranch branch)
        {
            // Maps the stored Type to the matching EBranch subclass under the given parent. A null
            // xml branch returns null, and an unknown type throws NotImplementedException.
            EBranch ebranch = null;
            if (branch == null)
                return null;

            if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(OPCBranch).Name)
            {
                Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                be.HasChildren = false;
                be.IsItem = false;

                string branchid;
                // BranchID falls back to ID when it is absent. Example: ID "Area.Line" with no
                // BranchID gives ItemName "Area.Line". The branch's BrowsePath is always set to
                // ID.
                string id = branch.Parameters[xmlBranch.ParameterConstants.ID];
                branch.Parameters.TryGetValue(xmlBranch.ParameterConstants.BranchID, out branchid);
                if (branchid == null)
                    branchid = id;

                be.ItemName = branchid;
                be.Name = branch.Parameters[xmlBranch.ParameterConstants.Name];
                ebranch = new OPCBranch(parent, be)
                {
                    BrowsePath = id
                };
            }
            else if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(UABranch).Name)
            {
                Opc.Ua.ReferenceDescription rd = new Opc.Ua.ReferenceDescription();
                string branchid;
                string id = branch.Parameters[xmlBranch.ParameterConstants.ID];
                branch.Parameters.TryGetValue(xmlBranch.ParameterConstants.BranchID, out branchid);
                if (branchid == null)
                    branchid = id;

                // The UA branch's NodeId is parsed from BranchID, or from ID when BranchID is
                // missing, matching how CreateXmlBranch stores UA branches.
                rd.NodeId = new Opc.Ua.ExpandedNodeId(branchid);
                rd.DisplayName = new Opc.Ua.LocalizedText(branch.Parameters[xmlBranch.ParameterConstants.Name]);
                ebranch = new UABranch(parent, rd);
            }
            else if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(XiBranch).Name)
            {
                // The Xi branch is described as a readable, non-writable, non-leaf object with the
                // branch role, and its instance id comes from the stored ID.
                Xi.Contracts.Data.ObjectAttributes oa = new Xi.Contracts.Data.ObjectAttributes();
                oa.IsLeaf = false;
                oa.IsReadable = true;
                oa.IsWritable = false;
                oa.Name = branch.Parameters[xmlBranch.ParameterConstants.Name];
                oa.Description = "branch";
                oa.Roles = new List<Xi.Contracts.Data.TypeId>();
                oa.Roles.Add(Xi.Contracts.Constants.ObjectRoleIds.OpcBranchRoleId);
                oa.InstanceId = new Xi.Contracts.Data.InstanceId(null, null, branch.Parameters[xmlBranch.ParameterConstants.ID]);
                ebranch = new XiBranch(parent, oa);
            }
            else if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(CSVBranch).Name)
            {
                // A CSV branch needs only its Name; any ID is not used here.
                ebranch = new CSVBranch(parent, branch.Parameters[xmlBranch.ParameterConstants.Name]);
            }
            else if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(RedundantBranch).Name)
            {
                // A redundant branch is built in three steps. First the concrete parent inside the
                // redundancy is found: the current server when parent is the RedundantServer,
                // otherwise the parent RedundantBranch's current branch. Next a concrete branch of
                // the matching type is built there by recursion. Finally the server's
                // CreateWrappedBranches turns it into the set that becomes the RedundantBranch
                // under the original parent.
                Resource innerparent = null;
                string innername;
                string separator;
                RedundantServer redundantserver = null;
                if (parent is RedundantServer)
                {
                    redundantserver = parent as RedundantServer;
                    innerparent = (parent as RedundantServer).Servers.CurrentServer;
                    innername = (parent as RedundantServer).Servers.CurrentServer.Computer.BrowsePath;
                    separator = (parent as RedundantServer).Servers.CurrentServer.DirectoryPathSeparator;
                    // For an Xi current server, a computer-level branch named after that server's
                    // computer is inserted as the inner parent. The wrapped branch then hangs
                    // below it.
                    if (innerparent.GetType() == typeof(XiServer))
                    {
                        xmlBranch computerbranch = new xmlBranch();
                        string computerbranchtype = GetBranchTypeToCreate(innerparent);
                        computerbranch.Parameters.Add(xmlBranch.ParameterConstants.Type, computerbranchtype);
                        computerbranch.Parameters.Add(xmlBranch.ParameterConstants.ID, innername);
                        computerbranch.Parameters.Add(xmlBranch.ParameterConstants.Name, innername);
                        innerparent = GetBranchFromXmlBranch(innerparent, computerbranch);
                    }
                }
                else
                {
                    innerparent = (parent as RedundantBranch).CurrentBranch;
                    innername = (parent as RedundantBranch).CurrentBranch.Server.Computer.BrowsePath;
                    separator = ((parent as RedundantBranch).Server as RedundantServer).CurrentServer.DirectoryPathSeparator;

                    redundantserver = (parent as RedundantBranch).Server as RedundantServer;
                }

                xmlBranch xbranch = new xmlBranch();
                string type = GetBranchTypeToCreate(innerparent);
                string bid = "";
                // Xi IDs are rewritten to the current computer with
                // GetWrappedBranchIDFromRedundantID; other types keep the stored ID. Example:
                // innername "HOSTB", separator "/", ID "R/SRV/Area" gives "HOSTB/Area".
                if (type == typeof(XiBranch).Name)
                    bid = GetWrappedBranchIDFromRedundantID(innername, separator, branch.Parameters[xmlBranch.ParameterConstants.ID]);
                else
                {
                    bid = branch.Parameters[xmlBranch.ParameterConstants.ID];
                }
                xbranch.Parameters.Add(xmlBranch.ParameterConstants.Type, type);
                xbranch.Parameters.Add(xmlBranch.ParameterConstants.ID, bid);
                // OPC and UA branches need BranchID, so it is copied and must be present in the
                // stored parameters.
                if (type == typeof(OPCBranch).Name || type == typeof(UABranch).Name)
                    xbranch.Parameters.Add(xmlBranch.ParameterConstants.BranchID, branch.Parameters[xmlBranch.ParameterConstants.BranchID]);
                xbranch.Parameters.Add(xmlBranch.ParameterConstants.Name, branch.Parameters[xmlBranch.ParameterConstants.Name]);

                ebranch = GetBranchFromXmlBranch(innerparent, xbranch);

                List<EBranch> wrappedbranches = new List<EBranch>();

                wrappedbranches = redundantserver.CreateWrappedBranches(ebranch);
                ebranch = new RedundantBranch(parent, wrappedbranches);
            }
            else if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(VirtualBranch).Name)
            {
                // Reuses a branch that the server already holds under this Name, so restoring a
                // virtual branch does not create a second one.
                if (parent is EServer)
                {
                    if ((parent as EServer).Branches.ContainsKey(branch.Parameters[xmlBranch.ParameterConstants.Name]))
                    {
                        ebranch = (parent as EServer).Branches[branch.Parameters[xmlBranch.ParameterConstants.Name]];
                    }
                }

                if (ebranch == null)
                    ebranch = new VirtualBranch(parent, branch.Parameters[xmlBranch.ParameterConstants.Name]);
            }
            else if (branch.Parameters[xmlBranch.ParameterConstants.Type] == typeof(HDABranch).Name)
            {
                // An HDA branch keeps Name as its item name and ID as its item path.
                Opc.Hda.BrowseElement be = new Opc.Hda.BrowseElement();
                be.IsItem = false;
                be.ItemName = branch.Parameters[xmlBranch.ParameterConstants.Name];
                be.ItemPath = branch.Parameters[xmlBranch.ParameterConstants.ID];
                ebranch = new HDABranch(parent, be);
            }
            else throw new NotImplementedException("GetBranchFromXmlBranch: " + branch.Parameters[xmlBranch.ParameterConstants.Type]);

            return ebranch;
        }

        /// <summary>
        /// Gets the apt branchtype out off the
        /// given parent resource. For redundant resources it is important at which
        /// branch level the branch is placed.
        /// </summary>
        /// <param name="innerparent"></param>
        /// <returns></returns>
        public static string GetBranchTypeToCreate(Resource innerparent)
        {
            // Chooses the branch type name to create under a concrete parent by comparing short
            // type names. A server maps to the branch type of its family, and a branch maps to its
            // own type. Unsupported types throw NotImplementedException, and a resource that is
            // neither server nor branch gets an empty string.
            string type = "";
            if (innerparent is EServer)
            {
                if (innerparent.GetType().Name == typeof(OPCServer).Name)
                {
                    type = typeof(OPCBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(HDAServer).Name)
                {
                    type = typeof(HDABranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(ArduinoServer).Name)
                {
                    throw new NotImplementedException("ArduinoServer branch");
                }
                else if (innerparent.GetType().Name == typeof(XiServer).Name)
                {
                    type = typeof(XiBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(UAServer).Name)
                {
                    type = typeof(UABranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(RedundantServer).Name)
                {
                    type = typeof(RedundantBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(EVirtualServer).Name)
                {
                    type = typeof(EBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(CSVBundleServer).Name)
                {
                    type = typeof(CSVBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(MqttServerSubscriber).Name)
                {
                    type = typeof(MqttBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(OpcXmlServer).Name)
                    type = typeof(OpcXmlBranch).Name;
                else
                    throw new NotImplementedException(innerparent.GetType().Name);
            }
            else if (innerparent is EBranch)
            {
                if (innerparent.GetType().Name == typeof(OPCBranch).Name)
                {
                    type = typeof(OPCBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(HDABranch).Name)
                {
                    type = typeof(HDABranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(UABranch).Name)
                {
                    type = typeof(UABranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(XiBranch).Name)
                {
                    type = typeof(XiBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(RedundantBranch).Name)
                {
                    type = typeof(RedundantBranch).Name;
                }
                else if (innerparent.GetType().Name == typeof(OpcXmlBranch).Name)
                {
                    type = typeof(OpcXmlBranch).Name;
                }
                else
                    throw new NotImplementedException(innerparent.GetType().Name);
            }
            return type;
        }

        /// <summary>
        /// Get the branch type using reflection
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        private static String GetBranchType(EBranch branch)
        {
            // Returns the short runtime type name, which becomes the Type parameter of the xml
            // branch.
            Type myType = branch.GetType();

            return myType.Name;
        }

        /// <summary>
        /// add all the branches to the xml server
        /// </summary>
        /// <param name="xserv"></param>
        /// <param name="branch"></param>
        private static xmlBranch AddBranches(xmlServer xserv, Resource branch)
        {
            // Finds the branch chain of a resource: the resource itself when it is a branch,
            // otherwise its parent. The walk moves upward while the resource is an EBranch,
            // pushing each level, so the stack top is the branch directly under the server.
            // Example: an item in Line, in Area, on a server pushes Line then Area, so Peek gives
            // Area. Returns null when there is no branch ancestor.
            xmlBranch xbranch = new xmlBranch();

            Stack<EBranch> branchlist = new Stack<EBranch>();

            for (Resource temp = branch is EBranch ? branch : branch.Parent; temp is EBranch; temp = temp.Parent)
            {
                branchlist.Push(temp as EBranch);
            }

            if (branchlist.Count == 0)
                return null;

            xmlBranch child;
            //Voeg de allereerste branch toe aan de server

            if (!xserv.Branches.Exists(b => b.Parameters[xmlBranch.ParameterConstants.ID] == GetBranchIdentifier(branchlist.Peek())))
            {
                // The top-level branch is created only if no server branch already has the same
                // identifier, which is computed with GetBranchIdentifier.
                xmlBranch xb = new xmlBranch();
                xb = CreateXmlBranch(branchlist.Peek());
                xserv.Branches.Add(xb);
            }

            child = xserv.Branches.First(b => b.Parameters[xmlBranch.ParameterConstants.ID] == GetBranchIdentifier(branchlist.Peek()));

            branchlist.Pop();

            if (branchlist.Count == 0)
                return child;

            // Descends one level at a time, matching child branches by identifier and creating any
            // missing level. It returns the xml node for the deepest branch, which is where the
            // caller places items.
            while (branchlist.Count > 0)
            {
                xmlBranch xb = null;
                EBranch ebran = branchlist.Pop();

                if (!child.Branches.Exists(b => b.Parameters[xmlBranch.ParameterConstants.ID] == GetBranchIdentifier(ebran)))
                {
                    xb = CreateXmlBranch(ebran);
                    child.Branches.Add(xb);
                    child = xb;
                }
                else
                    child = child.Branches.First(b => b.Parameters[xmlBranch.ParameterConstants.ID] == GetBranchIdentifier(ebran));
            }

            return child;
        }

        /// <summary>
        /// Add subscription to a server
        /// </summary>
        /// <param name="xserv"></param>
        /// <param name="item"></param>
        public static void AddSubscriptions(xmlServer xserv, EItem item)
        {
            // Only items whose Tag is an EVirtualItem contribute. Every subscription on the item's
            // server is scanned for items with the same BrowsePath and the same Tag reference.
            // Each match adds an xml item to an xmlSubscription named after that subscription,
            // creating the subscription on first use.
            if (item.Tag is EVirtualItem)
            {
                EServer server = item.Server;
                foreach (var sub in server.Subscriptions.Values)
                {
                    foreach (EItem eitem in sub.Items)
                    {
                        if (eitem.BrowsePath == item.BrowsePath && eitem.Tag == item.Tag)
                        {
                            // we need to add the destination subscription
                            var destsubscription = (eitem.Tag as EVirtualItem).DestinationItem.Subscription;
                            var destitem = (eitem.Tag as EVirtualItem).DestinationItem;

                            // On first creation, the subscription's Alias is taken from the
                            // destination item's subscription, not from the source subscription.
                            if (!xserv.Subscriptions.Any(t => t.Parameters[xmlSubscription.ParameterConstants.Name] == sub.Name))
                            {
                                var xsub = new xmlSubscription();
                                xsub.Parameters.Add(xmlSubscription.ParameterConstants.Type, sub.GetType().Name);
                                xsub.Parameters.Add(xmlSubscription.ParameterConstants.Name, sub.Name);
                                xsub.Parameters.Add(xmlSubscription.ParameterConstants.Alias, destsubscription.Alias);
                                xsub.Parameters.Add(xmlSubscription.ParameterConstants.UpdateRate, sub.UpdateRate.ToString());
                                xserv.Subscriptions.Add(xsub);

                                // The private overload stores the destination item's alias in
                                // place of the source item's alias, and uses BrowsePath as the ID.
                                xmlItem xitem = CreateXmlItem(eitem, destitem.Alias);
                                xsub.Items.Add(xitem);
                            }
                            else
                            {
                                xmlSubscription xsub = xserv.Subscriptions.First(t => t.Parameters[xmlSubscription.ParameterConstants.Name] == sub.Name);

                                xmlItem xitem = CreateXmlItem(eitem, destitem.Alias);
                                xsub.Items.Add(xitem);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// converteert een xml record naar een virtualitem
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="item"></param>
        /// <param name="originalitems"></param>
        /// <returns></returns>
        public static EItem GetVirtualItemFromXmlItem(Resource parent, xmlItem item, List<EItem> originalitems)
        {
            EItem Eitem = null;
            if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(EVirtualItem).Name)
            {
                Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                be.HasChildren = false;
                be.IsItem = true;

                be.ItemName = item.Parameters[xmlItem.ParameterConstants.ID];
                if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.Name))
                    be.Name = item.Parameters[xmlItem.ParameterConstants.Name];
                else
                    be.Name = item.Parameters[xmlItem.ParameterConstants.ID];
            }

            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.Alias))
                Eitem.Alias = item.Parameters[xmlItem.ParameterConstants.Alias];

            // Type of the data
            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.DataType))
                Eitem.Properties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
            else
                Eitem.Properties.DataType = typeof(string);

            // is the item writeable?
            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.Writeable))
                Eitem.Properties.Writeable = (item.Parameters[xmlItem.ParameterConstants.Writeable].ToLower() == "readwritable") ? true : false;
            else
                Eitem.Properties.Writeable = false;

            // watchdog info
            if (!string.IsNullOrEmpty(item.Watchdog))
            {
                System.IO.StringReader hstdr = new System.IO.StringReader(item.Watchdog);
                var hstrdr = System.Xml.XmlReader.Create(hstdr);

                Eitem.Watchdog.ReadXml(hstrdr);
                Eitem.Watchdog.Triggers.ForEach(t => t.SetItem(Eitem));
            }

            if (parent is EBranch)
                (parent as EBranch).Items.Add(Eitem.GetItemIdentifier(), Eitem);
            else
                (parent as EServer).Items.Add(Eitem.GetItemIdentifier(), Eitem);

            return Eitem;
        }

        /// <summary>
        /// create an eitem from the xmlitem
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static EItem GetItemFromXmlItem(Resource parent, xmlItem item)
        {
            EItem Eitem = null;

            // Builds the EItem subclass named by the Type parameter. A shared tail then applies
            // Alias, BrowsePathAlias, DataType, Writeable, UpdateRate and Watchdog, and attaches
            // the item to its parent's Items. An unknown type throws NotImplementedException.
            if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(OPCItem).Name)
            {
                Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                be.HasChildren = false;
                be.IsItem = true;

                // The DA item's display name falls back to its ID when no Name is stored.
                be.ItemName = item.Parameters[xmlItem.ParameterConstants.ID];
                if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.Name))
                    be.Name = item.Parameters[xmlItem.ParameterConstants.Name];
                else
                    be.Name = item.Parameters[xmlItem.ParameterConstants.ID];

                Eitem = new OPCItem(parent, be);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(ArduinoItem).Name)
            {
                // An Arduino item's ID is its pin number, parsed as Int16. A non-numeric or
                // out-of-range ID throws.
                short pin = Int16.Parse(item.Parameters[xmlItem.ParameterConstants.ID]);

                ItemProperties properties = new ItemProperties();
                properties.Description = item.Parameters[xmlItem.ParameterConstants.Name];

                Eitem = new ArduinoItem(parent, pin, properties);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(UAItem).Name)
            {
                // A UA item uses its ID as the node id; its Name becomes both the browse name and
                // the display name.
                Opc.Ua.ReferenceDescription rd = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(item.Parameters[xmlItem.ParameterConstants.ID]),
                    BrowseName = new Opc.Ua.QualifiedName(item.Parameters[xmlItem.ParameterConstants.Name]),
                    DisplayName = new Opc.Ua.LocalizedText(item.Parameters[xmlItem.ParameterConstants.Name])
                };

                Eitem = new UAItem(parent, rd);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(XiItem).Name)
            {
                Xi.Contracts.Data.ObjectAttributes oa = new Xi.Contracts.Data.ObjectAttributes();
                oa.IsLeaf = true;
                oa.IsReadable = true;
                // Xi writability: when the key exists, it is true only for the exact readWritable
                // enum name; when the key is absent, it is true. The shared tail sets
                // Properties.Writeable separately, and there an absent key means false.
                oa.IsWritable = item.Parameters.ContainsKey(xmlItem.ParameterConstants.Writeable) ?
                    item.Parameters[xmlItem.ParameterConstants.Writeable] == Opc.Da.accessRights.readWritable.ToString() : true;
                oa.Name = item.Parameters[xmlItem.ParameterConstants.Name];
                oa.Description = "item";
                oa.Roles = new List<Xi.Contracts.Data.TypeId>();
                oa.Roles.Add(Xi.Contracts.Constants.ObjectRoleIds.OpcLeafRoleId);
                oa.InstanceId = new Xi.Contracts.Data.InstanceId(null, null, item.Parameters[xmlItem.ParameterConstants.ID]);
                Eitem = new XiItem(parent, oa);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(RedundantItem).Name)
            {
                // Finds the redundant server and the concrete inner parent, which is its current
                // server or the parent RedundantBranch's current branch. A concrete item is built
                // there and then wrapped, in the same way as redundant branches.
                RedundantServer redundantserver = null;
                if (parent is RedundantServer)
                    redundantserver = parent as RedundantServer;
                else
                    redundantserver = (parent as EBranch).Server as RedundantServer;

                Resource innerparent = null;
                if (parent is RedundantServer)
                    innerparent = (parent as RedundantServer).Servers.CurrentServer;
                else
                    innerparent = (parent as RedundantBranch).CurrentBranch;

                xmlItem xitem = new xmlItem();
                // The concrete item type comes from the inner parent via GetItemTypeToCreate, for
                // example OPCItem under an OPCServer.
                string type = GetItemTypeToCreate(innerparent);

                xitem.Parameters.Add(xmlItem.ParameterConstants.Type, type);

                string id = null;

                if (redundantserver.PrimaryServer.GetIdentifier().Contains(XiServer.ExpertXiDiscoveryURL))
                    id = item.Parameters[xmlItem.ParameterConstants.ID];
                else
                    id = item.Parameters[xmlItem.ParameterConstants.ID];

                xitem.Parameters.Add(xmlItem.ParameterConstants.ID, id);
                xitem.Parameters.Add(xmlItem.ParameterConstants.Name, item.Parameters[xmlItem.ParameterConstants.Name]);
                // Writeable and DataType are copied with the indexer, so a redundant item entry
                // must contain both keys.
                xitem.Parameters.Add(xmlItem.ParameterConstants.Writeable, item.Parameters[xmlItem.ParameterConstants.Writeable]);
                xitem.Parameters.Add(xmlItem.ParameterConstants.DataType, item.Parameters[xmlItem.ParameterConstants.DataType]);

                // The recursive call also attaches the concrete item to the inner parent's Items.
                var wrap = GetItemFromXmlItem(innerparent, xitem);

                List<EItem> wrappeditems = new List<EItem>();

                if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.DataType))
                    wrap.Properties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                else
                    Eitem.Properties.DataType = typeof(string);

                try
                {
                    if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.UpdateRate))
                        Eitem.Properties.UpdateRate = Int32.Parse(item.Parameters[xmlItem.ParameterConstants.UpdateRate]);
                }
                catch (Exception)
                { }
                // The redundant server produces the wrapped set from the concrete item, and that
                // set becomes the RedundantItem under the original parent.
                wrappeditems = redundantserver.CreateWrappedItems(wrap);

                Eitem = new RedundantItem(parent, wrappeditems);

                if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.DataType))
                    wrap.Properties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(EVirtualItem).Name)
            {
                throw new NotImplementedException(typeof(EVirtualItem).Name);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(DiagnosticItem).Name)
            {
                // Diagnostic items are not recreated. An existing item on the parent branch with
                // the same UserFriendlyName is reused; otherwise NotImplementedException is
                // thrown.
                if (parent is EBranch && (parent as EBranch).Items.Values.ToList().Exists(t => t.UserFriendlyName == item.Parameters[xmlItem.ParameterConstants.Name]))
                {
                    Eitem = (parent as EBranch).Items.Values.First(t => t.UserFriendlyName == item.Parameters[xmlItem.ParameterConstants.Name]);
                }
                if (Eitem == null)
                    throw new NotImplementedException(typeof(DiagnosticItem).Name);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(CSVItem).Name)
            {
                ItemProperties ip = new ItemProperties();
                // CSV items require DataType, Writeable and Alias in the stored parameters, and
                // they are marked Validated immediately.
                ip.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                ip.Writeable = item.Parameters[xmlItem.ParameterConstants.Writeable].ToLower() == Opc.Da.accessRights.readWritable.ToString();
                ip.Validated = true;
                Eitem = new CSVItem(parent, item.Parameters[xmlItem.ParameterConstants.Name], item.Parameters[xmlItem.ParameterConstants.ID], ip) { Alias = item.Parameters[xmlItem.ParameterConstants.Alias] };
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(HDAItem).Name)
            {
                Opc.Hda.BrowseElement be = new Opc.Hda.BrowseElement();
                be.Name = item.Parameters[xmlItem.ParameterConstants.Name];
                be.ItemName = item.Parameters[xmlItem.ParameterConstants.ID];
                be.IsItem = true;

                Eitem = new HDAItem(parent, be);
            }
            else if (item.Parameters[xmlItem.ParameterConstants.Type] == typeof(MqttItem).Name)
            {
                ItemProperties ip = new ItemProperties();
                // MQTT items require the UseStatusCode, DataType, Name, ID, PublishName, Topic,
                // Alias and ServiceType keys. ServiceType is matched by enum name, and any
                // unmatched value falls back to Atmost.
                ip.UseStatusCode = bool.Parse(item.Parameters["UseStatusCode"]);
                ip.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType]);
                ip.Description = item.Parameters[xmlItem.ParameterConstants.Name];

                var mqttitem = new MqttItem(parent, item.Parameters[xmlItem.ParameterConstants.ID], ip, null);
                mqttitem.PublishName = item.Parameters["PublishName"];
                mqttitem.Topic = item.Parameters["Topic"];
                mqttitem.Alias = item.Parameters[xmlItem.ParameterConstants.Alias];

                if (item.Parameters["ServiceType"] == MQTT_Library.MQTT.ServiceType.ExactlyOnce.ToString())
                {
                    mqttitem.ServiceType = MQTT_Library.MQTT.ServiceType.ExactlyOnce;
                }
                else if (item.Parameters["ServiceType"] == MQTT_Library.MQTT.ServiceType.AtLeastOnce.ToString())
                {
                    mqttitem.ServiceType = MQTT_Library.MQTT.ServiceType.AtLeastOnce;
                }
                else if (item.Parameters["ServiceType"] == MQTT_Library.MQTT.ServiceType.OnlyOnce.ToString())
                {
                    mqttitem.ServiceType = MQTT_Library.MQTT.ServiceType.OnlyOnce;
                }
                else
                {
                    mqttitem.ServiceType = MQTT_Library.MQTT.ServiceType.Atmost;
                }

                Eitem = mqttitem;
            }
            else throw new NotImplementedException("GetItemFromXmlItem" + item.Parameters[xmlItem.ParameterConstants.Type]);

            // ReferToAlias is set when the stored alias is non-empty and differs from the stored
            // Name. Example: Alias "Temp1" with Name "Area.Temp" sets it; an alias equal to the
            // Name does not.
            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.Alias))
            {
                Eitem.Alias = item.Parameters[xmlItem.ParameterConstants.Alias];
                if (!String.IsNullOrEmpty(Eitem.Alias) && Eitem.Alias != item.Parameters[xmlItem.ParameterConstants.Name])
                    Eitem.ReferToAlias = true;
            }
            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.BrowsePathAlias))
                Eitem.BrowsePathAlias = item.Parameters[xmlItem.ParameterConstants.BrowsePathAlias];

            // Type of the data
            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.DataType))
            {
                // Resolves the type name without throwing and ignoring case, and falls back to
                // string. Example: "System.Double" gives double, while an unresolvable name gives
                // string. The Writeable check below is true only when the value lowercases to
                // "readwritable", which is what CreateXmlItem writes for writable items.
                Eitem.Properties.DataType = Type.GetType(item.Parameters[xmlItem.ParameterConstants.DataType], false, true);
                if (Eitem.Properties.DataType == null)
                    Eitem.Properties.DataType = typeof(string);
            }
            else
                Eitem.Properties.DataType = typeof(string);

            // is the item writeable?
            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.Writeable))
                Eitem.Properties.Writeable = (item.Parameters[xmlItem.ParameterConstants.Writeable].ToLower() == "readwritable") ? true : false;
            else
                Eitem.Properties.Writeable = false;

            if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.UpdateRate))
            {
                try
                {
                    // A malformed UpdateRate is ignored, and the item keeps the rate its
                    // constructor gave it.
                    Eitem.Properties.UpdateRate = Int32.Parse(item.Parameters[xmlItem.ParameterConstants.UpdateRate]);
                }
                catch (Exception)
                { }
            }

            // watchdog info
            if (!string.IsNullOrEmpty(item.Watchdog))
            {
                // The stored watchdog XML is read into the item's Watchdog, and each trigger is
                // then bound to this item.
                System.IO.StringReader hstdr = new System.IO.StringReader(item.Watchdog);
                var hstrdr = XmlReader.Create(hstdr);

                Eitem.Watchdog.ReadXml(hstrdr);
                Eitem.Watchdog.Triggers.ForEach(t => t.SetItem(Eitem));
            }

            // The parent must be an EBranch or an EServer; the item is registered there under
            // GetItemIdentifier.
            if (parent is EBranch)
                (parent as EBranch).Items.Add(Eitem.GetItemIdentifier(), Eitem);
            else
                (parent as EServer).Items.Add(Eitem.GetItemIdentifier(), Eitem);

            return Eitem;
        }

        /// <summary>
        /// Get the item type using reflection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static string GetItemType(EItem item)
        {
            // Returns the short runtime type name used as the Type parameter of an xml item.
            Type myType = item.GetType();

            return myType.Name;
        }

        /// <summary>
        /// Maakt een xml beschrijving van het item en alle parent mappen, servers, comoputers die bij dit item horen
        /// </summary>
        /// <param name="eitem"></param>
        /// <param name="includeupdaterate"></param>
        /// <returns></returns>
        public static string GetXmlFromItem(EItem eitem, bool includeupdaterate)
        {
            // Collects every ancestor, from the item's parent up to the root, plus the item
            // itself. This list goes through GetCacheItemsFromResources, which sorts each entry by
            // kind and rebuilds the hierarchy. The result is rendered into an XDocument with root
            // "OPCExpert" and returned as text.
            string result = null;
            XDocument doc = null;

            Resource parentresource = eitem.Parent;
            List<Resource> list = new List<Resource>();
            while (parentresource != null)
            {
                list.Add(parentresource);
                parentresource = parentresource.Parent;
            }

            //het item zelf toevoegen
            list.Add(eitem);

            //converteer de items naar xmlcomputers
            var cacheitems = GetCacheItemsFromResources(list);

            XElement xcomputer, xserver, xbranch, xitem, ebranch;
            foreach (var computer in cacheitems)
            {
                //voeg de computer toe eventueel
                if (doc == null)
                    doc = new XDocument(new XElement("OPCExpert"));

                if (!doc.Root.Elements(xmlComputer.ParameterConstants.Name).ToList().Exists(x => x.Value.ToUpper() == computer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper()))
                {
                    doc.Root.Add(new XElement(xmlComputer.ParameterConstants.Computer,
                          new XAttribute(xmlComputer.ParameterConstants.Name, computer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper())));
                }
                // Looks up the computer element by its Name attribute, compared in upper case.
                xcomputer = doc.Root.Elements(xmlComputer.ParameterConstants.Computer).FirstOrDefault(x => x.Attributes(xmlComputer.ParameterConstants.Name).FirstOrDefault().Value.ToUpper() == computer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper());

                //alle servers per computer
                foreach (var server in computer.Servers)
                {
                    //server toevoegen eventueel
                    if (!xcomputer.Elements(xmlServer.ParameterConstants.Server).ToList().GetServeridentifiers().ToList().Exists(x => x.ToLower() == server.GetIdentifier.ToLower()))
                    {
                        // The server element is built by CacheFileManager and matched afterwards
                        // by its server identifier in lower case.
                        xserver = Cache.CacheFileManager.CreateXmlElementServer(server, false);
                        xcomputer.Add(xserver);
                    }

                    //server in xcomputer zoeken
                    xserver = xcomputer.Elements(xmlServer.ParameterConstants.Server).FirstOrDefault(x => x.GetServeridentifier().ToLower() == server.GetIdentifier.ToLower());

                    //alle items van de server
                    foreach (var item in server.Items)
                    {
                        // Items directly on the server are matched by ID. An existing element has
                        // its attributes overwritten, and its WatchDog child is replaced when the
                        // item has a watchdog or removed when it has none.
                        xitem = xserver.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);

                        if (xitem == null)
                        {
                            xitem = new XElement(xmlItem.ParameterConstants.Item);

                            //de parameters in een xitem zetten 
                            foreach (var parameter in item.Parameters)
                                xitem.Add(new XAttribute(parameter.Key, parameter.Value));
                            //als er een watchdog is, ham deze toevoegen
                            if (!string.IsNullOrEmpty(item.Watchdog))
                                xitem.Add(XElement.Parse(item.Watchdog));

                            xserver.Add(xitem);
                        }
                        else
                        {
                            foreach (var parameter in item.Parameters)
                                xitem.SetAttributeValue(parameter.Key, parameter.Value);

                            //als er een watchdog is, hem eventueel toevoegen
                            if (!string.IsNullOrEmpty(item.Watchdog))
                            {
                                if (xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                    xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                xitem.Add(XElement.Parse(item.Watchdog));
                            }
                            else
                            if (xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)
                                xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                        }
                    }

                    //alle branches per server
                    foreach (var branch in server.Branches)
                    {
                        // Top-level branch elements are matched by ID and created with all their
                        // parameters as attributes when missing. CacheFileManager.AddAllBranches
                        // then fills in the subtree.
                        ebranch = null;
                        //branches toevoegen
                        if (!xserver.Elements(xmlBranch.ParameterConstants.Branch).Attributes(xmlBranch.ParameterConstants.ID).ToList().Exists(x => x.Value == branch.Parameters[xmlBranch.ParameterConstants.ID]))
                        {
                            ebranch = new XElement(xmlBranch.ParameterConstants.Branch);

                            //de parameters in een xbranch zetten 
                            foreach (var parameter in branch.Parameters)
                                ebranch.Add(new XAttribute(parameter.Key, parameter.Value));

                            xserver.Add(ebranch);
                        }
                        else
                            ebranch = xserver.Elements(xmlBranch.ParameterConstants.Branch).First(x => x.Attribute(xmlBranch.ParameterConstants.ID).Value == branch.Parameters[xmlBranch.ParameterConstants.ID]);

                        Cache.CacheFileManager.AddAllBranches(ebranch, branch);
                    }
                }
            }

            // Every Item element in the document receives the UpdateRate of the single requested
            // item.
            if (includeupdaterate)
                foreach (var item in doc.Root.Descendants(xmlItem.ParameterConstants.Item))
                {
                    item.SetAttributeValue(xmlItem.ParameterConstants.UpdateRate, eitem.Properties.UpdateRate.ToString());
                }

            result = doc.ToString();

            return result;
        }

        /// <summary>
        /// Creates an XmlItem from an EItem
        /// </summary>
        /// <param name="item">Item to create a CacheItem from</param>
        /// <returns>Created XmlItem</returns>
        public static xmlItem CreateXmlItem(EItem item, bool addupdaterate)
        {
            // Writes Type, Alias when it is not null, Name, ID, DataType, Writeable, and
            // UpdateRate when requested. Virtual items also get InputItems, Expression,
            // DestinationItem and an UpdateRate. A configured watchdog is serialized to XML text.
            xmlItem newItem = new xmlItem();
            newItem.Parameters.Add(xmlItem.ParameterConstants.Type, GetItemType(item));
            if (item.Alias != null)
            {
                newItem.Parameters.Add(xmlItem.ParameterConstants.Alias, item.Alias);
                // ReferToAlias is turned off while UserFriendlyName is read and then restored, so
                // that Name holds the underlying name rather than the alias.
                if (item.ReferToAlias)
                {
                    // we dont want to save the alias of folderlibrary items.
                    item.ReferToAlias = false;
                    newItem.Parameters.Add(xmlItem.ParameterConstants.Name, item.UserFriendlyName);
                    item.ReferToAlias = true;
                }
                else
                    newItem.Parameters.Add(xmlItem.ParameterConstants.Name, item.UserFriendlyName);

            }
            else
                newItem.Parameters.Add(xmlItem.ParameterConstants.Name, item.UserFriendlyName);
            // For UA items, and redundant items currently backed by UA, the ID is the NodeId
            // string rather than the BrowsePath.
            newItem.Parameters.Add(xmlItem.ParameterConstants.ID, GetItemIdentifier(item));

            if (item.Properties.DataType != null)
            {
                // The full type name, for example "System.Double", is stored; GetItemFromXmlItem
                // resolves it back with Type.GetType.
                newItem.Parameters.Add(xmlItem.ParameterConstants.DataType, item.Properties.DataType.ToString());
            }

            newItem.Parameters.Add(xmlItem.ParameterConstants.Writeable, item.Properties.Writeable ? Opc.Da.accessRights.readWritable.ToString() : Opc.Da.accessRights.readable.ToString());

            if (addupdaterate)
                newItem.Parameters.Add(xmlItem.ParameterConstants.UpdateRate, item.Properties.UpdateRate.ToString());

            if (item is EVirtualItem)
            {
                // Input item aliases are joined with commas. Example: aliases "A" and "B" produce
                // "A,B," and then "A,B" after TrimEnd; an empty input list gives "".
                string inputitems = "";
                foreach (Resource res in (item as EVirtualItem).InputItems)
                {
                    inputitems += res.Alias + ",";
                }
                inputitems = inputitems.TrimEnd(new char[] { ',' });
                newItem.Parameters.Add(xmlItem.ParameterConstants.InputItems, inputitems);
                newItem.Parameters.Add(xmlItem.ParameterConstants.Expression, (item as EVirtualItem).OriginalExpression);
                if ((item as EVirtualItem).DestinationItem != null)
                    newItem.Parameters.Add(xmlItem.ParameterConstants.DestinationItem, (item as EVirtualItem).DestinationItem.Alias);
                // A virtual item always carries an UpdateRate, even when addupdaterate is false.
                if (!newItem.Parameters.ContainsKey(xmlItem.ParameterConstants.UpdateRate))
                    newItem.Parameters.Add(xmlItem.ParameterConstants.UpdateRate, item.Properties.UpdateRate.ToString());
            }
            // if there is a trigger, create an XML for that trigger       
            if (item.Watchdog.Configured)
            {
                // The XML declaration is omitted so that the text can be embedded as a child
                // element through XElement.Parse and later read back by GetItemFromXmlItem.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(item.Watchdog.GetType());
                using (var sw = new System.IO.StringWriter())
                {
                    using (var writer = XmlWriter.Create(sw, settings))
                    {
                        serializer.Serialize(writer, item.Watchdog);
                        newItem.Watchdog = sw.ToString();
                    }
                }
            }
            return newItem;
        }

        /// <summary>
        /// Item identifier
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetItemIdentifier(EItem item)
        {
            // Identifier used as the stored item ID: the NodeId text for UA items, and for
            // redundant items whose current item is UA; otherwise the BrowsePath.
            if (item is UAItem)
            {
                // OPC UA uses a id instead of a path, store that instead
                return (item as UAItem).Item.NodeId.ToString();
            }
            else if (item is RedundantItem && (item as RedundantItem).CurrentItem is UAItem)
            {
                // OPC UA uses a id instead of a path, store that instead
                return ((item as RedundantItem).CurrentItem as UAItem).Item.NodeId.ToString();
            }
            else
                return item.BrowsePath;
        }

        /// <summary>
        /// branch identifier
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static string GetBranchIdentifier(EBranch resource)
        {
            // Identifier used to match branches. OPC branches use BranchID, UA branches use the
            // NodeId text, and all others use BrowsePath.
            if (resource is OPCBranch)
                return (resource as OPCBranch).BranchID;
            else if (resource is UABranch)
                return (resource as UABranch).NodeIdentifier.NodeId.ToString();
            else if (resource is RedundantBranch)
                return (resource as RedundantBranch).BrowsePath;
            else
                return resource.BrowsePath;
        }

        /// <summary>
        /// Creates an XmlBranch from an EBranch
        /// </summary>
        /// <param name="branch">Branch to create XmlBranch from</param>
        /// <returns>Created XmlBranch</returns>
        private static xmlBranch CreateXmlBranch(EBranch branch)
        {
            // Stores Type, Name and ID. BranchID is added when the OPC branch, or the current
            // branch of a redundant branch, provides one, because GetBranchFromXmlBranch needs it
            // when rebuilding OPC and UA branches.
            xmlBranch newBranch = new xmlBranch();
            string type = GetBranchType(branch);
            newBranch.Parameters.Add(xmlBranch.ParameterConstants.Type, type);
            newBranch.Parameters.Add(xmlBranch.ParameterConstants.Name, branch.UserFriendlyName);
            newBranch.Parameters.Add(xmlBranch.ParameterConstants.ID, GetBranchIdentifier(branch));

            //check for specific OPC branch setting
            if (branch is OPCBranch)
            {
                string branchid = (branch as OPCBranch).BranchID;
                if (branchid != null)
                    newBranch.Parameters.Add(xmlBranch.ParameterConstants.BranchID, branchid);
            }
            //check for specific RedundantBranch setting
            else if (branch is RedundantBranch)
            {
                string branchid = null;
                if ((branch as RedundantBranch).CurrentBranch is OPCBranch)
                    branchid = ((branch as RedundantBranch).CurrentBranch as OPCBranch).BranchID;
                else if ((branch as RedundantBranch).CurrentBranch is UABranch)
                    branchid = ((branch as RedundantBranch).CurrentBranch as UABranch).NodeIdentifier.NodeId.ToString();
                if (branchid != null)
                    newBranch.Parameters.Add(xmlBranch.ParameterConstants.BranchID, branchid);
            }

            return newBranch;
        }

        /// <summary>
        /// Creates an XmlItem from an EItem
        /// </summary>
        /// <param name="item">Item to create a CacheItem from</param>
        /// <returns>Created XmlItem</returns>
        private static xmlItem CreateXmlItem(EItem item, string sAlias)
        {
            // Differs from the public overload in four ways: the alias is replaced by sAlias, the
            // ID is always BrowsePath, no UpdateRate is written, and virtual item extras are not
            // written.
            xmlItem newItem = new xmlItem();
            newItem.Parameters.Add(xmlItem.ParameterConstants.Type, GetItemType(item));
            if (item.Alias != null)
            {
                newItem.Parameters.Add(xmlItem.ParameterConstants.Alias, sAlias);

                if (item.ReferToAlias)
                {
                    // we dont want to save the alias of folderlibrary items.
                    item.ReferToAlias = false;
                    newItem.Parameters.Add(xmlItem.ParameterConstants.Name, item.UserFriendlyName);
                    item.ReferToAlias = true;
                }
                else
                    newItem.Parameters.Add(xmlItem.ParameterConstants.Name, item.UserFriendlyName);

            }
            else
                newItem.Parameters.Add(xmlItem.ParameterConstants.Name, item.UserFriendlyName);
            newItem.Parameters.Add(xmlItem.ParameterConstants.ID, item.BrowsePath);

            if (item.Properties.DataType != null)
            {
                newItem.Parameters.Add(xmlItem.ParameterConstants.DataType, item.Properties.DataType.ToString());
            }

            newItem.Parameters.Add(xmlItem.ParameterConstants.Writeable, item.Properties.Writeable ? Opc.Da.accessRights.readWritable.ToString() : Opc.Da.accessRights.readable.ToString());

            // if there is a watchdog, create an XML for that trigger       
            if (item.Watchdog.Configured)
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                var serializer = new System.Xml.Serialization.XmlSerializer(item.Watchdog.GetType());
                using (var sw = new System.IO.StringWriter())
                {
                    using (var writer = XmlWriter.Create(sw, settings))
                    {
                        serializer.Serialize(writer, item.Watchdog);
                        newItem.Watchdog = sw.ToString();
                    }
                }
            }

            return newItem;
        }

        /// <summary>
        /// Gets the right xmlitemtype based on the innerparent variable
        /// </summary>
        /// <param name="innerparent"></param>
        /// <returns></returns>
        public static string GetItemTypeToCreate(Resource innerparent)
        {
            // Chooses the concrete item type name for a parent inside a redundancy, in the same
            // way as GetBranchTypeToCreate. Unsupported types throw, and a resource that is
            // neither server nor branch gets an empty string.
            string type = "";

            if (innerparent is EServer)
            {
                if (innerparent.GetType().Name == typeof(OPCServer).Name)
                {
                    type = typeof(OPCItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(ArduinoServer).Name)
                {
                    type = typeof(ArduinoItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(XiServer).Name)
                {
                    type = typeof(XiItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(UAServer).Name)
                {
                    type = typeof(UAItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(RedundantServer).Name)
                {
                    type = typeof(RedundantItem).Name;
                }
                else throw new NotImplementedException(innerparent.GetType().Name);
            }
            else if (innerparent is EBranch)
            {
                if (innerparent.GetType().Name == typeof(OPCBranch).Name)
                {
                    type = typeof(OPCItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(UABranch).Name)
                {
                    type = typeof(UAItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(XiBranch).Name)
                {
                    type = typeof(XiItem).Name;
                }
                else if (innerparent.GetType().Name == typeof(RedundantBranch).Name)
                {
                    type = typeof(RedundantItem).Name;
                }
                else throw new NotImplementedException(innerparent.GetType().Name);
            }

            return type;
        }

        /// <summary>
        /// Creates an XmlSubscription from an Subscription
        /// </summary>
        /// <param name="subscription">Subscription to create an XmlSubscription from</param>
        /// <returns>Created XmlSubscription</returns>
        public static xmlSubscription CreateXmlSubscription(ISubscription subscription)
        {
            // When the subscription has no Alias, its Name is stored as the alias; UpdateRate is
            // stored as text.
            xmlSubscription newItem = new xmlSubscription();
            newItem.Parameters.Add(xmlSubscription.ParameterConstants.Type, subscription.GetType().Name);
            newItem.Parameters.Add(xmlSubscription.ParameterConstants.Name, subscription.Name);
            if (subscription.Alias != null)
                newItem.Parameters.Add(xmlSubscription.ParameterConstants.Alias, subscription.Alias);
            else
            {
                newItem.Parameters.Add(xmlSubscription.ParameterConstants.Alias, subscription.Name);
            }
            newItem.Parameters.Add(xmlSubscription.ParameterConstants.UpdateRate, subscription.UpdateRate.ToString());

            return newItem;
        }
    }
}

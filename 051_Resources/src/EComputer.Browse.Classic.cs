/*
 * Discovers data servers on the computer this object represents and reacts when that computer's
 * connection state changes. Each browse method returns a fresh list of EServer objects built from
 * one source: a TCP port scan probed as REST endpoints, the OPC COM server enumerator for HDA and
 * AE, registry keys of installed DA, HDA and AE servers, or an Xi discovery endpoint. The
 * port-scan, enumerator and Xi browses check the computer's Servers collection, by port match or
 * ServerExists, so a known server is reused or re-tagged rather than created twice. Each newly
 * created OPC server is passed to ExpertServerRegistryCheck. ChangeComputerState reads State and,
 * for each affected server, either stops it on a background thread or disconnects it and restarts
 * reconnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

using Opc;
using Opc.Da;
using Opc.Ae;

using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Debugging;
using CommonInterfaces;
using XiContracts = Xi.Contracts;
using XiContractsData = Xi.Contracts.Data;
using System.Security.Principal;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Net.Sockets;
using Opc.Ua.Client;
using Opc.Ua;

namespace Resources
{
    public partial class EComputer : Resource, IXmlSerializable
    {
        #region Browse


        #region[Private Methods]

        private List<EServer> BrowseForRESTServers()
        {
            Debugging.LogTrace.WriteMethodLog(true, string.Concat("BrowseForRESTServers: ",this.UserFriendlyName));
            List<EServer> li_FoundServers = new List<EServer>();
            //hard coded ports
            List<int> li_PortsToCheck = new List<int>() { 57080, 57443 };
            List<int> li_FoundPorts = new List<int>();
            Debugging.LogTrace.WriteInfo(string.Concat("21112301 - Starting port scan on computer: ", this.BrowsePath));
            // A local computer is scanned with PortInformation.LocalPortScan and a remote one
            // through ComputerPortScan with BrowsePath as the host. The returned port list drives
            // the loop below, so an empty scan result means no endpoint is probed and an empty
            // list is returned.
            if (this.IsLocal)
            {
                li_FoundPorts = PortInformation.LocalPortScan(li_PortsToCheck);
            }
            else
            {
                var ps = new ComputerPortScan(this.BrowsePath, li_PortsToCheck.ToList ());
                li_FoundPorts = ps.StartAsyncPortChecks();
            }
            Debugging.LogTrace.WriteInfo(string.Concat("21112302 - Finished port scan on computer: ", this.BrowsePath, " and found ", li_FoundPorts.Count.ToString(), " ports"));
            foreach (int ip_FoundPort in li_FoundPorts)
            {
                // lb_ExistingServer marks this port as handled. It is set when a known server
                // matches or a new one is created, and while it stays false the localhost fallback
                // further down is tried.
                bool lb_ExistingServer = false;
                //first check if server already exists in our list
                foreach (EServer lo_Server in Servers)
                {
                    // A known RestApiServer on the same port is not recreated; only its
                    // DiscoverySource is switched to PortScan. Matching is by port number alone,
                    // not by host.
                    if (lo_Server is RestApiServer)
                    {
                        if (((RestApiServer)lo_Server).Port == ip_FoundPort)
                        {
                            lb_ExistingServer = true;
                            lo_Server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                            break; //server already exists in our list so no need to look any further
                        }
                    }
                }
                string ls_url = string.Format("{0}://{1}:{2}", ip_FoundPort >= 57443 ? "https" : "http", this.BrowsePath, ip_FoundPort.ToString());
                if(!lb_ExistingServer)
                {
                    // Only a URL that RestApiServer.Compatible accepts becomes a server. Its
                    // options are read from the same URL first, so the new server is constructed
                    // with the configuration that endpoint reports.
                    if (RestApiServer.Compatible(ls_url, this))
                    {
                        //get the correct series type via the api configuration info information
                        Dictionary<string, string> ldict_Options = RestApiServer.GetOriginalOptions(ls_url);
                        li_FoundServers.Add(new RestApiServer(this, ls_url, ldict_Options) { DiscoverySource = EServer.ServerDiscoveryType.PortScan });
                        lb_ExistingServer = true; //we found a server do not look any further
                    }
                }
                if(!lb_ExistingServer)
                {
                    // On the local computer the same port is tried again under the host name
                    // "localhost", covering the case where the URL built from BrowsePath was not
                    // accepted. The known-server search is repeated first with the same port
                    // match.
                    if (this.IsLocal)
                    {
                        lb_ExistingServer = false;
                        //first check if server already exists in our list
                        foreach (EServer lo_Server in Servers)
                        {
                            if (lo_Server is RestApiServer)
                            {
                                if (((RestApiServer)lo_Server).Port == ip_FoundPort)
                                {
                                    lb_ExistingServer = true;
                                    lo_Server.DiscoverySource = EServer.ServerDiscoveryType.PortScan;
                                    break; //server already exists in our list so no need to look any further
                                }
                            }
                        }
                        ls_url = string.Format("{0}://{1}:{2}", ip_FoundPort >= 57443 ? "https" : "http", "localhost", ip_FoundPort.ToString());
                        if (!lb_ExistingServer)
                        {
                            if (RestApiServer.Compatible(ls_url, this))
                            {
                                //get the correct series type via the api configuration info information
                                Dictionary<string, string> ldict_Options = RestApiServer.GetOriginalOptions(ls_url);
                                li_FoundServers.Add(new RestApiServer(this, ls_url, ldict_Options) { DiscoverySource = EServer.ServerDiscoveryType.PortScan });
                                lb_ExistingServer = true; //we found a server do not look any further
                            }
                        }
                    }
                }
            }
            // Only newly created servers are returned. Known servers that matched a port are
            // updated in place and are not part of this list.
            return li_FoundServers;
        }
        private List<EServer> BrowseForXMLDAServers()
        {
            List<EServer> servers = new List<EServer>();
            return servers;
        }

        private List<EServer> BrowseForHDAServers()
        {
            LogTrace.WriteInfo("Browsing for HDA Servers");
            List<EServer> servers = new List<EServer>();
            OpcCom.ServerEnumerator enumerator = null;
            Opc.Server[] OPCSpace = null;
            // The specification both selects which COM servers the enumerator returns and is
            // recorded on each new server created below.
            Opc.Specification Specification = Opc.Specification.COM_HDA_10;
            try
            {
                enumerator = new OpcCom.ServerEnumerator();
                OPCSpace = new Opc.Server[0];
            }
            catch (Exception exception)
            {
                throw exception;
            }
            try
            {
                LogTrace.WriteInfo("Grabbing all " + Specification.Description + " servers located on " + this.UserFriendlyName + " via OPC Enum...");
                // For the local computer the display suffix " (This Computer)" is removed to get
                // the host name passed to the enumerator, e.g. "HOST1 (This Computer)" becomes
                // "HOST1".
                if (this.IsLocal)
                    OPCSpace = enumerator.GetAvailableServers(Specification, this.UserFriendlyName.Replace(" (This Computer)", ""), null);
                else
                    OPCSpace = enumerator.GetAvailableServers(Specification, this.UserFriendlyName, null);
                // Entries whose ProgID equals the empty string are dropped. The comparison is with
                // "", so an entry with a null ProgID passes.
                OPCSpace = OPCSpace.Where<Opc.Server>(t => t.sProgId != "").ToArray();
                OPCSpace = OPCSpace.Where<Opc.Server>(t =>
                {
                    var _cls_id = t.gClsid;
                    return true;
                }).ToArray();
                LogTrace.WriteInfo("HDA Servers Found: " + OPCSpace.Count().ToString());
                LogTrace.WriteInfo("Finished grabbing all " + Specification.Description + " servers located on " + this.UserFriendlyName + " via OPC Enum");
            }
            catch (Exception exception2)
            {
                uint num2 = 0;
                // Suppose the caught exception has HRESULT -2147467262, the signed form of the
                // 0x80004002 value written below, and its message contains "0x" after the first
                // character. Then the eight characters after that prefix are parsed as hex, e.g.
                // "...0x1234ABCD..." gives 0x1234ABCD. A new InvalidCastException with that
                // HResult and the same message is thrown in place of the original. If parsing
                // fails or no prefix is found, the original exception is rethrown.
                int hRForException = Marshal.GetHRForException(exception2);
                if (hRForException == -2147467262)
                {
                    int index = exception2.Message.IndexOf("0x", 0);
                    if (index > 0)
                    {
                        string postmsg = exception2.Message.Substring(index + 2, 8);
                        try
                        {
                            num2 = System.Convert.ToUInt32(postmsg, 0x10);
                            exception2 = new System.InvalidCastException(exception2.Message, unchecked((int)num2));
                        }
                        catch (Exception)
                        {
                            num2 = 0x80004002;
                        }
                    }
                    else
                    {
                        num2 = 0x80004002;
                    }
                }

                throw exception2;
            }
            // Servers are walked in Description order, so the returned list is sorted by
            // description.
            IEnumerable<Opc.Server> enumerable2 = from serv in OPCSpace
                                              orderby serv.Description
                                              select serv;
            foreach (Opc.Server item in enumerable2)
            {
                EServer existsServer = null;
                // ServerExists yields the matching server this computer already knows, or null. A
                // known server goes into the result unchanged, keeping its specifications and
                // DiscoverySource. Only a new HDAServer is tagged OPCEnum and passed to
                // ExpertServerRegistryCheck.
                if((existsServer = ServerExists(item)) == null)
                {
                    LogTrace.WriteInfo("HDA Server: " + item.sProgId);
                    existsServer = new HDAServer(this, item);
                    servers.Add(existsServer);   
                    // The Contains check keeps the HDA specification from appearing twice in the
                    // server's list.
                    if (!existsServer.Specifications.Contains(Specification))
                        existsServer.Specifications.Add(Specification);
                    existsServer.DiscoverySource = EServer.ServerDiscoveryType.OPCEnum;
                    ExpertServerRegistryCheck(existsServer);
                }
                else
                {
                    servers.Add(existsServer);
                }
            }
            LogTrace.WriteInfo("Done browsing for HDA Servers");
            return servers;
        }

        private List<EServer> BrowseForAEServers()
        {
            LogTrace.WriteInfo("Browsing for AE Servers");
            List<EServer> servers = new List<EServer>();
            OpcCom.ServerEnumerator enumerator = null;
            Opc.Server[] OPCSpace = null;
            // Follows the same flow as the HDA enumerator browse, driven by the AE specification;
            // it logs the number of servers found but not each server.
            Opc.Specification Specification = Opc.Specification.COM_AE_10;
            try
            {
                enumerator = new OpcCom.ServerEnumerator();
                OPCSpace = new Opc.Server[0];
            }
            catch (Exception exception)
            {
                throw exception;
            }
            try
            {
                LogTrace.WriteInfo("Grabbing all " + Specification.Description + " servers located on " + this.UserFriendlyName + " via OPC Enum...");
                // The " (This Computer)" suffix is stripped for the local computer, as in the HDA
                // browse.
                if (this.IsLocal)
                    OPCSpace = enumerator.GetAvailableServers(Specification, this.UserFriendlyName.Replace(" (This Computer)", ""), null);
                else
                    OPCSpace = enumerator.GetAvailableServers(Specification, this.UserFriendlyName, null);
                OPCSpace = OPCSpace.Where<Opc.Server>(t => t.sProgId != "").ToArray();
                OPCSpace = OPCSpace.Where<Opc.Server>(t =>
                {
                    var _cls_id = t.gClsid;
                    return true;
                }).ToArray();
                LogTrace.WriteInfo("Finished grabbing all " + Specification.Description + " servers located on " + this.UserFriendlyName + " via OPC Enum");
            }
            catch (Exception exception2)
            {
                uint num2 = 0;
                int hRForException = Marshal.GetHRForException(exception2);
                // The error handling is the same as in the HDA browse. With the matching HRESULT
                // and a "0x" code in the message, an InvalidCastException carrying that code is
                // thrown; otherwise the original exception propagates.
                if (hRForException == -2147467262)
                {
                    int index = exception2.Message.IndexOf("0x", 0);
                    if (index > 0)
                    {
                        string postmsg = exception2.Message.Substring(index + 2, 8);
                        try
                        {
                            num2 = System.Convert.ToUInt32(postmsg, 0x10);
                            exception2 = new System.InvalidCastException(exception2.Message, unchecked((int)num2));
                        }
                        catch (Exception)
                        {
                            num2 = 0x80004002;
                        }
                    }
                    else
                    {
                        num2 = 0x80004002;
                    }
                }

                throw exception2;
            }
            IEnumerable<Opc.Server> enumerable2 = from serv in OPCSpace
                                              orderby serv.Description
                                              select serv;
            foreach (Opc.Server item in enumerable2)
            {
                EServer existsServer;
                // A known server is returned unchanged. A new AEServer gets the AE specification,
                // the OPCEnum source and the registry check.
                if ((existsServer = ServerExists(item)) == null)
                {
                    existsServer = new AEServer(this, item);
                    servers.Add(existsServer);   
                    if (!existsServer.Specifications.Contains(Specification))
                        existsServer.Specifications.Add(Specification);
                    existsServer.DiscoverySource = EServer.ServerDiscoveryType.OPCEnum;
                    ExpertServerRegistryCheck(existsServer);

                }
                else
                {
                    servers.Add(existsServer);
                }
            }
            LogTrace.WriteInfo("Done browsing for AE Servers");
            return servers;
        }
        
        private List<EServer> BrowseForDAManually()
        {
            // Without registry access there are no keys to read, so an empty list is returned
            // instead of an exception.
            bool IsRegAvailable = RegistryAvaliable();
            List<EServer> li_BogusReturn = new List<EServer>();
            if (!IsRegAvailable)
                return li_BogusReturn;
            try
            {

                // Servers is never consulted here. Every key that is read without error yields a
                // new OPCServer tagged Registry, even if an equal server is already known.
                List<RegistryKey> registryKeyList = OPCServerDAInstalled();
                foreach (RegistryKey regKey in registryKeyList)
                {
                    try
                    {
                        string ls_ProgID = "";
                        Guid gClsid;
                        gClsid = new Guid();
                        // If the key has no ProgID subkey, the null-conditional short-circuits the
                        // whole chain and leaves null. The IsNullOrEmpty test below treats that
                        // like an empty value.
                        string ls_ProgID_Key = regKey.OpenSubKey("ProgID", false)?.GetValue("").ToString();
                        // The CLSID is the last backslash-separated segment of the key's full
                        // name, e.g. a name ending in "\CLSID\{guid}" gives "{guid}".
                        string ls_CLSID_Key = regKey.Name.Split('\\')[regKey.Name.Split('\\').Count() - 1];
                        if (string.IsNullOrEmpty(ls_ProgID_Key))
                        {
                            // With no ProgID in the registry, the name is looked up from the CLSID
                            // through ProgIDFromCLSID. A segment that is not a GUID throws here,
                            // and the per-key catch skips that key.
                            var _cls_id = new Guid(ls_CLSID_Key);
                            CommonInterfaces.Interfaces.ProgIDFromCLSID(ref _cls_id, out string ls_PRoga);
                            ls_ProgID = ls_PRoga;
                        }
                        else
                        {
                            ls_ProgID = ls_ProgID_Key;
                        }
                        // An empty CLSID segment falls back to resolving the ProgID on the named
                        // computer with GetTypeFromProgID and taking the type's GUID. A failure is
                        // logged and gClsid keeps its default value.
                        if (ls_CLSID_Key == "")
                        {
                            try
                            {
                                System.Type pluginType = System.Type.GetTypeFromProgID(ls_ProgID, this.UserFriendlyName, true);
                                gClsid = pluginType.GUID;
                            }
                            catch (Exception e)
                            {
                                LogTrace.WriteError("14112401 - " + e.Message);
                            }
                        }
                        else
                        {
                            // A segment that does not parse as a GUID is ignored, and gClsid keeps
                            // its default value.
                            try
                            {
                                gClsid = new Guid(ls_CLSID_Key);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        Opc.URL url;
                        url = new Opc.URL("opcda://" + this.BrowsePath + "/" + ls_ProgID + "/{" + gClsid.ToString() + "}");
                        if (this.IsLocal)
                            url = new Opc.URL("opcda://" + Environment.MachineName + "/" + ls_ProgID + "/{" + gClsid.ToString() + "}");
                        Opc.Da.Server server = new Opc.Da.Server(new OpcCom.Factory(), url);
                        server.sProgId = ls_ProgID;
                        server.gClsid = gClsid;
                        // The description is the default value of the CLSID key itself. A key with
                        // no default value throws at ToString and is skipped.
                        server.Description = regKey.GetValue("").ToString();
                        OPCServer prop = new OPCServer(this, server);
                        prop.DiscoverySource = EServer.ServerDiscoveryType.Registry;
                        li_BogusReturn.Add(prop);
                        ExpertServerRegistryCheck(prop);
                    }
                    catch (Exception e)
                    {
                        // Each key has its own catch, so one bad entry is logged and the remaining
                        // keys are still processed. The outer catch covers failures while listing
                        // the keys.
                        LogTrace.WriteError("23120102 - There was a problem trying to do a manual browse on " + this.UserFriendlyName + ". Exception: " + e?.ToString());
                    }
                }
            }
            catch(Exception e)
            {
                LogTrace.WriteError("17102302 - There was a problem trying to do a manual browse on " + this.UserFriendlyName + ". Exception: " + e?.Message);
            }
            return li_BogusReturn;
        }

        private List<EServer> BrowseForXiManually()
        {
            string ls_url = CreateDeltaVXiServerDiscoveryUrl();
            List<EServer> li_BogusReturn = new List<EServer>();
            ICollection<ServiceEndpoint> col_ServiceEndpoints = null;
            // Socket, endpoint-not-found and any other failures are only logged as warnings. They
            // leave the endpoint collection null, and the method then returns an empty list.
            try
            {
                col_ServiceEndpoints = XiServer.DiscoverEndpoints(ls_url);
            }
            catch(System.Net.Sockets.SocketException exc)
            {
                Debugging.LogTrace.WriteWarning("A socket exception occurred browsing for our Xi server manually: " + exc.ToString());
            }
            catch(System.ServiceModel.EndpointNotFoundException exc)
            {
                Debugging.LogTrace.WriteWarning("An EndpointNotFound exception occurred browsing for our Xi server manually: " + exc.ToString());
            }
            catch(Exception exc)
            {
                Debugging.LogTrace.WriteWarning("A general exception occurred browsing for our Xi server manually: " + exc.ToString());
            }
            // Any non-null result, even an empty endpoint collection, counts as a reachable
            // server. A ServerEntry is built with a fixed server name and with the discovery URL
            // as its identity.
            if (col_ServiceEndpoints != null)
            {
                var entry = new XiContractsData.ServerEntry();
                entry.ServerDescription = new XiContractsData.ServerDescription();
                entry.ServerDescription.ServerName = "Emerson DeltaV";
                entry.ServerDescription.ServerDiscoveryUrl = ls_url;
                // A server is created only when ServerExists finds none for this discovery URL.
                // Otherwise the list stays empty, and the known server is not returned.
                if (ServerExists(ls_url) == null)
                {
                    XiServer xiser = new XiServer(this, entry);
                    li_BogusReturn.Add(xiser);
                    return li_BogusReturn;
                }
            }
            return li_BogusReturn;
        }

        public UriBuilder CreateOpcExpertUAServerDiscoveryUrl()
        {
            UriBuilder uriB = new UriBuilder("opc.tcp", this.BrowsePath.ToUpper(), 57888, "OpcExpert");
            return uriB;
        }

        private string CreateDeltaVXiServerDiscoveryUrl()
        {
            UriBuilder uriB = new UriBuilder("http", this.BrowsePath, 58080, "xiservices/serverdiscovery");
            return uriB.ToString();
        }

        private string CreateOPCExpertXiServerDiscoveryUrl()
        {
            UriBuilder uriB = new UriBuilder("net.tcp", this.BrowsePath, 58888, "XiServices/ServerDiscovery");
            return uriB.ToString();
        }

        private List<EServer> BrowseForHDAManually()
        {
            bool isRegAvailable = RegistryAvaliable();
            // Each key from OPCServerHDAInstalled yields a new HDAServer tagged Registry; Servers
            // is not consulted.
            List<RegistryKey> registryKeyList = OPCServerHDAInstalled();
            List<EServer> liHDAServers = new List<EServer>();

            foreach (RegistryKey regKey in registryKeyList)
            {
                try
                {
                    string progID = "";
                    Guid gClsid;
                    gClsid = new Guid();
                    // There is no null-conditional here, so a key lacking a ProgID subkey or
                    // default value throws on this line and is skipped by the per-key catch.
                    string progIdKey = regKey.OpenSubKey("ProgID", false).GetValue("").ToString();
                    string classIdKey = regKey.Name.Split('\\')[regKey.Name.Split('\\').Count() - 1];
                    if (progIdKey == "")
                    {
                        var _CLSID = new Guid(classIdKey);
                        CommonInterfaces.Interfaces.ProgIDFromCLSID(ref _CLSID, out string ls_PRoga);
                        progID = ls_PRoga;
                    }
                    else
                    {
                        progID = progIdKey;
                    }
                    // An empty CLSID segment resolves the GUID from the ProgID on the named
                    // computer. Otherwise the segment must parse as a GUID, or the key is skipped.
                    if (classIdKey == "")
                    {
                        try
                        {
                            System.Type pluginType = System.Type.GetTypeFromProgID(progID, this.UserFriendlyName, true);
                            gClsid = pluginType.GUID;
                        }
                        catch (Exception e)
                        {
                            LogTrace.WriteError("14112401 - " + e.Message);
                        }
                    }
                    else
                        gClsid = new Guid(classIdKey);
                    Opc.URL url = new Opc.URL("opchda://" + this.BrowsePath + "/" + progID + "/{" + gClsid.ToString() + "}");
                    Opc.Server server = new Opc.Server(new OpcCom.Factory(), url);
                    server.sProgId = progID;
                    server.gClsid = gClsid;
                    HDAServer prop = new HDAServer(this, server);
                    prop.DiscoverySource = EServer.ServerDiscoveryType.Registry;
                    ExpertServerRegistryCheck(prop);
                    liHDAServers.Add(prop);
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("23120103 - There was a problem trying to do a manual browse on " + this.UserFriendlyName + ". Exception: " + e?.ToString());
                }
            }
            return liHDAServers;
        }

        /// <summary>
        /// A key that fails is logged and skipped, so one bad registry entry does not stop the rest
        /// of the browse.
        /// </summary>
        private List<EServer> BrowseForAEManually()
        {
            bool isRegAvailable = RegistryAvaliable();
            List<RegistryKey> registryKeyList = OPCServerAEInstalled();
            List<EServer> liAEServers = new List<EServer>();
            foreach (RegistryKey regKey in registryKeyList)
            {
                try
                {
                string progID = "";
                Guid gClsid;
                gClsid = new Guid();
                // A missing ProgID subkey or default value, or a CLSID segment that is not a GUID,
                // throws inside this try.
                string progIdKey = regKey.OpenSubKey("ProgID", false).GetValue("").ToString();
                string classIdKey = regKey.Name.Split('\\')[regKey.Name.Split('\\').Count() - 1];
                if (progIdKey == "")
                {
                    var _CLSID = new Guid(classIdKey);
                    CommonInterfaces.Interfaces.ProgIDFromCLSID(ref _CLSID, out string ls_PRoga);
                    progID = ls_PRoga;
                }
                else
                {
                    progID = progIdKey;
                }
                if (classIdKey == "")
                {
                    try
                    {
                        System.Type pluginType = System.Type.GetTypeFromProgID(progID, this.UserFriendlyName, true);
                        gClsid = pluginType.GUID;
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("14112401 - " + e.Message);
                    }
                }
                else
                    gClsid = new Guid(classIdKey);
                // The URL is built from the opcae scheme, BrowsePath, the ProgID and the braced
                // GUID, in the same way as in the HDA registry browse.
                Opc.URL url = new Opc.URL("opcae://" + this.BrowsePath + "/" + progID + "/{" + gClsid.ToString() + "}");
                Opc.Server server = new Opc.Server(new OpcCom.Factory(), url);
                server.sProgId = progID;
                server.gClsid = gClsid;
                AEServer prop = new AEServer(this, server);
                prop.DiscoverySource = EServer.ServerDiscoveryType.Registry;
                ExpertServerRegistryCheck(prop);
                liAEServers.Add(prop);
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("There was a problem trying to do a manual AE browse on " + this.UserFriendlyName + ". Exception: " + e?.ToString());
                }
            }

            return liAEServers;
        }
        #endregion[Private Methods]

        #region[Public Methods]
        #endregion[Public Methods]

        #endregion[Server Browse]

        #region State Monitoring
        /// <summary>
        /// Applies the current State to every server of this computer. Fail, and any state not
        /// listed in the switch, leave the servers untouched.
        /// </summary>
        private void ChangeComputerState()
        {
            switch (this.State)
            {
                case ComputerState.Disconnected:
                    {
                        LogTrace.WriteInfo("Computer new state is disconnected");
                        foreach(EServer sServer in this.Servers)
                        {
                            LogTrace.WriteInfo(sServer.State.ToString());
                            // Only servers that are not Disconnected, or that are in the middle of
                            // reconnecting, are affected; idle disconnected servers are skipped.
                            if (sServer.State != EServer.ServerState.Disconnected || sServer.IsReconnecting)
                            {
                                // Speed it up, fire and forget.
                                var t = new Thread(new ThreadStart(() =>
                                {
                                    // Monitoring and any running reconnect are stopped before the
                                    // state is set to Reconnecting. The IsReconnecting flag is
                                    // cleared last.
                                    sServer.StopMonitoring();
                                    sServer.StopReconnect();
                                    sServer.SetState(EServer.ServerState.Reconnecting);
                                    if (sServer.IsReconnecting)
                                        sServer.IsReconnecting = false;
                                }));
                                // A background thread does not keep the process alive at exit. The
                                // loop never waits for these threads, so the method can return
                                // before the servers finish stopping. Each lambda captures its own
                                // sServer, because a foreach variable is fresh on every iteration.
                                t.IsBackground = true;
                                t.Start();
                            }
                        }
                    }
                    break;
                case ComputerState.Fail:
                    // Do Nothing
                    break;
                case ComputerState.ServerArePresent:
                    // Reconnection runs only when ReconnectServers is set; otherwise the computer
                    // becoming present changes nothing here.
                    if (ReconnectServers)
                    {
                        LogTrace.WriteInfo("Computer \"" + this.UserFriendlyName + "\" is connected.");
                        //any servers with issues? 
                        foreach (EServer sServer in this.Servers)
                        {
                            LogTrace.WriteInfo("Server State : " + sServer.State.ToString());

                            // Uses the same selection as the disconnected case, but here each
                            // server is disconnected and then StartReconnect is called, in that
                            // order. Both calls run on the caller's thread.
                            if (sServer.State != EServer.ServerState.Disconnected || sServer.IsReconnecting)
                            {
                                EServer local_server = sServer;
                                // Disconnect and reconnect.
                                local_server.Disconnect();
                                local_server.StartReconnect(new object[] { 0 });
                            }
                        }


                    }

                    break;
            }
        }
        #endregion
    }
}

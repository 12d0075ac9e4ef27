using CommonInterfaces;
using Debugging;
using Microsoft.Win32;
using Resources.Extensions;
using Resources.ServiceInstallationHelpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using static CommonInterfaces.Utilities;

namespace Resources
{
    public partial class EComputer : Resource, IXmlSerializable
    {
        public string GetDatasourceForMimics(string AppID)
        {
            RegistryKey key = Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, "CLSID\\" + AppID, false);
            string datasource = "";
            try
            {
                if (key != null)
                {
                    datasource = key.GetValue("DataSource").ToString();
                    key.Close();
                }
                else
                {
                }
            }
            catch (Exception)
            {
            }
            if (datasource == "")
            {
                key = Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, "CLSID\\" + AppID, false);
                try
                {
                    if (key != null)
                    {
                        datasource = key.GetValue("DataSource").ToString();
                        key.Close();
                    }
                    else
                    {
                    }
                }
                catch (Exception)
                {
                    datasource = AppID;
                }

            }

            return datasource;
        }

        public string GetUAServerURLForMimics(string AppID)
        {
            RegistryKey key = Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry32, RegistryHive.ClassesRoot, BrowsePath, "CLSID\\" + AppID, false);
            string url = "";
            try
            {
                if (key != null)
                {
                    url = key.GetValue("UAServerUrl").ToString();
                    key.Close();
                }
                else
                {
                }
            }
            catch (Exception)
            {
            }
            if (url == "")
            {
                key = Interfaces.OpenRegistryKey(IsLocal, RegistryView.Registry64, RegistryHive.ClassesRoot, BrowsePath, "CLSID\\" + AppID, false);
                try
                {
                    if (key != null)
                    {
                        url = key.GetValue("UAServerUrl").ToString();
                        key.Close();
                    }
                    else
                    {
                    }
                }
                catch (Exception)
                {
                    url = AppID;
                }

            }

            return url;
        }
        public static void GetServerInsatllationInfo(EServer Server, out string sinstallType, out string sFullFilePath, out string sProcessName, out string sProcessID, out string smode)
        {

            string ConnectType = "";
            sFullFilePath = "N/A";
            string filepath = "";
            smode = "N/A";
            string dcom_name = "";
            string dcom_id = "";
            sProcessName = "N/A";
            sProcessID = "N/A";
            string process_port = "N/A";
            bool bService = false;

            sinstallType = Server.InstallType.ToString();
            if (Server as DataTransferEngine != null)
                return;
            switch (Server.InstallType)
            {
                case ServerConnectionType.PreInstalled:
                    sinstallType = "Installed by vendor (not a tunnel)";
                    GetPreInstalledInformation(Server, ref sinstallType, ref sFullFilePath, ref filepath, ref smode, ref dcom_name, ref dcom_id, ref sProcessName, ref sProcessID, ref process_port, ref bService);
                    break;
                case ServerConnectionType.OPCEXPERT_REMOTE_SERVER:
                    break;
                case ServerConnectionType.Tunnel:
                    string localhost = Server.InstallSettings[ServerInstallationKeys.Computer];
                    string servername = Server.InstallSettings[ServerInstallationKeys.Name_on_host];
                    ConnectType = "Remote Host:";


                    filepath = localhost;
                    break;
            }
            if (Server.Computer.IsLocal && Server as UAServer != null)
            {
                List<ProcessPort> a = ProcessPorts.ProcessPortMap.FindAll(x => x.PortNumber == new System.Uri((Server as UAServer).Url).Port);
                foreach (ProcessPort port in a)
                {
                    sProcessName = port.ProcessName + ".exe";
                    sProcessID = port.ProcessId.ToString();
                    break;   //ignore socket duplicates
                }
            }
            else if (Server as UAServer != null)
            {
                sProcessName = "N/A for remote computer";
                sProcessID = "N/A for remote computer";
            }
        }
        private static void GetPreInstalledInformation(EServer server, ref string install_type, ref string full_file_path, ref string filepath,
                                          ref string mode, ref string dcom_name, ref string dcom_id,
                                          ref string process_name, ref string process_id, ref string process_port, ref bool bService)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var listeners = ipGlobalProperties.GetActiveTcpListeners();
            var foo = ipGlobalProperties.GetActiveTcpConnections();
            foreach (TcpConnectionInformation tcpinfo in foo)
                LogTrace.WriteInfo(string.Format("Local: {0}:{1}\nRemote: {2}:{3}\nState: {4}\n",
                    tcpinfo.LocalEndPoint.Address, tcpinfo.LocalEndPoint.Port,
                    tcpinfo.RemoteEndPoint.Address, tcpinfo.RemoteEndPoint.Port, tcpinfo.State.ToString()));


            install_type = "Installed by vendor (not a tunnel)";
            string AppID = "{" + server.AppID + "}";
            string progid = "";
            try
            {
                progid = server.Computer.GetAppID(AppID);
            }
            catch (Exception e)
            {
                process_name = "N/A for remote computer";
                process_id = "N/A for remote computer";
                full_file_path = "N/A for remote computer";
                filepath = "N/A for remote computer";
                return;
            }

            try
            {
                filepath = server.Computer.GetLocalPath(AppID);
            }
            catch (Exception eee)
            {
            }

            if (filepath == "")
            {
                filepath = server.Computer.GetInProcLocation(AppID);
                if (!string.IsNullOrEmpty(filepath))
                {
                    mode = "Running InProc (not a service)";
                    process_name = "This Application";
                    bService = false;
                }
                else
                {
                    bService = true; //tried grabbing path from serverInprocserver & no path was found
                    LogTrace.WriteInfo("24020609 - Unable to get filepath (running as a service)");
                }

            }
            else
            {
                mode = "Running in Interactive mode (not a service)";
                process_name = Path.GetFileName(filepath);
            }


            try
            {
                LogTrace.WriteInfo("2308019903 - Retrieving DCOM ConfigName");
                dcom_name = server.Computer.GetDCOMConfigName(progid);
                LogTrace.WriteInfo("2308019903 - Done retrieving DCOM ConfigName");
            }
            catch (Exception e)
            {
                dcom_name = "N/A";
                LogTrace.WriteError($@"Unable to retrieve DCOM configuration name for ""{server.GetProgIDIdentifier()}"" in [computer] ""{server.Computer.BrowsePath}"" information. Error: {e}");
            }


            try
            {

                LogTrace.WriteInfo("2308019903 - Retrieving DCOM Identity");
                dcom_id = server.Computer.GetDCOMIdentity(progid);
                LogTrace.WriteInfo("2308019903 - Done retrieving DCOM Identity");
            }
            catch (Exception e)
            {
                dcom_id = "N/A";
                LogTrace.WriteError($@"Unable to retrieve DCOM configuration name for ""{server.GetProgIDIdentifier()}"" in [computer] ""{server.Computer.BrowsePath}"" information. Error: {e}");
            }


            if (bService == true)
            {
                try
                {
                    string servicename = server.Computer.GetServiceName(AppID);
                    mode = "Running as a Windows service called \"" + servicename + "\"";
                }
                catch (Exception e)
                {
                    LogTrace.WriteError($@"2308019908 - Unable to retrieve service name for ""{server.GetProgIDIdentifier()}"" in [computer] ""{server.Computer.BrowsePath}"" information. Error: {e}");
                }

                try
                {
                    LogTrace.WriteInfo("2308019908 - Retrieving server executable");
                    process_name = server.Computer.GetServerExe(progid);
                    LogTrace.WriteInfo("2308019908 - Done retrieving server executable");
                }
                catch (Exception e)
                {

                    LogTrace.WriteError($@"2308019908 - Unable to retrieve server executable for ""{server.GetProgIDIdentifier()}"" in [computer] ""{server.Computer.BrowsePath}"" information. Error: {e}");

                }


            }

            if (!string.IsNullOrEmpty(process_name))
            {
                try
                {
                    LogTrace.WriteInfo("24020615 - Grabbing Process ID via Process Name");
                    System.Diagnostics.Process prc = System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(process_name)).FirstOrDefault();
                    if (prc != null)
                    {
                        process_id = prc.Id.ToString();
                        full_file_path = prc.MainModule.FileName;
                        List<ProcessPort> a = ProcessPorts.ProcessPortMap.FindAll(x => x.ProcessId == prc.Id);
                        foreach (ProcessPort port in a)
                        {
                            process_port = port.PortNumber.ToString();
                            break;   //ignore socket duplicates
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }


            if (string.IsNullOrEmpty(full_file_path))
            {
                if (!string.IsNullOrEmpty(filepath))
                {
                    try
                    {
                        full_file_path = Utilities.ConvertTildePath(filepath);
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError($@"Unable to convert tilde path to full path. Error: {ex}");
                    }
                }
                if (string.IsNullOrEmpty(full_file_path) && !string.IsNullOrEmpty(process_name))
                {
                    try
                    {
                        System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(process_name)).FirstOrDefault();
                        if (process != null)
                        {
                            full_file_path = process.MainModule.FileName;
                        }
                    }
                    catch (Exception e)
                    {

                    }

                }
                if (string.IsNullOrEmpty(full_file_path) && !string.IsNullOrEmpty(process_id))
                {
                    try
                    {
                        int iprodID;
                        if (Int32.TryParse(process_id, out iprodID))
                        {
                            if (iprodID >= 0)
                            {
                                System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(iprodID);
                                if (process != null)
                                {
                                    full_file_path = process.MainModule.FileName;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }

                }
                if (string.IsNullOrEmpty(full_file_path))
                {
#if !DEBUG
                    try
                    {
                        List<string> files = Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), process_name,
                        SearchOption.AllDirectories).Select(file => (file)).ToList();
                        full_file_path = files.FirstOrDefault();
                    }
                    catch (Exception eee) { }
#endif
                }
            }

            if (!string.IsNullOrEmpty(full_file_path))
                if (full_file_path.Contains("~"))
                {
                    try
                    {
                        string convertedTo = Utilities.ConvertTildePath(filepath);
                        if (convertedTo != full_file_path)
                        {
                            full_file_path = convertedTo;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
        }

        public static void AddServiceToRegistry(string ServiceName, string Exepath, string servicearguments, bool start)
        {
            bool bRes;
            // If an instance of the service already exists then stop the service.
            System.ServiceProcess.ServiceController sc = Utilities.GetServiceReference(ServiceName);
            if (sc != null)
                if (sc.Status != (System.ServiceProcess.ServiceControllerStatus.Stopped))
                {
                    try
                    {
                        sc.Stop();
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("An error occurred stopping the service: " + e.ToString());
                    }
                    // Wait until timeout of ten seconds.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));


                }
            sc?.Close();
            // Install the service
            string arguments = "/service" + servicearguments;
            string servicecommand = "\"" + Exepath + "\" " + servicearguments;
            string serviceName = ServiceName;
            string serviceDisplayName = ServiceName;
            string servDescription = "";
            StartMode startMode = StartMode.Auto;
            try
            {
                bRes = ServiceInstallationHelpers.ServiceInstaller.InstallService(servicecommand, serviceName, serviceDisplayName, servDescription, startMode, ref start);

            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred trying to install the service ");
            }
        }
        public static void RemoveServiceFromRegistry(string ServiceName)
        {
            LiteInterfaces.ExceptionCatcher.TryCatch(() =>
            {
                LiteInterfaces.ServiceHelper.DisableService(ServiceName);
            });
            LiteInterfaces.ExceptionCatcher.TryCatch(() =>
            {
                LiteInterfaces.ServiceHelper.KillService(ServiceName);
            });

            try
            {
                bool bRes = LiteInterfaces.ServiceHelper.UninstallService(ServiceName, 60);
            }
            catch (Exception e) { }
        }
        public static void RemoveServiceFromRegistryOLD(string ServiceName)
        {
            System.ServiceProcess.ServiceController sc = Utilities.GetServiceReference(ServiceName);
            if (sc == null)
                return;
            if (sc.Status != (System.ServiceProcess.ServiceControllerStatus.Stopped))
            {
                try
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                catch (Exception e) { LogTrace.WriteWarning("An error occurred stopping the Expert service: " + e.ToString()); }
            }
            bool bRes = ServiceInstallationHelpers.ServiceInstaller.UnInstallService(ServiceName);
            sc.Close();
        }

        private static string[,] PopulateOpcEnumKeyArray(bool withpath)
        {
            string[,] returnarray = new string[withpath == true ? 12 : 11, 3];
            int i = 0;
            string registrystring = "";
            string filePath = System.IO.Directory.GetCurrentDirectory();


            filePath += "\\General OPC Files\\OpcEnum.exe";
            returnarray[i, 0] = "AppID\\{13486D44-4821-11D2-A494-3CB306C10000}";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "OpcEnum";
            i++;

            returnarray[i, 0] = "AppID\\OpcEnum.EXE";
            returnarray[i, 1] = "AppID";
            returnarray[i, 2] = "{13486D44-4821-11D2-A494-3CB306C10000}";
            i++;

            returnarray[i, 0] = registrystring + "AppID\\{13486D44-4821-11D2-A494-3CB306C10000}";
            returnarray[i, 1] = "LocalService";
            returnarray[i, 2] = "OPCEnum";
            i++;

            returnarray[i, 0] = "OPC.ServerList.1";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "Opc ServerList Class";
            i++;

            returnarray[i, 0] = "OPC.ServerList.1\\CLSID";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "{13486D51-4821-11D2-A494-3CB306C10000}";
            i++;

            returnarray[i, 0] = "OPC.ServerList";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "Opc ServerList Class";
            i++;

            returnarray[i, 0] = "OPC.ServerList\\CurVer";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "OPC.ServerList.1";
            i++;

            returnarray[i, 0] = registrystring + "CLSID\\{13486D51-4821-11D2-A494-3CB306C10000}";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "Opc ServerList Class";
            i++;

            returnarray[i, 0] = registrystring + "CLSID\\{13486D51-4821-11D2-A494-3CB306C10000}\\ProgID";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "OPC.ServerList.1";
            i++;

            returnarray[i, 0] = registrystring + "CLSID\\{13486D51-4821-11D2-A494-3CB306C10000}\\VersionIndependentProgID";
            returnarray[i, 1] = "";
            returnarray[i, 2] = "OPC.ServerList";
            i++;

            returnarray[i, 0] = registrystring + "CLSID\\{13486D51-4821-11D2-A494-3CB306C10000}";
            returnarray[i, 1] = "AppID";
            returnarray[i, 2] = "{13486D44-4821-11D2-A494-3CB306C10000}";


            if (withpath)
            {
                i++;
                returnarray[i, 0] = registrystring + "CLSID\\{13486D51-4821-11D2-A494-3CB306C10000}\\LocalServer32";
                returnarray[i, 1] = "";
                returnarray[i, 2] = filePath;
            }


            return returnarray;
        }
    }
}

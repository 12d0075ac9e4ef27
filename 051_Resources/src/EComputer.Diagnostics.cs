/*
 * Diagnoses and describes access to one computer resource. It probes a TCP port, pings the
 * computer and tests SMB access, then turns each outcome or exception into user-facing guidance
 * text. It also checks whether the Remote Registry service is running or can be started, and finds
 * OPC servers with a non-default install type whose Description matches no local Windows service.
 * It probes the ports of known OPC UA servers to build UA server entries and merges install
 * arguments into a server's settings. Initialize sets BrowsePath, IsLocal and UserFriendlyName,
 * which the other methods read to address and name the computer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using Resources.Extensions;
using Debugging;
using CommonInterfaces;
using Opc.Ua.Client;
using Opc.Ua;

namespace Resources
{
    public partial class EComputer : Resource, IXmlSerializable
    {
        #region Public Functions

        #region Port Diagnostics
 
        //--------------------------------------------------------------------------------
        public string DiagnoseConnection(EComputer.Diagnosis diagnosistype, int port, ref bool bSucceeded)
        {
            // Builds one message from each requested check, in the order port, ping, SMB. Later
            // checks append to what earlier ones wrote. An empty return is possible, for example
            // when only a port check ran and it returned false without throwing.
            string retMsg = "";

            // portSuccess starts as false rather than null, so HasValue is true even when no port
            // check runs. The ping step below therefore runs whenever the port was not requested
            // or its check did not succeed.
            System.Boolean? portSuccess = false;
            // Stays null when the ping step is skipped or the reply status is not Success.
            System.Boolean? pingSuccess = null;
            // Stays null when the access check throws UnauthorizedAccessException or IOException,
            // and GetValueOrDefault then turns that into false for bSucceeded.
            System.Boolean? SMBSuccess = null;

            // When every bit of All is present, the request is rewritten as the four explicit
            // flags so each test below only has to check its own bit; for example, passing All
            // runs the port, ping and SMB steps in turn.
            if ((diagnosistype & EComputer.Diagnosis.All) == EComputer.Diagnosis.All)
            {
                diagnosistype = EComputer.Diagnosis.Ping | EComputer.Diagnosis.Port | EComputer.Diagnosis.SMB | EComputer.Diagnosis.Firewall;
            }

            if ((diagnosistype & EComputer.Diagnosis.Port) == EComputer.Diagnosis.Port)
            {

                try
                {
                    // CheckPort may return false or throw. Only a true result writes the success
                    // sentence, so a plain false leaves retMsg empty for later steps to fill.
                    portSuccess = CheckPort(port);
                    if (portSuccess == true)
                    {
                        retMsg = "OPC Expert was able to establish a connection to port " + port.ToString() + " on the " + UserFriendlyName + " computer.";
                    }
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // Socket errors get their text from CheckSocketException, which also receives
                    // the port number; the newline keeps it apart from any earlier text.
                    portSuccess = false;
                    retMsg += System.Environment.NewLine;
                    retMsg += CheckSocketException(ex, port);
                }
                catch (System.Exception ex)
                {
                    // Any other failure is rendered by CheckException with false as its second
                    // argument, the same way the ping step below renders its failures.
                    portSuccess = false;
                    retMsg += System.Environment.NewLine;
                    retMsg += CheckException(ex, false);
                }

                // bSucceeded reflects the port check here; when the SMB step also runs, it
                // overwrites this value.
                bSucceeded = portSuccess.GetValueOrDefault();
            }

            if ((diagnosistype & EComputer.Diagnosis.Ping) == EComputer.Diagnosis.Ping)
            {

                // Example: Port and Ping requested and the port check returns false, so
                // portSuccess is false with a value and the ping runs; if the port check returned
                // true, the ping is skipped.
                if (portSuccess.GetValueOrDefault() == false && portSuccess.HasValue)
                {

                    try
                    {
                        String ipString = "";
                        // Ping fills ipString by reference, but only the reply is used here;
                        // BrowsePath names the target.
                        PingReply pr = Ping(this.BrowsePath, ref ipString);

                        // Only a successful reply counts. Any other status adds nothing to the
                        // message and leaves pingSuccess null.
                        if (pr.Status == IPStatus.Success)
                        {
                            // The round-trip time in milliseconds is recorded in PingStats before
                            // the message is built.
                            PingStats.Add(pr.RoundtripTime);
                            pingSuccess = true;
                            // The success sentence is added only when nothing was written before.
                            // Otherwise just a newline is appended, so an earlier port explanation
                            // stays first.
                            retMsg += retMsg.Length == 0 ? "OPC Expert was successfully able to ping the " + UserFriendlyName + " computer." : Environment.NewLine;
                        }

                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        pingSuccess = false;
                        retMsg += System.Environment.NewLine;
                        retMsg += CheckSocketException(ex, port);
                    }
                    catch (System.Exception ex)
                    {
                        pingSuccess = false;
                        retMsg += System.Environment.NewLine;
                        retMsg += CheckException(ex, false);
                    }

                }

            }

            if ((diagnosistype & EComputer.Diagnosis.SMB) == EComputer.Diagnosis.SMB)
            {

                try
                {
                    // The success sentence follows whenever CheckForSMBAccess returns without
                    // throwing, whatever value it returns. If retMsg already has text, only a
                    // newline is added.
                    SMBSuccess = CheckForSMBAccess();
                    retMsg += retMsg.Length == 0 ? string.Format("\t- OPC Expert confirmed that it has proper access privileges to the \"{0}\".", UserFriendlyName) : Environment.NewLine;
                }
                catch (UnauthorizedAccessException)
                {
                    // The privilege sentence is added only to an empty message, but the suggested
                    // action naming the current user and the computer is always appended.
                    retMsg += retMsg.Length == 0 ? string.Format("The \"{0}\" user account does not have sufficient privileges to access \"{1}\".", Environment.UserName, UserFriendlyName) : Environment.NewLine;
                    retMsg += string.Format(System.Environment.NewLine + System.Environment.NewLine + "Suggested action:");
                    retMsg += string.Format(System.Environment.NewLine + "To troubleshoot, temporarily add the \"{0}\" user account to the Administrators group on \"{1}\".", Environment.UserName, UserFriendlyName);
                }
                catch (System.IO.IOException ex)
                {
                    // Marshal.GetHRForException yields the exception's HRESULT; cast to uint, it
                    // can be compared with the 0x8007xxxx constants below, whose region names give
                    // the Win32 error each one wraps.
                    uint nFixCaseIdenfier = (uint)Marshal.GetHRForException(ex);
                    // string.Format("") adds nothing, so an empty message stays empty and a
                    // non-empty one gets a newline before the case text.
                    retMsg += retMsg.Length == 0 ? string.Format("") : Environment.NewLine;

                    switch (nFixCaseIdenfier)
                    {
                        #region ERROR_FILE_NOT_FOUND
                        case 0x80070002:
                            // This case replaces all text gathered so far, including port and ping
                            // results, so the method returns an empty string unless a later step
                            // writes more.
                            retMsg = "";
                            break;
                        #endregion

                        #region ERROR_PATH_NOT_FOUND
                        case 0x80070003:
                            // A missing folder is reported with the computer's display name.
                            retMsg += string.Format("The folder you specified on \"{0}\" does not exist", UserFriendlyName);
                            break;
                        #endregion

                        #region ERROR_ACCESS_DENIED
                        case 0x80070005:

                            // Possible causes come first, then a step-by-step path that places the
                            // current user in the Administrators group, then a closing note.
                            retMsg += string.Format("Possible causes: In general, this error indicates the \"{0}\" user account does not have permission to access {1}.", Environment.UserName, UserFriendlyName);

                            retMsg += string.Format(System.Environment.NewLine + System.Environment.NewLine + "Suggested action: To help OPC Expert diagnose this error, temporarily provide the \"{0}\" user account administrator access on {1} using the steps below:", Environment.UserName, UserFriendlyName);
                            retMsg += string.Format(System.Environment.NewLine + "\t- Click Start", UserFriendlyName);
                            retMsg += string.Format(System.Environment.NewLine + "\t- Right-click the \"My Computer\"");
                            retMsg += string.Format(System.Environment.NewLine + "\t- Refer to the \"Computer Management\" window");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Navigate to Computer Management (Local)");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Navigate to System Tools");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Navigate to Local Users and Groups");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Navigate to Users");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Right-click the {0} account", Environment.UserName);
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Select \"Properties\" from the menu");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t- Refer to {0} Properties dialog box", Environment.UserName);
                            retMsg += string.Format(System.Environment.NewLine + "\t\t\t- Select the \"Member Of\" tab");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t\t- Click the \"Add...\" button");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t\t- Refer to the \"Select Groups\" dialog box");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t\t\t- Type \"Administrators\" in the edit box");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t\t\t- Click OK");
                            retMsg += string.Format(System.Environment.NewLine + "\t\t\t- Click OK");

                            retMsg += string.Format(System.Environment.NewLine + System.Environment.NewLine + "Note: although this will not fully repair your problem, it will enable OPC Expert to provide further instructions upon your next connection attempt.");
                            break;

                        #endregion

                        #region ERROR_BAD_NETPATH
                        // The advice depends on whether a display name is set: an empty
                        // UserFriendlyName asks the user for the remote computer name; otherwise
                        // spelling and firewall hints are given.
                        case ((uint)0x80070035):
                            retMsg += string.Format(System.Environment.NewLine + System.Environment.NewLine + "Suggested action:");

                            if (UserFriendlyName == "")
                            {
                                retMsg += System.Environment.NewLine + "You must enter the name of the remote computer.";
                            }
                            else
                            {
                                retMsg += System.Environment.NewLine + string.Format("Make sure you spelled the \"{0}\" computer correctly.", UserFriendlyName);
                                retMsg += System.Environment.NewLine + string.Format("To troubleshoot, turn off Windows firewall on \"{0}\" and reconnect.", UserFriendlyName);
                            }

                            break;
                        #endregion

                        #region ERROR_INVALID_NAME
                        // This case adds nothing beyond the separator already written above.
                        case ((uint)0x8007007B):

                            break;
                        #endregion

                        #region ERROR_LOGON_FAILURE
                        // Lists causes involving the current user name on the remote computer,
                        // namely that the account is missing or has a different password. It then
                        // lists the account steps to take there.
                        case ((uint)0x8007052E):
                            retMsg += System.Environment.NewLine;
                            retMsg += System.Environment.NewLine + "Possible causes:";
                            retMsg += System.Environment.NewLine + "\t- The \"" + Environment.UserName + "\" user account does not exist on " + UserFriendlyName;
                            retMsg += System.Environment.NewLine + "\t- The password for the " + Environment.UserName + " user account on " + UserFriendlyName + " is not the same as the password for " + Environment.UserName + " on this computer";


                            retMsg += System.Environment.NewLine;
                            retMsg += System.Environment.NewLine + "Suggested actions on the " + UserFriendlyName + " computer:";
                            retMsg += System.Environment.NewLine + "\t- Create a user account called \"" + Environment.UserName + "\"";
                            retMsg += System.Environment.NewLine + "\t- Set the password for " + Environment.UserName;
                            retMsg += System.Environment.NewLine + "\t\t- Ensure the password for " + Environment.UserName + " is not blank";
                            retMsg += System.Environment.NewLine + "\t\t- Ensure the password for " + Environment.UserName + " is the same on this computer and " + UserFriendlyName + " (including capitalization)";
                            retMsg += System.Environment.NewLine + "\t- Ensure \"Simple file sharing\" is disabled";
                            retMsg += System.Environment.NewLine + "\t- If you are connecting to a domain computer, ensure there is a local user account for " + Environment.UserName + " on " + UserFriendlyName;


                            break;
                        #endregion

                        #region ERROR_ACCOUNT_DISABLED
                        // This case and the two after it each state the account problem, then
                        // append the same navigation path to Local Users and Groups, differing
                        // only in the checkbox to clear.
                        case ((uint)0x80070533):
                            retMsg += string.Format("The \"{0}\" user account is disabled on \"{1}\"", Environment.UserName, UserFriendlyName);
                            retMsg += System.Environment.NewLine + System.Environment.NewLine;

                            retMsg += string.Format(System.Environment.NewLine + "Repair procedure on the {0} computer:", UserFriendlyName);
                            retMsg += System.Environment.NewLine + "\t- Click Start";
                            retMsg += System.Environment.NewLine + "\t- Right-click \"My Computer\"";
                            retMsg += System.Environment.NewLine + "\t- Select the \"Manage\" menu option";
                            retMsg += System.Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                            retMsg += System.Environment.NewLine + "\t\t- Computer Management (local)";
                            retMsg += System.Environment.NewLine + "\t\t- System Tools";
                            retMsg += System.Environment.NewLine + "\t\t- Local Users and Groups";
                            retMsg += System.Environment.NewLine + "\t\t- Users";
                            retMsg += string.Format(System.Environment.NewLine + "\t- Right-click the \"{0}\" user account", Environment.UserName);
                            retMsg += System.Environment.NewLine + "\t- Select \"Properties\" from the menu";
                            retMsg += System.Environment.NewLine + "\t- Uncheck \"Account is disabled\"";
                            retMsg += System.Environment.NewLine + "\t- Click OK";
                            break;
                        #endregion

                        #region ERROR_PASSWORD_MUST_CHANGE
                        case ((uint)0x80070773):
                            retMsg += string.Format("You must change the password for the \"{0}\" user account on \"{1}\"", Environment.UserName, UserFriendlyName);
                            retMsg += System.Environment.NewLine;

                            retMsg += string.Format(System.Environment.NewLine + "Repair procedure on the {0} computer:", UserFriendlyName);
                            retMsg += System.Environment.NewLine + "\t- Click Start";
                            retMsg += System.Environment.NewLine + "\t- Right-click \"My Computer\"";
                            retMsg += System.Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                            retMsg += System.Environment.NewLine + "\t\t- Computer Management (local)";
                            retMsg += System.Environment.NewLine + "\t\t- System Tools";
                            retMsg += System.Environment.NewLine + "\t\t- Local Users and Groups";
                            retMsg += System.Environment.NewLine + "\t\t- Users";
                            retMsg += string.Format(System.Environment.NewLine + "\t- Right-click the \"{0}\" user account", Environment.UserName);
                            retMsg += System.Environment.NewLine + "\t- Select \"Properties\" from the menu";
                            retMsg += System.Environment.NewLine + "\t- Uncheck \"User must change password at next logon\"";
                            retMsg += System.Environment.NewLine + "\t- Click OK";
                            break;
                        #endregion

                        #region ERROR_ACCOUNT_LOCKED_OUT
                        case ((uint)0x80070775):
                            retMsg += string.Format("The \"{0}\" user account is locked out on \"{1}\".", Environment.UserName, UserFriendlyName);
                            retMsg += System.Environment.NewLine;

                            retMsg += string.Format(System.Environment.NewLine + "Repair procedure on the {0} computer:", UserFriendlyName);
                            retMsg += System.Environment.NewLine + "\t- Click Start";
                            retMsg += System.Environment.NewLine + "\t- Right-click \"My Computer\"";
                            retMsg += System.Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                            retMsg += System.Environment.NewLine + "\t\t- Computer Management (local)";
                            retMsg += System.Environment.NewLine + "\t\t- System Tools";
                            retMsg += System.Environment.NewLine + "\t\t- Local Users and Groups";
                            retMsg += System.Environment.NewLine + "\t\t- Users";
                            retMsg += string.Format(System.Environment.NewLine + "\t- Right-click the \"{0}\" user account", Environment.UserName);
                            retMsg += System.Environment.NewLine + "\t- Select \"Properties\" from the menu";
                            retMsg += System.Environment.NewLine + "\t- Uncheck \"Account is locked out\"";
                            retMsg += System.Environment.NewLine + "\t- Click OK";
                            break;
                        #endregion

                        // Any other HRESULT adds nothing beyond the separator.
                        default:
                            break;
                    }
                }
                catch (System.Exception)
                {
                    // Any other exception marks SMB as failed. The privilege sentence is added
                    // only to an empty message.
                    SMBSuccess = false;
                    retMsg += retMsg.Length == 0 ? string.Format("The \"{0}\" user account does not have sufficient privileges to access \"{1}\".", Environment.UserName, UserFriendlyName) : Environment.NewLine;
                }

                // When both the port and SMB checks were requested, the SMB result replaces the
                // port result here.
                bSucceeded = SMBSuccess.GetValueOrDefault();
            }

            if ((diagnosistype & EComputer.Diagnosis.Firewall) == EComputer.Diagnosis.Firewall)
            {

            }


            // The message may hold text from several steps joined by newlines, or be empty.
            return retMsg;
        }

        /// <summary>
        /// Starts the service and waits up to 10 seconds for it to report Running. Refresh is
        /// needed because ServiceController caches its status, so the final read reflects the
        /// service as it is now. A timeout or any start failure is caught and reported as false, so
        /// callers see only a yes or no.
        /// </summary>
        private bool StartService(ref ServiceController sc)
        {
            try
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                sc.Refresh();
                return sc.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports whether this computer's registry can be reached. Locally it requires the process
        /// to run as administrator. Remotely it requires the Remote Registry service to be running,
        /// starting the service first if it is stopped or paused. Any exception while querying or
        /// starting the service yields false.
        /// </summary>
        public bool RegistryAvaliable()
        {
            bool registryAvailable = true;

            // Local means BrowsePath equals localhost or this machine's name, compared by
            // upper-casing both sides. An IP address takes the remote branch even if it belongs to
            // this machine.
            if (this.BrowsePath.ToUpper() == "localhost".ToUpper() || this.BrowsePath.ToUpper() == Environment.MachineName.ToUpper())  //for local computer
            {
                if (!IsAdministrator())
                {
                    registryAvailable = false;
                }
            }
            else  //for remote computer
            {
                try
                {
                    // The controller addresses the RemoteRegistry service on the machine named by
                    // BrowsePath. Reading Status contacts that machine and can throw, which the
                    // catch turns into false.
                    ServiceController sc = new ServiceController("RemoteRegistry", this.BrowsePath);

                    switch(sc.Status)
                    {
                        case ServiceControllerStatus.Running:
                            break;
                        case ServiceControllerStatus.Stopped:
                            // A stopped service is started and waited for; failure to reach
                            // Running makes the registry unavailable.
                            if (!StartService(ref sc))
                            {
                                registryAvailable = false;
                            }
                            break;
                        case ServiceControllerStatus.Paused:
                            if (!StartService(ref sc))
                            {
                                registryAvailable = false;
                            }
                            break;
                        // A service that is stopping is not waited for, and StartPending is left
                        // to the final check below.
                        case ServiceControllerStatus.StopPending:
                            registryAvailable = false;
                            break;
                        case ServiceControllerStatus.StartPending:
                            break;
                    }

                    // This final test catches every state other than Running after the switch,
                    // including states the switch does not list. StartService refreshed the
                    // controller, so a successful start reads Running here.
                    if(sc.Status != ServiceControllerStatus.Running)
                    {
                        registryAvailable = false;
                    }
                }
                catch (Exception)
                {
                    registryAvailable = false;
                }
            }
            return registryAvailable;
        }

        public void FixMimicServers()
        {
        }

        /// <summary>
        /// Returns true at the first OPCServer in Servers whose install type is not the default and
        /// whose Description matches no service name; other server kinds are ignored. The service
        /// list is fetched again for each such server, and the name match is exact and
        /// case-sensitive. A null or empty Servers returns false.
        /// </summary>
        public bool HasBrokenMimics()
        {
            if (Servers == null || Servers.Count == 0)
            {
                return false;
            }

            foreach (EServer s in Servers)
            {
                if (s is OPCServer)
                {
                    // Servers left at the default install type are skipped, so only those given an
                    // explicit type are checked against services.
                    if (s.InstallType == default(Utilities.ServerConnectionType))
                    {
                        continue;
                    }

                    // ServiceController.GetServices with no machine name lists services of the
                    // local computer, whichever computer this object represents.
                    var service = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == s.Description);

                    if (service == null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns a list of servers that are mimics with missing services.
        /// </summary>
        public List<EServer> GetBrokenMimics()
        {
            // Collects the DA servers from BrowseForDAManually that have a COM GUID, a non-default
            // install type and no local service whose name equals their Description.
            List<EServer> serverList = new List<EServer>();
            
            try
            {
                List<EServer> results = BrowseForDAManually();
                foreach (EServer server in results)
                {
                    // A null or empty GUID skips the server before its install type is looked at.
                    if (string.IsNullOrEmpty((server.GetServerCOMInfo().GUID)))
                    {
                        continue;
                    }

                    if (server.InstallType == default(Utilities.ServerConnectionType))
                    {
                        continue;
                    }

                    // The same exact-name lookup of local services as in HasBrokenMimics is used;
                    // a match means the server is kept out of the list.
                    var service = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == server.Description);

                    if(service != null)
                    {
                        continue;
                    }

                    serverList.Add(server);
                }
            }
            catch (Exception)
            {
            }
            // If browsing or any check throws, the servers gathered up to that point are returned.
            // An empty list can therefore mean either that none were found or that browsing
            // failed.
            return serverList;
        }

        /// <summary>
        /// Sets the workgroup link, local flag, browse path, display name and directory path from
        /// the given name. DirectoryPath is appended to, not replaced, so each call adds entries.
        /// </summary>
        void Initialize(string browsepath)
        {
            // Workgroup is set only when the parent is an EWorkGroup; any other parent, or none,
            // leaves it null.
            if (this.Parent is EWorkGroup)
                this.Workgroup = (EWorkGroup)this.Parent;
            else
                this.Workgroup = null;




            // The local test receives the upper-cased name.
            this.IsLocal = Utilities.IsLocalNameOrIp(browsepath.ToUpper());
            if (this.IsLocal && System.Uri.CheckHostName(browsepath) != System.UriHostNameType.IPv4 && System.Uri.CheckHostName(browsepath) != System.UriHostNameType.IPv6) this.BrowsePath = System.Environment.MachineName;
            else this.BrowsePath = browsepath.ToUpper();

            // For a local computer whose browse path is BOX, the display name becomes "BOX (This
            // Computer)"; remote computers show the upper-cased browse path alone.
            this.UserFriendlyName = (IsLocal == true) ? this.BrowsePath.ToUpper() + " (This Computer)" : this.BrowsePath.ToUpper();
            


            // The parent's entries are copied first and then this computer's own entry is
            // appended, so DirectoryPath runs from the root down to this computer.
            if (this.Parent != null) this.DirectoryPath.AddRange(this.Parent.DirectoryPath);
            this.DirectoryPath.Add(new BrowseObject(this.GetType(), this.BrowsePath));
        }

        /// <summary>
        /// Starts from DefaultBrowseType and removes the Classic flag when port 135 on this
        /// computer is not open or the check throws, reporting the cause through CheckException.
        /// Other flags pass through unchanged; for example, a default of Classic plus one other
        /// flag, with port 135 closed, returns just that other flag.
        /// </summary>
        private BrowseType PreBrowseChecks()
        {
            BrowseType actualType = DefaultBrowseType;

            try
            {
                if (actualType.IsFlagSet(BrowseType.Classic))
                {
                    bool portStatus = this.CheckPort(135);

                    if (!portStatus)
                    {
                        actualType = actualType.ClearFlags(BrowseType.Classic);
                        // A closed port is described by an ExpertException carrying
                        // ComputerErrorCode.PortFailed, which is handed to CheckException rather
                        // than thrown.
                        CheckException(new ExpertException(ComputerErrorCode.PortFailed));
                    }
                }
            }
            catch (Exception e)
            {
                actualType = actualType.ClearFlags(BrowseType.Classic);
                CheckException(e, false);
            }




            return actualType;
        }

        /// <summary>
        /// Reads the known servers for this machine and keeps the UA ones. It extracts each
        /// distinct port from their ProgID, probes each port on this computer, and returns one
        /// UAServer per responding port with a discovery URL built from BrowsePath.
        /// </summary>
        public List<UAServer> ScanForKnownUAServers(string sKnownServers)
        {
            List<Utilities.ServerInfo> ServerInfoFromKnownOPC = Utilities.LoadKnownOPCServers(sKnownServers, System.Environment.MachineName, true);
            // Keeps entries whose Type has the UA bit set, whatever other bits they carry.
            ServerInfoFromKnownOPC = ServerInfoFromKnownOPC.Where(s => (s.Type & Utilities.ServerTypes.UA) != 0).ToList();
            List<int> OPCUAPortList = new List<int>();
            List<int> RespondPortList = new List<int>();

            foreach(Utilities.ServerInfo serverInfo in ServerInfoFromKnownOPC)
            {
                string[] temp = serverInfo.ProgID.Split(new char[] { ':' });
                temp = temp[2].Split(new char[] { '/' });

                int port = -1;
                // Non-numeric port text is skipped, and each port is kept once however many
                // servers share it.
                if (int.TryParse(temp[0], out port))
                {
                    if (!OPCUAPortList.Contains(port))
                        OPCUAPortList.Add(port);
                }
            }



            foreach (int Port in OPCUAPortList)
            {
                try
                {
                    // Ports whose check throws or returns false are dropped without any message.
                    if (CheckPort(Port) == true)
                    {
                        RespondPortList.Add(Port);
                    }
                }
                catch(Exception)
                {
                }
            }

            List<UAServer> scanResults = new List<UAServer>();

            foreach (int Port in RespondPortList)
            {
                ApplicationDescription adesc = new ApplicationDescription();
                adesc.DiscoveryUrls = new StringCollection();
                adesc.DiscoveryUrls.Add("opc.tcp://" + BrowsePath + ":" + Port.ToString() + "/");
                UAServer server = new UAServer(this, adesc);
                scanResults.Add(server);
            }

            return scanResults;

        }

        /// <summary>
        /// For a local computer, loads the server's install arguments by AppID into
        /// InstallSettings, sets its install type, and builds InstallationInformation when a
        /// SERVER_TYPE entry exists. It returns true only if all of that completes. Remote
        /// computers return false without reading anything, and entry and exit trace lines are
        /// written in both cases.
        /// </summary>
        public bool ExpertServerRegistryCheck(EServer server)
        {
            LogTrace.WriteMethodLog(true, "ExpertServerRegistryCheck", server.UserFriendlyName);
            bool returnValue = false;

            if (this.IsLocal == true)
            {
                try
                {

                    Dictionary<Utilities.ServerInstallationKeys, string> dInstallArguments = GetServerInstallArguments(server.AppID);
                    foreach (KeyValuePair<Utilities.ServerInstallationKeys, string> argument in dInstallArguments)
                    {
                        // If Add rejects a key that is already present, the catch returns false,
                        // and the keys added before it stay in InstallSettings.
                        server.InstallSettings.Add(argument.Key, argument.Value);
                    }

                    // A classic server takes the type its install arguments give (the mimic installer's under
                    // ConnectionType), else PreInstalled: a server this client did not install. UA and other
                    // servers keep theirs.
                    if (!server.InstallSettings.TryGetValue(Utilities.ServerInstallationKeys.SERVER_TYPE, out string installtype))
                        server.InstallSettings.TryGetValue(Utilities.ServerInstallationKeys.ConnectionType, out installtype);
                    // Example: a SERVER_TYPE text that names no ServerConnectionType member sets
                    // PreInstalled here, but Enum.Parse below then throws on the same text, and
                    // the method returns false with InstallType already changed.
                    if (server is OPCServer || server is HDAServer || server is AEServer)
                        server.InstallType = Enum.TryParse(installtype, out Utilities.ServerConnectionType given) ? given : Utilities.ServerConnectionType.PreInstalled;

                    //process the server connection mode
                    if (server.InstallSettings.ContainsKey(Utilities.ServerInstallationKeys.SERVER_TYPE))
                    {
                        // Building the startup parameters also needs APPID, CLSID and PATH
                        // entries; if one is missing, the indexer throws and the method returns
                        // false.
                        Utilities.ServerConnectionType conntype = (Utilities.ServerConnectionType)Enum.Parse(typeof(Utilities.ServerConnectionType), server.InstallSettings[Utilities.ServerInstallationKeys.SERVER_TYPE]);
                        server.InstallationInformation = new CommonInterfaces.Utilities.StartupParams(
                            server.InstallSettings[Utilities.ServerInstallationKeys.APPID],
                            server.InstallSettings[Utilities.ServerInstallationKeys.CLSID],
                            server.InstallSettings[Utilities.ServerInstallationKeys.PATH],
                            conntype,
                            "->");
                    }

                    // Reached only when every step above succeeded, including the case where no
                    // SERVER_TYPE entry exists.
                    returnValue = true;
                }
                catch (Exception)
                {
                    returnValue = false;
                }

            }

            LogTrace.WriteMethodLog(false, "ExpertServerRegistryCheck", server.UserFriendlyName);
            return returnValue;
        }

        #endregion

        /// <summary>
        /// Returns true when the port is in use on this machine as a local TCP connection port, a
        /// TCP listener or a UDP listener. Each call gathers the full list again.
        /// </summary>
        public static bool FastCheckPort(Int32 port)
        {
            var values = ListAvailablePort().ToList();
            return values.Contains(port);
        }

        /// <summary>
        /// Returns the distinct local port numbers taken by active TCP connections, then by TCP
        /// listeners, then by UDP listeners, in first-seen order. A number used by both TCP and UDP
        /// appears once, and only this machine is examined.
        /// </summary>
        public static List<Int32> ListAvailablePort()
        {
            var list = new List<Int32>();

            // Collect the local ports of the current system tcp connections.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                // Contains keeps each number once, at the cost of a linear search per entry.
                if (!list.Contains(tcpi.LocalEndPoint.Port))
                    list.Add(tcpi.LocalEndPoint.Port);
            }

            
            // Collect the ports of the active tcp listeners.
            ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Listener ports are added after the connection ports, and any already listed are
            // skipped.
            IPEndPoint[] tcpEndPointArray = ipGlobalProperties.GetActiveTcpListeners();
            IEnumerator tcpEnum = tcpEndPointArray.GetEnumerator();
            while (tcpEnum.MoveNext())
            {
                IPEndPoint ep = (IPEndPoint)tcpEnum.Current;
                if (!list.Contains(ep.Port))
                    list.Add(ep.Port);
            }


            Console.WriteLine("3: ");
            // Collect the ports of the active udp listeners.
            ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] udpEndPointArray = ipGlobalProperties.GetActiveUdpListeners();
            // The same enumerator variable is reused for the UDP listeners; ports already seen
            // through TCP are skipped.
            tcpEnum = udpEndPointArray.GetEnumerator();
            while (tcpEnum.MoveNext())
            {
                IPEndPoint ep = (IPEndPoint)tcpEnum.Current;
                if (!list.Contains(ep.Port))
                    list.Add(ep.Port);
            }

            return list;
        }


        #endregion
    }
}

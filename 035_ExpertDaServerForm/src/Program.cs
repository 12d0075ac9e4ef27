/*
 * Entry point that installs a service, shows a form or runs as a Windows service. Main first sets
 * up logging, which uses ReadRegistrySettings to find the server description in HKEY_CLASSES_ROOT
 * for the class id in the first argument. If the first argument is "/service", CheckForInstall
 * runs and the process exits. Otherwise the class id, or a fixed default when none is given, goes
 * to the OPCExpertDaServer form when a user is present, or to OPCExpertDAService under the service
 * control manager. The static constructor hooks ResolveToExpertLocation first, so assemblies the
 * runtime cannot find are loaded from the "Expert Resources" folder next to the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resources.ServiceInstallationHelpers;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Hosting;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Linq;
using System.Resources;
using System.ServiceProcess;
using System.Windows.Forms;
using static CommonInterfaces.Utilities;
using Debugging;

namespace Expert_Da_Server_Form
{
    static class Program
    {

        #region COM classes definitions

        //creating new enumeration types because the current types are 'internal'
        public enum RpcAuthnLevel
        {
            /// <summary>
            /// Values match the Win32 RPC_C_AUTHN_LEVEL constants, from DEFAULT (0) to PKT_PRIVACY
            /// (6), so a member can be cast to an int for COM security calls.
            /// </summary>
            Default = 0,
            None = 1,
            Connect = 2,
            Call = 3,
            Pkt = 4,
            PktIntegrity = 5,
            PktPrivacy = 6
        }
        public enum RpcImpLevel
        {
            /// <summary>
            /// Values match the Win32 RPC_C_IMP_LEVEL constants, from DEFAULT (0) to DELEGATE (4).
            /// </summary>
            Default = 0,
            Anonymous = 1,
            Identify = 2,
            Impersonate = 3,
            Delegate = 4
        }
        #endregion

        #region P-Invoke declarations

        /// <summary>
        /// dwClsContext takes CLSCTX values (4 for a local server) and flags takes REGCLS values.
        /// The cookie returned in lpdwRegister is the value CoRevokeClassObject expects.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern uint CoRegisterClassObject(
            ref Guid rclsid,
            [MarshalAs(UnmanagedType.Interface)]IClassFactory pUnkn,
            int dwClsContext,
            int flags,
            out int lpdwRegister);

        [DllImport("ole32.dll")]
        public static extern uint CoRevokeClassObject(int dwRegister);

        #endregion

        /// <summary>
        /// CodeBase is a file URI, so the path is taken through UriBuilder and then unescaped,
        /// which turns "%20" back into a space. When GetDirectoryName returns null, as it does for
        /// a root path, the unescaped path itself is returned.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                if (Path.GetDirectoryName(path) == null)
                    return path;
                return Path.GetDirectoryName(path);

            }
        }

        /// <summary>
        /// Folder name, relative to the executable's directory, that ResolveToExpertLocation
        /// searches for assemblies the runtime could not find.
        /// </summary>
        private static string ResourceFolder = "Expert Resources";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Logging is set up before anything else, so the argument dump and the install check
            // below are written to the log file.
            InitializeLogging(args);
            LogTrace.WriteMethodLog(true, "Static Main");
            LogTrace.WriteInfo("-----------------------");
            LogTrace.WriteInfo("Started with arguments:");
            
            foreach (string arg in args)
            {
                LogTrace.WriteInfo(arg);
            }

            LogTrace.WriteInfo("-----------------------");
            LogTrace.WriteInfo("Environment.UserInteractive: " + Environment.UserInteractive);

            // CheckForInstall returns true whenever the first argument is "/service", whatever the
            // argument count or install outcome. That form of command line therefore never starts
            // the server.
            bool isinstall = CheckForInstall(args);
            if(isinstall)
            {
                Application.Exit();
                return;
            }

            // A fixed class id is substituted so that the form or the service always receives an
            // id at index 0.
            if (args.Count() == 0)
            {
                args = new string[1];
                args[0] = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
            }

            // The service was started by a user interactive application, launch the mimic form.
            if (Environment.UserInteractive)
            {
                LogTrace.WriteInfo("Starting up the server in user interactive mode.  Launching Mimic form...");

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new OPCExpertDaServer(args));
            }
            else
            {
                LogTrace.WriteInfo("Starting up the server in service mode.  Running service...");

                // The service is being started without a user interface present, try to start as a windows service.
                ServiceBase[] services = new ServiceBase[] { new OPCExpertDAService(args) };
                // ServiceBase.Run blocks until the service stops, and it works only in a process
                // started by the service control manager.
                ServiceBase.Run(services);

            }
            LogTrace.WriteMethodLog(false, "Static Main");
        }


        /// <summary>
        /// The resolve handler is set up before Main runs. Any assembly loaded later that cannot be
        /// found is then looked up in the resource folder.
        /// </summary>
        static Program()
        {
            AppDomain currentdomain = AppDomain.CurrentDomain;
            currentdomain.AssemblyResolve += new ResolveEventHandler(ResolveToExpertLocation);
        }

        /// <summary>
        /// Expects "/service host {guid} description installtype", with the switch matched
        /// case-insensitively. The service name and display name are the fixed prefix, " on " and
        /// the host, so host PLANT1 gives "&lt;prefix&gt; on PLANT1". The description also includes
        /// the install type. The service is registered to start automatically and to run this
        /// executable.
        /// </summary>
        private static bool CheckForInstall(string[] args)
        {
            List<string> arglist = args.ToList();

            if (arglist.Count() == 0)
                return false;

            if (arglist.FirstOrDefault().ToLower() != "/service")
                return false;

            arglist.RemoveAt(0);

            // Exactly four values must remain after the switch is removed. Any other count is
            // logged but still reported as handled, so Main exits.
            if (!(arglist.Count == 4))
            {
                Console.WriteLine("The argument list is not correct.  We are expecting arguments in the form of: /service \"host\" \"{Guid of installed server}\" \"server description\" \"installtype\"");
                LogTrace.WriteError("The argument list is not correct.  We are expecting arguments in the form of: /service \"host\" \"{Guid of installed server}\" \"server description\" \"installtype\"");
                LogTrace.WriteError("We recieved: " + string.Join(" ", arglist.ToArray()));
                return true;
            }

            string endpoint = arglist[0];

            string guidstring = arglist[1];

            string clientorwrapper = "Fenvovo V4";
            string installtype = arglist[3];

            //prepare to create service
            string servicename = clientorwrapper + " on " + endpoint;
            string displayname = clientorwrapper + " on " + endpoint;
            string description = clientorwrapper + " " + installtype + " on computer " + endpoint;

            StartMode runtype = StartMode.Auto;

            bool runinteractive = true;
            bool result = Resources.ServiceInstallationHelpers.ServiceInstaller.InstallService(Application.ExecutablePath, servicename, displayname, description, runtype, ref runinteractive);
            return true;
        }


        /// <summary>
        /// Resolves an assembly normally, but if the assembly cannot be found search in the resource file.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            byte[] bData = new byte[0];


            try
            {
                string strName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
                strName = strName.Replace(".", "_");
                strName = strName.Replace(" ", "_");
                if (strName.EndsWith("_resources")) return null;
                if (strName.Contains("XmlSerializers")) return null;
                ResourceManager rm = new System.Resources.ResourceManager(typeof(Program).Namespace + ".Properties.Resources", Assembly.GetExecutingAssembly());
                bData = (byte[])rm.GetObject(strName);


                if (bData != null && bData.Length != 0)
                {
                }
                else
                {
                    Console.WriteLine("Could not find the \"" + strName + "\" dll" + "\n" + "Opc Expert will now close.");
                    MessageBox.Show("Could not find the \"" + strName + "\" dll\n" + "Opc Expert Server will now close." + Environment.NewLine + "To fix this issue, run OPC Expert from the location ");
                    Environment.Exit(0);
                }


            }
            catch(Exception e)
            {
                Console.WriteLine("An error occurred trying to resolve the assembly: " + args.Name);
                throw e;
            }


            return System.Reflection.Assembly.Load(bData);
        }

        /// <summary>
        /// Maps a requested assembly to a file in the resource folder. The simple name is the
        /// display name up to its first comma, or otherwise the name with ".dll" removed. For
        /// example, "Debugging, Culture=neutral, PublicKeyToken=null" becomes Debugging and is
        /// loaded from &lt;exe dir&gt;/Expert Resources/Debugging.dll. A missing folder or file
        /// shows a message box and throws DllNotFoundException, which fails the load that raised
        /// the event.
        /// </summary>
        static System.Reflection.Assembly ResolveToExpertLocation(object sender, ResolveEventArgs args)
        {
            string strName = "";
            strName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");

            // XmlSerializers requests return null, so the runtime falls back to its own handling
            // for those assemblies.
            if (strName.Contains("XmlSerializers")) return null;

            // The folder is located from the executable's own path rather than the working
            // directory, so it does not depend on how the process was launched.
            string location = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);


            if (!Directory.Exists(location + "/" + ResourceFolder))
            {
                MessageBox.Show("OPC Expert DA Server cannot find the resource folder.  Please run OPC Expert in the " + 
                    "same directory as the server executable");
                throw new DllNotFoundException("OPC Expert Classic Server cannot find a resource.  Please run OPC Expert " +
                    "in the same directory as the service executable");
            }

            if (!File.Exists(location + "/" + ResourceFolder + "/" + strName + ".dll"))
            {
                MessageBox.Show("OPC Expert DA Server cannot find an associated dll required to run the Expert Da Server.  " +
                    "Please run OPC Expert in the same directory as the server executable");
                throw new DllNotFoundException("OPC Expert Classic Server cannot find a resource.  Please run OPC Expert in the" +
                    " same directory as the service executable");
            }

            string dir = "";
            dir = location + "/" + ResourceFolder + "/" + strName + ".dll";

            return Assembly.LoadFrom(dir);
        }

        /// <summary>
        /// Sets the log trace file path for the server.  The logs are written to the "Log Files/OPC Expert Da Server"
        /// folder under the parent of the executable's folder, in a sub folder per server description and user.
        /// </summary>
        private static void InitializeLogging(string[] args)
        {

            // Runs once per process. It needs Main's first argument (the class id), because
            // ElementAt(0) throws when the program is started with no arguments.
            if (!LogTrace.Initialized)
            {
                string username = WindowsIdentity.GetCurrent().Name;

                string logFileLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // FileInfo on the executable's directory yields that directory's parent as
                // Directory, so the logs sit one level up. An executable in <root>\Bin logs to
                // <root>\Log Files\OPC Expert Da Server\<description>\<user>\.
                logFileLocation = new System.IO.FileInfo(logFileLocation).Directory.FullName;
                logFileLocation = System.IO.Path.Combine(logFileLocation, "Log Files");
                logFileLocation = System.IO.Path.Combine(logFileLocation, "OPC Expert Da Server");

                string guid = args.ElementAt(0);
                var dic = ReadRegistrySettings(guid);

                // Throws KeyNotFoundException if the CLSID key has no OPCExpert value (the mark the
                // mimic installer writes), because ServerDescription is only added when it is present.
                string servicename = dic[ServerInstallationKeys.ServerDescription];
                logFileLocation = System.IO.Path.Combine(logFileLocation, servicename);

                // Only the part after the domain separator is kept, so "DOMAIN\name" gives "name".
                // A name without a backslash gives IndexOf -1, plus 1 is 0, so the whole name is
                // kept.
                logFileLocation = System.IO.Path.Combine(logFileLocation, username.Substring(username.IndexOf("\\") + 1));
                logFileLocation += "\\";

                LogTrace.Initialize(logFileLocation, servicename);
                LogTrace.WriteInfo("OPC Expert Classic server executable is running as: " + username);
                LogTrace.WriteInfo("OPC Expert Classic server executable is running from the folder: " + Directory.GetCurrentDirectory());
                LogTrace.WriteInfo("OPC Expert Classic server executable is located in the folder: " + Program.AssemblyDirectory);
            }
        }

        /// <summary>
        /// Gets the values from the registry.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">The guid string cannot be null.</exception>
        private static Dictionary<ServerInstallationKeys, string> ReadRegistrySettings(string guid)
        {
            // Only null and empty are rejected here; any other malformed text makes new Guid throw
            // FormatException below.
            if (String.IsNullOrEmpty(guid))
                throw new ArgumentNullException("guid","Unable to read registry settings.  The GUID was null.");

            Dictionary<ServerInstallationKeys, string> dic = new Dictionary<ServerInstallationKeys, string>();

            //default server installation type
            ServerConnectionType serverinstalltype = ServerConnectionType.Local;


            //Lets go read the registry key
            Guid clid = new Guid(guid);

            RegistryKey reg = Microsoft.Win32.Registry.ClassesRoot;
            // ToString("B") gives the braced form used for CLSID subkey names. If the CLSID key or
            // the class's subkey is missing, OpenSubKey returns null and the next call throws
            // NullReferenceException.
            RegistryKey RK = reg.OpenSubKey("CLSID").OpenSubKey(clid.ToString("B"));

            // The OPCExpert value marks a key written for this server. Without it, the dictionary
            // gets no ProgId, TempFolderPath, ServerDescription or ServerConfiguration entries.
            string progidvalue = RK.GetValue("OPCExpert") as string;
            if ((progidvalue != null))
            {
                dic.Add(ServerInstallationKeys.ProgId, progidvalue);
                string tempfolderpath = RK.GetValue(ServerInstallationKeys.TempFolderPath.ToString()) as string;
                dic.Add(ServerInstallationKeys.TempFolderPath, tempfolderpath);
                string remotemachine = RK.GetValue(ServerInstallationKeys.RemoteMachine.ToString()) as string;
                dic.Add(ServerInstallationKeys.RemoteMachine, remotemachine);

                string registrynameansdtype = RK.GetValue("Type") as string;
                // GetValue("") reads the key's default value, which is stored as the server
                // description.
                string registryansdvalue = RK.GetValue("") as string;
                dic.Add(ServerInstallationKeys.ServerDescription, registryansdvalue);

                ServerConnectionType type;
                // Without a Type value, the OPCExpert value itself must parse as a
                // ServerConnectionType name, otherwise Enum.Parse throws.
                if (registrynameansdtype==null)
                    type = (ServerConnectionType)Enum.Parse(typeof(ServerConnectionType), progidvalue);
                else
                    type = (ServerConnectionType)Enum.Parse(typeof(ServerConnectionType), registrynameansdtype);
                // The configuration is stored as the enum name, such as Local or Dcom. Enum.Parse
                // has already matched it case-sensitively.
                dic.Add(ServerInstallationKeys.ServerConfiguration, type.ToString());
                
                   
                serverinstalltype = type;
            }

            // The AppID lookup does not depend on the OPCExpert marker. A missing AppID subkey for
            // the class gives null through "?.", so only an existing RemoteServerName value sets
            // the type to Dcom.
            RegistryKey appidkey = reg.OpenSubKey("AppID").OpenSubKey(clid.ToString("B"));
            string value = (appidkey?.GetValue("RemoteServerName") as string);
            if (value != null)
            {
                serverinstalltype = ServerConnectionType.Dcom;
                // If the OPCExpert branch has already added RemoteMachine, this second Add with
                // the same key throws ArgumentException.
                dic.Add(ServerInstallationKeys.RemoteMachine, value);
            }
            return dic;
        }

    }
}

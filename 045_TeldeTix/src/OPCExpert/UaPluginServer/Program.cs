/*
 * Starts the UA plugin server either as a desktop process or as a Windows service. The static
 * constructor runs before Main. It sets process-wide COM security from an authentication level
 * read out of an XML settings file, then hooks assembly resolution so missing DLLs are loaded from
 * the executable's folder. Main takes an exe configuration file from the last command-line
 * argument and uses its ConfigurationPath setting to load the UA application configuration. It
 * then checks the instance certificate, creates the rejected-certificate folders and starts
 * ExpertUAPluginServer. UAPluginApplicationInstance adds a routine that rewrites the UA
 * configuration file's base-address host and store paths to suit this machine and folder.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Configuration;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using Opc.Ua;
using Opc.Ua.Server;
using Opc.Ua.Configuration;

using PlugIn;
using Resources;
using Resources.ServiceInstallationHelpers;
#endregion

namespace OPCExpert.UaPluginServer
{ 
    static class Program
    {
        /// <summary>
        /// Values line up with the COM RPC authentication levels passed as the level argument of
        /// CoInitializeSecurity; LoadAuthenticationLevel parses a setting into this type.
        /// </summary>
        public enum RpcAuthnLevel
        {
            Default = 0,
            None = 1,
            Connect = 2,
            Call = 3,
            Pkt = 4,
            PktIntegrity = 5,
            PktPrivacy = 6
        }

        /// <summary>
        /// Values line up with the COM impersonation levels; only Impersonate is used, for the
        /// impers argument.
        /// </summary>
        public enum RpcImpLevel
        {
            Default = 0,
            Anonymous = 1,
            Identify = 2,
            Impersonate = 3,
            Delegate = 4,
        }
        /// <summary>
        /// Bit flags for the capabilities argument of CoInitializeSecurity; only None is passed
        /// here.
        /// </summary>
        [System.Flags()]
        public enum EoAuthnCap
        {
            None = 0x00000000,  // No capabilities
            MutualAuth = 0x00000001,  // Mutual authentication
            StaticCloaking = 0x00000020,  // Static cloaking
            DynamicCloaking = 0x00000040,  // Dynamic cloaking
            AnyAuthority = 0x00000080,  // Any authority
            MakeFullSIC = 0x00000100,  // Make full SIC
            Default = 0x00000800,  // Default
            SecureRefs = 0x00000002, // Secure references
            AccessControl = 0x00000004,  // Access control checks
            AppID = 0x00000008,  // Require AppID
            Dynamic = 0x00000010, // Use dynamic thread token
            RequireFullSIC = 0x00000200, // Require full SIC
            AutoImpersonate = 0x00000400, // Use thread token at IStub::Invoke
            NoCustomMarshal = 0x00002000, // No custom marshaling
            DisableAAA = 0x00001000  // Disallow activate-as-activator
        }

        /// <summary>
        /// Win32 COM call that fixes security for the whole process. It must run before the process
        /// makes COM calls that marshal interfaces, which is why it sits in the static constructor.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(IntPtr pVoid,
                                                      int cAuthSvc,
                                                      IntPtr asAuthSvc,
                                                      IntPtr pReserved1,
                                                      uint level,
                                                      uint impers,
                                                      IntPtr pAuthList,
                                                      EoAuthnCap dwCapabilities,
                                                      IntPtr pReserved3);

        /// <summary>
        /// Reads the app setting keyed by the name of ConfigurationSetting.PluginFolder. A relative
        /// value is resolved against ExeLocation; for example "Plugins" becomes
        /// ExeLocation\Plugins, while a rooted path is returned as is. Needs Program.Configuration,
        /// which Main assigns, so it is unusable before Main loads the exe configuration.
        /// </summary>
        public static string PluginsFolder
        {
            get
            {
                string pdir  = Program.Configuration.AppSettings.Settings[Enum.GetName(typeof(PlugIn.ConfigurationSetting),PlugIn.ConfigurationSetting.PluginFolder )].Value;
                if (!System.IO.Path.IsPathRooted(pdir)) pdir = System.IO.Path.Combine(ExeLocation, pdir);
                
                return pdir;
            }
        }

        /// <summary>
        /// Name of the sibling folder that LoadAuthenticationLevel searches for the settings XML.
        /// </summary>
        static string ExpertSettingsFolder = "Settings";

        public static Configuration Configuration;       
                      
        static Program()
        {            
            // Created before AssemblyResolve is hooked at the end of this constructor, because
            // ResolveResourcesFromFolder locks on it and would fail on a null lock object.
            m_resolvelock = new object();

            // set the allowed desktop security
            RpcAuthnLevel authlevel = LoadAuthenticationLevel();
            int hresult;
            try
            {
               // Passes -1 for the authentication-service count so COM picks the services itself.
               // Impersonation is fixed at Impersonate and only the authentication level comes
               // from settings. The returned HRESULT is kept but not examined, and any thrown
               // exception is ignored.
               hresult = Program.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, (uint)(int)authlevel, (uint)RpcImpLevel.Impersonate, IntPtr.Zero, EoAuthnCap.None, IntPtr.Zero);
            }
            catch (Exception )
            {
            }
         

            //check for any dependacies we have been copied in the assembly 

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveResourcesFromFolder); ;
        }

        /// <summary>
        /// Builds the settings path from the parent of the assembly's own folder. For example, an
        /// assembly in C:\App\Server gives C:\App\Settings\Expert Configuration.xml. It returns
        /// Default when the file or the element is absent.
        /// </summary>
        private static RpcAuthnLevel LoadAuthenticationLevel()
        {
            string execommandfile = Assembly.GetExecutingAssembly().Location;
            // find the launched exe...there should only be on top level directory here
            string app2debugname = Path.GetDirectoryName(execommandfile);

            app2debugname = Directory.GetParent(app2debugname).FullName;
            string fullConfigFilePath = Path.Combine(Path.Combine(app2debugname, ExpertSettingsFolder), "Expert Configuration.xml");

            System.Configuration.Configuration apptoDebugConfiguration = null; 
            try
            {
                if (File.Exists(fullConfigFilePath))
                {
                    // The file is scanned as plain text rather than parsed as XML, so only the
                    // first AuthenticationLevel element counts and its namespace or nesting is
                    // ignored.
                    string configurationdata = File.ReadAllText(fullConfigFilePath);

                    string authstr = "<AuthenticationLevel>";
                    int strstart;
                    if ((strstart = configurationdata.IndexOf(authstr)) != -1)
                    {
                        string subauth = configurationdata.Substring(strstart + authstr.Length);

                        int endpos = subauth.IndexOf('<');
                        // Takes everything up to the next '<'. For example,
                        // "<AuthenticationLevel>Connect</AuthenticationLevel>" yields "Connect",
                        // which parses to RpcAuthnLevel.Connect (2). Enum.Parse also accepts
                        // numeric text, so "2" gives the same result.
                        string savedstring = subauth.Substring(0, endpos);
                        
                        return (RpcAuthnLevel)Enum.Parse(typeof(RpcAuthnLevel), savedstring);
                    }
                }
            }
           catch (Exception ex )
            {
                // An exception with exactly this HRESULT quietly falls back to Default. Every
                // other failure, including an unparsable level, reaches the message box and ends
                // the process.
                if (System.Runtime.InteropServices.Marshal.GetHRForException(ex) == -2146232062)
                {
                     return RpcAuthnLevel.Default;
                }
                System.Windows.Forms.MessageBox.Show("An error occurred opening the configuration file for OPC Expert" + Environment.NewLine + "The configuration file may be corrupt or being used by another application" + Environment.NewLine +
                    "Please delete the \"OPC Expert.exe.config\" file and restart Expert" , "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                // Exit code 0 is used even on this error path; the static constructor never
                // completes, so Main does not run.
                Environment.Exit(0);
            }
            return RpcAuthnLevel.Default;
        }
        
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
        
        
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // create the singleton.
            UAPluginApplicationInstance application = new UAPluginApplicationInstance();

            application.ApplicationType = ApplicationType.Server;            
            application.ConfigSectionName = "OPCExpert.UA.PluginServer";
            string  execonfigpath = null;
            // Only the /install switch is examined here, case-insensitively. An interactive
            // non-administrator run stops before any configuration is loaded. Under a service
            // host, or when elevated, the loop has no effect.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg?.ToLower() == "/install")
                {
                    if (!IsElevated && Environment.UserInteractive)
                    {
                        System.Windows.Forms.MessageBox.Show("Right-click and select 'run as Administrator'", "Administrator permissions are required.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                  
                }
            }
            // The last argument: under mono-service the service host's own arguments come first.
            execonfigpath = Environment.GetCommandLineArgs().Last();
             Configuration = LoadConfigurationFile(execonfigpath);
             // Assigns the static Configuration that PluginsFolder relies on. The
             // ConfigurationPath setting then serves both as the UA configuration to load and as
             // the service name given to WindowsService.
             string mainexepath_name = Configuration.AppSettings.Settings["ConfigurationPath"].Value;
                    
            string optional_configsectionname = mainexepath_name;             

            try
            {
                // The second argument is passed as false to the OPC UA ApplicationInstance loader.
                // Load errors are traced and then rethrown, so startup stops here.
                application.LoadApplicationConfiguration(optional_configsectionname, false);
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Unexpected error Loading application configuration: '{0}'.", e.Message);
                throw e;
            }

            // check the application certificate.
            try
            {
                // Runs after the configuration is loaded because the certificate store locations
                // come from it. The requested key size is the library's default.
                application.CheckApplicationInstanceCertificate(false, (ushort)CertificateFactory.defaultKeySize);
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Unexpected error Loading application certificate: '{0}'.", e.Message);
                throw e;
            }
                        
            // Must run after LoadApplicationConfiguration, since the rejected-store path is read
            // from the loaded ApplicationConfiguration.
            CreateRejectedFolder(application);
            
            if (Environment.UserInteractive)
            {
                // Interactive sessions start the server directly. Non-interactive processes, as
                // under the Service Control Manager, take the branch below and block in
                // ServiceBase.Run until the service stops.
                application.Start(new ExpertUAPluginServer(Configuration));
            }
            else 
            {
                // run as a service.
                WindowsService service = new WindowsService(new ExpertUAPluginServer(Configuration), mainexepath_name, "" , ApplicationType.Server, null);
                ServiceBase.Run(service);
            }
        }



        /// <summary>
        /// Opens an arbitrary file as if it were this executable's .config, by mapping
        /// ExeConfigFilename onto the given path at machine level with no user-level overlays.
        /// </summary>
        private static System.Configuration.Configuration LoadConfigurationFile(string execonfigpath)
        {
            
            
            ExeConfigurationFileMap cfg = new ExeConfigurationFileMap();
            cfg.ExeConfigFilename = execonfigpath;
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(cfg, ConfigurationUserLevel.None);

            return configuration;
        }

        /// <summary>
        /// Creates the rejected-certificate store folder and its certs and private subfolders.
        /// CreateDirectory does nothing for folders that already exist, and any failure propagates
        /// to Main.
        /// </summary>
        private static void CreateRejectedFolder(UAPluginApplicationInstance application)
        {
            try
            {
                Directory.CreateDirectory(application.ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.StorePath);
                Directory.CreateDirectory(Path.Combine(application.ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.StorePath, "certs"));
                Directory.CreateDirectory(Path.Combine(application.ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.StorePath, "private"));
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static bool IsElevated
        {
            get
            {
                // Checks whether the current Windows identity's token holds the Administrators
                // role; under UAC an unelevated token reports false even for an administrator
                // account.
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        
        
        /// <summary>
        /// Check if the config file needs to be defaulted, and default it.
        /// </summary>
        /// <param name="theapp"></param>

        private static void CheckForConfigurationFiles(Opc.Ua.Configuration.ApplicationInstance theapp)
        {
            Opc.Ua.ApplicationConfiguration config = null;
            try
            {
                System.Configuration.Configuration configFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                


                if (!configFile.HasFile)
                {
                   ExtractResource(Path.GetFileName(Assembly.GetExecutingAssembly().Location) + ".config", Assembly.GetExecutingAssembly().Location + ".config");
                   System.Windows.Forms.Application.Restart();
                   Environment.Exit(0);
                }
            }
            catch (ServiceResultException e)
            {
                if (e.StatusCode != StatusCodes.BadConfigurationError)
                    throw e;
            }

            string[] resourcenames = Assembly.GetExecutingAssembly().GetManifestResourceNames();


            


            if (config == null)
            {

                // Resolves the UA configuration file named by the instance's ConfigSectionName.
                // When it is missing, only interactive runs show a message, and the path shown is
                // the current directory combined with that value.
                string filePath = ApplicationConfiguration.GetFilePathFromAppConfig(theapp.ConfigSectionName);
                if (!System.IO.File.Exists(filePath))
                {
                    if (System.Environment.UserInteractive)
                    {
                        System.Windows.Forms.MessageBox.Show("The filepath doesn't exist!" + System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), filePath));
                    }
                }
            }
          
            
        }


        private static void ExtractResource(string resourcename, string filename)
        {
            // The manifest resource name is the default namespace prefix plus the file name, for
            // example "OPCExpert.UaPluginServer.<exe file name>.config" for the call in
            // CheckForConfigurationFiles.
            using (Stream res = Assembly.GetExecutingAssembly().GetManifestResourceStream("OPCExpert.UaPluginServer." + resourcename))
            {
                    using (StreamReader reader = new StreamReader(res))
                    {
                        string xmldata = reader.ReadToEnd();
                        

                        try
                    {
                        File.WriteAllText(filename, xmldata);
                    }
                    catch (Exception error)
                    {
                        // A write failure is reported with the target folder, derived by cutting
                        // the executable's own file name out of the assembly path. It is not
                        // rethrown, so the caller still proceeds to restart.
                        MessageBox.Show("OPC Expert UA Server could not create a configuration file." + Environment.NewLine
                            + Environment.NewLine + "Windows says:" + Environment.NewLine
                            + error.Message
                            + Environment.NewLine + Environment.NewLine + "OPC Expert UA Server must be able to create a configuration file to execute properly." + Environment.NewLine
                            + "Ensure OPC Expert UA Server has proper read/write access to the \"" + Assembly.GetExecutingAssembly().Location.Replace("\\OPC Expert UA Server.exe", "") + "\" folder.", "OPC Expert UA Server"
                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        
        private static object m_resolvelock;
        
        /// <summary>
        /// Invoked by the runtime when normal probing fails. The lock serializes concurrent
        /// resolutions. Returning null lets the runtime report its usual load failure.
        /// </summary>
        private static Assembly ResolveResourcesFromFolder(object sender, ResolveEventArgs args)
        {
            
            string dllName = ""; 

            lock (m_resolvelock)
            {
                dllName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
                // Serializer and satellite-resource assemblies are declined, because the runtime
                // requests these routinely and they are handled by its own fallback.
                if (dllName.Contains("XmlSerializers") || dllName.ToLower().EndsWith(".resources")) return null;


                string filename = "";
                if (File.Exists(Program.ExeLocation + "/" + dllName + ".dll"))
                {

                    filename = Program.ExeLocation + "/" + dllName + ".dll";
                }
                else
                {
                    // When the DLL is absent, filename stays empty and LoadFrom below throws,
                    // which is caught so the method returns null.
                    Console.WriteLine("Cannot find dll: " + dllName);
                }
                try
                {
                   
                    Assembly dll = Assembly.LoadFrom(filename);
                    return dll;
                }
                catch (Exception  )
                {
                }
                return null;
            }

                }
        

        /// <summary>
        /// Derives the folder from the assembly's CodeBase URI. Unescaping restores characters such
        /// as spaces that the URI encodes as %20 before the directory part is taken.
        /// </summary>
        private static string ExeLocation
        {
            get
            {
                
                    string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(codeBase);
                    string path = Uri.UnescapeDataString(uri.Path);
                    return Path.GetDirectoryName(path);
                
            }
        }
        /// <summary>
        /// Same CodeBase-to-path conversion as ExeLocation, but keeps the file name instead of
        /// reducing it to the folder.
        /// </summary>
        private static string FullExeNameAndPath
        {
            get
            {

                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return path;

            }
        }
        
    }


   public class UAPluginApplicationInstance : Opc.Ua.Configuration.ApplicationInstance
    {
        /// <summary>
        /// Unlike Program.ExeLocation this uses the entry assembly, so it yields the launched
        /// executable's folder even when this class sits in a loaded library.
        /// </summary>
        private static string ExeLocation
        {
            get
            {
                
                string codeBase = System.Reflection.Assembly.GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
                
            }
        }


               
        /// <summary>
        /// Loads the UA configuration named by ConfigSectionName and adjusts it until a pass
        /// changes nothing. The host of the first base address is set to this machine, and
        /// certificate-store and trace paths are moved under ExeLocation. Each changed pass is
        /// saved to the file it was read from and re-read. The final loaded configuration is
        /// returned.
        /// </summary>
        public ApplicationConfiguration CheckFilePathsandHostname()
        {

            bool ServerConfigurationChanged;

            string sourcepath;

            ApplicationConfiguration ApplicationConfiguration;

            string configSection2UseFilePath;
            string machinename;

            while (true)
            {
                ServerConfigurationChanged = false;
                 sourcepath = Opc.Ua.ApplicationConfiguration.GetFilePathFromAppConfig(base.ConfigSectionName);
                // Loads without validation, so a file whose addresses or paths still point at
                // another machine or folder can be read and corrected here.
                ApplicationConfiguration = Opc.Ua.ApplicationConfiguration.LoadWithNoValidation(new System.IO.FileInfo(sourcepath), typeof(Opc.Ua.ApplicationConfiguration));

                configSection2UseFilePath = ApplicationConfiguration.ServerConfiguration.BaseAddresses.FirstOrDefault();
                machinename = System.Net.Dns.GetHostName();

                UriBuilder uri = new UriBuilder(configSection2UseFilePath);
                IPAddress ipaddr;
                // TryParse leaves ipaddr null when the host is a name rather than an address, so
                // only the machine-name comparison below applies then.
                IPAddress.TryParse(uri.Host, out ipaddr);
                bool isnetlistenaddr = false;
                if (ipaddr != null)
                {
                    System.Net.IPHostEntry hostipaddrs = System.Net.Dns.GetHostEntry(machinename);


                    // Only IPv4 addresses of this host are compared. A base address bound to one
                    // of them is kept even though its host differs from the machine name.
                    foreach (System.Net.IPAddress ipaddrval in hostipaddrs.AddressList.Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                    {
                        if (ipaddr.ToString() == ipaddrval.ToString()) isnetlistenaddr = true;
                    }
                }
                if ((uri.Host.ToLower() != machinename.ToLower()) && !isnetlistenaddr)
                {
                   
                        uri.Host = machinename;
                        ApplicationConfiguration.ServerConfiguration.BaseAddresses.Remove(configSection2UseFilePath);
                        ApplicationConfiguration.ServerConfiguration.BaseAddresses.Add(uri.ToString());
                        ServerConfigurationChanged = true;
                    
                }
                
                // The embedded default configuration is looked up in the entry assembly first and,
                // failing that, in this assembly; its paths are used as the relative locations
                // under ExeLocation.
                string resourcename = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceNames().FirstOrDefault(s => s.EndsWith("OPC Expert UA Server.xml"));
                Stream stream;
                if (string.IsNullOrEmpty(resourcename))
                {
                    resourcename = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames().FirstOrDefault(s => s.EndsWith("OPC Expert UA Server.xml"));
                    stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcename);
                }
                else 
                stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream(resourcename);
               

                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        DataContractSerializer dcs = new DataContractSerializer(typeof(Opc.Ua.ApplicationConfiguration));
                        ApplicationConfiguration lastsavedconfig = (ApplicationConfiguration)dcs.ReadObject(reader, false);



                        // The test is a plain prefix match on the application certificate path. If
                        // it fails, all four store paths are rebased, not just that one.
                        if (!ApplicationConfiguration.SecurityConfiguration.ApplicationCertificate.StorePath.StartsWith(ExeLocation))
                        {
                        ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.StorePath = Path.Combine(ExeLocation, lastsavedconfig.SecurityConfiguration.RejectedCertificateStore.StorePath);
                        ApplicationConfiguration.SecurityConfiguration.ApplicationCertificate.StorePath = Path.Combine(ExeLocation, lastsavedconfig.SecurityConfiguration.ApplicationCertificate.StorePath);
                        ApplicationConfiguration.SecurityConfiguration.TrustedPeerCertificates.StorePath = Path.Combine(ExeLocation, lastsavedconfig.SecurityConfiguration.TrustedPeerCertificates.StorePath);
                        ApplicationConfiguration.SecurityConfiguration.TrustedIssuerCertificates.StorePath = Path.Combine(ExeLocation, lastsavedconfig.SecurityConfiguration.TrustedIssuerCertificates.StorePath);
                            // Thumbprint and raw data are cleared so the certificate is located
                            // again from the rebased store instead of matching a certificate from
                            // the old location.
                            ApplicationConfiguration.SecurityConfiguration.ApplicationCertificate.Thumbprint = null; // Ensure settings folder is in sync
                            ApplicationConfiguration.SecurityConfiguration.ApplicationCertificate.RawData = null;
                            ServerConfigurationChanged = true;
                        }
                        if (!ApplicationConfiguration.TraceConfiguration.OutputFilePath.StartsWith(ExeLocation))
                        {
                        ApplicationConfiguration.TraceConfiguration.OutputFilePath = Path.Combine(ExeLocation, lastsavedconfig.TraceConfiguration.OutputFilePath);
                            ServerConfigurationChanged = true;
                        }
                    }
                


                // After a save, the loop reloads the file from disk. It exits on the first pass
                // that neither rewrites the address nor rebases any path.
                if (!ServerConfigurationChanged)
                {
                    break;
                }
                else
                {
                  
                    string storedpath = ApplicationConfiguration.SourceFilePath;
                    ApplicationConfiguration.SaveToFile(storedpath);
               
                }

            }

            
            return ApplicationConfiguration;
        }
    }
}

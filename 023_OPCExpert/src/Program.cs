/*
 * Entry point and start-up sequence for the client. The static constructor runs first: it reads
 * the COM authentication level from the settings file, calls CoInitializeSecurity, and unpacks the
 * embedded libraries, tools and data files into the resource, settings and OpenSSL folders. It
 * then attaches an AssemblyResolve handler that finds later assembly loads in those folders. Main
 * hands over to Run, which attaches the exception handlers, starts logging, records the
 * environment, makes the install folder the current directory, checks the .NET version and runs
 * MainForm. ExtractResource is the shared step that writes an embedded resource to disk; MainForm
 * also uses it to obtain the setup executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Configuration;
using Microsoft.Win32;
using System.Reflection;
using CommonInterfaces;
using System.Resources;
using System.Runtime.InteropServices;
using Resources;
using System.Net;
using Debugging;
using System.Security.Principal;
using System.Management;
using System.Security;
using System.Diagnostics;
using Resources.InterProcess;
using System.ServiceProcess;

namespace OPCExpert
{
    static class Program
    {
        /// <summary>
        /// Serialises the assembly-resolve handlers, so only one thread extracts or loads a
        /// resource at a time.
        /// </summary>
        static private object m_resolvelock = new object();
        /// <summary>
        /// Static fields initialise in the order written, before the static constructor body runs,
        /// so OpenSslFolder and ExpertUserAccountPath can use ResourceFolder and SettingsFolder
        /// declared above them; ExpertLocation is a property and is computed again on each access.
        /// </summary>
        public static string ResourceFolder = Path.Combine(ExpertLocation, "Expert Resources");
        public static string SettingsFolder = Path.Combine(ExpertLocation, "Settings");
        public static string OpenSslFolder = Path.Combine(ResourceFolder, "OpenSSL");
        public static string ExpertUserAccountPath = Path.Combine(SettingsFolder, "UserAccounts.xml");
        /// <summary>
        /// A relative folder name; LoadConfigurationFileappconfig joins it to ExpertLocation.
        /// </summary>
        internal static string ExpertSettingsFolder = "Settings";
        /// <summary>
        /// Capability flags for CoInitializeSecurity, mirroring the COM EOAC constants; the values
        /// are distinct bits meant to be combined, and only None is passed here.
        /// </summary>
        public enum EoAuthnCap
        {
            None = 0x00,
            MutualAuth = 0x01,
            StaticCloaking = 0x20,
            DynamicCloaking = 0x40,
            AnyAuthority = 0x80,
            MakeFullSIC = 0x100,
            Default = 0x800,
            SecureRefs = 0x02,
            AccessControl = 0x04,
            AppID = 0x08,
            Dynamic = 0x10,
            RequireFullSIC = 0x200,
            AutoImpersonate = 0x400,
            NoCustomMarshal = 0x2000,
            DisableAAA = 0x1000
        }

        /// <summary>
        /// Specifies the RPC authentication level.
        /// </summary> 
        public enum AuthenticationLevel
        {
            /// <summary>
            /// Uses the default authentication level for the particular authentication service. 
            /// </summary>
            RPC_C_AUTHN_LEVEL_DEFAULT = 0,

            /// <summary>
            /// Performs no authentication.
            /// </summary>
            RPC_C_AUTHN_LEVEL_NONE = 1,

            /// <summary>
            /// Authenticates credentials only when the connection is made.
            /// </summary>
            RPC_C_AUTHN_LEVEL_CONNECT = 2,

            /// <summary>
            /// Authenticates only at the beginning of each remote call when the server receives the request.
            /// </summary>
            RPC_C_AUTHN_LEVEL_CALL = 3,

            /// <summary>
            /// Authenticates that all data received is from the expected client.
            /// </summary>
            RPC_C_AUTHN_LEVEL_PKT = 4,

            /// <summary>
            /// Authenticates and verifies that none of the data has been modified when it is transferred.
            /// </summary>
            RPC_C_AUTHN_LEVEL_PKT_INTEGRITY = 5,

            /// <summary>
            /// Authenticates and verifies that none of the data has been modified and it's encrypted. 
            /// </summary>
            RPC_C_AUTHN_LEVEL_PKT_PRIVACY = 6,
        }

        /// <summary>
        /// Same numbering as AuthenticationLevel, 0 to 6 in order; LoadConfigurationFileappconfig
        /// parses the configured level by these names, so "PktIntegrity" becomes 5.
        /// </summary>
        public enum RpcAuthnLevel
        {
            Default = 0,
            None,
            Connect,
            Call,
            Pkt,
            PktIntegrity,
            PktPrivacy
        }

        /// <summary>
        /// COM impersonation levels 0 to 4; RPC_C_IMP_LEVEL_IMPERSONATE (3) is the one passed to
        /// CoInitializeSecurity.
        /// </summary>
        public enum ImpersonationLevel
        {
            RPC_C_IMP_LEVEL_DEFAULT = 0,
            RPC_C_IMP_LEVEL_ANONYMOUS = 1,
            RPC_C_IMP_LEVEL_IDENTIFY = 2,
            RPC_C_IMP_LEVEL_IMPERSONATE = 3,
            RPC_C_IMP_LEVEL_DELEGATE = 4
        }

        /// <summary>
        /// Short names for the same 0 to 4 values as ImpersonationLevel.
        /// </summary>
        public enum RpcImpLevel
        {
            Default = 0,
            Anonymous,
            Identify,
            Impersonate,
            Delegate
        }

        /// <summary>
        /// Sets process-wide COM security. COM accepts this call once per process and only before
        /// security is otherwise initialised, and the static constructor makes it before Main runs.
        /// The int result is an HRESULT.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(
               IntPtr pVoid,
               int cAuthSvc,
               IntPtr asAuthSvc,
               IntPtr pReserved1,
               uint level,
               uint impers,
               IntPtr pAuthList,
               EoAuthnCap dwCapabilities,
               IntPtr pReserved3);

        /// <summary>
        /// Formats the executing assembly's version as Major.Minor.YYMM.DD.hh.mm, treating Build as
        /// days after 1 January 2000 and Revision as two-second steps. For example, 3.1.366.21600
        /// gives 2001-01-01 12:00:00 and so "3.1.101.01.12.00"; the year offset is not zero-padded
        /// while the other parts are. A Revision above 43199 adds more than a day of seconds and
        /// moves the date forward.
        /// </summary>
        public static string Version
        {
            get
            {
                Version V = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                DateTime VersionDate = new DateTime(2000, 1, 1);
                VersionDate = VersionDate.AddDays(V.Build);
                VersionDate = VersionDate.AddSeconds((V.Revision * 2));
                return V.Major.ToString() + "." + V.Minor.ToString() + "." + (VersionDate.Year - 2000).ToString() + VersionDate.Month.ToString("00") + "." + VersionDate.Day.ToString("00") + "." + VersionDate.Hour.ToString("00") + "." + VersionDate.Minute.ToString("00");
            }
        }

        /// <summary>
        /// Set by Run just before the start time is logged; until then it holds DateTime's default
        /// value.
        /// </summary>
        public static DateTime StartTime { get; private set; }

        /// <summary>
        /// The folder of this executable (also when a test host loads it), taken from its code base URI and unescaped so spaces
        /// and other escaped characters read correctly. If the executable sits at a drive root, the
        /// root itself is returned instead of null.
        /// </summary>
        internal static string ExpertLocation
        {
            get
            {
                // UriBuilder.Path yields the escaped path with forward slashes, such as
                // "C:/My%20Apps/x.exe", which UnescapeDataString turns into "C:/My Apps/x.exe"
                // before GetDirectoryName takes the folder.
                var codeBase = typeof(Program).Assembly.CodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                if (Path.GetPathRoot(path) == path) return path;
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// A unique identifier for the file that the current process has written to.
        /// This must be guaranteed to be unique over the lifetime of the system so 
        /// that it will not matter if there is a new instance of this program running
        /// in the same process for assembly resolution.
        /// </summary> 
        private static Guid AssmeblyResolveFileGuid = Guid.NewGuid();

        /// <summary>
        /// Runs once, before Main and before any other static member of this class is used. A
        /// failure while reading the level or calling CoInitializeSecurity is ignored and leaves
        /// COM's default security; resource extraction follows in every case.
        /// </summary>
        static Program()
        {
            try
            {
                RpcAuthnLevel Level = LoadConfigurationFileappconfig();

                // -1 lets COM choose the authentication services; the level read from the
                // configuration is cast straight to the unsigned parameter.
                int Hr = CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, (uint)Level, (uint)Program.ImpersonationLevel.RPC_C_IMP_LEVEL_IMPERSONATE, IntPtr.Zero, EoAuthnCap.None, IntPtr.Zero);
            }
            catch (Exception)
            {
            }

            WriteOutResources();
        }

        /// <summary>
        /// Unpacks the embedded files and maps each kind of failure to a message before ending the
        /// process with exit code 0. ResolveResourcesFromFolder is attached only after extraction
        /// succeeds, so assemblies requested afterwards are looked up in the resource folder. Every
        /// IOException, including a locked or missing file, shows the disk-space message.
        /// </summary>
        private static void WriteOutResources()
        {
            try
            {
                Program.WriteOutDlls();
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Problem: OPC Expert does not have write access to folder \"" +
                    ResourceFolder + "\"" +
                    Environment.NewLine +
                    "" + Environment.NewLine +
                    "" + Environment.NewLine +
                    "Recommendation: Ensure to run OPC Expert as a Administrator and ensure OPC Expert has read/write permission to above folder");
                Environment.Exit(0);
            }
            catch (OutOfMemoryException exception)
            {
                MessageBox.Show("Problem: OPC Expert does not have enough RAM to write to the directory: " +
                    ResourceFolder + ". " +
                    Environment.NewLine +
                    "" + Environment.NewLine +
                    "" + Environment.NewLine +
                    " Recommendation: Ensure there is enough free RAM to run OPC Expert." +
                    Environment.NewLine +
                    Environment.NewLine +
                    "Exception: " + exception.Message);
                Environment.Exit(0);
            }
            catch (IOException exception)
            {
                MessageBox.Show("Problem: OPC Expert can not write to the directory: " +
                    ResourceFolder + " due to lack of disk space." +
                    Environment.NewLine +
                    "" + Environment.NewLine +
                    "" + Environment.NewLine +
                    " Recommendation: Ensure the hard disk has at least 500 MB for OPC Expert to write to." +
                    Environment.NewLine +
                    Environment.NewLine +
                    "Exception: " + exception.Message);
                Environment.Exit(0);
            }
            catch (Exception exception)
            {
                MessageBox.Show("There was an exception trying to create the directory. Exception: " + exception.Message);
                Environment.Exit(0);
            }

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveResourcesFromFolder);
        }

        /// <summary>
        /// Writes the embedded copies of this executable's referenced assemblies, then of
        /// ResourceClasses.dll's references, then a fixed list of libraries, tools and data files,
        /// into ResourceFolder and its OpenSSL subfolder. Every call passes overwrite false, so
        /// files already on disk are kept; an embedded file replaces its disk copy only after that
        /// copy has been deleted.
        /// </summary>
        private static void WriteOutDlls()
        {
            AssemblyName[] asm_names = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            
            // If the directory does not exist, create it first
            if (!Directory.Exists(ResourceFolder)) Directory.CreateDirectory(ResourceFolder);
            if (!Directory.Exists(SettingsFolder)) Directory.CreateDirectory(SettingsFolder);

            foreach (AssemblyName anm in asm_names)
            {
                // Resource names replace dots and spaces with underscores: the assembly "Expert
                // Server Configuration" comes from the resource "Expert_Server_Configuration" and
                // is written as "Expert Server Configuration.dll".
                if (File.Exists(Path.Combine(ResourceFolder, anm.Name + ".dll")))
                {
                    continue;
                }
                string file_name_to_write = anm.Name;
                string resource = anm.Name;
                resource = resource.Replace(".", "_");
                resource = resource.Replace(" ", "_");
                
                ExtractResource(resource, Path.Combine(ResourceFolder, file_name_to_write + ".dll"), false);
            }

            // ResourceClasses.dll is expected on disk by now. LoadFrom on a missing file throws
            // FileNotFoundException, an IOException, which WriteOutResources reports before
            // exiting.
            Assembly assm = Assembly.LoadFrom(Path.Combine(ResourceFolder, "ResourceClasses.dll"));
            AssemblyName[] subasmn = assm.GetReferencedAssemblies();
            foreach (AssemblyName asmn in subasmn)
            {
                if (File.Exists(Path.Combine(ResourceFolder, asmn.Name + ".dll")))
                {
                    continue;
                }
                string file_name_to_write = asmn.Name;
                string resource = asmn.Name;
                resource = resource.Replace(".", "_");
                resource = resource.Replace(" ", "_");
                ExtractResource(resource, Path.Combine(ResourceFolder, file_name_to_write + ".dll"), false);
            }

            // The explicit calls cover files that neither reference list names, such as
            // executables, plug-ins and data files; hyphens in file names also map to underscores,
            // as with resource "protobuf_net_Core" for protobuf-net.Core.dll.
            ExtractResource("System_Formats_Asn1", Path.Combine(ResourceFolder, "System.Formats.Asn1.dll"), false);
            ExtractResource("Opc_Ua_Security_Certificates", Path.Combine(ResourceFolder, "Opc.Ua.Security.Certificates.dll"), false);
            ExtractResource("OPC_Expert_Data_Server", Path.Combine(ResourceFolder, "OPC Expert Data Server.exe"), false);

            ExtractResource("protobuf_net_Core", Path.Combine(ResourceFolder, "protobuf-net.Core.dll"), false);
            ExtractResource("protobuf_net", Path.Combine(ResourceFolder, "protobuf-net.dll"), false);
            ExtractResource("System_Collections_Immutable", Path.Combine(ResourceFolder, "System.Collections.Immutable.dll"), false);
            ExtractResource("CsvHelper", Path.Combine(ResourceFolder, "CsvHelper.dll"), false);
            ExtractResource("Microsoft_Bcl_HashCode", Path.Combine(ResourceFolder, "Microsoft.Bcl.HashCode.dll"), false);
            ExtractResource("Microsoft_Bcl_AsyncInterfaces", Path.Combine(ResourceFolder, "Microsoft.Bcl.AsyncInterfaces.dll"), false);
            ExtractResource("System_ValueTuple", Path.Combine(ResourceFolder, "System.ValueTuple.dll"), false);

            ExtractResource("OPC_Expert_UA_Server", Path.Combine(ResourceFolder, "OPC Expert UA Server.exe"), false);
            ExtractResource("Opc_Uaold_ServerControls", Path.Combine(ResourceFolder, "Opc.Uaold.ServerControls.dll"), false);
            ExtractResource("Opc_Uaold_Server", Path.Combine(ResourceFolder, "Opc.Uaold.Server.dll"), false);
            ExtractResource("Opc_Ua_Server", Path.Combine(ResourceFolder, "Opc.Ua.Server.dll"), false);

            // The UA server's config and XML files go into their own folder beside the executable,
            // created if missing; the File.Exists guards keep copies that already exist there.
            string ExpertUAServerDirectory = Path.Combine(ExpertLocation, "OPC Expert UA Server");
            Directory.CreateDirectory(ExpertUAServerDirectory);
            if (!File.Exists(Path.Combine(ExpertUAServerDirectory, "OPC Expert UA Server.exe.config"))) ExtractResource("OPC_Expert_UA_Server_exe_config", Path.Combine(ExpertUAServerDirectory, "OPC Expert UA Server.exe.config"), false);
            if (!File.Exists(Path.Combine(ExpertUAServerDirectory, "OPC Expert UA Server.xml"))) ExtractResource("OPC_Expert_UA_Server_xml", Path.Combine(ExpertUAServerDirectory, "OPC Expert UA Server.xml"), false);
            
            ExtractResource("Opc_Ua_CertificateGenerator", Path.Combine(ResourceFolder, "Opc.Ua.CertificateGenerator.exe"), false);

            ExtractResource("DataPool", Path.Combine(ResourceFolder, "DataPool.dll"), false);
            ExtractResource("DeviceWrapper", Path.Combine(ResourceFolder, "DeviceWrapper.dll"), false);

            ExtractResource("PlugIn", Path.Combine(ResourceFolder, "PlugIn.dll"), false);
            if (!File.Exists(Path.Combine(ResourceFolder, "PerformanceMonitor.dll"))) ExtractResource("PerformanceMonitor", Path.Combine(ResourceFolder, "PerformanceMonitor.dll"), false);
            ExtractResource("PerformanceCounters", Path.Combine(ResourceFolder, "PerformanceCounters.dll"), false);
            ExtractResource("Bridge", Path.Combine(ResourceFolder, "Bridge.dll"), false);
            ExtractResource("Redundancy", Path.Combine(ResourceFolder, "Redundancy.dll"), false);
            ExtractResource("DirectBridgeServer", Path.Combine(ResourceFolder, "DirectBridgeServer.dll"), false);
            if (!File.Exists(Path.Combine(ResourceFolder, "PLC.xlsm"))) ExtractResource("PLC", Path.Combine(ResourceFolder, "PLC.xlsm"), false);
            ExtractResource("Ionic_Zip_Reduced", Path.Combine(ResourceFolder, "Ionic.Zip.Reduced.dll"), false);

            ExtractResource("OPC_Expert_System_Tray", Path.Combine(ResourceFolder, "OPC Expert System Tray.exe"), false);

            ExtractResource("OPC_Expert_Setup", Path.Combine(ResourceFolder, "OPC Expert Setup.exe"), false);

            ExtractResource("OPC_Expert_Json_Server_Reader", Path.Combine(ResourceFolder, "OPC Expert Json Server Reader.exe"), false);

            ExtractResource("OPC_Expert_Rules_to_CSV", Path.Combine(ResourceFolder, "OPC Expert Rules to CSV.exe"), false);
            ExtractResource("CsvClassLibrary", Path.Combine(ResourceFolder, "CsvClassLibrary.dll"), false);

            ExtractResource("OPC_Expert_File_Server_Plugin", Path.Combine(ResourceFolder, "OPC Expert File Server Plugin.dll"), false);
            ExtractResource("SampleDataFile", Path.Combine(ResourceFolder, "SampleDataFile.config"), false);
            ExtractResource("SampleDataFileCache", Path.Combine(ResourceFolder, "SampleDataFileCache.csv"), false);
            ExtractResource("ActiveRules", Path.Combine(ResourceFolder, "ActiveRules.xml"), false);

            ExtractResource("MQTT_Broker_Plugin", Path.Combine(ResourceFolder, "MQTT Broker Plugin.dll"), false);
            ExtractResource("ActiveDirectoryObjectPicker", Path.Combine(ResourceFolder, "ActiveDirectoryObjectPicker.dll"), false);
            ExtractResource("Shortcut_Server_Plugin", Path.Combine(ResourceFolder, "Shortcut Server Plugin.dll"), false);
            ExtractResource("OPC_Expert_Rest_API_Plugin", Path.Combine(ResourceFolder, "OPC Expert Rest API Plugin.dll"), false);

            ExtractResource("Access_Control_Manager", Path.Combine(ResourceFolder, "Access Control Manager.dll"), false);

            ExtractResource("QRCoder", Path.Combine(ResourceFolder, "QRCoder.dll"), false);
            if (!File.Exists(Path.Combine(ResourceFolder, "Google.Protobuf.dll"))) ExtractResource("Google_Protobuf", Path.Combine(ResourceFolder, "Google.Protobuf.dll"), false);

            if (!File.Exists(Path.Combine(ResourceFolder, "System.Buffers.dll"))) ExtractResource("System_Buffers", Path.Combine(ResourceFolder, "System.Buffers.dll"), false);
            if (!File.Exists(Path.Combine(ResourceFolder, "System.Memory.dll"))) ExtractResource("System_Memory", Path.Combine(ResourceFolder, "System.Memory.dll"), false);
            if (!File.Exists(Path.Combine(ResourceFolder, "System.Numerics.Vectors.dll"))) ExtractResource("System_Numerics_Vectors", Path.Combine(ResourceFolder, "System.Numerics.Vectors.dll"), false);
            if (!File.Exists(Path.Combine(ResourceFolder, "System.Runtime.CompilerServices.Unsafe.dll"))) ExtractResource("System_Runtime_CompilerServices_Unsafe", Path.Combine(ResourceFolder, "System.Runtime.CompilerServices.Unsafe.dll"), false);

            if (!File.Exists(Path.Combine(ResourceFolder, "JsonUtilities.dll"))) ExtractResource("JsonUtilities", Path.Combine(ResourceFolder, "JsonUtilities.dll"), false);

            // ExtractResource creates no folders, and writing into a missing folder throws
            // DirectoryNotFoundException, which it swallows; for that reason each OpenSSL file
            // creates the folder first.
            if (!File.Exists(Path.Combine(OpenSslFolder, "openssl.exe")))
            {
                Directory.CreateDirectory(OpenSslFolder);
                ExtractResource("openssl", Path.Combine(OpenSslFolder, "openssl.exe"), false); 
            }
            if (!File.Exists(Path.Combine(OpenSslFolder, "libssl-3-x64.dll")))
            {
                Directory.CreateDirectory(OpenSslFolder);
                ExtractResource("libssl_3_x64", Path.Combine(OpenSslFolder, "libssl-3-x64.dll"), false); 
            }
            if (!File.Exists(Path.Combine(OpenSslFolder, "libcrypto-3-x64.dll")))
            {
                Directory.CreateDirectory(OpenSslFolder);
                ExtractResource("libcrypto_3_x64", Path.Combine(OpenSslFolder, "libcrypto-3-x64.dll"), false); 
            }

            if (!File.Exists(Path.Combine(OpenSslFolder, "AmazonRootCA1.pem")))
            {
                Directory.CreateDirectory(OpenSslFolder);
                ExtractResource("AmazonRootCA1", Path.Combine(OpenSslFolder, "AmazonRootCA1.pem"), false);
            }

            ExtractResource("EasyModbus", Path.Combine(ResourceFolder, "EasyModbus.dll"), false);
            ExtractResource("OPC_Expert_Modbus_Slave_Plugin_Server", Path.Combine(ResourceFolder, "OPC Expert Modbus Slave Plugin Server.dll"), false);
            ExtractResource("OPC_Expert_Modbus_Master_Plugin_Server", Path.Combine(ResourceFolder, "OPC Expert Modbus Master Plugin Server.dll"), false);
            ExtractResource("SelvaRo", Path.Combine(ResourceFolder, "SelvaRo.dll"), false);

            ExtractResource("ExpertRTD", Path.Combine(ResourceFolder, "ExpertRTD.dll"), false);
            ExtractResource("ExpertAddin", Path.Combine(ResourceFolder, "ExpertAddin.dll"), false);
            ExtractResource("ExpertAddin_dll", Path.Combine(ResourceFolder, "ExpertAddin.dll.manifest"), false);
            ExtractResource("ExpertAddin_vsto", Path.Combine(ResourceFolder, "ExpertAddin.vsto"), false);
            ExtractResource("Microsoft_Office_Tools_Common_v4_0_Utilities", Path.Combine(ResourceFolder, "Microsoft.Office.Tools.Common.v4.0.Utilities.dll"), false);

            ExtractResource("ExpertUDF", Path.Combine(ResourceFolder, "ExpertUDF.dll"), false);
            ExtractResource("ExpertUDF_tlb", Path.Combine(ResourceFolder, "ExpertUDF.tlb"), false);

            ExtractResource("ExpertUDFXLL", Path.Combine(ResourceFolder, "ExpertUDFXLL.dll"), false);
            ExtractResource("ExpertUDFXLL_AddIn", Path.Combine(ResourceFolder, "ExpertUDFXLL-AddIn.xll"), false);
            ExtractResource("ExpertUDFXLL_AddIn64", Path.Combine(ResourceFolder, "ExpertUDFXLL-AddIn64.xll"), false);
            ExtractResource("ExpertUDFXLL_AddInDNA", Path.Combine(ResourceFolder, "ExpertUDFXLL-AddIn.dna"), false);
            ExtractResource("ExpertUDFXLL_AddIn64DNA", Path.Combine(ResourceFolder, "ExpertUDFXLL-AddIn64.dna"), false);
            ExtractResource("ExcelDna_IntelliSense", Path.Combine(ResourceFolder, "ExcelDna.IntelliSense.dll"), false);
            
            ExtractResource("System_Text_Json", Path.Combine(ResourceFolder, "System.Text.Json.dll"), false);
            ExtractResource("System_Memory", Path.Combine(ResourceFolder, "System.Memory.dll"), false);
            ExtractResource("Microsoft_Extensions_DependencyInjection", Path.Combine(ResourceFolder, "Microsoft.Extensions.DependencyInjection.dll"), false);
            ExtractResource("Microsoft_Azure_Devices_Client", Path.Combine(ResourceFolder, "Microsoft.Azure.Devices.Client.dll"), false);
            ExtractResource("Microsoft_Azure_Devices", Path.Combine(ResourceFolder, "Microsoft.Azure.Devices.dll"), false);
            ExtractResource("Microsoft_Extensions_Logging", Path.Combine(ResourceFolder, "Microsoft.Extensions.Logging.dll"), false);
            ExtractResource("System_Diagnostics_DiagnosticSource", Path.Combine(ResourceFolder, "System.Diagnostics.DiagnosticSource.dll"), false);
            ExtractResource("System_Threading_Tasks_Extensions", Path.Combine(ResourceFolder, "System.Threading.Tasks.Extensions.dll"), false);

            ExtractResource("MySqlConnector", Path.Combine(ResourceFolder, "MySqlConnector.dll"), false);
            ExtractResource("MongoDB_Bson", Path.Combine(ResourceFolder, "MongoDB.Bson.dll"), false);
            ExtractResource("MongoDB_Driver_Core", Path.Combine(ResourceFolder, "MongoDB.Driver.Core.dll"), false);
            ExtractResource("MongoDB_Driver", Path.Combine(ResourceFolder, "MongoDB.Driver.dll"), false);
            ExtractResource("MongoDB_Driver_Legacy", Path.Combine(ResourceFolder, "MongoDB.Driver.Legacy.dll"), false);
            ExtractResource("MongoDB_Libmongocrypt", Path.Combine(ResourceFolder, "MongoDB.Libmongocrypt.dll"), false);

            ExtractResource("DnsClient", Path.Combine(ResourceFolder, "DnsClient.dll"), false);
            ExtractResource("SQLite_Interop", Path.Combine(ResourceFolder, "SQLite.Interop.dll"), false);

            // The solution's own core libraries come last; like every other call here, each is
            // written only when its file is missing.
            ExtractResource("DebuggingTools", Path.Combine(ResourceFolder, "DebuggingTools.dll"), false);
            ExtractResource("ResourceClasses", Path.Combine(ResourceFolder, "ResourceClasses.dll"), false);            
            ExtractResource("CommonInterfaces", Path.Combine(ResourceFolder, "CommonInterfaces.dll"), false);
            ExtractResource("Licensing", Path.Combine(ResourceFolder, "Licensing.dll"), false);
            ExtractResource("MessageWindow", Path.Combine(ResourceFolder, "MessageWindow.dll"), false);
            ExtractResource("OPCExpertServer", Path.Combine(ResourceFolder, "OPCExpertServer.dll"), false);
            ExtractResource("Expert_Server_Configuration", Path.Combine(ResourceFolder, "Expert Server Configuration.dll"), false);
            ExtractResource("Opc_Ua_Core", Path.Combine(ResourceFolder, "Opc.Ua.Core.dll"), false);

            ExtractResource("ExpertModals", Path.Combine(ResourceFolder, "ExpertModals.dll"), false);
            ExtractResource("Nevron_System", Path.Combine(ResourceFolder, "Nevron.System.dll"), false);
            ExtractResource("Opc_Uaold_Core", Path.Combine(ResourceFolder, "Opc.Uaold.Core.dll"), false);

            ExtractResource("Microsoft_Azure_Devices_Client", Path.Combine(ResourceFolder, "Microsoft.Azure.Devices.Client.dll"), false);
            ExtractResource("NLog", Path.Combine(ResourceFolder, "NLog.dll"), false);
            ExtractResource("Microsoft_Extensions_Logging_Abstractions", Path.Combine(ResourceFolder, "Microsoft.Extensions.Logging.Abstractions.dll"), false);

            ExtractResource("Opc_Ua_Server", Path.Combine(ResourceFolder, "Opc_Ua_Server.dll"), false);

            ExtractResource("Microsoft_mshtml", Path.Combine(ResourceFolder, "Microsoft_mshtml.dll"), false);

            ExtractResource("LiteInterfaces", Path.Combine(ResourceFolder, "LiteInterfaces.dll"), false);
        }

        /// <summary>
        /// Handles AssemblyResolve for loads the runtime could not satisfy. The display name is cut
        /// to its simple name, so "Opc.Ua.Core, Version=..., Culture=neutral" gives "Opc.Ua.Core",
        /// and ResourceFolder\Opc.Ua.Core.dll is loaded if present. Otherwise the underscore form
        /// Opc_Ua_Core is tried, both as a file name and as a resource extracted to that file, and
        /// each new extraction is logged. Returning null leaves the load failing as it would
        /// without the handler.
        /// </summary>
        private static Assembly ResolveResourcesFromFolder(object sender, ResolveEventArgs args)
        {
            lock (m_resolvelock)
            {
                string args_name_short = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
                // XML serializer assemblies and satellite .resources assemblies are left to the
                // runtime's usual handling.
                if (args_name_short.Contains("XmlSerializers") || args_name_short.ToLower().EndsWith(".resources"))
                {
                    return null; // We don't want to resolve these from the resource manager
                }


                // CreateDirectory does nothing when the folder exists and otherwise gives the
                // extraction below a target.
                Directory.CreateDirectory(ResourceFolder);
                string file_name = Path.Combine(ResourceFolder, args_name_short + ".dll");
                if (File.Exists(file_name))
                {
                    return Assembly.LoadFrom(file_name);
                }

                // Hyphens are replaced here too, so "protobuf-net.Core" becomes
                // "protobuf_net_Core"; the file written then carries this underscore name, not the
                // original one.
                args_name_short = args_name_short.Replace(".", "_");
                args_name_short = args_name_short.Replace(" ", "_");
                args_name_short = args_name_short.Replace("-", "_");
                
                file_name = Path.Combine(ResourceFolder, args_name_short + ".dll");
                if (!File.Exists(file_name))
                {
                    file_name = ExtractResource(args_name_short, file_name, false);
                
                    if (!string.IsNullOrEmpty(file_name))
                    {
                        try
                        {
                            // Log the event for debugging purposes
                            string log_name = string.Format("AssemblyResolve.{0}.{1}.txt", AssmeblyResolveFileGuid, System.Diagnostics.Process.GetCurrentProcess().Id);
                            // The log is named with this class's Guid and the process id and sits
                            // under Log Files\OPC Expert Client; a logging failure only goes to
                            // the console and does not stop the load.
                            string AssemblyResolveFile = Path.Combine(ExpertLocation, "Log Files", "OPC Expert Client", log_name);
                            
                            Directory.CreateDirectory(Path.GetDirectoryName(AssemblyResolveFile));
                            using (StreamWriter sw = File.AppendText(AssemblyResolveFile))
                            {
                                sw.WriteLine("Extracted \"" + file_name + "\"");
                            }


                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }
                if (string.IsNullOrEmpty(file_name))
                {
                    return null;
                }
                return Assembly.LoadFrom(file_name);
            }
        }

        /// <summary>
        /// Reads an embedded resource from this executable's "OPCExpert.Properties.Resources" set
        /// as bytes. It returns null when the resource set is missing, the name is unknown or the
        /// bytes are empty. A resource that is not a byte array fails the cast, shows a message
        /// box, and also returns null.
        /// </summary>
        public static byte[] ExtractResource(string name)
        {
            byte[] res_bytes;
            ResourceManager resource_manager = new ResourceManager(typeof(Program).Namespace + ".Properties.Resources", Assembly.GetExecutingAssembly());
            try
            {
                res_bytes = (byte[])resource_manager.GetObject(name);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
            catch (Exception)
            {
                MessageBox.Show("Error occurred trying to find the embedded resource " + name + " Check the log file for more information.");
                return null;
            }
            if (res_bytes == null || res_bytes.Length == 0)
            {
                return null;
            }
            return res_bytes;
        }

        /// <summary>
        /// Writes resource_name to path when overwrite is set or path does not exist, and returns
        /// the full path. A missing resource or an unexpected write error returns null. An
        /// IOException or UnauthorizedAccessException is swallowed and the full path is still
        /// returned, so a non-null result does not prove the file exists; callers such as
        /// RunOPCExpertUpdate check File.Exists afterwards. An existing file with overwrite false
        /// is returned unchecked.
        /// </summary>
        public static string ExtractResource(string resource_name, string path, bool overwrite = false)
        {
            if (overwrite || !File.Exists(path))
            {
                byte[] res_bytes = ExtractResource(resource_name);
                if (res_bytes == null)
                {
                    return null;
                }
                try
                {
                    File.WriteAllBytes(path, res_bytes);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error occurred trying to write the " + resource_name +
                        " to the file called: " + path + e.ToString());
                    return null;
                }
            }
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Reads the RPC authentication level from Settings\Expert Configuration.xml by a plain
        /// text search on the first &lt;AuthenticationLevel&gt; tag. For example,
        /// "&lt;AuthenticationLevel&gt;Connect&lt;/AuthenticationLevel&gt;" yields "Connect", so
        /// RpcAuthnLevel.Connect, 2. A missing file or tag gives Default.
        /// </summary>
        static RpcAuthnLevel LoadConfigurationFileappconfig()
        {
            string configuration_file_path = Path.Combine(Path.Combine(ExpertLocation, ExpertSettingsFolder), "Expert Configuration.xml");
            try
            {
                if (File.Exists(configuration_file_path))
                {
                    // Parse out the authentication level manually
                    string read_all_text = File.ReadAllText(configuration_file_path);
                    string find_level = "<AuthenticationLevel>";
                    int index = read_all_text.IndexOf(find_level);
                    if (index != -1)
                    {
                        string after_level = read_all_text.Substring(index + find_level.Length);
                        // A tag with no '<' after it makes Substring throw. Enum.Parse is
                        // case-sensitive and also accepts a numeric string such as "2"; an unknown
                        // name makes it throw. Both failures land in the catch.
                        int end_of_level = after_level.IndexOf('<');
                        string level = after_level.Substring(0, end_of_level);
                        return (RpcAuthnLevel)Enum.Parse(typeof(RpcAuthnLevel), level);
                    }
                }
            }            
            catch (Exception e)
            {
                // An exception with this HRESULT returns Default quietly; any other shows the
                // error box and ends the process. ServiceNotification lets the box appear even
                // when no user desktop is active.
                if (Marshal.GetHRForException(e) == -2146232062)
                {
                    return RpcAuthnLevel.Default;
                }
                MessageBox.Show("An error occurred opening the configuration file for OPC Expert" + Environment.NewLine
                    + "The configuration file may be corrupt or being used by another application" + Environment.NewLine
                    + "Please delete the \"OPC Expert.exe.config\" file and restart Expert", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 
                    MessageBoxOptions.ServiceNotification);
                Environment.Exit(0);
            }
            return RpcAuthnLevel.Default;            
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Mono binds the types a method names when it compiles it, before the static constructor
            // runs: the body that names the unpacked libraries is compiled only once they are written.
            Run(args);
        }

        /// <summary>
        /// NoInlining keeps Run a separate method from Main, which the note in Main relies on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Run(string[] args)
        {
            try
            {
                // The handlers are attached only when no debugger is present, so under a debugger
                // exceptions stay unhandled and break there. SetUnhandledExceptionMode must run
                // before the first window is created, and this early position meets that.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    Application.ThreadException += new ThreadExceptionEventHandler(UIThreadException);

                    // Set the unhandled exception mode to force all Windows Forms errors to go through
                    // our handler.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                }
            }
            catch (Exception e)
            {
                MainForm.NetFramework48Check();
                MessageBox.Show("23103020 - There is a problem trying to run OPC Expert from this directory. Exception: " + e.ToString());
            }

            // Initialize the log file so we can start logging now
            try
            {
                // If logging cannot start, Run shows the message and returns before the form is
                // created, which ends the program.
                LogTrace.Initialize(Path.Combine(ExpertLocation, "Log Files/OPC Expert Client"), "OPC Expert Client");
            }
            catch (Exception e)
            {
                MainForm.NetFramework48Check();
                MessageBox.Show("23103021 - There is a problem trying to run OPC Expert from this directory. Exception: " + e.ToString());
                return;
            }

            LogTrace.WriteInfo("Entering Program.cs Main(args)");
            LogTrace.WriteInfo("Expert Version: " + Version);
            LogTrace.WriteInfo("Current Culture: " + System.Globalization.CultureInfo.CurrentCulture.Name);
            LogTrace.WriteInfo("Current UTC time: " + DateTime.UtcNow.ToString());

            StartTime = DateTime.Now;
            LogTrace.WriteImportantInfo(string.Format("OPC Expert {0}: {1}", "StartTime", StartTime));

            string user = "";
            try
            {
                user = WindowsIdentity.GetCurrent().Name;
            }
            catch (Exception e)
            {
                LogTrace.WriteInfo("An error occurred retrieving the current user: " + e.ToString());
                user = e.Message;
            }

            // The localhost computer object is used here only to list its IP addresses in the log.
            Resources.EComputer computer = new EComputer(null, "localhost");

            LogTrace.WriteImportantInfo("OPC Expert is running on computer: " + Environment.MachineName);
            LogTrace.WriteImportantInfo(String.Format("Computer [{0}] Boot-Up time: {1}", Environment.MachineName, CommonInterfaces.Utilities.GetComputerUpTime()));
            LogTrace.WriteInfo("Computer IP addresses are:");
            foreach (System.Net.IPAddress ip in computer.IPAddresses)
            {
                LogTrace.WriteInfo(ip.ToString());
            }

            LogTrace.WriteInfo("OPC Expert is running as: " + user);
            LogTrace.WriteInfo("OPC Expert executable is running from folder: " + Directory.GetCurrentDirectory());
            LogTrace.WriteInfo("OPC Expert executable is located in folder: " + ExpertLocation);

            // Makes the install folder the current directory, so relative paths used later resolve
            // there: the SQL import's temp CSV, the update zip, and Settings/Expert
            // Configuration.xml in CheckExpertLocation. The comparison is an exact string match,
            // so a difference in case or a trailing separator also triggers the reset.
            if (ExpertLocation != Directory.GetCurrentDirectory())
            {
                LogTrace.WriteInfo("Updating current directory to [Expert Location] \"" + ExpertLocation + "\"");
                Directory.SetCurrentDirectory(ExpertLocation);
            }
            foreach (string s in args)
            {
                LogTrace.WriteInfo("Argument: " + s);
            }
            // CheckDotNetVersion may end the process here, before the form is created.
            CheckDotNetVersion();

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            if (Environment.UserInteractive)
            {
                LogTrace.WriteInfo("Starting up OPC Expert in User Interactive mode. Launching OPC Expert Main Form...");
            }
            else
            {
                LogTrace.WriteInfo("Starting up OPC Expert in Service mode.");
            }
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Application.Run blocks until the main form closes; an exception from the
                // constructor, or one that leaves Application.Run, is logged here, and Run then
                // returns.
                MainForm form = new MainForm(args);
                Application.Run(form);
            } 
            catch (Exception e)
            {
                LogTrace.WriteError(string.Format("An error occurred from the main form. Error: {0}", e));
            }
        }

        /// <summary>
        /// Writes a line to the log; any error, including one from a log that is already closed, is
        /// swallowed.
        /// </summary>
        private static void AppDomain_ProcessExit(object sender, EventArgs e)
        {
            try
            {
                LogTrace.WriteError("ProcessExit event triggered...");
            }
            catch (NotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Attached in Run; logs the end of the message loop and ignores any logging error.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            try
            {
                LogTrace.WriteError("ApplicationExit event triggered...");
            }
            catch (NotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Receives exceptions not caught on any thread. ExceptionObject need not be an Exception,
        /// and then the message shows an empty Message. When e.IsTerminating is true, the runtime
        /// ends the process after this handler returns.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = String.Format(
                "OPC Expert has encountered a critical error and must close. Check the log file for more information.{0}Message: {1}",
                Environment.NewLine, (e.ExceptionObject as Exception)?.Message);

            LogTrace.WriteError("OPC Expert has encountered a critical error and must close.");
            LogTrace.WriteError("Exception: " + (e.ExceptionObject as Exception)?.ToString());
            LogTrace.WriteError("Stack Trace of Exception: " + Environment.StackTrace.ToString());

            MessageBox.Show(message, "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Handle Exceptions that occur on the UI thread
        private static void UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Stop an exception from happening later in the code path after the Log File is closed
            if (!MainForm.SafeShutdown)
            {
                // With UnhandledExceptionMode.CatchException, Windows Forms routes UI-thread
                // exceptions here instead of ending the process, and the message loop continues
                // after this returns.
                string message = String.Format(
                "OPC Expert has encountered a critical error on the UI thread and must close.  Check the log file for more information. {0}Message: {1}",
                Environment.NewLine, e.Exception.Message);

                LogTrace.WriteError("OPC Expert has encountered a critical error on the UI thread and must close.");
                LogTrace.WriteError("Exception: " + e.Exception.ToString());
                LogTrace.WriteError("Stack Trace of Exception: " + Environment.StackTrace.ToString());

                MessageBox.Show(message, "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Under CLR 2, which serves .NET 2.0 to 3.5, this lists the NDP registry subkeys and
        /// requires one whose name contains "3.5", exiting otherwise. If reading fails before such
        /// a key is found, the process also exits, and a SecurityException first adds a prompt to
        /// run as administrator. On any later runtime it uses CheckNetFrameworkVersion and exits
        /// when that returns false or throws.
        /// </summary>
        private static void CheckDotNetVersion()
        {
            bool v2check = System.Environment.Version.Major == 2;
            if (v2check)
            {
                LogTrace.WriteInfo("Checking the version of .Net installed on this PC...");
                bool found = false;
                try
                {
                    using (RegistryKey installed_versions = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP"))
                    {
                        LogTrace.WriteInfo("Successfully opened \"SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\" Key");
                        foreach (string version_name in installed_versions.GetSubKeyNames())
                        {
                            if (version_name.StartsWith("v"))
                            {
                                LogTrace.WriteInfo("Found version: " + version_name);
                                if (version_name.Contains("3.5"))
                                {
                                    LogTrace.WriteInfo("Successfully parsed out 3.5 version name");
                                    found = true;
                                }

                                // Each version key's Version, SP, Install and InstallPath values
                                // are logged, with empty text where a value is absent.
                                RegistryKey cv = installed_versions.OpenSubKey(version_name);
                                string cvt = (string)cv.GetValue("Version", "");
                                string sp = cv.GetValue("SP", "").ToString();
                                string install = cv.GetValue("Install", "").ToString();
                                string install_path = cv.GetValue("InstallPath", "").ToString();

                                LogTrace.WriteInfo("    -Full Version: " + cvt);
                                LogTrace.WriteInfo("    -Installed: " + install);
                                LogTrace.WriteInfo("    -Service pack installed: " + sp);
                                LogTrace.WriteInfo("    -InstallPath: " + install_path);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    LogTrace.WriteError("An error occurred checking .NET framework versions:");
                    LogTrace.WriteError("Error is: " + e.ToString());
                    if (e is SecurityException)
                    {
                        MessageBox.Show("OPC Expert encountered an error checking the version of .Net installed on this PC.\nEnsure the logged on user is an administrator.");
                    }
                }

                if (!found)
                {
                    LogTrace.WriteError("Could not find .NET 3.5 framework");
                    MessageBox.Show("You need at least the .NET 3.5 framework in order to run OPC Expert.\nPlease download the .NET 3.5 framework from the Microsoft site:" +
                        "\nhttp://www.microsoft.com/en-us/download/details.aspx?id=21");
                    LogTrace.WriteInfo("Exiting OPC Expert");
                    Environment.Exit(0);
                }
            }
            else
            {
                // This would be the .Net 4.8
                try
                {
                    string v = "";
                    if (CommonInterfaces.Interfaces.CheckNetFrameworkVersion(ref v))
                    {
                    }
                    else
                    {
                        MessageBox.Show("This version of OPC Expert requires Microsoft .NET Framework 4.8. Please install this version or use OPC Expert for Microsoft .NET Framework 3.5.");
                        Environment.Exit(0);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("This version of OPC Expert requires Microsoft .NET Framework 4.8. Please install this version or use OPC Expert for Microsoft .NET Framework 3.5.");
                    Environment.Exit(0);
                }
            }

        }

        /// <summary>
        /// Loads an assembly straight from embedded bytes rather than from a file. The simple name
        /// has dots and spaces replaced by underscores and is looked up in the resource set.
        /// XmlSerializers names and names ending in "_resources" return null, and a name with no
        /// bytes shows a message and ends the process. An assembly loaded from a byte array has no
        /// file location.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = "";
            lock (m_resolvelock)
            {
                byte[] res_bytes = new byte[0];
                try
                {
                    name = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
                    if (name.Contains("XmlSerializers"))
                        return null;
                    name = name.Replace(".", "_");
                    name = name.Replace(" ", "_");
                    if (name.EndsWith("_resources"))
                        return null;

                    ResourceManager resmgr = new ResourceManager(typeof(Program).Namespace +
                       ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
                    res_bytes = (byte[])resmgr.GetObject(name);
                    if (res_bytes == null || res_bytes.Length == 0)
                    {
                        MessageBox.Show("Could not find \"" + name + ".dll\"\nOpc Expert will now close.");
                        Environment.Exit(0);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("ASSEMBLYRESOLVE. exception: " + e.ToString());
                }

                return System.Reflection.Assembly.Load(res_bytes);
            }
        }

        /// <summary>
        /// Logs the exception object and shows its text in a message box; the process is not ended
        /// here.
        /// </summary>
        private static void ExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            LogTrace.WriteError("Caught exception in the main args. Exception details: {0}" + args.ExceptionObject.ToString());
            MessageBox.Show("An unhandled exception has occurred in OPC Expert. " +
                "\nPlease contact Northwind Support with the log file information. " +
                "\n\nOPC Expert will now close.\n\nException details :  " + args.ExceptionObject.ToString());
        }

        /// <summary>
        /// Warns when the executable is not at &lt;drive root&gt;\Program
        /// Files\&lt;name&gt;\&lt;name&gt;.exe on its own drive. No warning appears when a debugger
        /// is attached, when the path lies under OPCExpert\bin\Debug or OPCExpert\bin\Release, or
        /// when the loaded configuration turns off StartupWarning or StartupLocationWarning. For
        /// example, an assembly named "OPC Expert" run from D:\Tools is compared with D:\Program
        /// Files\OPC Expert\OPC Expert.exe.
        /// </summary>
        private static void CheckExpertLocation()
        {
            
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                var a = Assembly.GetExecutingAssembly();
                var run_path = a.Location;
                var exe_name = a.GetName().Name;

                var correct_path = Path.Combine(Path.GetPathRoot(run_path), "Program Files", exe_name, exe_name + ".exe");
                var debug_path = Path.Combine("OPCExpert", "bin", "Debug", exe_name + ".exe");
                var release_path = Path.Combine("OPCExpert", "bin", "Release", exe_name + ".exe");
                
                if (!ExpertConfiguration.Initialized)
                {
                    // A relative path, resolved against the current directory; the file is loaded
                    // only when no configuration has been loaded yet.
                    string config_file_path = "Settings/Expert Configuration.xml";
                    if (File.Exists(config_file_path))
                    {
                        ExpertConfiguration.LoadFromFile(config_file_path, false);
                    }
                }
                if (ExpertConfiguration.Initialized)
                {
                    if (!ExpertConfiguration.Options.StartupWarning) 
                    {
                        // Skip the warning message
                        return;
                    }
                    if (!ExpertConfiguration.Options.StartupLocationWarning)
                    {
                        // Skip the warning message
                        return;
                    }
                }

                // run_path must equal correct_path exactly, including case, while the development
                // folders may match anywhere in the path.
                if (run_path != correct_path &&
                    !run_path.Contains(debug_path) &&
                    !run_path.Contains(release_path))
                {
                    LogTrace.WriteWarning("OPC Expert.exe is not located in the program files directory.");
                    string requested_install_location = Path.GetDirectoryName(correct_path);
                    string message = string.Format("OPC Expert is not running from its default location of \"{0}\". " +
                        "This may cause runtime problems and unintended consequences.\r\n\n" +
                        "Do you want to setup {1} using recommended settings?\r\n\n" +
                        "Click \"No\" to continue to {1}.",
                        requested_install_location,
                        exe_name);

					var res = CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(
                        message,
						exe_name, 
                        MessageBoxButtons.YesNoCancel, 
                        MessageBoxIcon.Warning,
                        null,
                        null,
                        340
                        );

                    // Yes extracts and starts the setup executable, passes this executable's path
                    // to it through RunOPCExpertUpdate, and exits; Cancel exits; No carries on
                    // with startup.
                    if (res == DialogResult.Yes)
                    {
                        if (!Directory.Exists(ResourceFolder))
                        {
                            Directory.CreateDirectory(ResourceFolder);
                        }
                        string local_setup_path = ExtractResource("OPC_Expert_Setup", Path.Combine(ResourceFolder, "OPC Expert Setup.exe"), false);
                        Process.Start(local_setup_path);
                        
                        RunOPCExpertUpdate(run_path);
                        Environment.Exit(0);
                    }
                    if (res == DialogResult.Cancel)
                    {
                        Environment.Exit(0);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as MainForm.RunOPCExpertUpdate and can be called from static code
        /// such as CheckExpertLocation. It finds the setup executable in the resource folder,
        /// extracting it if missing, and starts it with expert_path as one quoted argument. Every
        /// exception is swallowed.
        /// </summary>
        public  static void RunOPCExpertUpdate(string expert_path, string update_exe_path = null)
        {
            try
            {
                if (string.IsNullOrEmpty(update_exe_path))
                {
                    update_exe_path = Path.Combine(Program.ResourceFolder, "OPC Expert Setup.exe");
                }
                if (!File.Exists(update_exe_path))
                {
                    // If the update path doesn't exist, it might be in the wrong working directly.
                    update_exe_path = Program.ExtractResource("OPC_Expert_Setup", update_exe_path, false);
                }
                if (!string.IsNullOrEmpty(update_exe_path) && File.Exists(update_exe_path))
                {
                    // Pass the update of OPC Expert on to an outside process now...
                    Process.Start(update_exe_path, string.Format("\"{0}\"", expert_path));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

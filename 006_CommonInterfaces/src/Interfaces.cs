using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;
using Opc.Ae;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Management;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Globalization;
using System.ServiceModel.Channels;
using System.Security.Cryptography.X509Certificates;
using Debugging;
using System.Net.Mail;
using Microsoft.Win32;
using static CommonInterfaces.Interfaces;

namespace CommonInterfaces
{
    public static class Interfaces
    {
        /// <summary>
        /// Resolves a COM ProgID to its class ID through ole32. PreserveSig hands back the raw
        /// HRESULT instead of throwing, so the caller must test it; zero (S_OK) means pclsid was
        /// filled.
        /// </summary>
        [DllImport("ole32.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        public static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);

        /// <summary>
        /// Reverse of CLSIDFromProgID: ole32 allocates and returns the ProgID string for a class
        /// ID. As above, the HRESULT comes back as the int result rather than as an exception.
        /// </summary>
        [DllImport("ole32.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        public static extern int ProgIDFromCLSID([In] ref Guid clsid, [MarshalAs(UnmanagedType.LPWStr)] out string lplpszProgID);

        /// <summary>
        /// Secondary entropy mixed into every DPAPI call in EncryptString and DecryptString. Both
        /// sides must use identical bytes, so changing this string makes every stored secret
        /// undecryptable, and DecryptString then yields an empty SecureString.
        /// </summary>
        private static byte[] entropy = System.Text.Encoding.Unicode.GetBytes("additional protection"); // optional
        /// <summary>
        /// Outcome of the most recent SendEmail, copied into its bSuccess output. It is static, so
        /// every caller shares it.
        /// </summary>
        private static bool MailsentSuccess = false;
        /// <summary>
        /// Completion flag polled by the wait loop in SendEmail. It is cleared before each send and
        /// set by Client_SendCompleted.
        /// </summary>
        private static bool Mailsent = false;
        /// <summary>
        /// Event arguments from the last SendCompleted callback, which SendEmail reads once
        /// Mailsent turns true.
        /// </summary>
        private static System.ComponentModel.AsyncCompletedEventArgs SendMailResults;
        /// <summary>
        /// Cache keyed by computer + separator + server. It keeps the partner-server result of the
        /// first FinishPathTranslation run for that pair. Entries are only ever added, never
        /// updated or removed, and access is not synchronized.
        /// </summary>
        private static Dictionary<string, mimicdetails> lastmimicInformation = new Dictionary<string, mimicdetails>();

        /// <summary>
        /// One cached translation result: the partner computer and server found for a pair, and
        /// whether a partner was found at all.
        /// </summary>
        private struct mimicdetails
        {
            public string lastcomputerMIMIC;
            public string lastserverMIMIC;
            public bool bMimicDetermined;
        }

        /// <summary>
        /// Protects a secret with DPAPI and returns Base64 text. The SecureString is copied to a
        /// plain string, encoded as UTF-16 bytes, protected with the fixed entropy and then
        /// Base64-encoded. LocalMachine scope binds the result to this computer rather than to one
        /// user account, so DecryptString works on this machine under any account but not on
        /// another machine.
        /// </summary>
        public static string EncryptString(SecureString input)
        {
            byte[] encryptedData = ProtectedData.Protect(
                Encoding.Unicode.GetBytes(ToInsecureString(input)),
                entropy,
                DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Reverses EncryptString. A null input and every failure (invalid Base64, data protected
        /// on another machine or with other entropy) all yield an empty SecureString, so callers
        /// cannot tell a failed decryption from an empty secret.
        /// </summary>
        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                if (encryptedData == null)
                    return new SecureString();

                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.LocalMachine);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                return new SecureString();
            }
        }

        /// <summary>
        /// Copies a plain string character by character into a new SecureString and seals it with
        /// MakeReadOnly, so callers cannot append to the result. A null input instead gives an
        /// empty instance that is still writable.
        /// </summary>
        public static SecureString ToSecureString(string input)
        {
            if (input == null)
                return new SecureString();
            var secure = new SecureString();
            foreach (var c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Reads a SecureString back into an ordinary managed string by marshalling it to an
        /// unmanaged BSTR. The input must not be null, because SecureStringToBSTR rejects null.
        /// </summary>
        static public string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // Runs even if the copy throws, so the unmanaged plaintext is zeroed before its
                // memory is released. The returned managed string is not covered by this.
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }

        /// <summary>
        /// Maps a TargetFramework display name to the minimum Release DWORD that the Framework
        /// setup key reports for that version, using the fixed values below. Any other name,
        /// including versions not listed, returns -1, and CheckNetFrameworkVersion treats -1 as
        /// satisfied by any installed release.
        /// </summary>
        private static int ConvertFrameworkNameToValue(string framework)
        {
            //https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed
            switch (framework)
            {
                case ".NET Framework 4.5":
                    return 378389; // ".NET Framework 4.5"
                case ".NET Framework 4.5.1":
                    return 378675; //".NET Framework 4.5.1 installed with Windows 8.1 "
                case ".NET Framework 4.5.2":
                    return 379893; //".NET Framework 4.5.2"
                case ".NET Framework 4.6":
                    return 393295; //".NET Framework 4.6  installed with Windows 10"
                case ".NET Framework 4.6.1":
                    return 394254; //".NET Framework 4.6.1 installed on all other Windows OS versions"
                case ".NET Framework 4.6.2":
                    return 394802; //".NET Framework 4.6.2 installed on all other Windows OS versions"
                case ".NET Framework 4.7":
                    return 460798; //".NET Framework 4.7 installed on Windows 10"
                case ".NET Framework 4.7.1":
                    return 461308; //".NET Framework 4.7.1 installed on Windows 10"
                case ".NET Framework 4.7.2":
                    return 461808; //".NET Framework 4.7.2 installed on Windows 10"
                case ".NET Framework 4.8":
                    return 528040; //".NET Framework 4.8  on Windows 10"
                case ".NET Framework 4.8.1":
                    return 533320; //".NET Framework 4.8.1 "
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reports whether the machine has at least the .NET Framework release this assembly
        /// targets. The target comes from the assembly's TargetFrameworkAttribute, is converted to
        /// a release number, and is compared with the Release value under the v4 Full setup key.
        /// For example, a target mapped to 461808 passes on a machine reporting 528040 and fails on
        /// one reporting 460798. On any exception the message is appended to sError, keeping its
        /// earlier text, and false is returned.
        /// </summary>
        public static bool CheckNetFrameworkVersion(ref string sError)
        {
            try
            {
                //Checking that the client has the proper .NET Framework installed on their system to run the program.
                var targetFrameworkAttribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TargetFrameworkAttribute), false).SingleOrDefault();
                // If the attribute is absent, the as-cast yields null and the next line throws,
                // which the catch turns into a false result.
                var frameworkAttributeValue = targetFrameworkAttribute as TargetFrameworkAttribute;

                //Convert the xml value to the registry release number.
                int iReleaseValue = ConvertFrameworkNameToValue(frameworkAttributeValue.FrameworkDisplayName);

                const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

                // A missing setup key makes OpenSubKey return null, so GetValue throws and the
                // catch reports false. A Release value that is not a DWORD (int) also gives false.
                using (var ndpKey = Registry.LocalMachine.OpenSubKey(subkey))
                {
                    var releaseKey = ndpKey.GetValue("Release");
                    if (releaseKey is int iRelease && iRelease >= iReleaseValue)
                    {
                        return true;
                    }
                }
            }
            catch (Exception err)
            {
                sError = sError + "An error occurred when checking for.NET framework versions: " + err.Message;
            }
            return false;
        }

        /// <summary>
        /// Finds every service whose install path matches the fixed substrings in
        /// Fetch_Registered_OPCExpert_Services and ends the process hosting each one, without
        /// stopping it through the service manager. The ID lookups in KillProcess(string) and
        /// KillProcess(int) run outside any try block. An exception there ends the loop and reaches
        /// the caller; only the Kill call itself is guarded.
        /// </summary>
        public static void KillAllExpertServices()
        {
            List<string> services_detected = Fetch_Registered_OPCExpert_Services();
            foreach (var service in services_detected)
            {
                KillProcess(service);
            }
        }

        /// <summary>
        /// Returns the executable path of a service, read from its ImagePath registry value and
        /// trimmed of quotes and arguments by ServiceInstallPathTrim. A missing ImagePath value
        /// gives an empty string. A missing service key makes OpenSubKey return null, and the next
        /// call throws. That error is logged and, when check_management_object is true, the WMI
        /// Win32_Service PathName is returned instead. That value is not trimmed, so it may still
        /// carry quotes and arguments.
        /// </summary>
        public static string GetServiceInstallPath(string service, bool check_management_object = true)
        {
            string sKey = string.Format(@"SYSTEM\CurrentControlSet\services\{0}", service);
            try
            {
                RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(sKey);
                if (serviceKey.GetValue("ImagePath") == null)
                    return string.Empty;
                return ServiceInstallPathTrim(serviceKey.GetValue("ImagePath").ToString());
            }
            catch (Exception err)
            {
                LogTrace.WriteError($"An error occurred when checking registry key [LocalMachine] \"{sKey}\". Error: {err}");
                if (check_management_object)
                {
                    LogTrace.WriteImportantInfo($"Attempting to read property \"PathName\" for \"" + service + "\" from Win32_service");
                    return GetServiceIntallPathFromManagementObjectSearcher(service);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reduces a service command line to its executable path. It cuts at the first ".exe", puts
        /// the extension back, then drops a leading quote and surrounding spaces. Example: the
        /// command line "C:\Svc\run.exe" -service (with its quotes) becomes C:\Svc\run.exe. The
        /// match is case-sensitive, so ".EXE" is not a cut point. A string with no ".exe" comes
        /// back with ".exe" appended, and a null path throws inside the try and is returned as is.
        /// </summary>
        public static string ServiceInstallPathTrim(string path)
        {
            try
            {
                string[] arrTemp = path.Split(new string[] { ".exe" }, StringSplitOptions.None);
                return (arrTemp[0] + ".exe").TrimStart(System.Convert.ToChar(@"""")).Trim();
            }
            catch (Exception)
            {
                return path;
            }
        }

        /// <summary>
        /// Escapes a value for the single-quoted key of a WMI object path. Backslashes are doubled
        /// first and single quotes are backslash-escaped after; the reverse order would double the
        /// backslashes added for the quotes. Null passes through as null.
        /// </summary>
        private static string EscapeWmiValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// WMI fallback: binds to the Win32_Service instance with that name and reads PathName, the
        /// full command line as WMI reports it. Errors, including an unknown service, are logged
        /// and give an empty string, while a null property comes back as null through the as-cast.
        /// </summary>
        public static string GetServiceIntallPathFromManagementObjectSearcher(string service)
        {
            try
            {
                var myObj = new ManagementObject("Win32_service.Name='" + EscapeWmiValue(service) + "'");
                return myObj.GetPropertyValue("PathName") as string;
            }
            catch (System.Exception err)
            {
                LogTrace.WriteError($"An error occurred while reading property \"PathName\" for \"{service}\" " +
                    $"from Win32_service. Error: {err}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Walks every installed service and keeps the names whose install path contains one of
        /// four fixed substrings, using a case-sensitive test. GetServiceInstallPath is allowed to
        /// fall back to WMI, so a service whose registry key cannot be read can still match.
        /// </summary>
        private static List<string> Fetch_Registered_OPCExpert_Services()
        {
            List<string> service_names = new List<string>();
            foreach (ServiceController service in ServiceController.GetServices())
            {
                //Determine which services are ours. We look to see which services are going to an OPC Expert directory.
                string path = GetServiceInstallPath(service.ServiceName, true);
                if (path.Contains("OPC Expert") || path.Contains("Expert Resources") || path.Contains("SelvaRo OPC UA Server") || path.Contains("SelvaRo OPC DA Server"))
                {
                    service_names.Add(service.ServiceName);
                }
            }
            return service_names;
        }

        /// <summary>
        /// Asks WMI for the ProcessId of the named service. WMI returns it as a boxed uint32, so it
        /// must be unboxed as uint before the cast to int; unboxing straight to int would throw
        /// InvalidCastException. Errors are not caught here.
        /// </summary>
        public static int Get_Service_ProcessID(string service_name)
        {
            var myObj = new ManagementObject("Win32_service.Name='" + EscapeWmiValue(service_name) + "'");
            object oProcessId = myObj.GetPropertyValue("ProcessId");
            return (int)(uint)oProcessId;
        }

        /// <summary>
        /// Starts the service and blocks until it reports Running or the timeout passes (5000 ms by
        /// default). Every exception is swallowed, including the one Start throws for a service
        /// that is already running and the TimeoutException from WaitForStatus. Callers must read
        /// service.Status to learn the outcome.
        /// </summary>
        public static void StartService(ServiceController service, Int32 timeoutMilliseconds = 5000)
        {
            try
            {
                //Generic Start attempt
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running,
                    TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
            catch { }
        }

        /// <summary>
        /// Stop counterpart of StartService: it requests a stop, waits up to the timeout for
        /// Stopped, and swallows every exception. A service that refuses to stop, or does not stop
        /// in time, shows this only through its status.
        /// </summary>
        public static void StopService(ServiceController service, Int32 timeoutMilliseconds = 5000)
        {
            try
            {
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch { }
        }

        /// <summary>
        /// Stops the named service unless it already reports Stopped, then starts it, with each
        /// phase waiting up to 5000 ms. Every failure in the sequence is swallowed, including a
        /// service name that does not exist.
        /// </summary>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    StopService(service, 5000);
                }
                StartService(service, 5000);
            }
            catch { }
        }

        /// <summary>
        /// Ends the hosting process of each named service, in list order, through
        /// KillProcess(string).
        /// </summary>
        public static void KillProcess(List<string> service_names)
        {
            service_names.ForEach(service =>
            {
                KillProcess(service);
            });
        }

        /// <summary>
        /// Looks up the process by ID and kills it. The lookup sits outside the try block of
        /// KillProcess(Process), so an ID with no running process throws ArgumentException to the
        /// caller.
        /// </summary>
        public static void KillProcess(int process_id)
        {
            KillProcess(Process.GetProcessById(process_id));
        }

        /// <summary>
        /// Ends the process if one was given. Failures such as access denied or a process that has
        /// already exited are swallowed.
        /// </summary>
        public static void KillProcess(Process process)
        {
            try
            {
                if (process != null)
                {
                    process.Kill();
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves the service's process ID through WMI and ends that whole process, so any other
        /// services hosted in the same process stop as well.
        /// </summary>
        public static void KillProcess(string name)
        {
            KillProcess(Get_Service_ProcessID(name));
        }

        /// <summary>
        /// Kills the first running process whose name matches exactly, without the .exe extension,
        /// as GetProcessesByName expects. Returns true whenever a process was found, even if Kill
        /// then failed, and false when none matched. process holds the found instance either way.
        /// </summary>
        public static bool TryKillProcess(string name, out Process process)
        {
            process = null;
            try
            {
                process = Process.GetProcessesByName(name).FirstOrDefault();
                if (process != null)
                {
                    process.Kill();
                }
            }
            catch { }
            return process != null;
        }

        /// <summary>
        /// Returns the other running processes whose names contain the fixed text below. The
        /// calling process is left out by its ID, so a program can clear its other copies without
        /// ending itself. The process list is captured at the call, but the filtering runs only
        /// when the result is enumerated.
        /// </summary>
        public static IEnumerable<Process> GetExpertProcesses()
        {
            int pid = Process.GetCurrentProcess().Id;
            return GetRunningProcesses("OPC Expert").Where(i => i.Id != pid);
        }

        /// <summary>
        /// With exact set, the whole process name must match, as GetProcessesByName requires.
        /// Otherwise any process whose name contains process_name is kept, using a case-sensitive
        /// substring test; for example "Tool" matches both "ToolHost" and "MyTool".
        /// </summary>
        public static IEnumerable<Process> GetRunningProcesses(string process_name, bool exact = false)
        {
            if (exact)
            {
                return Process.GetProcessesByName(process_name);
            }
            else
            {
                return Process.GetProcesses().Where(s => s.ProcessName.Contains(process_name));
            }
        }

        /// <summary>
        /// Kills every process returned by GetExpertProcesses. The inner try lets one failed Kill
        /// pass without skipping the rest, and the outer try covers failures while enumerating.
        /// </summary>
        public static void KillExpertProcesses()
        {
            try
            {
                var proceses = GetExpertProcesses();
                foreach (var item in proceses)
                {
                    try
                    {
                        item.Kill();
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Saves or restores form values recursively. With a writer, each named TextBox, Label,
        /// CheckBox, RadioButton, NumericUpDown, ComboBox or DateTimePicker becomes an XML
        /// attribute keyed by the control's Name. With a null writer, values are read back from the
        /// reader's attributes of the same names. Numbers and dates are written and parsed with the
        /// current culture, so saving and loading must share culture settings. A missing attribute
        /// makes the bool, decimal or DateTime parse throw out of this method.
        /// </summary>
        public static void FindControlXML(Control control, XmlWriter writer, XmlReader reader)
        {
            foreach (Control child in control.Controls)
            {
                // Unnamed controls are skipped because the Name is the attribute key. The type
                // checks run in order, so each control is handled by the first branch it matches.
                if ((child is TextBox || child is Label) && child.Name != "")
                {
                    if (writer != null)
                        writer.WriteAttributeString(child.Name, child.Text);
                    else
                        child.Text = reader.GetAttribute(child.Name);
                }
                else if (child is CheckBox && child.Name != "")
                {
                    if (writer != null)
                        writer.WriteAttributeString(child.Name, (child as CheckBox).Checked.ToString());
                    else
                        (child as CheckBox).Checked = bool.Parse(reader.GetAttribute(child.Name));
                }
                else if (child is RadioButton && child.Name != "")
                {
                    if (writer != null)
                        writer.WriteAttributeString(child.Name, (child as RadioButton).Checked.ToString());
                    else
                        (child as RadioButton).Checked = bool.Parse(reader.GetAttribute(child.Name));
                }
                else if (child is NumericUpDown && child.Name != "")
                {
                    if (writer != null)
                        writer.WriteAttributeString(child.Name, (child as NumericUpDown).Value.ToString());
                    else
                        (child as NumericUpDown).Value = decimal.Parse(reader.GetAttribute(child.Name));
                }
                else if (child is ComboBox && child.Name != "")
                {
                    if (writer != null)
                        writer.WriteAttributeString(child.Name, (child as ComboBox).Text.ToString());
                    else
                        child.Text = reader.GetAttribute(child.Name);
                }
                else if (child is DateTimePicker && child.Name != "")
                {
                    if (writer != null)
                        writer.WriteAttributeString(child.Name, (child as DateTimePicker).Value.ToString());
                    else
                        (child as DateTimePicker).Value = DateTime.Parse(reader.GetAttribute(child.Name));
                }

                // Recurses into every child, matched or not, so controls inside panels and group
                // boxes are reached. The tree is visited depth first in Controls order, and
                // reading and writing follow the same order.
                FindControlXML(child, writer, reader);
            }
        }

        /// <summary>
        /// Holds an account name and its password as plain string fields.
        /// </summary>
        public struct _Account
        {
            public string Name;
            public string Password;

            public _Account(string sName, string sPass)
            {
                Name = sName;
                Password = sPass;
            }
        }

        public struct _RestartTime
        {
            public bool RestartChecked;
            public Int32 RestartTime; //minutes

            public _RestartTime(bool bRestartChecked, Int32 iRestartTime)
            {
                RestartChecked = bRestartChecked;
                RestartTime = iRestartTime;
            }
        }

        /// <summary>
        /// Reconnect quality settings that are fixed at construction; the private setters keep the
        /// properties read-only from outside. A default-constructed value has every field false or
        /// zero.
        /// </summary>
        public struct BadQualityOnReconnect
        {
            private bool m_set;
            private bool m_showBadAfter;
            private int m_retryAttempts;

            public BadQualityOnReconnect(bool set, bool showbadafter, int retryattempts)
            {
                m_set = set;
                m_showBadAfter = showbadafter;
                m_retryAttempts = retryattempts;
            }

            public bool Set { get => m_set; private set => m_set = value; }
            public bool ShowBadAfter { get => m_showBadAfter; private set => m_showBadAfter = value; }
            public int RetryAttempts { get => m_retryAttempts; private set => m_retryAttempts = value; }
        }

        /// <summary>
        /// Each member's integer value is its position in this list, counting from 0. Inserting or
        /// reordering members changes the number of every member after it, so anything that stores
        /// or indexes by these numbers will see different values.
        /// </summary>
        public enum eIconNames
        {
            EntireNetworkXp, WorkGroupXp, ComputerXp, ComputerXpWithOpc, ComputerXpWithoutOpc, ComputerFail, Opc,
            OpcAsynchronous, OpcFail, OpcBranchedClosed, OpcBranchedOpen, OpcItem, OpcItemOk, OpcItemFail, OpcServerAttention,
            OpcItemAttention, Info, OpcWait, ComputerXpWait, EntireNetworkXpWait, OpcItemGoodGood, OpcItemGoodBad,
            OpcItemBadGood, OpcItemBadBad, OpcItemWriteableCheckMark, OpcItemWriteableAdded, OpcItemAdded, OpcItemWriteable,
            QuestionMark, OpcExpertIcon, Warning, OpcItemBadQuality, OpcItemRwBadQuality, ComputerSearch1of6, ComputerSearch2of6,
            ComputerSearch3of6, ComputerSearch4of6, ComputerSearch5of6, ComputerSearch6of6, ExcelServer, ExcelWait, ExcelOK, OpcItemQuestion,
            OpcItemDatabaseOK, OpcItemDatabaseFail, Database_Connected, Database_Failed, Database_NotConnected, Database_Wait,
            Datebase_Disabled, Bridge_CalcBad_ItemBad, Bridge_CalcBad_ItemGood, Bridge_CalcGood_ItemBad, Bridge_CalcGood_ItemGood,
            CalculatedItemBad, CalculatedItemGood, RedundantServer, RedundantOK, RedundantAttention, OPCServerMimic, OPCServerMimicWarning,
            OPCServerMimicOk, OPCServerMimicWait, OPCServerMimicFail, OPCServerUA, OPCServerUAWait, OPCServerUAOk, OPCServerUASecure,
            OPCServerUAFail, OpcServerAe, OpcServerAeWait, OpcServerAeOk, OpcServerAeWarning, OpcServerAeFail, OpcServerHda, OpcServerHdaWait,
            OpcServerHdaOk, OpcServerHdaWarning, OpcServerHdaFail, OpcServerDeltav, OpcServerDeltavWait, OpcServerDeltavOk, OpcServerDeltavWarning,
            OpcServerDeltavFail, OpcServerDaFail, OpcServerRedundantFail, FolderObjectOpen, FolderObjectClosed, Method, MethodOK, MethodWait,
            MethodAttention, MethodFail, RightClickAdd, MQTT_Broker, MQTT_Broker_Connected, MQTT_Broker_Disabled, MQTT_Broker_Fail,
            MQTT_Item_Bad_Bad, MQTT_Item_Bad_Good, MQTT_Item_Good_Bad, MQTT_Item_Good_Good, ComputerPhone1of6, ComputerPhone2of6,
            ComputerPhone3of6, ComputerPhone4of6, ComputerPhone5of6, ComputerPhone6of6, ComputerOK, ComputerXpWithOpcOk, OpcServerUAMimicFail,
            OpcServerUAMimicOk, OpcServerUAMimicWait, OpcServerUAMimicWarning, OpcServerUAMimic, RestItem, RestItemBadBad,
            RestItemBadGood, RestItemGoodBad, RestServer, RestServerDisabled, RestServerFail, RestServerOk, RestServerWait,
            RestServerWarning, Modbus, ModbusFail, ModbusOk, ModbusWait, OpcServerXmlDa, OpcServerXmlDaFail, OpcServerXmlDaOk,
            OpcServerXmlWait, CalculationItemAdded, OpcServerHdaMimic, OpcServerHdaMimicFail, OpcServerHdaMimicOk, OpcServerHdaMimicWait,
            OpcServerHdaMimicWarning, OpcServerAeMimic, OpcServerAeMimicFail, OpcServerAeMimicOk, OpcServerAeMimicWait, OpcServerAeMimicWarning,
            ExpertDianosticBranchClosed, ExpertDianosticBranchOpen,
            Network, NetworkNeighborhood, NetworkSpinner, Computer, ComputerActive, ComputerInactive, ComputerDisconnected,
            ComputerSearching, ComputerSpinner
        };

        public enum ExcelStatus
        {
            Installed,
            NotInstalled,
            InstalledAndRunning
        }

        /// <summary>
        /// Per-node view state kept for serialization. The [NonSerialized] fields (both tree nodes
        /// and the list item) are skipped by the serializer, so they are null after deserializing
        /// and must be reattached. The open flags, ListViewIndex, Inlistview and Trending do
        /// persist.
        /// </summary>
        [Serializable]
        public class Nodes
        {
            [NonSerialized]
            public System.Windows.Forms.TreeNode tnLeftTree;

            [NonSerialized]
            public System.Windows.Forms.TreeNode tnRightTree;

            public bool bLeftOpen;
            public bool bRightOpen;
            /// <summary>
            /// -1 is the starting value, before any list index has been assigned.
            /// </summary>
            public Int32 ListViewIndex = -1;
            public bool Inlistview = false;
            public bool Trending = false;
            [NonSerialized]
            private ListViewItem lvItem = null;
        }

        /// <summary>
        /// Fraction precision used by GetItemTime and GetUTCTime: Milliseconds adds three digits,
        /// Microseconds six, and Nanoseconds seven, the finest a DateTime holds (100 ns). Seconds
        /// adds none.
        /// </summary>
        public enum TimeChoice
        {
            Seconds,
            Milliseconds,
            Microseconds,
            Nanoseconds
        }

        /// <summary>
        /// Sends a message synchronously on top of SmtpClient.SendAsync. From, Body and Subject are
        /// copied from MailInfo onto Message, the send starts, and the calling thread then sleeps
        /// in one-second steps until Client_SendCompleted sets Mailsent. A return can therefore lag
        /// completion by up to a second. The lock serializes sends on one client, but Mailsent,
        /// SendMailResults and MailsentSuccess are static and shared by all clients. The returned
        /// text describes the outcome, and bSuccess mirrors MailsentSuccess.
        /// </summary>
        public static string SendEmail(object ParentModal, Email MailInfo, MailMessage Message, bool DisplayStatus, out bool bSuccess)
        {
            string final = "";
            lock (MailInfo.Client)
            {
                Trace.WriteLine("Send Mail");
                Mailsent = false;
                Message.From = new MailAddress(MailInfo.From.Address);
                Message.Body = MailInfo.Body;
                Message.Subject = MailInfo.subject;

                //SendCompleted Hander
                MailInfo.Client.SendCompleted += new SendCompletedEventHandler(Client_SendCompleted);

                string UserToken = "Test";
                try
                {
                    MailInfo.Client.SendAsync(Message, UserToken);
                }
                catch (Exception anyerr)
                {
                    throw anyerr;
                }

                CommonInterfaces.Modals.CustomProgressBar pBar = null;
                // When DisplayStatus is set, ParentModal must be a Form. The marquee progress
                // window is placed at that form's centre and shown modally on its own thread, so
                // the wait loop below does not freeze it.
                if (DisplayStatus)
                {
                    pBar = new CommonInterfaces.Modals.CustomProgressBar();
                    pBar.StatusText = "Sending Mail...";
                    pBar.Text = "Sending Mail...";
                    pBar.SetStyle(ProgressBarStyle.Marquee);
                    pBar.SetLocation((ParentModal as Form).Location.X + (ParentModal as Form).Width / 2, (ParentModal as Form).Location.Y + (ParentModal as Form).Height / 2);
                    LogTrace.WriteInfo("16051201 - Sending an email");
                    Thread thread = new Thread(() =>
                    {
                        pBar.ShowDialog();
                    });
                    thread.Start();
                }

                // Blocks until the completion callback fires. There is no timeout, so a send that
                // never completes keeps this thread waiting and the client lock held.
                while (Mailsent == false)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                try
                {
                    // UserState echoes the token passed to SendAsync, so each outcome message is
                    // prefixed with it. Any exception while the text is built is ignored, and
                    // final keeps its previous value.
                    string ResultToken = (string)SendMailResults.UserState;
                    string email = "";
                    if (SendMailResults.Cancelled)
                    {
                        final = string.Format("[{0}] Send canceled.", ResultToken);
                        MailsentSuccess = false;
                        LogTrace.WriteError("16061502" + final);
                    }
                    if (SendMailResults.Error != null)
                    {
                        final = "[" + ResultToken + "] - " + SendMailResults.Error.Message;
                        MailsentSuccess = false;
                        LogTrace.WriteError("16061503" + final);
                    }
                    else
                    {
                        email = Message.To.ToString();
                        final = "OPC Expert successfully sent an email to " + email + ". You can now check your email account. If you are unable to find the email, check your \"Junk\" folder.";
                        MailsentSuccess = true;
                        LogTrace.WriteInfo("16061504" + final);
                    }
                }
                catch
                {
                    //ignore
                }

                // The progress window is closed, and the outcome shown in a message box, only when
                // that window was opened above.
                if (DisplayStatus)
                {
                    pBar.Close();

                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(final, "Send test email",
                            MessageBoxButtons.OK, MessageBoxIcon.Information, null, null, 340);
                }

                bSuccess = MailsentSuccess;
            }

            return final;
        }

        /// <summary>
        /// SmtpClient completion callback. It stores the event arguments before raising the flag,
        /// so the result is in place by the time the wait loop in SendEmail sees Mailsent true.
        /// </summary>
        private static void Client_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            SendMailResults = e;
            Mailsent = true;
        }

        /// <summary>
        /// Formats a timestamp as ISO-style text at the chosen precision. DateTime.MinValue (year
        /// 1) is moved forward 1899 years, to year 1900, so an unset time prints as that year. With
        /// _ItemLocalChoice, UTC values are converted to local time, and Local or Unspecified
        /// values print as they are. Otherwise the value goes to GetUTCTime. The en-US culture is
        /// fixed, so separators never vary with machine settings.
        /// </summary>
        public static string GetItemTime(DateTime time, bool _ItemLocalChoice, TimeChoice _ItemTimeChoice)
        {
            if (time == DateTime.MinValue)
            {
                time = time.AddYears(1899);
            }

            if (_ItemLocalChoice)
            {
                DateTime lopcitemtime = time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;

                switch (_ItemTimeChoice)
                {
                    case TimeChoice.Milliseconds:
                        return lopcitemtime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.CreateSpecificCulture("en-US"));

                    case TimeChoice.Microseconds:
                        return lopcitemtime.ToString("yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.CreateSpecificCulture("en-US"));

                    case TimeChoice.Nanoseconds:
                        return lopcitemtime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.CreateSpecificCulture("en-US"));

                    default:
                        return lopcitemtime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.CreateSpecificCulture("en-US"));
                }
            }
            else
                return GetUTCTime(time, _ItemTimeChoice);
        }

        public static string GetUTCTime(DateTime time, TimeChoice _ItemTimeChoice)
        {
            // TimeZone.CurrentTimeZone converts Local and Unspecified values from the machine's
            // time zone and returns Utc values unchanged. The same fraction patterns as
            // GetItemTime follow.
            DateTime date = TimeZone.CurrentTimeZone.ToUniversalTime(time);
            switch (_ItemTimeChoice)
            {
                case TimeChoice.Milliseconds:
                    return date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.CreateSpecificCulture("en-US"));

                case TimeChoice.Microseconds:
                    return date.ToString("yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.CreateSpecificCulture("en-US"));

                case TimeChoice.Nanoseconds:
                    return date.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.CreateSpecificCulture("en-US"));

                default:
                    return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.CreateSpecificCulture("en-US"));
            }
        }

        /// <summary>
        /// Turns text into a value of the type named by sDataType, falling back to the original
        /// value in several cases. The checks run in order: an empty StrValue returns
        /// oOriginalValue untouched; an array original is converted element by element by
        /// GetNewArray; an array type name is parsed as a comma list by GetNewArrayFromString;
        /// otherwise the lower-cased name picks a case below. Any exception, such as text that does
        /// not parse, makes the whole call return null.
        /// </summary>
        public static object ConvertValueToType(string sDataType, string StrValue, object oOriginalValue)
        {
            try
            {
                // Type.GetType resolves full names such as System.Int32[], and the second lookup
                // adds the System prefix so short names like Int32[] resolve as well. Example:
                // sDataType "Int32[]" with StrValue "1,2,3" and no original. Only the second
                // lookup succeeds, and GetNewArrayFromString builds an int[3] whose pieces each
                // become an Int32, giving {1, 2, 3}.
                Type dataotherType = Type.GetType(sDataType);
                Type other2Type = Type.GetType("System." + sDataType);

                if (StrValue == "")
                {
                    return oOriginalValue;
                }

                else if (oOriginalValue != null && oOriginalValue.GetType()?.IsArray == true)
                {
                    // For an array original, the target array type is the named type when it
                    // resolves and otherwise the original's own type. Either way the result keeps
                    // the original's length.
                    if (dataotherType == null && other2Type == null)
                    {
                        return GetNewArray(oOriginalValue.GetType(), oOriginalValue);
                    }

                    else if (dataotherType == null)
                    {
                        return GetNewArray(other2Type, oOriginalValue);
                    }

                    else
                    {
                        return GetNewArray(dataotherType, oOriginalValue);
                    }
                }

                else if (dataotherType != null && dataotherType.IsArray)
                {
                    // With no original, the list is parsed from StrValue. With an original that is
                    // not an array, its ToString text is parsed instead of StrValue.
                    if (oOriginalValue == null && !string.IsNullOrEmpty(StrValue))
                    {
                        return GetNewArrayFromString(dataotherType, StrValue?.ToString());
                    }

                    return GetNewArrayFromString(dataotherType, oOriginalValue.ToString());
                }

                else if (other2Type != null && other2Type.IsArray)
                {
                    if (oOriginalValue == null && !string.IsNullOrEmpty(StrValue))
                    {
                        return GetNewArrayFromString(other2Type, StrValue);
                    }

                    return GetNewArrayFromString(other2Type, oOriginalValue.ToString());

                }

                // Scalar cases. Names match without regard to case, so "INT32" and "int32" land in
                // the same branch. Most cases parse with the current culture through Convert,
                // while "float" uses the invariant culture.
                switch (sDataType.ToLower())
                {
                    case "eventnotification":
                        {
                            if (oOriginalValue != null)
                                return oOriginalValue;
                            else return StrValue;
                        }
                    case "conditionstate":
                        if (oOriginalValue != null)
                            return oOriginalValue;
                        else return StrValue;
                    // A double original or an integer string is read as a tick offset from the
                    // current time, not as an absolute value: "10000000" (10^7 ticks) gives now
                    // plus one second. Any other text is parsed as a date with the current
                    // culture.
                    case "datetime":
                        {
                            if (oOriginalValue is double)
                            {
                                return new DateTime(DateTime.Now.Ticks + (Int64)(double)oOriginalValue);
                            }
                            else if (Int64.TryParse(StrValue, out Int64 value))
                            {
                                return new DateTime(DateTime.Now.Ticks + value);
                            }
                            else
                            {
                                return DateTime.Parse(StrValue);
                            }
                        }
                    case "byte":
                        {
                            return Convert.ToByte(StrValue);
                        }
                    case "sbyte":
                        {
                            return Convert.ToSByte(StrValue);
                        }
                    // Int16, Int32, UInt32 and Single accept "true" or "false" in any case and
                    // store them as 1 and 0. The other integer cases reject such text, and the
                    // catch then returns null.
                    case "int16":
                        {
                            if ((StrValue.ToLower() == "true") ||
                                (StrValue.ToLower() == "false"))
                                return Convert.ToInt16(Convert.ToBoolean(StrValue));
                            else
                            {
                                return Convert.ToInt16(StrValue);
                            }
                        }
                    case "uint16":
                        {
                            return Convert.ToUInt16(StrValue);
                        }
                    case "int32":
                        {
                            if ((StrValue.ToLower() == "true") ||
                                (StrValue.ToLower() == "false"))
                                return Convert.ToInt32(Convert.ToBoolean(StrValue));
                            else
                            {
                                return Convert.ToInt32(StrValue);
                            }
                        }
                    case "uint32":
                        {
                            if ((StrValue.ToLower() == "true") ||
                                (StrValue.ToLower() == "false"))
                                return Convert.ToUInt32(Convert.ToBoolean(StrValue));
                            else
                            {
                                return Convert.ToUInt32(StrValue);
                            }
                        }
                    case "int64":
                        {
                            return Convert.ToInt64(StrValue);
                        }
                    case "uint64":
                        {
                            return Convert.ToUInt64(StrValue);
                        }
                    case "single":
                        {
                            if ((StrValue.ToLower() == "true") ||
                                (StrValue.ToLower() == "false"))
                                return Convert.ToSingle(Convert.ToBoolean(StrValue));
                            return Convert.ToSingle(Convert.ToDouble(StrValue));
                        }
                    case "float":
                        {
                            return float.Parse(StrValue, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        }
                    case "double":
                        {
                            return Convert.ToDouble(StrValue);
                        }
                    case "decimal":
                        {
                            return Convert.ToDecimal(StrValue);
                        }
                    // Char takes a numeric code, not a character: "65" parses to 65.0 and casts to
                    // 'A'. A fractional code such as "65.9" is truncated to the same 'A'.
                    case "char":
                        {
                            double d = double.Parse(StrValue);
                            return (char)d;
                        }
                    // Boolean first accepts "true" or "false" in any case. It then accepts any
                    // integer, where non-zero means true ("2" gives true, "0" gives false). Last
                    // comes Convert.ToBoolean, which throws on other text, so the call returns
                    // null.
                    case "boolean":
                        {
                            if (StrValue.ToLower() == "false")
                                return false;
                            else if (StrValue.ToLower() == "true")
                                return true;
                            else
                            {
                                if (int.TryParse(StrValue, out int conv))
                                    return Convert.ToBoolean(conv);

                                return Convert.ToBoolean(StrValue);
                            }
                        }
                    case "object":
                        {
                            return (object)Convert.ChangeType(StrValue, typeof(object));
                        }
                    case "string":
                        {
                            return StrValue.ToString();
                        }
                    // These type names pass the original object through unchanged, even when it is
                    // null.
                    case "itemvaluecollection":
                    case "itemvalue":
                    case "itemupdate":
                        {
                            return oOriginalValue;
                        }
                    case "unknowntype":
                        {
                            if (oOriginalValue != null)
                                return oOriginalValue;
                            else return StrValue;
                        }
                    // Unlisted type names are logged and fall back to the original object, or to
                    // the raw text when there is none, so the caller gets a value rather than
                    // null.
                    default:
                        {
                            LogTrace.WriteError("23031530 - Data convert defaulted to string because it was not found. sDataType - " + sDataType + ". StrValue - " + StrValue + ". oOriginalValue " + (oOriginalValue == null ? "null" : oOriginalValue.ToString()));
                            if (oOriginalValue != null)
                                return oOriginalValue;
                            return StrValue;
                        }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a value to a runtime type by name. A null value, or one already of that exact
        /// type, is returned unchanged. Anything else goes through the string overload with the
        /// type's short Name and the value's ToString text, keeping the value itself as the
        /// original. For arrays the Name carries brackets, such as Int32[], so the array branches
        /// there take over.
        /// </summary>
        public static object ConvertValueToType(Type datatype, object sourcevalue)
        {
            if (sourcevalue != null)
            {
                if (sourcevalue.GetType() != datatype)
                    return ConvertValueToType(datatype.Name, sourcevalue.ToString(), sourcevalue);
                return sourcevalue;
            }
            else
                return sourcevalue;
        }

        /// <summary>
        /// Opens a subkey of the given hive in the chosen registry view (32- or 64-bit). When
        /// IsLocal is false it opens the key on m_hostname through the remote registry service
        /// instead of this machine. bwriteable selects write access, and a missing subkey gives
        /// null.
        /// </summary>
        public static RegistryKey OpenRegistryKey(bool IsLocal, RegistryView RV, RegistryHive RH, string m_hostname, string subkey, bool bwriteable)
        {
            RegistryKey regkey;
            if (IsLocal)
            {
                regkey = RegistryKey.OpenBaseKey(RH, RV).OpenSubKey(subkey, bwriteable);
            }
            else
                regkey = RegistryKey.OpenRemoteBaseKey(RH, m_hostname, RV).OpenSubKey(subkey, bwriteable);

            return regkey;
        }

        /// <summary>
        /// Builds a new array of the requested element type, with the same length as sourcevalue,
        /// and fills it by converting each source element with ConvertValueToType(Type, object).
        /// Elements already of the target type are copied as they are. Element names are matched in
        /// lower case, and Single maps to float[]. EventNotification is accepted here but not in
        /// GetNewArrayFromString.
        /// </summary>
        private static object GetNewArray(Type datatype, object sourcevalue)
        {
            Type elements = datatype.GetElementType();
            int length = ((Array)sourcevalue).Length;
            Array values = null;

            switch (elements.Name.ToLower())
            {
                case "datetime":
                    {
                        values = new DateTime[length];
                        break;
                    }
                case "byte":
                    {
                        values = new byte[length];
                        break;
                    }
                case "sbyte":
                    {
                        values = new sbyte[length];
                        break;
                    }
                case "int32":
                    {
                        values = new Int32[length];
                        break;
                    }
                case "uint32":
                    {
                        values = new UInt32[length];
                        break;
                    }
                case "int16":
                    {
                        values = new Int16[length];
                        break;
                    }
                case "uint16":
                    {
                        values = new UInt16[length];
                        break;
                    }
                case "int64":
                    {
                        values = new Int64[length];
                        break;
                    }
                case "uint64":
                    {
                        values = new UInt64[length];
                        break;
                    }
                case "single":
                    {
                        values = new float[length];
                        break;
                    }
                case "double":
                    {
                        values = new double[length];
                        break;
                    }
                case "char":
                    {
                        values = new char[length];
                        break;
                    }
                case "boolean":
                    {
                        values = new bool[length];
                        break;
                    }
                case "object":
                    {
                        values = new object[length];
                        break;
                    }
                case "string":
                    {
                        values = new string[length];
                        break;
                    }
                case "decimal":
                    {
                        values = new decimal[length];
                        break;
                    }
                case "eventnotification":
                    {
                        values = new EventNotification[length];
                        break;
                    }
                default:
                    {
                        LogTrace.WriteError(string.Format("Array type {0} is not handled.  No conversion will take place.  Contact LORSATO regarding this error.", datatype.Name));
                        break;
                    }
            }

            // Elements are read and written through IList indexing so one loop serves every array
            // type. A converted element must fit the target element type, or the assignment
            // throws, and the caller's catch turns that into null.
            IList otherlist = sourcevalue as Array;
            Type instance2 = datatype.GetElementType();
            for (int i = 0; i < otherlist.Count; i++)
            {
                object oconvert = ConvertValueToType(instance2, otherlist[i]);
                ((IList)values)[i] = oconvert;
            }

            return values;
        }

        /// <summary>
        /// Builds a typed array from comma-separated text. The string is split on every comma, with
        /// no quote handling, and the array gets one slot per piece. Each piece is then converted
        /// by ConvertValueToType(Type, object). Example: Boolean[] with "true,0,1" gives {true,
        /// false, true}.
        /// </summary>
        private static object GetNewArrayFromString(Type datatype, string sourcevalue)
        {
            Type elements = datatype.GetElementType();
            string[] splited = sourcevalue.Split(',');
            int length = splited.Length;
            Array values = null;

            switch (elements.Name.ToLower())
            {
                case "datetime":
                    {
                        values = new DateTime[length];
                        break;
                    }
                case "byte":
                    {
                        values = new byte[length];
                        break;
                    }
                case "sbyte":
                    {
                        values = new sbyte[length];
                        break;
                    }
                case "int32":
                    {
                        values = new Int32[length];
                        break;
                    }
                case "uint32":
                    {
                        values = new UInt32[length];
                        break;
                    }
                case "int16":
                    {
                        values = new Int16[length];
                        break;
                    }
                case "uint16":
                    {
                        values = new UInt16[length];
                        break;
                    }
                case "int64":
                    {
                        values = new Int64[length];
                        break;
                    }
                case "uint64":
                    {
                        values = new UInt64[length];
                        break;
                    }
                case "single":
                    {
                        values = new float[length];
                        break;
                    }
                case "double":
                    {
                        values = new double[length];
                        break;
                    }
                case "char":
                    {
                        values = new char[length];
                        break;
                    }
                case "boolean":
                    {
                        values = new bool[length];
                        break;
                    }
                case "object":
                    {
                        values = new object[length];
                        break;
                    }
                case "string":
                    {
                        values = new string[length];
                        break;
                    }
                case "decimal":
                    {
                        values = new decimal[length];
                        break;
                    }
                default:
                    {
                        LogTrace.WriteError(string.Format("Array type {0} is not handled.  No conversion will take place.  Contact LORSATO regarding this error.", datatype.Name));
                        break;
                    }
            }

            // Pieces keep any surrounding spaces. The numeric parsers accept them, but string
            // elements keep them.
            for (int i = 0; i < splited.Length; i++)
            {
                object oconvert = ConvertValueToType(elements, splited[i]);
                ((IList)values)[i] = oconvert;
            }

            return (object)values;
        }

        /// <summary>
        /// Splits a line whose second field may itself contain commas. A character state machine
        /// first breaks the line into fields. A field that opens with a quote runs to the next
        /// quote, the quotes are dropped, and the comma after the closing quote is skipped; any
        /// other field ends at a comma. Example: "a,b",c,d gives a,b then c then d. The first field
        /// is kept as is, ReadQuotedValue then rebuilds the second from the rest, expecting
        /// iExpectedAmount - 1 pieces, and whatever remains is appended.
        /// </summary>
        public static List<string> SplitLineInformation(string line, int iExpectedAmount)
        {
            //Have the items, their alias and their values. Take Qualtity off potential values
            List<string> information = new List<string>();
            // quotedline means the current field opened with a quote; normalState means the next
            // character starts a new field. bQuoteCase and bCommaCase mark a character that must
            // not be appended to buildinfo.
            bool quotedline = false;
            bool normalState = true;
            List<string> infoline = new List<string>();
            string buildinfo = "";
            bool bQuoteCase = false;
            bool bCommaCase = false;
            foreach (var thischar in line.ToCharArray())
            {
                if (normalState)
                {
                    // At a field start, a comma right after a closed quoted field is ignored. Any
                    // other character resets buildinfo and decides whether the new field is
                    // quoted. A comma here means an empty field, which is recorded at once.
                    if (!quotedline || thischar.ToString() != ",")
                    {
                        buildinfo = "";
                        if (thischar.ToString() == "\"")
                        {
                            quotedline = true;
                            bQuoteCase = true;
                            bCommaCase = false;
                        }
                        else
                            quotedline = false;

                        normalState = false;
                        bCommaCase = false;

                        if (thischar.ToString() == ",")
                        {
                            infoline.Add(buildinfo);
                            bCommaCase = true;
                        }
                        else
                            bCommaCase = false;
                    }
                }
                else
                {
                    if (quotedline)
                    {
                        if (thischar.ToString() == "\"")
                        {
                            normalState = true;
                            infoline.Add(buildinfo);
                        }
                    }
                    else if (thischar.ToString() == ",")
                    {
                        normalState = true;
                        infoline.Add(buildinfo);
                    }
                }

                // Characters are appended after the state update. The closing quote and the ending
                // comma are therefore appended briefly, but they are discarded when the next field
                // starts and resets buildinfo.
                if (!bQuoteCase && !bCommaCase)
                    buildinfo += thischar.ToString();
                else
                {
                    bQuoteCase = false;
                    bCommaCase = false;
                }
            }

            // The last field has no terminating comma, so it is added here. When the line ends
            // with a closed quoted field, the leftover text added here is that closing quote.
            infoline.Add(buildinfo);

            List<string> infothingy = infoline;

            // The first field is taken off before ReadQuotedValue runs, so its expected count
            // leaves this field out. An empty line yields a single empty field at this point, and
            // ReadQuotedValue then adds an empty string.
            information.Add(infothingy[0]);
            infothingy.RemoveAt(0);

            information.Add(ReadQuotedValue(infothingy, iExpectedAmount - 1));
            information.AddRange(infothingy);

            return information;
        }

        /// <summary>
        /// Variant for lines whose first field is a name that may be quoted. The plain comma split
        /// is returned unchanged unless the first field, ignoring spaces, starts with a quote; in
        /// that case ReadQuotedValue joins the leading pieces back into the name. Example:
        /// "A,B",1,2,3 with iExpectedAmount 3 splits into five pieces. The first two are rejoined
        /// and unquoted to A,B, and the result is A,B then 1, 2, 3.
        /// </summary>
        public static List<string> SplitLineInformationWithoutAlias(string line, int iExpectedAmount)
        {
            //Have the items, their alias and their values. Take Qualtity off potential values
            List<string> information = new List<string>();
            List<string> determine = line.Split(',').ToList();

            //Item has a , in the name and inside quotes: "6600 Turbidimeter_1_1,1 NTU"
            if (!determine[0].Trim().StartsWith("\""))
                return determine;

            List<string> infothingy = line.Split(',').ToList();

            information.Add(ReadQuotedValue(infothingy, iExpectedAmount));
            information.AddRange(infothingy);

            return information;
        }

        /// <summary>
        /// Rebuilds one value from the front of a split list and removes the pieces it uses. When
        /// the list length equals iExpectedAmount, the first piece alone is the value. Otherwise
        /// leading pieces are joined back with commas until exactly three remain, whatever
        /// iExpectedAmount is; a list of three or fewer contributes nothing and gives an empty
        /// string. Finally one leading and one trailing quote are stripped, if present.
        /// </summary>
        private static string ReadQuotedValue(List<string> quotedvalue, int iExpectedAmount)
        {
            string builder = "";
            bool bmorethanone = false;

            if (quotedvalue.Count != iExpectedAmount)
            {

                foreach (var convert in quotedvalue.ToList())
                {
                    if (quotedvalue.Count == 3)
                        break;
                    builder += quotedvalue[0] + ",";
                    bmorethanone = true;
                    quotedvalue.RemoveAt(0);
                }

                if (bmorethanone)
                    builder = builder.Remove(builder.Length - 1, 1);
            }
            else
            {
                builder = quotedvalue[0];
                quotedvalue.RemoveAt(0);
            }

            // Guards the index checks below, since an empty result has no first or last character
            // to test.
            if (builder == "")
                return "";

            if (builder[0] == '"')
                builder = builder.Remove(0, 1);

            if (builder[builder.Length - 1] == '"')
                builder = builder.Remove(builder.Length - 1, 1);

            return builder;
        }

        /// <summary>
        /// Splits a line on sepreator but keeps quoted text as one token: the quotes stay in the
        /// token, along with any separators inside them. Example with ',': a,"b,c",d yields a, then
        /// "b,c", then d. A newline ends parsing.
        /// </summary>
        public static List<string> BreakdownLine(string lineToParse, char sepreator)
        {
            List<string> ltokens = new List<string>();

            bool bsubset = false;
            bool bquote = false;
            bool bdoublequote = false;
            string builder = "";
            foreach (var each in lineToParse)
            {
                // After a doubled quote is seen, one following quote is skipped and the flags are
                // cleared; any other character is handled normally.
                if (bdoublequote && bquote && each == '"')
                {
                    bdoublequote = false;
                    bquote = false;
                    continue;
                }
                if (each == '"')
                {
                    bsubset = !bsubset;
                    builder += each.ToString();
                    if (bquote && lineToParse.IndexOf(each) + 1 != lineToParse.Length)
                        if (lineToParse[lineToParse.IndexOf(each) + 1] == '"')
                            bdoublequote = true;
                    bquote = true;
                    continue;
                }
                bquote = false;
                bdoublequote = false;
                // Outside quotes the separator closes the token; inside quotes it is kept as text.
                // The separator is tested before the newline, so a newline passed as sepreator
                // splits the line instead of ending the parse.
                if (each == sepreator)
                {
                    if (bsubset)
                        builder += each.ToString();
                    else
                    {
                        ltokens.Add(builder);
                        builder = "";
                        continue;
                    }
                }
                else
                {
                    if (each == '\n')
                    {
                        // On a newline the text so far is added and the loop stops. The add after
                        // the loop then appends an empty token, so "a" followed by a newline
                        // yields a and an empty string.
                        ltokens.Add(builder);
                        builder = "";
                        break;
                    }
                    builder += each.ToString();
                }
            }

            // The final token is always added, so a line ending with a separator gives a trailing
            // empty token, and an empty line gives one empty token.
            ltokens.Add(builder);

            return ltokens;
        }

        /// <summary>
        /// Turns a computer, server and item path into the form used to address the item, and
        /// reports the computer and server URL to connect to. The first call for a computer/server
        /// pair runs FinishPathTranslation with no cached data and stores its partner result. Later
        /// calls for that pair pass the stored result back in, for the life of the process.
        /// </summary>
        public static string TranslatePathToExpert(string computer, string server, string item_path, string separator,
            out string computer_found, out string server_found, out bool item_path_contains_node_id)
        {
            string transform = "";
            string lastmimiccomputer = "";
            string lastmimicserver = "";

            bool bLastMimic = false;

            //We want to remmeber last time
            string pastname = computer + separator + server;
            // The cache key is computer + separator + server exactly as given, before
            // FinishPathTranslation substitutes "->" for an empty separator.
            if (lastmimicInformation.ContainsKey(pastname))
            {
                mimicdetails last = lastmimicInformation[pastname];
                transform = FinishPathTranslation(computer, server, item_path, separator,
                out computer_found, out server_found, out item_path_contains_node_id, out lastmimiccomputer, out lastmimicserver, out bLastMimic
                , last.lastcomputerMIMIC, last.lastserverMIMIC, last.bMimicDetermined);
            }
            else
            {
                transform = FinishPathTranslation(computer, server, item_path, separator,
                out computer_found, out server_found, out item_path_contains_node_id, out lastmimiccomputer, out lastmimicserver, out bLastMimic
                , null, null, false);

                // Stored whether or not a partner was found. Only an entry with bMimicDetermined
                // true and a non-empty partner server lets later calls skip the installation
                // lookup.
                mimicdetails pastmimic;
                pastmimic.bMimicDetermined = bLastMimic;
                pastmimic.lastcomputerMIMIC = lastmimiccomputer;
                pastmimic.lastserverMIMIC = lastmimicserver;

                lastmimicInformation.Add(computer + separator + server, pastmimic);
            }

            return transform;
        }

        /// <summary>
        /// Reverses TranslatePathToExpert for paths split by separator. Three or more parts are
        /// read as computer, server and item, and any parts after the third are dropped; two parts
        /// are server and item on this machine. Example: PLANT2-&gt;Vendor.Server-&gt;Tag1 gives
        /// computer PLANT2, server Vendor.Server and item Tag1. A path with no separator has one
        /// part, so reading the item throws out of this method. GUID_found is the server's class
        /// ID, or the server text when the lookup fails.
        /// </summary>
        public static string TranslatePathFromExpert(string item_path, out string computer_found,
            out string server_found, out string GUID_found, string separator = "->")
        {
            string transform = "";
            var arrTemp = item_path.Split(new string[] { separator }, StringSplitOptions.None).ToList();

            if (arrTemp.Count() >= 3)
            {
                computer_found = arrTemp[0];
                server_found = arrTemp[1];
                transform = arrTemp[2];
            }
            else
            {
                computer_found = Environment.MachineName;
                server_found = arrTemp[0];
                transform = arrTemp[1];
            }
            try
            {
                GUID_found = GUIDFromProgID(computer_found, server_found).ToString();
            }
            catch (System.Exception)
            {
                GUID_found = server_found;
            }
            return transform;
        }

        /// <summary>
        /// Finds a server's COM class ID from its ProgID. For this machine it uses the local
        /// registry through Type.GetTypeFromProgID. For another machine it searches the OPC DA 2.0
        /// servers listed there for an exact, case-sensitive ProgID match. An unknown ProgID leaves
        /// a null type or no match, and the resulting exception reaches the caller; both callers in
        /// this class catch it.
        /// </summary>
        public static Guid GUIDFromProgID(string sComputer, string sProgID)
        {
            if (Utilities.IsLocalNameOrIp(sComputer))
                return Type.GetTypeFromProgID(sProgID).GUID;

            Opc.IDiscovery discovery = new OpcCom.ServerEnumerator();
            Opc.Server[] servers = discovery.GetAvailableServers(Opc.Specification.COM_DA_20, sComputer, null);
            return servers.FirstOrDefault(x => x.sProgId == sProgID).gClsid;
        }

        private static string FinishPathTranslation(string computer, string server, string item_path, string separator,
            out string computer_found, out string server_found, out bool item_path_contains_node_id,
            out string lastmimiccomputerOUT, out string lastmimicserverOUT, out bool bLastMimicOUT,
            string lastmimiccomputer, string lastmimicserver, bool bLastMimic)
        {
            item_path_contains_node_id = false;
            computer_found = computer;
            bLastMimicOUT = false;
            lastmimiccomputerOUT = "";
            lastmimicserverOUT = "";

            server_found = "";

            if (string.IsNullOrEmpty(separator))
            {
                separator = "->";
            }

            string transform;

            //Will need to use this later for hostname going to the proper ip address
            bool islocal = Utilities.IsLocalNameOrIp(computer);
            bool bNeedsDefault = true;
            // A well-formed absolute URL counts as a server address only when IsExpertURL accepts
            // it. Any other string, including other URLs, goes through the branches below.
            if (Uri.IsWellFormedUriString(server, UriKind.Absolute) && IsExpertURL(server))
            {
                if (islocal)
                {
                    computer_found = Environment.MachineName;
                }

                transform = item_path;
                server_found = server;

                // Marks item paths written as node IDs in namespace 2 with a string identifier.
                // The length test guarantees the seven characters that Substring reads. Example:
                // ns=2;s=Tank.Level gives true, while Tank.Level gives false.
                item_path_contains_node_id = item_path.Length > 6 && item_path.Substring(0, 7) == "ns=2;s=";
            }
            else
            {
                if (islocal)
                {
                    transform = server + separator + item_path;
                    // A cached partner from an earlier call replaces the lookup. The partner
                    // server becomes the first path segment, and the partner computer becomes the
                    // connection host.
                    if (bLastMimic && lastmimicserver != null && lastmimicserver != "")
                    {
                        //attempting to prevent redundant calls (internal and external) to a redundant server case
                        transform = lastmimicserver + separator + item_path;
                        //Path has mimic determined additionally
                        bLastMimicOUT = true;
                        lastmimiccomputerOUT = lastmimiccomputer;
                        lastmimicserverOUT = lastmimicserver;
                        computer_found = lastmimiccomputer;
                        server_found = string.Format("opc.tcp://{0}:{1}{2}", computer_found, 57888, "/OpcExpert");
                    }
                    else
                    {
                        try
                        {
                            // Only ProgID-style names are looked up. A URL that IsExpertURL
                            // rejected keeps the default server->item form.
                            if (!Uri.IsWellFormedUriString(server, UriKind.Absolute))
                            {
                                Guid gServerClassID = GUIDFromProgID(computer, server);
                                Dictionary<Utilities.ServerInstallationKeys, string> sargs =
                                    Utilities.GetServerInstallArguments(gServerClassID);
                                // Servers without a ConnectionType installation argument keep the
                                // default server->item path and the default connection target.
                                if (sargs.ContainsKey(Utilities.ServerInstallationKeys.ConnectionType))
                                {
                                    string uahostname = new Uri(sargs[Utilities.ServerInstallationKeys.UAServerUrl]).Host;
                                    string datasource = sargs[Utilities.ServerInstallationKeys.DataSource];
                                    if (datasource != null && datasource != "")
                                    {
                                        // The partner name is DataSource without its first seven
                                        // characters. A shorter DataSource makes Substring throw;
                                        // the empty catch absorbs that and leaves the default
                                        // path.
                                        string mimicname = datasource.ToString().Substring(7, datasource.Length - 7);
                                        //This is localhost but using a redundant partner server
                                        bLastMimicOUT = true;
                                        lastmimiccomputerOUT = uahostname;
                                        lastmimicserverOUT = mimicname;

                                        transform = mimicname + separator + item_path;
                                        computer_found = uahostname;
                                        server_found = string.Format("opc.tcp://{0}:{1}{2}", computer_found, 57888, "/OpcExpert");
                                    }
                                    else
                                    {
                                        string hostname = new Uri(sargs[Utilities.ServerInstallationKeys.UAServerUrl]).Host;

                                        //Use URL as server now
                                        string url = sargs[Utilities.ServerInstallationKeys.UAServerUrl];

                                        //Just need IsExpertURL
                                        if (IsExpertURL(url))
                                        {
                                            transform = item_path;
                                            server_found = url;
                                            computer_found = hostname;
                                            bNeedsDefault = false;

                                            item_path_contains_node_id = item_path.Length > 6 && item_path.Substring(0, 7) == "ns=2;s=";
                                        }
                                        else
                                        {
                                            // A URL that IsExpertURL rejects is kept as a path
                                            // segment. When its host is another machine, the
                                            // upper-cased host goes in front, as in
                                            // HOST2->url->item.
                                            if (Utilities.IsLocalNameOrIp(hostname))
                                                transform = url + separator + item_path;
                                            else
                                                transform = hostname.ToUpper() + separator + url + separator + item_path;

                                            item_path_contains_node_id = false;
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
                else
                {
                    // Remote computers keep the ProgID, with the upper-cased computer name as the
                    // first segment. Example: computer plant2, server Vendor.Server.1, item Tag1
                    // and separator -> give PLANT2->Vendor.Server.1->Tag1. The connection then
                    // falls back to this machine's default URL below.
                    transform = computer.ToUpper() + separator + server + separator + item_path;
                }

                // Default connection target whenever no partner was found and no direct URL was
                // adopted: this machine on port 57888 with the /OpcExpert path.
                if (!bLastMimicOUT && bNeedsDefault)
                {
                    computer_found = Environment.MachineName;
                    server_found = string.Format("opc.tcp://{0}:{1}{2}", computer_found, 57888, "/OpcExpert");
                }
            }

            return transform;
        }

        public static bool IsExpertURL(string url)
        {
            // Each suffix below is lower-cased too, so every comparison ignores case.
            url = url.ToLower();
            if (!url.Contains("opc.tcp"))
                return false;

            if (url.Contains("/opcexpert"))
                return true;

            if (url.EndsWith("Simulation".ToLower()))
                return true;

            if (url.EndsWith("RestApiServer".ToLower()))
                return true;

            if (url.EndsWith("MQTTBroker".ToLower()))
                return true;

            if (url.EndsWith("SelvaRo".ToLower()))
                return true;

            if (url.EndsWith("PerformanceMonitor".ToLower()))
                return true;

            if (url.EndsWith("/OpcExpert".ToLower()))
                return true;

            if (url.EndsWith("ModbusSlaveServer".ToLower()))
                return true;

            if (url.EndsWith("ModbusMasterServer".ToLower()))
                return true;

            if (url.EndsWith("MqttPublisher".ToLower()))
                return true;

            if (url.EndsWith("redundancy"))
                return true;

            return false;
        }

        /// <summary>
        /// Maps a WCF binding instance to the matching EndPointBindings value by its runtime type.
        /// Auto is never returned, because every branch either reassigns the value or throws for an
        /// unsupported binding such as a custom binding.
        /// </summary>
        public static EndPointBindings ReturnEndPointBinding(System.ServiceModel.Channels.Binding binding)
        {
            EndPointBindings EPB = EndPointBindings.Auto;
            if (binding is BasicHttpBinding)
                EPB = EndPointBindings.BasicHttp;
            else if (binding is NetNamedPipeBinding)
                EPB = EndPointBindings.Netpipe;
            else if (binding is NetTcpBinding)
                EPB = EndPointBindings.Tcp;
            else if (binding is WSHttpBinding)
                EPB = EndPointBindings.WSHttp;
            else
                throw new Exception(binding.GetType().Name + " is not supported");

            return EPB;
        }

        public enum EndPointBindings
        {
            Auto,
            Netpipe,
            Tcp,
            BasicHttp,
            WSHttp,
            Undefined
        }

        public enum Endpoint
        {
            READ,
            WRITE,
            CALLBACK,
            POLL
        }

        public enum DefaultEndPoint
        {
            None,
            AnyAvailable,
            Designated,
            DesignatedSecureConnection
        }

        public enum EndpointScheme
        {
            Net_Pipe,
            Net_tcp,
            Http,
            Https
        }

        public enum EndpointSecurity
        {
            None,
            Transport,
            TransportWithMessageCredential
        }

        public enum EndpointClientCredentialType
        {
            None,
            Windows,
            X509Certificate
        }

        /// <summary>
        /// Describes one endpoint by scheme, port, security mode and client credential type.
        /// </summary>
        public struct Binding
        {
            public EndpointScheme Scheme;
            public int Port;
            public EndpointSecurity Security;
            public EndpointClientCredentialType Credentialtype;
            private string name;

            /// <summary>
            /// Without an explicit name, the name joins the three enum names: Net_tcp, Transport
            /// and Windows give Net_tcpTransportWindows. The port is not part of it, so bindings
            /// that differ only by port share that name.
            /// </summary>
            public string Name
            {
                get
                {
                    return this.name == null ? Scheme.ToString() + Security.ToString() + Credentialtype.ToString() : name;
                }

                private set
                {
                    name = value;
                }
            }

            public Binding(EndpointScheme scheme, EndpointSecurity security, EndpointClientCredentialType credentialtype, int port)
            {
                Scheme = scheme;
                Port = port;
                Security = security;
                Credentialtype = credentialtype;
                name = null;
            }

            public Binding(EndpointScheme scheme, EndpointSecurity security, EndpointClientCredentialType credentialtype, int port, string name)
            {
                Scheme = scheme;
                Port = port;
                Security = security;
                Credentialtype = credentialtype;
                this.name = name;
            }
        }

        /// <summary>
        /// Process-wide singleton created eagerly by the static initializer; the private
        /// constructor prevents other instances. It counts connected clients and relays shutdown
        /// requests to subscribers.
        /// </summary>
        public sealed class ServerManager
        {
            private static readonly ServerManager _instance =
                new ServerManager();

            public event dlgShutDown Shutdown;

            public delegate void dlgShutDown(string sreason);

            public int ClientCount { get { return _clientcount; } }

            public static ServerManager Instance { get { return _instance; } }

            private ServerManager() { }


            private int _clientcount = 0;

            /// <summary>
            /// Returns the count held before the increment, so the first call returns 0 while
            /// ClientCount becomes 1. The update is a plain ++ with no locking.
            /// </summary>
            public int IncreaseClientCount()
            {
                return _clientcount++;
            }

            /// <summary>
            /// Likewise returns the count held before the decrement. Nothing stops the count from
            /// going below zero.
            /// </summary>
            public int DecreaseClientCount()
            {
                return _clientcount--;
            }

            /// <summary>
            /// Raises Shutdown with the reason on the calling thread. At least one handler must be
            /// subscribed first, because raising an event that has no subscribers throws
            /// NullReferenceException.
            /// </summary>
            public void InitiateShutdown(string sreason)
            {
                Shutdown(sreason);
            }
        }

        /// <summary>
        /// Serializable row and column pair, set together by the constructor.
        /// </summary>
        [Serializable]
        public struct sLocation
        {
            public sLocation(int m_irow, int m_icol)
            {
                this.iRow = m_irow;
                this.iColumn = m_icol;
            }

            public int iRow;
            public int iColumn;
        }

    }
}

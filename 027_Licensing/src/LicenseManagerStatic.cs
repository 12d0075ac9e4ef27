using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Licensing
{
    /// <summary>
    /// The process-wide licence manager that the programs use. It holds one LicenseManager, which
    /// does the checks, and hands its state and events on to the hosts.
    /// </summary>
    public static class LicenseManagerStatic
    {
        public delegate void demoexpiredhandler(object sender, EventArgs e);
        public delegate void keychangedhandler(Object sender, LicenseManager.InformationPack newkey);
        public delegate void monthsexpiredhandler(object sender, EventArgs e);

        public static event demoexpiredhandler DemoExpired;
        public static event keychangedhandler KeyChanged;
        /// <summary>
        /// Raised when the 90-day limit of the OPCEx stamp has passed, a minute before the process
        /// exits.
        /// </summary>
        public static event monthsexpiredhandler MonthsExpired;

        const string RegistryPath = "SOFTWARE\\OPC Expert";
        static readonly object m_lock = new object();
        static LicenseManager m_manager;
        static LicenseManager.InformationPack m_information = new LicenseManager.InformationPack();

        public static LicenseManager.InformationPack Information
        {
            get { return m_manager != null ? m_manager.Information : m_information; }
            set
            {
                m_information = value;
                if (m_manager != null)
                    m_manager.Information = value;
            }
        }
        public static bool Licensed { get { return m_manager?.Licensed ?? false; } }
        public static LicenseManager.eLicenseType LicenseType { get { return m_manager?.LicenseType ?? LicenseManager.eLicenseType.Single; } }
        public static bool LicensedDateExpired { get { return m_manager?.LicensedDateExpired ?? false; } }
        public static bool MaintenanceExpired { get { return m_manager?.MaintenanceExpired ?? false; } }
        public static bool LicenseExpired { get { return m_manager?.LicenseExpired ?? false; } }
        public static bool SiteLicense { get { return m_manager?.SiteLicense ?? false; } }
        public static string SiteLicenseHost { get { return m_manager?.SiteLicenseHost ?? ""; } }

        /// <summary>
        /// Checks the licence and starts the demo timer. A second call replaces the running manager.
        /// </summary>
        public static void Initialize(int timeout, LicenseManager.InformationPack information, Version assemblyVersion)
        {
            lock (m_lock)
            {
                m_manager?.Dispose();
                m_information = information;
                m_manager = CreateManager(timeout, information, assemblyVersion);
                m_manager.Initialize();
            }
        }

        private static LicenseManager CreateManager(int timeout, LicenseManager.InformationPack information, Version assemblyVersion)
        {
            LicenseManager manager = new LicenseManager(timeout, information, assemblyVersion);
            // Only an attached host handler is handed on, so Initialize still refuses to run
            // without one.
            if (DemoExpired != null)
                manager.DemoExpired += (sender, e) => DemoExpired?.Invoke(sender, e);
            manager.KeyChanged += (sender, newkey) => KeyChanged?.Invoke(sender, newkey);
            return manager;
        }

        /// <summary>
        /// The manager that checks on demand; a process that never called Initialize gets one
        /// without a demo timer.
        /// </summary>
        private static LicenseManager Manager
        {
            get
            {
                lock (m_lock)
                {
                    if (m_manager == null)
                        m_manager = CreateManager(0, m_information, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                    return m_manager;
                }
            }
        }

        public static LicenseManager.InformationPack LoadLicensingFromRegistry()
        {
            return LicenseManager.LoadLicensingFromRegistry();
        }

        public static bool ForceLicenseCheck(out string info, out bool bSuggestReboot)
        {
            return Manager.ForceLicenseCheck(out info, out bSuggestReboot);
        }

        public static Resources.ResourceInfo GetLastError()
        {
            return m_manager?.GetLastError();
        }

        /// <summary>
        /// Takes the information as the current one and stores it where LoadLicensingFromRegistry
        /// reads it.
        /// </summary>
        public static void SetActivationInfoStatic(LicenseManager.InformationPack information)
        {
            Information = information;
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegistryPath))
                {
                    key.SetValue("", information.LicenseKey ?? "");
                    key.SetValue("Name", information.Name ?? "");
                    key.SetValue("CompanyName", information.Company ?? "");
                    key.SetValue("Email", information.Email ?? "");
                    key.SetValue("Phone", information.Phone ?? "");
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("The activation information could not be written to the registry: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the activation request (EAF) of this computer: the contact details and the
        /// hardware identity, as hex text that IsValidEAF accepts. Contact details given here become
        /// the current ones.
        /// </summary>
        public static string SetActivationInformation(string name, string company, string phone, string email, string version, bool useUsb = false, string compareKey = null, string macAddress = null)
        {
            return CreateEAF(name, company, phone, email, version, useUsb, compareKey, macAddress, null);
        }

        private static string CreateEAF(string name, string company, string phone, string email, string version, bool useUsb, string compareKey, string macAddress, string purchaseCode)
        {
            LicenseManager.InformationPack information = Information;
            if (!string.IsNullOrEmpty(name)) information.Name = name;
            if (!string.IsNullOrEmpty(company)) information.Company = company;
            if (!string.IsNullOrEmpty(phone)) information.Phone = phone;
            if (!string.IsNullOrEmpty(email)) information.Email = email;
            Information = information;

            GetHardDriveInfo(out string volumeSerialNumber, out string deviceId, out string mac, out bool? result, compareKey, useUsb, out bool suggestReboot);
            if (!string.IsNullOrEmpty(macAddress))
                mac = macAddress;

            StringBuilder eaf = new StringBuilder();
            eaf.Append("OPC Expert Activation Request" + "\r\n");
            eaf.Append("Name: " + name + "\r\n");
            eaf.Append("Company: " + company + "\r\n");
            eaf.Append("Phone: " + phone + "\r\n");
            eaf.Append("Email: " + email + "\r\n");
            eaf.Append("Version: " + version + "\r\n");
            eaf.Append("Computer Name: " + Environment.MachineName + "\r\n");
            eaf.Append("Serial Number: " + volumeSerialNumber + "\r\n");
            eaf.Append("Device ID: " + deviceId + "\r\n");
            eaf.Append("MAC Address: " + mac + "\r\n");
            eaf.Append("USB: " + useUsb + "\r\n");
            if (!string.IsNullOrEmpty(purchaseCode))
                eaf.Append("Purchase Code: " + purchaseCode + "\r\n");
            eaf.Append("Date: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
            return EncodeEAF(eaf.ToString());
        }

        /// <summary>
        /// Puts the given contact details into an existing activation request and returns it.
        /// </summary>
        public static string SetActivationInformationWithExisitingEAF(string name, string company, string phone, string email, string eaf)
        {
            Dictionary<string, string> values = new Dictionary<string, string>() { { "Name", name }, { "Company", company }, { "Phone", phone }, { "Email", email } };
            List<string> lines = new List<string>();
            for (int i = 0; i + 1 < eaf.Length; i += 2)
                lines.Add(((char)System.Convert.ToInt32(eaf.Substring(i, 2), 16)).ToString());
            string[] text = string.Concat(lines).Replace(((char)218).ToString(), "\r\n").Split(new string[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 0; i < text.Length; i++)
            {
                string field = text[i].Split(':')[0];
                if (values.TryGetValue(field, out string value) && value != null)
                    text[i] = field + ": " + value;
            }
            return EncodeEAF(string.Join("\r\n", text));
        }

        private static string EncodeEAF(string text)
        {
            StringBuilder hex = new StringBuilder();
            foreach (char c in text.Replace("\r\n", ((char)218).ToString()))
                hex.Append(((int)c).ToString("X2"));
            return hex.ToString();
        }

        /// <summary>
        /// Online licensing: asks the licence server named in Information.RestApiServer for the
        /// activation code of this computer's request, and checks it. A request the server does not
        /// know yet is submitted to it.
        /// </summary>
        public static bool CheckOnlineLicense(string endpoint, string eaf)
        {
            LicenseManager.InformationPack information = Information;
            eaf = eaf ?? CreateEAF(information.Name, information.Company, information.Phone, information.Email, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), false, null, null, information.PurchaseCode);
            try
            {
                endpoint = endpoint ?? LicensingRestApi.GetProperEndpoint(information.RestApiServer);
                LicenseContainer container = LicensingRestApi.ReadLicenseContainer(endpoint, eaf) ?? LicensingRestApi.SubmitEaf(endpoint, eaf);
                if (!string.IsNullOrEmpty(container?.ActivationCode))
                {
                    information.LicenseKey = container.ActivationCode;
                    SetActivationInfoStatic(information);
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("The online licence server \"" + endpoint + "\" could not be reached: " + ex.Message);
            }
            bool licensed = ForceLicenseCheck(out string info, out bool suggestReboot);
            // The check sets the type of the key it found; the pack keeps the way it was obtained.
            LicenseManager.eLicenseType type = information.LicenseType;
            information = Information;
            information.LicenseType = type;
            Information = information;
            return licensed;
        }

        /// <summary>
        /// Checks the licence key a remote computer reports: the key of this computer is refused on
        /// any other computer.
        /// </summary>
        public static bool ValidateRemoteLicense(Dictionary<string, string> licenseinformation, List<string> remoteipaddresses)
        {
            licenseinformation.TryGetValue("LicenseKey", out string key);
            bool valid = Manager.CheckRemoteLicense(key, remoteipaddresses);
            if (!valid)
                Debugging.LogTrace.WriteError("The licence key of this computer is in use on the remote computer " + string.Join(", ", remoteipaddresses) + ".");
            return valid;
        }

        /// <summary>
        /// Decodes an activation key: each pair of hex digits gives the difference of the second
        /// to the first, modulo 16.
        /// </summary>
        public static string ReviewValue(string key)
        {
            StringBuilder value = new StringBuilder();
            for (int i = 0; i < key.Length; i += 2)
            {
                long first = System.Convert.ToInt32(key[i].ToString(), 16);
                long second = System.Convert.ToInt32(key[i + 1].ToString(), 16);
                long difference = second - first < 0 ? second + 0x10 - first : second - first;
                value.Append(difference.ToString("X"));
            }
            return value.ToString();
        }

        public static void GetHardDriveInfo(out string volumeSerialNumber, out string deviceId, out string macAddress, out bool? result, string compareKey, bool useUsb, out bool suggestReboot)
        {
            LicenseManager.GetHardDriveInfo(out volumeSerialNumber, out deviceId, out macAddress, out result, compareKey, useUsb, out suggestReboot);
        }

        internal static void OnMonthsExpired(object sender)
        {
            MonthsExpired?.Invoke(sender, EventArgs.Empty);
        }
    }
}

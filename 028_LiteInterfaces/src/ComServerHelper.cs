/*
 * Reads and writes COM server registration in the Windows registry under HKEY_CLASSES_ROOT.
 * CheckforServersInstalled walks the CLSID entries and keeps the open keys of servers whose
 * Implemented Categories subkey lists one of the given CATIDs; GetComServersFromRegistry turns
 * those keys into ComServer objects and disposes them. GetServerInstallArguments and
 * GetLegacyServerInstallArguments read values that PopulateServerKeyArray prepares for writing,
 * such as OPCExpert and DataSource. AppID RemoteServerName, which PopulateServerKeyArray writes
 * directly for install type 1, is read back as the DataSource. TrimMimicExecutablePath reduces a
 * registered command line to a bare executable path.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using static LiteInterfaces.PInvoke;

using LiteInterfaces.Networking;

namespace LiteInterfaces
{
    /// <summary>
    /// Stateless static helpers; every method opens its own registry keys, so calls need no set
    /// order.
    /// </summary>
    public class ComServerHelper
    {
        /// <summary>
        /// 
        /// OPC_DATA_ACCESS_1_0  63D5F430-CFE4-11D1-B2C8-0060083BA1FB
        /// OPC_DATA_ACCESS_2_0  63D5F432-CFE4-11D1-B2C8-0060083BA1FB
        /// OPC_DATA_ACCESS_3_0  CC603642-66D7-48F1-B69A-B625E73652D7
        /// 
        /// </summary>

        public static string[,] ComCategoryArray =
        {
            { "{63D5F430-CFE4-11D1-B2C8-0060083BA1FB}", "OPC Data Access Servers Version 1.0" },
            { "{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}", "OPC Data Access Servers Version 2.0" },
            { "{CC603642-66D7-48F1-B69A-B625E73652D7}", "OPC Data Access Servers Version 3.0" }
        };

        public const string ImplementedCategories = "Implemented Categories";
        public const string OpcEnum = "OpcEnum";
        public const string MimicExe = "OPC Expert Data Server.exe";
        /// <summary>
        /// A CLSID key whose last path segment starts with this text is not parsed as a Guid in
        /// GetComServersFromRegistry, so its ComServer gets the default Guid.
        /// </summary>
        public const string OpcExpertRemove = "OPC Expert Remove";
        public const string ProgID = "ProgID";

        /// <summary>
        /// Overload for this machine, identified by Environment.MachineName.
        /// </summary>
        public static List<RegistryKey> CheckforServersInstalled(string[,] array)
        {
            return CheckforServersInstalled(Environment.MachineName, array);
        }

        /// <summary>
        /// Searches the registry for COM Servers with the given CATID. Returns a list of their registry keys found in 
        /// HKEY_CLASSES_ROOT/CLSID/
        /// </summary>
        public static List<RegistryKey> CheckforServersInstalled(string computer, string[,] array)
        {
            // The caller owns every key in the returned list and must dispose it.
            List<RegistryKey> lstServer = new List<RegistryKey>();

            // Any exception, such as an unreachable remote registry, is swallowed, and the servers
            // found before it are still returned.
            try
            {
                // When Windows.Is64BitLocal reports true, the scan reads Wow6432Node\CLSID, the
                // 32-bit registrations. This choice uses the local machine's check even when a
                // remote computer is read.
                var wow = (Windows.Is64BitLocal()) ? "Wow6432Node\\" : string.Empty;
                // A remote computer's registry is opened through OpenRemoteBaseKey; this
                // machine's is read from ClassesRoot.
                var reg_key = (!NetworkHelper.IsLocalNameOrIp(computer)) ?
                    RegistryKey.OpenRemoteBaseKey(RegistryHive.ClassesRoot, computer).OpenSubKey(wow + "CLSID", false) :
                    Registry.ClassesRoot.OpenSubKey(wow + "CLSID", false);

                // Disposes only the CLSID key; matched subkeys outlive this block inside
                // lstServer.
                using (reg_key)
                {
                    var array2 = reg_key.GetSubKeyNames();
                    var num3 = array2.Count();

                    for (int i = 0; i < num3; i++)
                    {
                        var key_name = array2[i];

                        // OpenSubKey returns null if the key cannot be opened, for example when it
                        // was removed after GetSubKeyNames ran.
                        var subkey2 = reg_key.OpenSubKey(key_name);
                        if (subkey2 != null)
                        {
                            // CLSIDs without an Implemented Categories subkey cannot match any
                            // CATID and are skipped.
                            using (RegistryKey subkey3 = subkey2.OpenSubKey(ImplementedCategories))
                            {
                                if (subkey3 == null)
                                    continue;

                                string[] subkeynames = subkey3.GetSubKeyNames();

                                bool catid_contains = false;
                                // Stops at the first CATID found. For example, a server listing
                                // only the third row's CATID matches when j is 2.
                                for (int j = 0; j < array.GetLength(0); j++)
                                {
                                    if (subkeynames.Contains(array[j, 0]))
                                    {
                                        catid_contains = true;
                                        break;
                                    }
                                }
                                // A matched key passes to the list still open; an unmatched one is
                                // disposed here.
                                if (catid_contains)
                                    lstServer.Add(subkey2);
                                else
                                    subkey2.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return lstServer;
        }

        /// <summary>
        /// Reads the LocalService value of AppID\{app_id} in the 32-bit view; app_id must include
        /// braces. The method returns null when the key or the value is missing.
        /// </summary>
        public static string GetServiceName(string app_id)
        {
            using (RegistryKey subkey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32).OpenSubKey("AppID\\" + app_id, false))
            {
                return subkey?.GetValue("LocalService")?.ToString();
            }
        }

        /// <summary>
        /// Searches the registry for OPC COM Servers and returns them as a list of ComServers.
        /// </summary>
        public static List<ComServer> GetComServersFromRegistry()
        {
            // Any failure while reading one server skips only that server, and its key is still
            // disposed by the using block.
            List<ComServer> comservers = new List<ComServer>();
            string machine = Environment.MachineName;

            foreach (var subkey in CheckforServersInstalled(ComCategoryArray))
            {
                if (subkey != null)
                {
                    using (subkey)
                    {
                        try
                        {
                            // Name is the full path, such as
                            // HKEY_CLASSES_ROOT\Wow6432Node\CLSID\{guid}, so the last segment is
                            // the CLSID text.
                            string[] key_path = subkey.Name.Split('\\');
                            if (key_path.Length == 0)
                                continue;

                            string progid = default(string);
                            Guid guid = default(Guid);

                            // Default value of the ProgID subkey. If that subkey exists but has no
                            // default value, ToString on null throws, and the outer catch drops
                            // the server.
                            var progid_key = subkey.OpenSubKey(ProgID, false)?.GetValue("").ToString();

                            var key = key_path[key_path.Length - 1];

                            // Without a registered ProgID, the key text is parsed as a Guid and
                            // resolved through ProgIDFromCLSID. A key that is not a Guid throws
                            // here and is skipped.
                            if (string.IsNullOrEmpty(progid_key))
                            {
                                var clsid = new Guid(key);
                                ProgIDFromCLSID(ref clsid, out string prog);
                                progid = prog;
                            }
                            else
                            {
                                progid = progid_key;
                            }

                            // An empty key makes the CLS ID come from the ProgID via
                            // Type.GetTypeFromProgID with throwOnError set, so an unknown ProgID
                            // skips the server.
                            if (key == string.Empty)
                            {
                                try
                                {
                                    guid = Type.GetTypeFromProgID(progid, machine, true).GUID;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            else if (!key.StartsWith(OpcExpertRemove))
                            {
                                try
                                {
                                    guid = new Guid(key);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }

                            // The CLSID key's default value is the display name; servers without
                            // one are left out.
                            string description = subkey.GetValue("")?.ToString();

                            if (string.IsNullOrEmpty(description))
                                continue;

                            // Guid.ToString() yields the "D" format, with no braces.
                            ComServer comserver = new ComServer(progid, description, guid.ToString());
                            comservers.Add(comserver);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            return comservers;
        }

        /// <summary>
        /// Reads CLSID\{guid} first in the process's default view, then in the 32-bit view. When
        /// UAServerUrl is missing, the result comes entirely from GetLegacyServerInstallArguments.
        /// Missing values are stored as null.
        /// </summary>
        public static Dictionary<string, string> GetServerInstallArguments(Guid serverguid)
        {
            var install_args = new Dictionary<string, string>();

            RegistryKey regKey = Registry.ClassesRoot;
            RegistryKey subkey = regKey.OpenSubKey("CLSID").OpenSubKey(serverguid.ToString("B"));

            if (subkey == null)
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                subkey = regKey.OpenSubKey("CLSID").OpenSubKey(serverguid.ToString("B"));
            }

            if (subkey != null)
            {
                var UAServerUrl = subkey.GetValue("UAServerUrl") as string;
                if ((UAServerUrl == null) || (UAServerUrl == null))
                    return GetLegacyServerInstallArguments(serverguid);


                install_args["UAServerUrl"] = UAServerUrl;
                install_args["DataSource"] = subkey.GetValue("DataSource") as string;
                install_args["ItemPreID"] = subkey.GetValue("ItemPreID") as string;
                install_args["RunningAs"] = subkey.GetValue("RunningAs") as string;

                // When ConnectionType is absent, it takes the UAServerUrl text.
                var connectiontype = subkey.GetValue("ConnectionType") as string;
                if ((connectiontype != null) && (connectiontype != null))
                    install_args["ConnectionType"] = connectiontype as string;
                else
                    install_args["ConnectionType"] = UAServerUrl;
            }

            // RemoteServerName under AppID overrides DataSource. This applies even when no CLSID
            // key was found, so the result may hold only DataSource or be empty.
            using (var appid_key = regKey.OpenSubKey("AppID").OpenSubKey(serverguid.ToString("B")))
            {
                var remoteservername = appid_key?.GetValue("RemoteServerName") as string;
                if ((remoteservername != null) && (remoteservername != null))
                    install_args["DataSource"] = remoteservername as string;
            }

            subkey?.Dispose(); 
            regKey?.Dispose();
            return install_args;
        }

        /// <summary>
        /// Reads WOW6432Node\CLSID\{guid} and fills the values only when the key carries an
        /// OPCExpert string. PopulateServerKeyArray writes that marker as the install type.
        /// </summary>
        public static Dictionary<string,string> GetLegacyServerInstallArguments(Guid serverguid)
        {
            var install_args = new Dictionary<string, string>();

            RegistryKey regKey = Registry.ClassesRoot;
            RegistryKey subkey = regKey.OpenSubKey("WOW6432Node").OpenSubKey("CLSID").OpenSubKey(serverguid.ToString("B"));

            if (subkey == null)
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                subkey = regKey.OpenSubKey("WOW6432Node").OpenSubKey("CLSID").OpenSubKey(serverguid.ToString("B"));
            }

            if (subkey != null)
            {
                var opcexpert = subkey.GetValue("OPCExpert") as string;
                if ((opcexpert != null) && (opcexpert != null))
                {
                    install_args["DataSource"] = subkey.GetValue("DataSource") as string;
                    install_args["RunningAs"] = subkey.GetValue("RunningAs") as string;
                    install_args["ConnectionType"] = subkey.GetValue("ConnectionType") as string;
                }
            }

            // As in GetServerInstallArguments, an AppID RemoteServerName replaces DataSource.
            using (var appid_key = regKey.OpenSubKey("AppID").OpenSubKey(serverguid.ToString("B")))
            {
                var remoteservername = appid_key?.GetValue("RemoteServerName") as string;
                if ((remoteservername != null) && (remoteservername != null))
                    install_args["DataSource"] = remoteservername as string;
            }

            subkey?.Dispose();
            regKey?.Dispose();

            return install_args;
        }

        /// <summary>
        /// Returns rows of {key path, value name with "" for the default value, data} for
        /// registering a server; guid is passed without braces. The method builds 12 rows, or 14
        /// when service adds two AppID rows. When installtype is 1, it also writes AppID values to
        /// the registry at once, before building the rows.
        /// </summary>
        public static string[,] PopulateServerKeyArray(bool service, string host, string guid, string data_source, string progid, string description, string exepath, int installtype)
        {
            _ = installtype;
            var key_array_size = 12;

            if (service)
                key_array_size += 2;
            var arr = new string[key_array_size, 3];

            // Starts at -1 and is incremented before each row, so num always indexes the last row
            // written.
            var num = -1;

            // Empty prefix, so every CLSID path begins with CLSID itself.
            var opc_enum = "";

            if (installtype == 1)
            {
                // First resolved address of host; First throws if resolution yields none, before
                // anything is written.
                var ip = NetworkHelper.ResolveIPAddresses(host).First().ToString();

                // Writes directly rather than through the returned rows. GetServerInstallArguments
                // later reads this RemoteServerName as DataSource.
                using (var appid_key = Registry.ClassesRoot.CreateSubKey("AppID").CreateSubKey("{" + guid + "}"))
                {
                    appid_key.SetValue("", description);
                    appid_key.SetValue("RemoteServerName", ip);
                }
            }
            var serviceDesc     = description;

            if (service)
            {
                num++;
                arr[num, 0] = "AppID\\{" + guid + "}";
                arr[num, 1] = "";
                arr[num, 2] = serviceDesc;
                num++;
                arr[num, 0] = "AppID\\{" + guid + "}";
                arr[num, 1] = "LocalService";
                arr[num, 2] = serviceDesc;
            }

            num++;
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}";
            arr[num, 1] = "";
            arr[num, 2] = description;

            num++;
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}";
            arr[num, 1] = "OPCExpert";
            // Install type as text, the marker GetLegacyServerInstallArguments requires.
            arr[num, 2] = installtype.ToString();

            num++;
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}";
            arr[num, 1] = "DataSource";
            arr[num, 2] = data_source;

            num++;
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}\\Implemented Categories\\{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}";
            arr[num, 1] = "";
            arr[num, 2] = "";
            
            // For install type 1, this slot becomes a RemoteServer key in place of the category
            // row, so the row count stays the same.
            if (installtype == 1)
            {
                arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}\\RemoteServer";
                arr[num, 1] = "";
                arr[num, 2] = "";
            }

            num++;
            // Registers the CATIDs of the second and third rows of ComCategoryArray, which makes
            // the server match CheckforServersInstalled once written.
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}\\Implemented Categories\\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}";
            arr[num, 1] = "";
            arr[num, 2] = "";

            num++;
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}\\Implemented Categories\\{CC603642-66D7-48F1-B69A-B625E73652D7}";
            arr[num, 1] = "";
            arr[num, 2] = "";

            num++;
            arr[num, 0] = opc_enum + "CLSID\\{" + guid + "}\\ProgId";
            arr[num, 1] = "";
            arr[num, 2] = progid;

            num++;
            // Rows under the ProgID itself map it back to the braced CLSID, the reverse of the
            // ProgId row above.
            arr[num, 0] = progid;
            arr[num, 1] = "";
            arr[num, 2] = "";

            num++;
            arr[num, 0] = progid + "\\CLSID";
            arr[num, 1] = "";
            arr[num, 2] = "{" + guid + "}";

            num++;
            arr[num, 0] = progid + "\\OPC";
            arr[num, 1] = "";
            arr[num, 2] = "";

            num++;
            arr[num, 0] = progid + "\\OPC\\Vendor";
            arr[num, 1] = "";
            arr[num, 2] = "Sample Automation Vendor";

            num++;
            arr[num, 0] = progid + "\\OPC\\Version";
            arr[num, 1] = "";
            arr[num, 2] = "7.1";

            // Checks that rows written equal rows allocated. For service false, num ends at 11 and
            // 11 + 1 = 12; for service true, it ends at 13 against 14.
            if ((key_array_size != num + 1))
                throw new IndexOutOfRangeException();

            return arr;
        }

        /// <summary>
        /// Keeps the text before the first '{', trims it, and strips one leading and one trailing
        /// quote. For example, "\"C:\\App\\srv.exe\" {x}" becomes C:\App\srv.exe. A null path
        /// throws.
        /// </summary>
        public static string TrimMimicExecutablePath(string path)
        {
            path = path.Split(new char[] { '{' }).FirstOrDefault().Trim();

            if (path.StartsWith("\"")) path = path.Substring(1);
            if (path.EndsWith("\"")) path = path.Substring(0, path.Length - 1);
            return path;
        }
    }
}

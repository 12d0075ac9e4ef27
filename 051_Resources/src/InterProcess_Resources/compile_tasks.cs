/*
 * Formats diagnostic text and calls configuration and licensing methods on a UA server.
 * DiagnosticDescription either renders Problem, Cause and Suggested action sections or gathers
 * free text joined with +. UAServerSettingsMethodManager keeps static dictionaries holding, per
 * computer and server, the server, a branch and a method item. Each public operation fills those
 * entries, connects if needed, calls CallMethod with an opcode and a payload, and reads the
 * returned list. Configuration calls use _Calculations.ServerSettingsEdit, while licensing calls
 * use methods under _System->_ExpertSystem, cached per method name.
 */
using Resources.InterProcess;
using static Resources.InterProcess.ExpertConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resources.InterProcess_Resources
{
    /// <summary>
    /// Holds either a structured message in Problem, Cause and Action or free text built with +.
    /// The text lives in m_builder; once that exists, ToString returns it as is and no longer reads
    /// the three fields. Starting from a value with only Problem set and adding "x" yields just
    /// "x", because Append creates an empty builder when none exists.
    /// </summary>
    public struct DiagnosticDescription
    {
        /// <summary>
        /// Once a builder exists, copies of the struct share the same StringBuilder, so appending
        /// through one copy also changes the text of the others.
        /// </summary>
        StringBuilder m_builder;

        public static implicit operator string(DiagnosticDescription message)
        {
            return message.ToString();
        }

        private void Append (string message)
        {
            m_builder = m_builder ?? new StringBuilder();
            m_builder.Append(message);
        }

        /// <summary>
        /// b is turned into a string through the implicit operator, so a b that has only Problem,
        /// Cause and Action set adds its formatted sections.
        /// </summary>
        public static DiagnosticDescription operator +(DiagnosticDescription a, DiagnosticDescription b)
        {
            a.Append(b);
            return a;
        }

        public static DiagnosticDescription operator +(DiagnosticDescription a, string b)
        {
            a.Append(b);
            return a;
        }

        public string Problem;
        public string Cause;
        public string Action;

        /// <summary>
        /// On the first call, renders each label followed by its value, with two blank lines
        /// between sections, and keeps the result in m_builder. Later calls on the same value
        /// return that stored text even if the fields have changed.
        /// </summary>
        public override string ToString()
        {
            if (m_builder == null)
            {
                m_builder = new StringBuilder();
                m_builder.Append("Problem: ");
                m_builder.AppendLine(Problem);
                m_builder.AppendLine();
                m_builder.AppendLine();
                m_builder.Append("Cause: ");
                m_builder.AppendLine(Cause);
                m_builder.AppendLine();
                m_builder.AppendLine();
                m_builder.Append("Suggested action:");
                m_builder.AppendLine(Action);

            }

            return m_builder.ToString();
        }
    }

    /// <summary>
    /// Every member is static, so cached servers, branches and method items are shared across the
    /// process, and each entry is created at most once per key.
    /// </summary>
    public class UAServerSettingsMethodManager
    {

        /// <summary>
        /// Method names used both as the last part of datapool cache keys and as item names under
        /// _System-&gt;_ExpertSystem.
        /// </summary>
        public struct Methods
        {
            public const string MethodParent = "_Calculations";
            public const string ServerSettingsEdit = "ServerSettingsEdit";
            public const string DatapoolMethodParent = "_System->_ExpertSystem";
            public const string ActivateSingleLicense = "ActivateSingleLicense";
            public const string RetrieveActivationFile = "RetrieveActivationFile";

        }

        /// <summary>
        /// Holds both configuration keys (computer.server) and datapool keys
        /// (computer.server.method) in one dictionary. The other dictionaries each use one of those
        /// two key forms.
        /// </summary>
        static Dictionary<string, UAServer> m_servers = new Dictionary<string, UAServer>();
        static Dictionary<string, UABranch> m_configuration_branch = new Dictionary<string, UABranch>();
        static Dictionary<string, UAItem> m_server_settings_method = new Dictionary<string, UAItem>();

        static Dictionary<string, UABranch> m_datapool_branch = new Dictionary<string, UABranch>();
        static Dictionary<string, UAItem> m_datapool_methods = new Dictionary<string, UAItem>();
        /// <summary>
        /// Creates a server reference from the names only when the key is new, then delegates with
        /// the cached server and its Computer.
        /// </summary>
        private static void InitializeConfigurationMethodInstances(string computer, string server)
        {
            string collection_key = GetCollectionKey(computer, server);
            if (!m_servers.ContainsKey(collection_key))
            {
                m_servers[collection_key] = UAServerHelper.CreateServerReference(computer, server);
            }

            InitializeConfigurationMethodInstances(m_servers[collection_key].Computer, m_servers[collection_key]);
        }

        /// <summary>
        /// Fills three caches for this key, each step needing the one before: the server, then its
        /// _Calculations branch from UAServerCalculationManager, then the ServerSettingsEdit item
        /// inside that branch. Existing entries are kept, so a different UAServer passed later with
        /// the same key does not replace them.
        /// </summary>
        private static void InitializeConfigurationMethodInstances (EComputer computer, UAServer server)
        {
            string collection_key = GetCollectionKey(computer.BrowsePath, server.Description);

            if (!m_servers.ContainsKey(collection_key))
            {
                m_servers[collection_key] = server;
            }

            if (!m_configuration_branch.ContainsKey(collection_key))
            {
                m_configuration_branch[collection_key] = UAServerCalculationManager.GetCalculationsBranch(m_servers[collection_key]);
            }

            if (!m_server_settings_method.ContainsKey(collection_key))
            {
                // The item path is the branch name and the method name joined by a dot.
                m_server_settings_method[collection_key] = UAServerHelper.CreateItemReference(m_configuration_branch[collection_key], "_Calculations.ServerSettingsEdit", "ServerSettingsEdit");
            }

        }

        /// <summary>
        /// Works like the configuration variant, but is keyed per method name, so each datapool
        /// method gets its own branch and item entries.
        /// </summary>
        private static void InitializeDatapoolMethodInstances(string computer, string server, string method)
        {
            string collection_key = GetDatapoolCollectionKey(computer, server, method);
            if (!m_servers.ContainsKey(collection_key))
            {
                m_servers[collection_key] = UAServerHelper.CreateServerReference(computer, server);
            }

            InitializeDatapoolMethodInstances(m_servers[collection_key].Computer, m_servers[collection_key], method);
        }

        private static void InitializeDatapoolMethodInstances(EComputer computer, UAServer server, string method)
        {
            string collection_key = GetDatapoolCollectionKey(computer.BrowsePath, server.Description, method);

            if (!m_servers.ContainsKey(collection_key))
            {
                m_servers[collection_key] = server;
            }

            if (!m_datapool_branch.ContainsKey(collection_key))
            {
                // The branch is not browsed; its reference is built directly from a string NodeId
                // in namespace index 2.
                var branch_reference = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId("_System->_ExpertSystem", 2),
                    BrowseName = new Opc.Ua.QualifiedName("_System->_ExpertSystem"),
                    DisplayName = new Opc.Ua.LocalizedText("_System->_ExpertSystem"),
                };

                m_datapool_branch[collection_key] = new UABranch(m_servers[collection_key], branch_reference);
            }

            if (!m_datapool_methods.ContainsKey(collection_key))
            {
                // The item path joins the fixed branch name and the method name with a dot, for
                // example _System->_ExpertSystem.ActivateSingleLicense.
                m_datapool_methods[collection_key] = UAServerHelper.CreateItemReference(m_datapool_branch[collection_key], "_System->_ExpertSystem." + method, method);
            }
        }

        private static string GetCollectionKey (UAServer server)
        {
            return GetCollectionKey(server.Computer.BrowsePath, server.Description);
        }

        /// <summary>
        /// Example: computer "PC1" and server "Srv" give "PC1.Srv", and the datapool key for
        /// ActivateSingleLicense is "PC1.Srv.ActivateSingleLicense".
        /// </summary>
        private static string GetCollectionKey (string computer, string server)
        {
            return $"{computer}.{server}";
        }

        private static string GetDatapoolCollectionKey (UAServer server, string method)
        {
            return GetDatapoolCollectionKey(server.Computer.BrowsePath, server.Description, method);
        }

        private static string GetDatapoolCollectionKey(string computer, string server, string method)
        {
            return $"{computer}.{server}.{method}";
        }



        /// <summary>
        /// The string overloads all work this way: make sure the cache holds a server for the name
        /// pair, then call the UAServer overload with it.
        /// </summary>
        public static bool Restart (string computer, string server)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return Restart(m_servers[GetCollectionKey(computer, server)]);
        }

        /// <summary>
        /// Sends opcode 1 with an empty payload. The response is not read, so the result is true
        /// whenever Connect and CallMethod return, and any exception gives false.
        /// </summary>
        public static bool Restart (UAServer server)
        {
            try
            {
                InitializeConfigurationMethodInstances(server.Computer, server);

                string collection_key = GetCollectionKey(server);

                if (!server.Connected)
                {
                    server.Connect();
                }

                var response = server.CallMethod(m_configuration_branch[collection_key], m_server_settings_method[collection_key], new object [] { 1, "" });

                //first is the results
                // second is the as the response value.
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public static System.Collections.Specialized.NameValueCollection GetApplicationSettings(string computer, string server)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return GetApplicationSettings(m_servers[GetCollectionKey(computer, server)]);
        }

        /// <summary>
        /// Sends opcode 4 with an empty payload to read settings. The returned collection stays
        /// empty unless the first reply element is true and the last parses as a JSON string
        /// dictionary. Exceptions from Connect or CallMethod reach the caller.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection GetApplicationSettings(UAServer server)
        {
            var ret = new System.Collections.Specialized.NameValueCollection();

            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            var response = server.CallMethod(m_configuration_branch[collection_key], m_server_settings_method[collection_key], new object[] { 4, "" });

            //first is the results
            // second is the as the response value.

            if (response?.FirstOrDefault() is bool && (bool)response.FirstOrDefault()) //if has the confirmation saying that it was ok
            {
                //this is the ApplicationSettings
                if (response.LastOrDefault().ToString().JsonTryParseTo<Dictionary<string, string>>(out var content))
                {
                    foreach (var setting in content)
                    {
                        ret[setting.Key] = setting.Value;
                    }
                }
            }

            return ret;
        }

        public static System.Collections.Specialized.NameValueCollection SetApplicationSettings(string computer, string server, System.Collections.Specialized.NameValueCollection settings)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return SetApplicationSettings(m_servers[GetCollectionKey(computer, server)], settings);
        }

        public static System.Collections.Specialized.NameValueCollection SetApplicationSettings(UAServer server, System.Collections.Specialized.NameValueCollection settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("Configuration cannot be NULL");
            }

            // Copies the collection into a dictionary so it can be serialized to JSON. A key
            // holding several values is copied as the indexer's comma-joined string.
            Dictionary<string, string> send_settings = new Dictionary<string, string>();

            foreach (string key in settings.Keys)
            {
                send_settings[key] = settings[key];
            }

            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            // If packing fails, nothing is sent and the caller's collection comes back unchanged.
            if (send_settings.TryParseToJson<Dictionary<string, string>>(out var packed_config))
            {
                // The caller's collection is emptied before the call and refilled only from a
                // confirmed reply, so after a rejected or unparsable reply the same instance comes
                // back empty.
                settings.Clear();
                // Opcode 4 again, this time carrying the JSON settings. The last reply element is
                // parsed as the resulting settings.
                var response = server.CallMethod(m_configuration_branch[collection_key], m_server_settings_method[collection_key], new object[] { 4, packed_config });

                //first is the results
                // second is the as the response value.

                if (response?.FirstOrDefault() is bool && (bool)response.FirstOrDefault()) //if has the confirmation saying that it was ok
                {
                    //this is the ApplicationSettings
                    if (response.LastOrDefault().ToString().JsonTryParseTo<Dictionary<string, string>>(out send_settings))
                    {
                        foreach (var setting in send_settings)
                        {
                            settings[setting.Key] = setting.Value;
                        }
                    }
                }
            }


            return settings;
        }


        public static Opc.Ua.ApplicationConfiguration GetApplicationConfiguration(string computer, string server)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return GetApplicationConfiguration(m_servers[GetCollectionKey(computer, server)]);
        }


        public static Opc.Ua.ApplicationConfiguration GetApplicationConfiguration(UAServer server)
        {

            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            return null;


        }

        public static Opc.Ua.ApplicationConfiguration SetApplicationConfiguration(string computer, string server, Opc.Ua.ApplicationConfiguration configuration)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return SetApplicationConfiguration(m_servers[GetCollectionKey(computer, server)], configuration);
        }

        public static Opc.Ua.ApplicationConfiguration SetApplicationConfiguration(UAServer server, Opc.Ua.ApplicationConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("Configuration cannot be NULL");
            }

            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            return null;
        }

        public static InnerExpertConfiguration GetExpertConfiguration(string computer, string server)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return GetExpertConfiguration(m_servers[GetCollectionKey(computer, server)]);
        }

        /// <summary>
        /// Sends opcode 6 with an empty payload. This reply has a different layout: element 0 is
        /// the configuration text and element 1 the success flag. Both must match to give a result;
        /// otherwise the method returns null.
        /// </summary>
        public static InnerExpertConfiguration GetExpertConfiguration(UAServer server)
        {
            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            var response = server.CallMethod(m_configuration_branch[collection_key], m_server_settings_method[collection_key], new object[] { 6, "" });

            //first is the results
            // second is the as the response value.

            if (response?.FirstOrDefault() is string && (string)response.FirstOrDefault() is string str_response &&
                response[1] is bool && (bool)response[1]) //if has the confirmation saying that it was ok
            {
                return InnerExpertConfiguration.DeserializeFromContent(str_response);
            }

            return null;
        }

        public static InnerExpertConfiguration SetExpertConfiguration(string computer, string server, InnerExpertConfiguration configuration)
        {
            InitializeConfigurationMethodInstances(computer, server);

            return SetExpertConfiguration(m_servers[GetCollectionKey(computer, server)], configuration);
        }

        /// <summary>
        /// Serializes the configuration to XML and sends it with opcode 6. A confirmed reply is
        /// deserialized directly; otherwise a second call through GetExpertConfiguration reads what
        /// the server now holds, which can be null.
        /// </summary>
        public static InnerExpertConfiguration SetExpertConfiguration(UAServer server, InnerExpertConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("Configuration cannot be NULL");
            }

            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            string send_configuration = configuration.SerializeToXml();

            var response = server.CallMethod(m_configuration_branch[collection_key], m_server_settings_method[collection_key], new object[] { 6, send_configuration });

            //first is the results
            // second is the as the response value.

            if (response?.FirstOrDefault() is string && (string)response.FirstOrDefault() is string str_response &&
                response[1] is bool && (bool)response[1]) //if has the confirmation saying that it was ok
            {
                return InnerExpertConfiguration.DeserializeFromContent(str_response);
            }

            //otherwise retrieve from the server:
            return GetExpertConfiguration(server);
        }

        /// <summary>
        /// Sends opcode 7 with the credentials packed as JSON under Username and Password. message
        /// gets the text of the last reply element whatever the outcome, and stays null if packing
        /// fails or no reply comes back. True needs a first element equal to true.
        /// </summary>
        public static bool InstallAsAService(UAServer server, string username, string password, out string message)
        {
            message = null;
            InitializeConfigurationMethodInstances(server.Computer, server);

            string collection_key = GetCollectionKey(server);

            if (!server.Connected)
            {
                server.Connect();
            }

            Dictionary<string, string> content = new Dictionary<string, string>()
            {
                { "Username", username},
                { "Password", password },
            };

            if (content.TryParseToJson<Dictionary<string, string>>(out var json_content))
            {

                var response = server.CallMethod(m_configuration_branch[collection_key], m_server_settings_method[collection_key], new object[] { 7, json_content });

                //first is the results
                // second is the as the response value.

                message = response?.LastOrDefault().ToString();

                if (response?.FirstOrDefault() is bool && (bool)response.FirstOrDefault())
                {
                    return true;
                }


            }

            return false;
        }

        /// <summary>
        /// Sends the pack as JSON to RetrieveActivationFile. A result needs a true first element
        /// and at least three elements: element 1 becomes the key as text, and element 2 is parsed
        /// back into an InformationPack. Any other outcome gives the default pair, whose Key is
        /// null.
        /// </summary>
        public static KeyValuePair<string, Licensing.LicenseManager.InformationPack> SetExpertActivationFile(UAServer server, Licensing.LicenseManager.InformationPack pack)
        {
            InitializeDatapoolMethodInstances(server.Computer, server, Methods.RetrieveActivationFile);

            string collection_key = GetDatapoolCollectionKey(server, Methods.RetrieveActivationFile);

            if (!server.Connected)
            {
                server.Connect();
            }

            if (pack.TryParseToJson<Licensing.LicenseManager.InformationPack>(out string json_pack))
            {
                var response = server.CallMethod(m_datapool_branch[collection_key], m_datapool_methods[collection_key], new object[] {json_pack });


                if (response?.FirstOrDefault() is bool && (bool)response.FirstOrDefault())
                {
                    if (response.Count > 2)
                    {
                        if (response[2].ToString().JsonTryParseTo<Licensing.LicenseManager.InformationPack>(out var returned_pack))
                        {
                            return new KeyValuePair<string, Licensing.LicenseManager.InformationPack>(response[1].ToString(), returned_pack);
                        }
                    }
                }
            }

            return default(KeyValuePair<string, Licensing.LicenseManager.InformationPack>);
        }

        /// <summary>
        /// Calls the same method as SetExpertActivationFile, but with an empty string payload, and
        /// reads the reply the same way.
        /// </summary>
        public static KeyValuePair<string, Licensing.LicenseManager.InformationPack> GetExpertActivationFile(UAServer server)
        {
            InitializeDatapoolMethodInstances(server.Computer, server, Methods.RetrieveActivationFile);

            string collection_key = GetDatapoolCollectionKey(server, Methods.RetrieveActivationFile);

            if (!server.Connected)
            {
                server.Connect();
            }

            var response = server.CallMethod(m_datapool_branch[collection_key], m_datapool_methods[collection_key], new object[] { "" });


            if (response?.FirstOrDefault() is bool && (bool)response.FirstOrDefault())
            {
                if (response.Count > 2)
                {
                    if (response[2].ToString().JsonTryParseTo<Licensing.LicenseManager.InformationPack>(out var returned_pack))
                    {
                        return new KeyValuePair<string, Licensing.LicenseManager.InformationPack>(response[1].ToString(), returned_pack);
                    }
                }
            }
            

            return default(KeyValuePair<string, Licensing.LicenseManager.InformationPack>);
        }

        /// <summary>
        /// Sends the license JSON and the eaf string to ActivateSingleLicense. Returns the first
        /// reply element when it is a bool, and false in every other case.
        /// </summary>
        public static bool ActivateOpcExpert (UAServer server, string eaf, Licensing.LicenseManager.InformationPack license)
        {
            InitializeDatapoolMethodInstances(server.Computer, server, Methods.ActivateSingleLicense);

            string collection_key = GetDatapoolCollectionKey(server, Methods.ActivateSingleLicense);

            if (!server.Connected)
            {
                server.Connect();
            }

            if (license.TryParseToJson<Licensing.LicenseManager.InformationPack>(out string json_pack))
            {
                var response = server.CallMethod(m_datapool_branch[collection_key], m_datapool_methods[collection_key], new object[] { json_pack, eaf });


                if (response?.FirstOrDefault() is bool result)
                {
                    return result;
                }
            }

            return false;
        }
    }

    public static class UAServerSettingsMethodManagerExtensions
    {
        /// <summary>
        /// Reads the RunAsService setting from a collection such as the one GetApplicationSettings
        /// returns. The return value tells whether the text parsed, not what it was: "True" gives
        /// true with run_as_service true, while a missing key or "yes" gives false with
        /// run_as_service false.
        /// </summary>
        public static bool RunningAsServiceValue(this System.Collections.Specialized.NameValueCollection collection, out bool run_as_service)
        {
            if (bool.TryParse(collection["RunAsService"], out run_as_service))
            {
                return true;
            }

            return false;
        }
    }
}

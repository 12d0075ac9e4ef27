using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Timers;
using System.Web.Http.Controllers;
using System.Xml.Serialization;

using Microsoft.Owin;

using PlugIn;

using Resources;
using Resources.Extensions;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public partial class RestDevice : IDevice, IXmlSerializable
    {
        /// <summary>
        /// Returns true when netsh reports either that the address was added or that it already
        /// exists, so repeated calls for the same address keep succeeding. Any other wording of the
        /// output returns false.
        /// </summary>
        private bool ConfigureHttpOnIpAddress(string address)
        {
            IPAddress parsedAddress;
            // Parsing first means only a well-formed IP literal reaches the netsh command line. A
            // host name such as "localhost" returns false without starting a process.
            if (!IPAddress.TryParse(address, out parsedAddress))
            {
                return false;
            }

            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = "netsh";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Arguments = string.Format("http add iplisten {0}", parsedAddress);
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    // Standard output is read to the end before WaitForExit. Waiting first could
                    // stall if the tool filled the redirected pipe.
                    string output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();

                    return output.Contains("Cannot create a file when that file already exists.") || output.Contains("IP address successfully added");
                }
            }
            catch (Exception ex)
            {
                // A failure to start netsh is logged and reported as false rather than thrown.
                Utilities.WriteLog(ex);
                return false;
            }
        }
        /// <summary>
        /// Returns true when no TCP row of "netstat -ano" has a local address ending in ":port".
        /// Otherwise it returns false and sets id to the owning process id from the fifth column. A
        /// netstat failure also returns false, with id left at -1, so false alone does not prove
        /// the port is busy.
        /// </summary>
        private bool CheckPortAvailability(int port, out int id)
        {
            // id stays -1 unless an occupying row is parsed. Callers can therefore tell a failed
            // check (false, -1) from a busy port (false, pid).
            id = -1;

            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = "netstat";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Arguments = string.Format("-ano");
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    string output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();

                    // Splitting on Environment.NewLine with RemoveEmptyEntries drops blank lines,
                    // so the indexes count only lines that have text.
                    string[] lines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    string identifier = string.Format(":{0}", port);

                    for (int i = 0; i < lines.Count(); i++)
                    {
                        // The title is skipped only at index 0, where the trim puts it. UDP rows,
                        // column headings and any other line not starting with "TCP" fall through
                        // the next test.
                        if (i == 0 && lines[i] == "Active Connections")
                        {
                            continue;
                        }

                        string line = lines[i].Trim();
                        if (line.StartsWith("TCP"))
                        {
                            string[] split = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            if (split[1].Trim().EndsWith(identifier))
                            {
                                // The first matching row wins. Any TCP row on that local port
                                // counts as occupying it, whatever its state column says.
                                id = int.Parse(split[4].Trim());
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteError("An error occured while checking availability of port \"{0}\"", port);
                Utilities.WriteLog(ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// ServicePointManager settings apply to every ServicePointManager-based connection in the
        /// process, not only to this device. On Win32NT version 6.1 only Tls is selected and
        /// Expect100Continue is switched on. Every other platform gets the Ssl3, Tls and Tls12
        /// combination.
        /// </summary>
        private void InitializeSslProtocol()
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor == 1)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                }
                else
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
                }
                Utilities.WriteLog("ServicePointManager SecurityProtocol is set to\"{0}\"", ServicePointManager.SecurityProtocol);
                // += adds to any handlers already attached. With a multicast delegate that returns
                // bool, the value from the last handler is the one used.
                ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Accepts a remote server certificate only when the platform's own chain and name checks
        /// found no error. Apart from logging the certificate details, it adds no rule of its own.
        /// </summary>
        private bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            X509Certificate2 cert = (X509Certificate2)certificate;
            Utilities.WriteLog(string.Format("Certificate validation callback:" +
                " Sender: {0}," +
                " Subject: {1}," +
                " Issuer: {2}," +
                " Serial Number: {3}," +
                " Thumbprint: {4}," +
                " Chain: {5}," +
                " Errors: {6}", sender, cert.Subject, cert.Issuer, cert.SerialNumber, cert.Thumbprint, chain, errors));
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Reuses an existing timer if one is set, points it at the sweep handler and starts it
        /// with a 20,000 ms period. System.Timers.Timer raises Elapsed on a thread-pool thread, so
        /// the sweep runs alongside request handling and depends on item_collection_lock.
        /// </summary>
        private void InitializeSubscriptionTracker()
        {
            try
            {
                ItemSubscriptionTracker = ItemSubscriptionTracker ?? new System.Timers.Timer();
                ItemSubscriptionTracker.Elapsed += ItemSubscriptionTracker_Elapsed;
                ItemSubscriptionTracker.Interval = 20000;
                ItemSubscriptionTracker?.Start();
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Works in two phases. It collects timed-out items while holding item_collection_lock,
        /// then releases the lock before contacting servers, so slow connects or unsubscribes do
        /// not block other users of the collection.
        /// </summary>
        private void ItemSubscriptionTracker_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                List<EItem> timed_out_items = new List<EItem>();
                lock (item_collection_lock)
                {
                    foreach (var kvp in EItemSubscriptionTimestamps)
                    {
                        // With a SubscriptionTimeout of 60000, a timestamp 61 s old gives 61000 >
                        // 60000 and is selected, while one exactly 60000 ms old is kept.
                        // Timestamps are compared against local DateTime.Now, so they must also be
                        // recorded in local time.
                        if ((DateTime.Now - kvp.Value).TotalMilliseconds > SubscriptionTimeout)
                        {
                            Utilities.WriteLog("Item subscription for \"{0}\" has timed out after {1} milliseconds", kvp.Key.GetItemIdentifier(), SubscriptionTimeout);
                            timed_out_items.Add(kvp.Key);
                        }
                    }
                }

                if (timed_out_items.Any())
                {
                    // Grouping by Server gives each server one UnsubscribeToEItems call for all of
                    // its stale items. A disconnected server is connected first.
                    foreach (var grp in timed_out_items.GroupBy(i => i.Server))
                    {
                        if (!grp.Key.Connected)
                        {
                            grp.Key.Connect();
                        }

                        UnsubscribeToEItems(grp.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Returns true only when the local datapool server ends up connected and its datapool
        /// branch is known. Otherwise it returns false with a message in error. The whole check
        /// runs under datapool_lock, so concurrent callers wait in turn and only one of them
        /// initializes or reconnects at a time.
        /// </summary>
        private bool DatapoolCheck(out string error)
        {
            error = string.Empty;
            lock (datapool_lock)
            {
                if (LocalDatapoolServer == null || LocalDatapoolBranch == null)
                {
                    // Initialization runs whenever either the server or the branch reference is
                    // missing. It resolves both and makes a first connect attempt.
                    InitializeLocalDatapoolBranch();
                }

                if (!LocalDatapoolServer.Connected)
                {
                    LocalDatapoolServer.Connect();

                    // If a plain connect fails, endpoints are rediscovered and one more attempt is
                    // made against a new default endpoint.
                    if (!LocalDatapoolServer.Connected)
                    {
                        LocalDatapoolServer.DiscoverEndPoints(true);
                        var endpoints = LocalDatapoolServer.GetEndpoints();
                        // The first discovered endpoint is used as it comes, with no choice by
                        // security policy.
                        LocalDatapoolServer.DefaultEndpoint = new Opc.Ua.ConfiguredEndpoint(null, endpoints.FirstOrDefault());
                        LocalDatapoolServer.Connect();
                    }
                }

                if (!LocalDatapoolServer.Connected)
                {
                    error += DatapoolNotConnectedError;
                    return false;
                }

                if (LocalDatapoolBranch == null)
                {
                    error += string.IsNullOrEmpty(error) ? Environment.NewLine : string.Empty;
                    error += DatapoolBranchNotFoundError;
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Resolves the local computer reference, then the archive server from its discovery URI.
        /// Each field is filled only while it is still null, so once both are set, later calls do
        /// nothing. The URI is lower-cased before the lookup.
        /// </summary>
        private void InitializeLocalArchiveServer()
        {
            try
            {
                if (LocalComputer == null)
                {
                    LocalComputer = ReferenceCheckComputer(LocalMachineName);
                }

                if (LocalArchiveServer == null)
                {
                    var archiveURI = ArchiveServerDiscoveryURI(LocalComputer.BrowsePath).ToString().ToLower();
                    LocalArchiveServer = ReferenceCheckUAServer(LocalComputer, archiveURI);
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("An error occured while initialize local Archive server, ensure that OPC Expert Archive Server is running");
                Utilities.WriteLog(ex.ToString());
            }
        }
        /// <summary>
        /// Builds up, in order: the local computer reference; the datapool server reference; a
        /// connection; an entry in UAServersCollection under the server's lower-cased ProgID; and
        /// finally the "Datapool" branch, found by browsing or created if absent. Each step skips
        /// work already done. Exceptions are logged rather than thrown, so anything set before a
        /// failure stays in place.
        /// </summary>
        private void InitializeLocalDatapoolBranch()
        {
            try
            {
                if (LocalComputer == null)
                {
                    LocalComputer = ReferenceCheckComputer(LocalMachineName);
                }

                if (LocalDatapoolServer == null)
                {
                    string discoveryURI = DataPoolDiscoveryURI(LocalComputer.BrowsePath).ToString();
                    LocalDatapoolServer = ReferenceCheckUAServer(LocalComputer, discoveryURI);
                    // The handler is attached only when the server reference is first created, so
                    // repeated calls do not attach it twice.
                    LocalDatapoolServer.PropertyChanged += OnPropertyChanged;
                }

                if (!LocalDatapoolServer.Connected)
                {
                    LocalDatapoolServer.Connect();
                }

                string progId = LocalDatapoolServer.ProgID?.ToLower();

                // An existing entry under the same ProgID is left untouched. An empty or missing
                // ProgID is not registered at all.
                if (!string.IsNullOrEmpty(progId) && !UAServersCollection.ContainsKey(progId))
                {
                    UAServersCollection[progId] = LocalDatapoolServer;
                }

                if (LocalDatapoolServer.Connected)
                {
                    if (LocalDatapoolBranch == null)
                    {
                        var resources = LocalDatapoolServer.Browse();
                        foreach (var res in resources)
                        {
                            var branch = res as EBranch;
                            // Only a top-level resource that is an EBranch with a browse path of
                            // exactly "Datapool" matches. The comparison is case-sensitive and the
                            // first match wins.
                            if (branch != null && branch.BrowsePath == "Datapool")
                            {
                                LocalDatapoolBranch = branch;
                                break;
                            }
                        }
                    }

                    if (LocalDatapoolBranch == null)
                    {
                        // When browsing finds no such branch, a reference branch by that name is
                        // created so that later calls find LocalDatapoolBranch already set.
                        LocalDatapoolBranch = CreateReferenceBranch(LocalComputer, LocalDatapoolServer, "Datapool", null);
                    }

                    Utilities.WriteLog("Successfully created reference for \"{0}\" and \"{1}\"", LocalDatapoolServer.UserFriendlyName, LocalDatapoolBranch.UserFriendlyName);
                }
                else
                {
                    Utilities.WriteError("Unable to connect to Datapool, this may be because OPC Expert UA Server is not finished initializing.");
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("An error occured while browsing for Datapool, ensure that OPC Expert UA Server is running");
                Utilities.WriteLog(ex.ToString());
            }
        }
        /// <summary>
        /// When UseUAPluginCertificate is set, loads the first .pfx file from the machine-default
        /// private folder with a null password, into the machine key set, exportable and persisted;
        /// otherwise it calls CreateCertificate. If ServiceDirectory is empty, the folder is
        /// missing or no .pfx is present, PlugInCertificate keeps its previous value.
        /// CertificateDirectory is set as a side effect.
        /// </summary>
        private void LoadPluginCertificate()
        {
            try
            {
                if (UseUAPluginCertificate)
                {
                    if (!string.IsNullOrEmpty(ServiceDirectory))
                    {
                        // Under a debugger, when the working directory contains the test-app
                        // folder name, the store path is taken from the current directory instead
                        // of ServiceDirectory. ServiceDirectory must still be non-empty to reach
                        // this branch.
                        if (Directory.GetCurrentDirectory().Contains("UA Server Plugin Test App") && Debugger.IsAttached)
                        {
                            CertificateDirectory = Path.Combine(Directory.GetCurrentDirectory(), "CertificateStores/MachineDefault/private");
                        }
                        else
                        {
                            CertificateDirectory = Path.Combine(ServiceDirectory, "CertificateStores/MachineDefault/private");
                        }

                        if (Directory.Exists(CertificateDirectory))
                        {
                            var directory = new DirectoryInfo(CertificateDirectory);
                            // GetFiles gives no fixed order, so when a folder holds several .pfx
                            // files, which one gets loaded is not fixed.
                            foreach (var file in directory.GetFiles())
                            {
                                // The extension test is case-sensitive, so a file named
                                // "plugin.PFX" is not picked up.
                                if (IsPfx(file.Name))
                                {
                                    PlugInCertificate = new X509Certificate2(file.FullName, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    PlugInCertificate = CreateCertificate();
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Splits the span from start to end into max steps and returns the step length in
        /// milliseconds, with 100 as the floor. A one-hour span with max 100 gives 3,600,000 / 100
        /// = 36,000. A 5-second span gives 50, which is below the floor, so 100 is returned. A span
        /// of max ms or less, including a negative one, also returns 100.
        /// </summary>
        private int GetMaxInterval(DateTime start, DateTime end, int max = 100)
        {
            var diff = end - start;
            int interval = 100;

            if (diff.TotalMilliseconds > max)
            {
                var result = diff.TotalMilliseconds / max;
                // The cast truncates the fraction, so 150,075 ms / 100 = 1500.75 becomes 1500.
                if (result > 100) interval = (int)result;
            }

            return interval;
        }
        private static bool IsRemote(string computer)
        {
            return !IsLocal(computer);
        }
        private static bool IsLocal(string computer)
        {
            if (string.IsNullOrEmpty(computer))
            {
                return true;
            }
            else
            {
                computer = computer.ToLower();
                return computer == "localhost" || computer == LocalMachineName.ToLower();
            }
        }
        /// <summary>
        /// Path.GetExtension includes the dot and returns an empty string for names without one.
        /// Only the exact lower-case ".pfx" matches.
        /// </summary>
        private static bool IsPfx(string filename)
        {
            string extension = Path.GetExtension(filename);
            switch (extension)
            {
                case ".pfx": return true;
                default: return false;
            }
        }
        /// <summary>
        /// Decides which files LoadCertificateStore tries to load. The match is case-sensitive, so
        /// "server.CER" is skipped. A listed file that is not a loadable certificate fails inside
        /// the loaders, which log it and move on.
        /// </summary>
        private static bool IsCertificate(string filename)
        {
            string extension = Path.GetExtension(filename);
            switch (extension)
            {
                case ".pem": return true;
                case ".crt": return true;
                case ".der": return true;
                case ".cer": return true;
                case ".key": return true;
                case ".p7b": return true;
                case ".p7c": return true;
                case ".pfx": return true;
                case ".p12": return true;
                default: return false;
            }
        }
        private static bool DeleteCertificateBindOnPort(int port)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = "netsh";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Arguments = string.Format("http delete sslcert ipport=0.0.0.0:{0}", port);
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    string output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();

                    return output.Contains("SSL Certificate successfully deleted");
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("An error occured while running NETSH");
                Utilities.WriteLog(ex);
            }

            return false;
        }
        /// <summary>
        /// Checks its inputs before building the netsh command: the hash must be non-empty and
        /// contain only hex digits, and appid must parse as a GUID. Otherwise it returns false
        /// without starting a process, which keeps the argument string limited to those characters.
        /// </summary>
        private static bool BindCertificateOnPort(int port, string certhash, string appid, bool clientcertnegotiation = false)
        {
            Guid parsedAppId;
            // certhash must be a bare hex string such as an X509Certificate2 thumbprint. One
            // written with spaces or colons fails the hex test.
            if (string.IsNullOrEmpty(certhash) || !certhash.All(Uri.IsHexDigit) || !Guid.TryParse(appid, out parsedAppId))
            {
                return false;
            }

            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = "netsh";
                    process.StartInfo.CreateNoWindow = true;
                    // The {{{2}}} pattern writes the parsed GUID inside literal braces in its
                    // standard hyphenated form, whatever form the caller used.
                    process.StartInfo.Arguments = string.Format("http add sslcert ipport=0.0.0.0:{0}  certhash={1}  appid={{{2}}} clientcertnegotiation={3}", port, certhash, parsedAppId, clientcertnegotiation? "enable" : "disable");
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    string output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();

                    // Success means the trimmed output is exactly the success text, or the output
                    // contains "Error: 183", which is treated the same way. Output containing
                    // "Error: 1312", and any other text, returns false.
                    if (output == "SSL Certificate successfully added" || output.Contains("Error: 183"))
                    {
                        return true;
                    }
                    else if (output.Contains("Error: 1312"))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("An error occured while running NETSH");
                Utilities.WriteLog(ex);
            }

            return false;
        }
        private static bool IsCertificateAssignedOnPort(int port, out Dictionary<string, string> properties)
        {
            properties = new Dictionary<string, string>();

            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = "netsh";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Arguments = string.Format("http show sslcert ipport=0.0.0.0:{0}", port);
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // Split always returns at least one element, so LastOrDefault is never null
                    // here. Output with no separator is parsed whole.
                    string result = output.Split(new string[] { @"-------------------------" }, StringSplitOptions.None).LastOrDefault().Trim();
                    if (!result.Contains("The system cannot find the file specified"))
                    {
                        Console.WriteLine(output);
                        string[] lines = result.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < lines.Count(); i++)
                        {
                            if (i == 0)
                            {
                                // The first line is split on a fixed run of spaces followed by ":
                                // " rather than on every colon, so colons inside its key or value
                                // survive.
                                var split = lines[i].Split(new string[] { @"                      : " }, StringSplitOptions.RemoveEmptyEntries);
                                properties[split.FirstOrDefault().Trim()] = split.LastOrDefault().Trim();
                            }
                            else
                            {
                                // Later lines have every space removed, so "Certificate Hash :
                                // ab12" gives the key "CertificateHash". Only the first and last
                                // colon pieces are kept, so "Key:a:b" maps Key to "b", and a
                                // repeated key keeps its last value.
                                string[] split = lines[i].Replace(" ", string.Empty).Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                                properties[split.FirstOrDefault().Trim()] = split.LastOrDefault().Trim();
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("An error occured while running NETSH");
                Utilities.WriteLog(ex);
            }

            return false;
        }
        /// <summary>
        /// Looks the service up by the string given and reports whether it is running. If no such
        /// service exists, reading Status throws; the exception is logged and the method returns
        /// false.
        /// </summary>
        private static bool IISManagerIsRunning()
        {
            try
            {
                ServiceController serviceController = new ServiceController(@"World Wide Web Publishing Service");
                return serviceController?.Status == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return false;
        }
        /// <summary>
        /// Adds the certificate to the local machine personal (My) store unless the store already
        /// holds it, then returns whether it is present afterwards. OpenExistingOnly means the
        /// store is never created. Because there is no catch here, failures to open or add, such as
        /// missing administrator rights, reach the caller.
        /// </summary>
        private static bool InstallCertificateToIIS(X509Certificate2 certificate)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                if (!store.Certificates.Contains(certificate))
                {
                    store.Add(certificate);
                }

                return store.Certificates.Contains(certificate);
            }
        }
        /// <summary>
        /// Uses the same add-if-absent-then-recheck pattern on the local machine trusted root
        /// store. Failures are logged and returned as false instead of thrown.
        /// </summary>
        private static bool InstallCertificateToRootStore(X509Certificate2 certificate)
        {
            try
            {
                using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                    if (!store.Certificates.Contains(certificate))
                    {
                        Utilities.WriteLog("Adding certificate to \"{0}\" of \"{1}\"", store.Name, store.Location);
                        store.Add(certificate);
                    }
                    else
                    {
                        Utilities.WriteLog("Certificate store \"{0}\" of \"{1}\" already contains certificate", store.Name, store.Location);
                    }

                    return store.Certificates.Contains(certificate);
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return false;
        }
        /// <summary>
        /// The service status check only chooses which log line is written. The store update that
        /// follows is the same add-if-absent into the local machine personal store, with failures
        /// logged and returned as false.
        /// </summary>
        private static bool InstallCertificateToMachineStore(X509Certificate2 certificate)
        {
            try
            {
                if (IISManagerIsRunning())
                {
                    Utilities.WriteLog("IIS Service is isntalled as a service");
                }
                else
                {
                    Utilities.WriteLog("IIS Service is not installed");
                }

                using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                    if (!store.Certificates.Contains(certificate))
                    {
                        Utilities.WriteLog("Adding certificate to \"{0}\" of \"{1}\"", store.Name, store.Location);
                        store.Add(certificate);
                    }
                    else
                    {
                        Utilities.WriteLog("Certificate store \"{0}\" of \"{1}\" already contains certificate", store.Name, store.Location);
                    }

                    return store.Certificates.Contains(certificate);
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return false;
        }
        private static string GetAssemblyPath()
        {
            // CodeBase is a file URI, so UriBuilder.Path returns its path with escapes such as
            // %20. UnescapeDataString turns these back into spaces before the directory name is
            // taken.
            return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
        }

        public static string GetPluginPath()
        {
            // Moves one folder above the assembly folder and appends LogDirectory. For an assembly
            // in C:\App\bin, the result is C:\App combined with LogDirectory.
            return Path.Combine(Path.GetDirectoryName(GetAssemblyPath()), LogDirectory);
        }

        /// <summary>
        /// Lists the IPv4 unicast addresses of every interface that reports Up; loopback is not
        /// excluded and IPv6 addresses are left out. An address held by two interfaces appears
        /// twice.
        /// </summary>
        private List<string> TCPNetworkInterfaces()
        {
            var list = new List<string>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ipInfo in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(ipInfo.Address.ToString());
                        }
                    }
                }
            }
            return list;
        }
        private List<string> CheckInterfaceAvailability(List<string> interfaces)
        {
            var actual = new List<string>();
            return actual;
        }
        /// <summary>
        /// Returns true when any process with the given name is running. Otherwise it returns true
        /// if a service with exactly the given service name is installed, whatever its current
        /// state.
        /// </summary>
        private bool CheckOPCExpertUAServer()
        {
            if (Process.GetProcessesByName("OPC Expert").Any())
            {
                return true;
            }
            else
            {
                try
                {
                    var service = ServiceController.GetServices().Where(i => i.ServiceName == "OPC Expert UA Server").FirstOrDefault();
                    return service != null;
                }
                catch (NotImplementedException)
                {
                    // Mono on Linux has no service control manager, so no service is installed.
                    return false;
                }
            }
        }
        /// <summary>
        /// Decides whether the request's client certificate is accepted, and logs the request when
        /// logging is on. No certificate gives AcceptCertificatesByDefault. A known certificate
        /// gives its recorded verdict. A new certificate gets the current default, which is saved
        /// to disk and remembered by hash, so later requests keep that verdict even if the default
        /// changes.
        /// </summary>
        private bool HandleHttpRequestContext(HttpRequestContext context, out string identifier)
        {
            // identifier gets the remote IP only when request logging is on and an OwinContext is
            // found. In every other case it stays null.
            identifier = null;
            
            if (LogHttpRequest)
            {
                object owincontext;
                OwinContext owin = null;
                if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out owincontext) && (owin = owincontext as OwinContext) != null)
                {
                    identifier = owin.Request.RemoteIpAddress;
                    Utilities.LogHttpRequest(context.Url.Request, owin);
                }
                else
                {
                    Utilities.LogHttpRequest(context);
                }
            }

            if (context.ClientCertificate == null)
            {
                return AcceptCertificatesByDefault;
            }
            else
            {
                var certificate = context.ClientCertificate;
                // The key is the hex SHA-1 hash from GetCertHashString, the same key the disk
                // loaders use. A certificate loaded at startup and the same one presented by a
                // client therefore share one entry.
                var key = certificate.GetCertHashString();

                if (!CertificateCollection.ContainsKey(key))
                {
                    if (AcceptCertificatesByDefault)
                    {
                        SaveAcceptedCertificate(certificate);
                    }
                    else
                    {
                        SaveRejectedCertificate(certificate);
                    }
                    CertificateCollection[key] = AcceptCertificatesByDefault;
                }

                return CertificateCollection[key];
            }
        }
        /// <summary>
        /// Writes a certificate under CertificateStores\UA Applications in the certs or private
        /// subfolder, creating the folder if needed and never overwriting an existing file.
        /// Certificates saved here are reloaded as trusted by LoadCertificateStore.
        /// </summary>
        private void SaveAcceptedCertificate(X509Certificate certificate)
        {
            try
            {
                if (!string.IsNullOrEmpty(ServiceDirectory))
                {
                    string fileStorage = "certs";
                    string fileExt = "der";

                    // The subfolder and extension depend only on the runtime type of the object
                    // passed in.
                    var p = certificate as X509Certificate2;
                    if (p != null)
                    {
                        fileStorage = "private";
                        fileExt = "pfx";
                    }

                    var path = Path.Combine(ServiceDirectory, string.Format("CertificateStores\\UA Applications\\{0}", fileStorage));

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    if (Directory.Exists(path))
                    {
                        var cert = new X509Certificate2(certificate);
                        // GetNameInfo's true argument selects the issuer's simple name. A
                        // certificate issued by "Test CA" with serial 01A2 is saved as "Test CA
                        // [01A2].der" or ".pfx", so two certificates from one issuer differ only
                        // by serial.
                        var filename = string.Format("{0} [{1}].{2}", cert.GetNameInfo(X509NameType.SimpleName, true), cert.SerialNumber, fileExt);
                        filename = Path.Combine(path, filename);
                        if (!File.Exists(filename))
                        {
                            // Export with X509ContentType.Cert writes only the public certificate
                            // in DER form, so the file never holds a private key.
                            File.WriteAllBytes(filename, certificate.Export(X509ContentType.Cert));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Does the same as SaveAcceptedCertificate but under
        /// CertificateStores\RejectedCertificates, the root that LoadCertificateStore scans first
        /// to restore rejected verdicts.
        /// </summary>
        private void SaveRejectedCertificate(X509Certificate certificate)
        {
            try
            {
                if (!string.IsNullOrEmpty(ServiceDirectory))
                {
                    string fileStorage = "certs";
                    string fileExt = "der";

                    var p = certificate as X509Certificate2;
                    if (p != null)
                    {
                        fileStorage = "private";
                        fileExt = "pfx";
                    }

                    var path = Path.Combine(ServiceDirectory, string.Format("CertificateStores\\RejectedCertificates\\{0}", fileStorage));

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    if (Directory.Exists(path))
                    {
                        var cert = new X509Certificate2(certificate);
                        var filename = string.Format("{0} [{1}].{2}", cert.GetNameInfo(X509NameType.SimpleName, true), cert.SerialNumber, fileExt);
                        filename = Path.Combine(path, filename);
                        if (!File.Exists(filename))
                        {
                            File.WriteAllBytes(filename, certificate.Export(X509ContentType.Cert));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Marks a certificate file as rejected by its hash, but only when the hash is not yet
        /// known. Existing entries keep their earlier verdict, so the order of loading decides
        /// conflicts. Unreadable files are logged and skipped.
        /// </summary>
        private void LoadRejectedCertificate(string path)
        {
            try
            {
                var cert = new X509Certificate(path);
                var key = cert.GetCertHashString();
                if (!CertificateCollection.ContainsKey(key))
                {
                    CertificateCollection[key] = false;
                    Utilities.WriteLog("Added certificate \"" + Path.GetFileName(path) + "\" to Rejected Certificates");
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(string.Format("An error occured when loading \"{0}\". Error: {1}", Path.GetFileName(path), ex));
            }
        }
        /// <summary>
        /// Marks a certificate file as trusted under the same rule: an existing verdict for that
        /// hash is never replaced.
        /// </summary>
        private void LoadTrustedCertificate(string path)
        {
            try
            {
                var cert = new X509Certificate(path);
                var key = cert.GetCertHashString();
                if (!CertificateCollection.ContainsKey(key))
                {
                    CertificateCollection[key] = true;
                    Utilities.WriteLog("Added certificate \"" + Path.GetFileName(path) + "\" to Trusted Certificates");
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(string.Format("An error occured when loading \"{0}\". Error: {1}", Path.GetFileName(path), ex));
            }
        }
        /// <summary>
        /// Rebuilds verdicts from disk in a fixed order: rejected folders first, then
        /// MachineDefault, then UA Applications. Because the loaders never overwrite a key, a
        /// certificate found in both a rejected and a trusted folder stays rejected. Only files
        /// exactly one folder below each root are read.
        /// </summary>
        private void LoadCertificateStore()
        {
            try
            {
                Utilities.WriteLog("Loading certificates from certificate store");
                // Without ServiceDirectory there is nothing to scan, so CertificateCollection is
                // left as it was.
                if (string.IsNullOrEmpty(ServiceDirectory))
                {
                    Utilities.WriteError("{0} property is empty or null", "ServiceDirectory");
                    return;
                }

                var rejected_path_root = Path.Combine(ServiceDirectory, "CertificateStores\\RejectedCertificates");
                if (Directory.Exists(rejected_path_root))
                {
                    var directory = new DirectoryInfo(rejected_path_root);
                    foreach (var dir in directory.GetDirectories())
                    {
                        foreach (var file in dir.GetFiles())
                        {
                            if (IsCertificate(file.Name))
                            {
                                LoadRejectedCertificate(file.FullName);
                            }
                        }
                    }
                }

                var trusted_path_root = Path.Combine(ServiceDirectory, "CertificateStores\\MachineDefault");
                if (Directory.Exists(trusted_path_root))
                {
                    var directory = new DirectoryInfo(trusted_path_root);
                    foreach (var dir in directory.GetDirectories())
                    {
                        foreach (var file in dir.GetFiles())
                        {
                            if (IsCertificate(file.Name))
                            {
                                LoadTrustedCertificate(file.FullName);
                            }
                        }
                    }
                }

                // Certificates that HandleHttpRequestContext saved as accepted are stored under
                // this root, so they are reloaded as trusted on the next start.
                var user_path_root = Path.Combine(ServiceDirectory, "CertificateStores\\UA Applications");
                if (Directory.Exists(user_path_root))
                {
                    var directory = new DirectoryInfo(user_path_root);
                    foreach (var dir in directory.GetDirectories())
                    {
                        foreach (var file in dir.GetFiles())
                        {
                            if (IsCertificate(file.Name))
                            {
                                LoadTrustedCertificate(file.FullName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        private X509Certificate2 CreateCertificate()
        {
            return null;
        }
    }
}

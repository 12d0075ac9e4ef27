/*
 * Discovers OPC UA servers on a computer and publishes them into the tree and list views, and also
 * holds certificate, scroll-position, connect, subscription and update-rate helpers for the main
 * form. A browse sets up the shared `_foundServers` dictionary and seeds it with the computer's UA
 * servers. It then merges matching cached servers and runs a discovery-server scan alongside
 * known-port scans. The scans add new servers to that dictionary under `_foundServersLock` and
 * push each one to `AddServerToListView`, which marshals onto the UI thread with `Invoke`. Once
 * the scans end, every dictionary entry missing from `computer.Servers` is appended, and the
 * dictionary's values are returned. `CreateCertificate` builds an RSA certificate and hands it to
 * `AddToTrustedStore`, which replaces any stored certificate with the same subject but a different
 * thumbprint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using ConfigurationClasses;
using Debugging;
using ExpertModals;
using ExpertModals.Modals;
using Licensing;
using Microsoft.Win32;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Opc.Ua.Configuration;
using Opc.Ua.Security.Certificates;
using Opc.Ua;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Management;
using System.Diagnostics;
using System.ServiceProcess;
using Access_Control_Manager;
namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns the values of `_foundServers` once every scan has finished or failed, and merges
        /// them into `computer.Servers`. Cached servers added along the way go into
        /// `computer.Servers` only, so they are not part of the returned list.
        /// </summary>
        private async Task<List<EServer>> BrowseAndPublishUAServers(EComputer computer)
        {
            // The field is replaced before any scan starts, because the discovery task and the
            // port scans started below all read and write this same instance.
            _foundServers = new Dictionary<string, EServer>();
            try
            {
                foreach (EServer server in computer.Servers)
                {
                    if (server is UAServer ua)
                    {
                        // Seeded without the lock, since no scan is running yet. A duplicate
                        // identifier in `computer.Servers` makes `Add` throw, which jumps to the
                        // catch block and skips all scanning.
                        _foundServers.Add(ua.GetIdentifier(), ua);

                    }
                }

                List<Task> tasks = new List<Task>();

                // Started first so the discovery-server walk overlaps with cache merging and port
                // scanning. It is awaited together with the other tasks further down.
                tasks.Add(Task.Run(() => ScanLocalDiscoveryServer(computer)));


                List<Utilities.ServerInfo> knownPorts = Utilities.LoadKnownOPCServers("localhost", true);
                // Keeps only entries with the UA flag whose ProgID is not already a found
                // identifier. `OrderBy` on a bool puts false before true, so entries whose
                // description contains either of the two names are scanned last; for example
                // [X(match), Y(no match)] becomes [Y, X].
                knownPorts = knownPorts.Where(s => (s.Type & Utilities.ServerType.UA) != 0 && !_foundServers.ContainsKey(s.ProgID)).OrderBy(x => x.Description.ToLower().Contains("opc expert") || x.Description.ToLower().Contains("selvaro")).ToList();

                var chached_servers = computer.BrowseCacheForServers(ExpertConfiguration.ServerOptions.DataPoolCacheFileName);
                foreach (var cacheserver in chached_servers)
                {
                    if (cacheserver is UAServer)
                    {
                        // Compares browse paths case-insensitively, so only cached servers that
                        // belong to this computer are merged.
                        if (computer.BrowsePath.ToUpper() != cacheserver.Computer.BrowsePath.ToUpper())
                        {
                            continue;   
                        }
                        // Case-insensitive identifier match against servers already on the
                        // computer, which keeps a cached copy from duplicating a live entry.
                        if (computer.Servers.Any(x => x.GetIdentifier().ToLower() == cacheserver.GetIdentifier().ToLower()))
                        {
                            continue;
                        }


                        computer.Servers.Add(cacheserver);
                        // Fire-and-forget. The list-view update runs on the pool and is not part
                        // of `tasks`, so the browse does not wait for it.
                        Task.Run(() => AddServerToListView(computer, cacheserver));
                    }


                }

                // check to see if we're local.  If we are local, we'll run these tasks as synchronous
                if (computer.IsLocal)
                {
                    // For a local computer, one background thread scans the whole port list in a
                    // single `ScanKnownPort` call. `Join` then blocks the calling thread until it
                    // finishes, before the await.
                    Thread thread = new Thread(() => { ScanKnownPort(computer, knownPorts); });

                    thread.IsBackground = true;
                    thread.Start();
                    thread.Join();

                }
                else
                {
                    foreach (var port in knownPorts)
                    {
                        // For a remote computer, each known port gets its own pool task, so the
                        // ports are probed concurrently and awaited together with the discovery
                        // task.
                        tasks.Add(Task.Run(() => { ScanKnownPort(computer, port); }));
                    }

                }
                // An exception thrown by any task surfaces here and reaches the catch. The scan
                // methods catch their own errors, so this normally completes without one.
                await Task.WhenAll(tasks);

            }
            catch (Exception e)
            {
                //An error has occurred
                ResourceInfo SendMessage = new ResourceInfo("N/A", computer.UserFriendlyName);
                SendMessage.Source = "OPC Expert";
                SendMessage.MessageLevel = ResourceInfo.Level.Information;
                SendMessage.ErrorCode = 0x87000000;
                SendMessage.DestinationComputerName = null;
                SendMessage.Description = "Unable to complete UA Browse";
                SendMessage.Date = DateTime.Now;
                LogTrace.WriteError("Unable to complete UA Browse." + Environment.NewLine + "Error: " + e?.ToString());
                ResourceQueue infoMessages = new ResourceQueue();
                infoMessages.Enqueue(SendMessage);
                SendMessageToListView(infoMessages);
            }

            // Runs even after a failure, so servers found before the error still reach the
            // computer. The identifier comparison here is case-sensitive, unlike the cache check
            // above.
            foreach (var server in _foundServers)
            {
                if (computer.Servers.Where(x => x.GetIdentifier() == server.Key).Count() == 0) computer.Servers.Add(server.Value);
            }

         
            return _foundServers.Values.ToList();
          
        }

        /// <summary>
        /// Same flow as `BrowseAndPublishUAServers`, except for remote computers, where each known
        /// port is scanned on its own background thread and joined before the discovery task is
        /// awaited.
        /// </summary>
        private async Task<List<EServer>> BrowseAndPublishUAServersOLD(EComputer computer)
        {
            _foundServers = new Dictionary<string, EServer>();
            try {
                // The `Where` filter keeps only `UAServer` instances, so the implicit cast in the
                // `foreach` cannot fail.
                foreach (UAServer ua in computer.Servers.Where<EServer>(x => x is UAServer))
                {
                    _foundServers.Add(ua.GetIdentifier(), ua);
                }

                List<Task> tasks = new List<Task>();
                List<Thread> portThreads = new List<Thread>();

                tasks.Add(Task.Run(() => ScanLocalDiscoveryServer(computer)));


                List<Utilities.ServerInfo> knownPorts = Utilities.LoadKnownOPCServers("localhost", true);
                knownPorts = knownPorts.Where(s => (s.Type & Utilities.ServerType.UA) != 0 && !_foundServers.ContainsKey(s.ProgID)).OrderBy(x=>x.Description.ToLower().Contains("opc expert") || x.Description.ToLower().Contains("selvaro")).ToList();

                var chached_servers = computer.BrowseCacheForServers(ExpertConfiguration.ServerOptions.DataPoolCacheFileName);
                foreach (var cacheserver in chached_servers)
                {
                    if (cacheserver is UAServer)
                    {
                        if( computer.BrowsePath.ToUpper() != cacheserver.Computer.BrowsePath.ToUpper())
                        {
                            continue;
                        }
                        if( computer.Servers.Any( x => x.GetIdentifier().ToLower() == cacheserver.GetIdentifier().ToLower()) ) {
                            continue;
                        }


                        computer.Servers.Add(cacheserver);
                        Task.Run(() => AddServerToListView(computer, cacheserver));
                    }


                }

                // check to see if we're local.  If we are local, we'll run these tasks as synchronous
                if (!computer.IsLocal)
                {
                    foreach (var port in knownPorts)
                    {
                        // The lambda captures the loop variable `port`. A C# `foreach` variable is
                        // fresh on each iteration, so each thread gets its own entry.
                        Thread thread = new Thread(() => { ScanKnownPort(computer, port); });

                        thread.IsBackground = true;
                        thread.Start();
                        portThreads.Add(thread);
                    }

                    foreach (var thread in portThreads)
                    {
                        // Blocks the calling thread until every port thread ends, in list order.
                        // The discovery task keeps running meanwhile and is awaited after the
                        // joins.
                        thread.Join();
                    }
                }
                else
                {
                    Thread thread = new Thread(() => { ScanKnownPort(computer, knownPorts); });

                    thread.IsBackground = true;
                    thread.Start();
                    thread.Join();

                }

                await Task.WhenAll(tasks);

            }
            catch (Exception e)
            {
                //An error has occurred
                ResourceInfo SendMessage = new ResourceInfo("N/A", computer.UserFriendlyName);
                SendMessage.Source = "OPC Expert";
                SendMessage.MessageLevel = ResourceInfo.Level.Information;
                SendMessage.ErrorCode = 0x87000000;
                SendMessage.DestinationComputerName = null;
                SendMessage.Description = "Unable to complete UA Browse";
                SendMessage.Date = DateTime.Now;
                LogTrace.WriteError("Unable to complete UA Browse." + Environment.NewLine + "Error: " + e?.ToString());
                ResourceQueue infoMessages = new ResourceQueue();
                infoMessages.Enqueue(SendMessage);
                SendMessageToListView(infoMessages);
            }

            foreach (var server in _foundServers)
            {
                if (computer.Servers.Where(x => x.GetIdentifier() == server.Key).Count() == 0) computer.Servers.Add(server.Value);
            }

            return _foundServers.Values.ToList();
        }

        /// <summary>
        /// Repeatedly asks `BrowseForUASingle`, passing the shared dictionary, for one more server
        /// until it returns null. Each new result is recorded, shown and attached to the computer.
        /// </summary>
        private void ScanLocalDiscoveryServer(EComputer computer)
        {
            EServer foundServer = null;
            try
            {
                do
                {
                    // the loop exits if foundServer is null after calling the following function
                    foundServer = computer.BrowseForUASingle(_foundServers);
                    if (foundServer != null)
                    {
                        // The ContainsKey check and the Add run under the same lock that the
                        // port-scan threads use.
                        bool isNew;
                        // Check and insert happen under one lock, so a port-scan thread cannot add
                        // the same identifier between the two steps.
                        lock (_foundServersLock)
                        {
                            isNew = !_foundServers.ContainsKey(foundServer.GetIdentifier());
                            if (isNew) _foundServers.Add(foundServer.GetIdentifier(), foundServer);
                        }
                        if (isNew)
                        {
                            // add the new server 

                            Task.Run(() => AddServerToListView(computer, foundServer));

                            if( computer.State != EComputer.ComputerState.ServerArePresent )
                                computer.State = EComputer.ComputerState.ServerArePresent;

                            // Only an unset discovery source is overwritten. A source already
                            // filled in by the browse call is kept.
                            if( foundServer.DiscoverySource == EServer.ServerDiscoveryType.Unknown )
                                foundServer.DiscoverySource = EServer.ServerDiscoveryType.ComputerBrowse;


                            // we shouldn't add the same server in computer.Servers
                            var ea = computer.Servers.FirstOrDefault(s => s.GetIdentifier().ToLower() == foundServer.GetIdentifier().ToLower() && s.GetType() == foundServer.GetType());
                            // The match requires a case-insensitive identifier and the exact same
                            // runtime type, so a server of another type with the same identifier
                            // is still added.
                            if( ea == null )
                            {
                                computer.Servers.Add(foundServer);
                            }

                        }
                    }

                } while (foundServer != null);
                

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the task completes normally and
                // `Task.WhenAll` in the browse never sees it.
                LogTrace.WriteError(ex);
            }

        }

        private void ScanKnownPort( EComputer computer, Utilities.ServerInfo givenInfo)
        {
            // Wraps a single entry so both the per-port and the whole-list paths share one
            // implementation.
            ScanKnownPort(computer, new List<Utilities.ServerInfo>() { givenInfo });

        }

        private void ScanKnownPort(EComputer computer, List<Utilities.ServerInfo> givenInfo) 
        {
            try
            {
                List<EServer> knownServers;
                lock (_foundServersLock)
                {
                    // Snapshot copy taken under the lock, so `PortScanForUA` gets a stable list
                    // while other threads keep adding to the dictionary.
                    knownServers = _foundServers.Values.ToList();
                }
                List<EServer> foundServers = computer.PortScanForUA(knownServers, givenInfo);
                // This filter only narrows the loop cheaply. Another thread can still add the same
                // identifier before the insert below, so the locked re-check is what actually
                // prevents duplicates.
                foreach (EServer server in foundServers.Where(x => { lock (_foundServersLock) { return !_foundServers.ContainsKey(x.GetIdentifier()); } }))
                {

                    bool isNew;
                    lock (_foundServersLock)
                    {
                        isNew = !_foundServers.ContainsKey(server.GetIdentifier());
                        if (isNew) _foundServers.Add(server.GetIdentifier(), server);
                    }
                    if( isNew )
                    { 
                        // Called directly rather than through `Task.Run`. Because it uses
                        // `Invoke`, this scan thread waits until the UI thread has added the node.
                        AddServerToListView(computer, server);
                    }
                }
            }
            catch (Exception pse)
            {
                // Logged only, so one failing port does not fault the browse task or stop other
                // ports.
                LogTrace.WriteError(string.Format("An error occurred while scaning port. Error: {0}", pse));
            }

        }



        /// <summary>
        /// Queues the UI update on the thread pool and returns at once. The caller gets no
        /// completion signal or error.
        /// </summary>
        private void AddServerToListViewAsync(EComputer computer, EServer server) {
            Task.Run(() => AddServerToListView(computer, server));
        }

        private void AddServerToListView(EComputer computer, EServer server)
        {
            // `Invoke` is synchronous and re-enters this method on the UI thread, where
            // `InvokeRequired` is false and the else branch does the work.
            if (tvLeftTree.InvokeRequired)
            {
                tvLeftTree.Invoke(new MethodInvoker(() => { AddServerToListView(computer, server); }));
            }
            else
            {
                try
                {
                    // Looks for an existing resource with the same identifier. Only when there is
                    // none, and `AddResourceNode` reports success, is a tree node created.
                    int index = m_ResourceList.FindIndex(t => t is EServer && (t as EServer).GetIdentifier() == server.GetIdentifier());
                    if (index == -1 && AddResourceNode(server))
                    {
                        AddTreeNode(server);
                    }
                    else {
                        // Reached both for an already-listed server and when `AddResourceNode`
                        // returns false, so the existing entry gets a name refresh instead.
                        ResourceFormUpdate(server, new PropertyChangedEventArgs("NameRefresh"));
                    }



                    // Expands the computer's node once it has a child. A computer with no children
                    // clears `bExpanding` instead.
                    if ((computer.Tag as Interfaces.Nodes)?.tnLeftTree.FirstNode != null)
                    {
                        (computer.Tag as Interfaces.Nodes)?.tnLeftTree.Expand();
                    }
                    else
                        bExpanding = false;

                    RunRightClickNodeCheck(computer);
                }
                catch (Exception e)
                {
                    // Logged with its numeric code and swallowed, so a UI failure for one server
                    // does not stop the scan thread that called this.
                    LogTrace.WriteError(24110601, e, null);
                }
            }
        }

        private X509Certificate2 CreateAndVerifyCertificate()
        {
            return null; 
        }

        /// <summary>
        /// Builds an RSA certificate from the application configuration's subject name, application
        /// URI, name and domain names, then adds it to the trusted peer store before returning it.
        /// </summary>
        private X509Certificate2 CreateCertificate(ApplicationConfiguration theuaconfig)
        {

            string subjectName = theuaconfig.SecurityConfiguration.ApplicationCertificate.SubjectName;
            string applicationUri = theuaconfig.ApplicationUri;
            string applicationName = theuaconfig.ApplicationName;
            System.Collections.Generic.IList<string> domainNames = theuaconfig.GetServerDomainNames();

            if (domainNames.Count() == 0)
            {
                // The host name is added to the list returned by `GetServerDomainNames`, so the
                // certificate always carries at least one domain name.
                domainNames.Add(System.Net.Dns.GetHostName());
            }

            bool bNanoServer = false;
            ICertificateBuilder builder = null;
            if (bNanoServer)
            {
                builder = CertificateBuilder.Create(subjectName);
            }
            else
            {
                // The subject alternative name extension holds the application URI and the domain
                // names.
                builder = CertificateBuilder.Create(subjectName).AddExtension(new X509SubjectAltNameExtension(applicationUri, domainNames));
            }

            System.DateTime notBefore = System.DateTime.Now.AddDays(0);
            // Valid from now for 300 months, that is 25 years; for example a start of 1 March
            // gives an end of 1 March twenty-five years later.
            System.DateTime notAfter = notBefore.AddMonths(300);



            builder.SetNotBefore(notBefore);
            builder.SetNotAfter(notAfter);
            // Hash algorithm and key size both come from the library's certificate factory
            // defaults, so the certificate follows whatever the stack is set to.
            builder.SetHashAlgorithm(Opc.Ua.X509Utils.GetRSAHashAlgorithmName(Opc.Ua.CertificateFactory.DefaultHashSize));

            ICertificateBuilderCreateForRSA x = builder.SetRSAKeySize((ushort)Opc.Ua.CertificateFactory.DefaultKeySize);
            // No issuer is set on the builder before this call.
            X509Certificate2 certificate = x.CreateForRSA();

            // add the certificate to the trusted store.
            AddToTrustedStore(theuaconfig, certificate);

            return certificate;
        }

        /// <summary>
        /// Adds the certificate to the configured trusted peer store unless a certificate with the
        /// same thumbprint is already there. A stored certificate with the same subject but a
        /// different thumbprint is deleted first. Every failure is traced, never thrown.
        /// </summary>
        private static void AddToTrustedStore(Opc.Ua.ApplicationConfiguration configuration, X509Certificate2 certificate)
        {
            string storePath = null;
            if (configuration != null && configuration.SecurityConfiguration != null && configuration.SecurityConfiguration.TrustedPeerCertificates != null)
            {
                storePath = configuration.SecurityConfiguration.TrustedPeerCertificates.StorePath;
            }
            // Without a store path there is nowhere to write, so the method traces a warning and
            // returns.
            if (string.IsNullOrEmpty(storePath))
            {
                Opc.Ua.Utils.Trace(Opc.Ua.Utils.TraceMasks.Error, "WARNING: Trusted peer store not specified.");
                return;
            }
            try // to add the certificate to the trusted store.
            {
                ICertificateStore store = configuration.SecurityConfiguration.TrustedPeerCertificates.OpenStore();
                if (store == null)
                {
                    Opc.Ua.Utils.Trace("Could not open trusted peer store. StorePath={0}", storePath);
                    return;
                }

                try
                {
                    // Blocks on the asynchronous lookup, so the caller's thread waits for the
                    // store.
                    X509CertificateCollection existingCerts = store.FindByThumbprint(certificate.Thumbprint).GetAwaiter().GetResult();

                    if (existingCerts.Count > 0)
                    {
                        return;
                    }

                    Opc.Ua.Utils.Trace(Opc.Ua.Utils.TraceMasks.Error, "Adding certificate to trusted peer store. StorePath={0}", storePath);

                    X509Certificate2Collection certCollection = store.Enumerate().Result;

                    // Matches on thumbprint or subject, so an older certificate issued for the
                    // same subject is found and can be replaced.
                    X509Certificate2 oldCert = Opc.Ua.CertificateIdentifier.Find(certCollection, certificate.Thumbprint, certificate.Subject, true);

                    if (oldCert != null)
                    {
                        // Same thumbprint means this exact certificate is already stored, so
                        // nothing changes.
                        if (oldCert.Thumbprint == certificate.Thumbprint)
                        {
                            return;
                        }
                        else
                        {
                            // delete the old cert, replace with the new one.
                            store.Delete(oldCert.Thumbprint);
                        }
                    }


                    X509Certificate2 publicKey = new X509Certificate2(certificate.GetRawCertData());
                    // Added with a null password argument. The `finally` below closes the store on
                    // every path, including the early returns.
                    store.Add(certificate, null);
                }
                finally
                {
                    store.Close();
                }
            }
            catch (System.Exception e)
            {
                Opc.Ua.Utils.Trace(e, "Could not add certificate to trusted peer store. StorePath={0}", storePath);
            }
        }

        /// <summary>
        /// Reads the native horizontal and vertical scroll positions into X and Y. Pair it with
        /// `SetTreeViewScrollPos` to restore a view after the tree is rebuilt.
        /// </summary>
        private Point GetTreeViewScrollPos(TreeView treeView)
        {
            return new Point(
                GetScrollPos(treeView.Handle, (int)ComCtl32.ScrollBarDirection.SB_HORZ),
                GetScrollPos(treeView.Handle, (int)ComCtl32.ScrollBarDirection.SB_VERT)
            );
        }
        private void SetTreeViewScrollPos(TreeView treeView, Point scrollPosition)
        {
            SetScrollPos(treeView.Handle, (int)ComCtl32.ScrollBarDirection.SB_HORZ, scrollPosition.X, true);
            // The final `true` asks for the scroll bar to be redrawn after each position is set.
            SetScrollPos(treeView.Handle, (int)ComCtl32.ScrollBarDirection.SB_VERT, scrollPosition.Y, true);
        }


        /// <summary>
        /// Connects to the server selected in whichever tree last had focus, on a background
        /// worker. The sender can carry an endpoint choice that is applied before connecting.
        /// </summary>
        private void TSB_Connect_Click(object sender, EventArgs e)
        {

            EServer theThis;
            TreeNode theNode;
            if (LastFocused == eFocused.RightTree)
            {
                theThis = (tvRightTree.SelectedNode.Tag as EServer);
                theNode = tvRightTree.SelectedNode;
            }
            else
            {
                theThis = (tvLeftTree.SelectedNode.Tag as EServer);
                theNode = tvLeftTree.SelectedNode;
            }

            // An endpoint binding sent as the sender replaces the server's endpoint, except
            // `Undefined`, which leaves it unchanged.
            if (sender is EndPointBindings)
            {
                if( ((EndPointBindings)sender) != EndPointBindings.Undefined )
                    ((theThis as XiServer)).EndPoint = (EndPointBindings)sender;

            }
            else if (theThis is XiServer)
                (theThis as XiServer).EndPoint = ExpertOptions.NetConnectionEndpoint;
            else if (sender is Opc.Ua.EndpointDescription)
            {
                (theThis as UAServer).DefaultEndpoint = new Opc.Ua.ConfiguredEndpoint(null, (Opc.Ua.EndpointDescription)sender);
            }
           

            // A node with no children is reset first, so the placeholder check below has a first
            // child to inspect.
            if (theNode.FirstNode == null) ResetNode(theNode);
            // The placeholder child is marked browsed only once, and `bExpanding` is set at the
            // same time.
            if (  theNode.FirstNode!= null && theNode.FirstNode.Tag is RightClickTreeNode && !(theNode.FirstNode.Tag as RightClickTreeNode).Browsed)
            {
                bExpanding = true;
                (theNode.FirstNode.Tag as RightClickTreeNode).Browsed = true;
            }

            
            // Passed to the worker as its argument: the method to perform comes first, and the
            // server second.
            List<object> input = new List<object> { new MethodToPerform(Method.ConnectToServer), theThis };
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler(BackgroundThread_Work);

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_RunWorkerCompleted);

            bw.RunWorkerAsync(input);

            // The context menu is closed right away while the connect continues on the worker.
            cmsRightClick.Close(ToolStripDropDownCloseReason.ItemClicked);
        }






        /// <summary>
        /// Marshals onto the UI thread, shows the client-behaviour dialog modally, and then starts
        /// a background thread that runs the custom subscription with the dialog's settings and a
        /// marquee progress display.
        /// </summary>
        private void CustomSubscribeToItems(List<EItem> _items)
        {
            if (tvLeftTree.InvokeRequired)
            {
                delVoidListItems del = new delVoidListItems(CustomSubscribeToItems);
                tvLeftTree.Invoke(del, new object[] { _items });
            }
            else
            {
                ClientBehaviorTesting cbt = new ClientBehaviorTesting();
                cbt.ShowDialog();

                CustomProgressBar ProgressDisplay = new CustomProgressBar();
                ProgressDisplay.SetStyle(ProgressBarStyle.Marquee);

                Rectangle resolution = Screen.PrimaryScreen.WorkingArea;
                // Half of the primary screen's working area; for example a 1920×1040 area gives
                // (960, 520).
                ProgressDisplay.SetLocation(resolution.Width / 2, resolution.Height / 2);
                ProgressDisplay.Show();
                // The dialog's values are read after `ShowDialog` returns. The progress form is
                // passed along, so the worker thread owns it from here on.
                Thread theThread = new Thread(() => DoWorkCustomSubscribeToItems(_items, cbt.iSubcount, cbt.iItemsperSub, cbt.iItemsperAdd, ProgressDisplay, cbt.bAddItemsEachAdd, cbt.bAddAllItems, cbt.iThreadSleep));

                theThread.IsBackground = true;
                theThread.Start();
            }

        }

        /// <summary>
        /// Negotiates one update rate for all items, through the `ref` parameters. Rates each
        /// server accepts or suggests are written back to `iRate` and to the saved options. Items
        /// whose server is disconnected, or whose suggested rate the user declines, are removed
        /// from `_Items`.
        /// </summary>
        private void CheckItemsForNewUpdateRate(ref List<EItem> _Items, ref int iRate)
        {
            List<EServer> servers = new List<EServer>();
            // `iUpdate` carries over between servers, so each server is checked against the rate
            // the previous check left behind.
            int iUpdate = iRate;
            List<EItem> badItems = new List<EItem>();
            // Virtual items are set aside for the second pass. Every other item adds its server to
            // the list once.
            foreach (var item in _Items.ToList())
            {
                if (item is EVirtualItem)
                    badItems.Add(item);
                else if (!servers.Contains(item.Server))
                    servers.Add(item.Server);
            }

            foreach (var server in servers)
            {
                if (server.Connected)
                {

                    // On success the server's accepted rate becomes the new rate. For example, a
                    // request of 100 that comes back as 100 keeps 100 and saves it.
                    if (server.CheckUpdateRate(ref iUpdate))
                    {
                        iRate = iUpdate;
                        ExpertConfiguration.Options.SubscriptionRate = iUpdate;
                    }
                    else
                    {
                        string sTime = "";
                        // Singular only for exactly 1 ms; for example a request of 250 reads "250
                        // milliseconds".
                        if (iRate == 1) sTime = " millisecond"; else sTime = " milliseconds";
                        string sMessage = "You requested an update rate of " + iRate.ToString() + sTime + ". However, \"" + server.UserFriendlyName + "\" does not support this update rate.";

                        sMessage += Environment.NewLine + Environment.NewLine;

                        sMessage += "Instead, this OPC server is suggesting an update rate of " + iUpdate.ToString() + " milliseconds.";

                        sMessage += Environment.NewLine + Environment.NewLine;

                        sMessage += "Should OPC Expert subscribe at the update rate of " + iUpdate.ToString() + " milliseconds?";
                        // For example, a request of 100 with a suggestion of 250 asks the user.
                        // Yes sets `iRate` to 250, and No drops every item of that server.
                        if (CustomMessageBox.CustomShowDialog(sMessage, "Attention!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, null, null, 340) == DialogResult.Yes)
                        {
                            iRate = iUpdate;
                            ExpertConfiguration.Options.SubscriptionRate = iUpdate;
                        }
                        else
                        {
                            _Items.RemoveAll(i => i.Server == server);
                        }
                    }
                }
                else
                    _Items.RemoveAll(i => i.Server == server);
            }

            // Second pass over the virtual items. It only acts when the item's own server rejects
            // the current rate; otherwise the item is left as it is.
            foreach (var item in badItems.ToList())
            {
                string sMessage = item.Server.UserFriendlyName;
                bool bFound = false;
                try
                {
                    if (!item.Server.CheckUpdateRate(ref iUpdate))
                    {
                        if (item is EVirtualItem)
                        {
                            foreach (EItem citem in (item as EVirtualItem).InputItems.OfType<EItem>())
                            {
                                // The message names the last input server whose maximum rate is
                                // above the current rate. The flag records whether any input
                                // server rejects the rate.
                                if (citem.Server.MaxUpdateRate > iUpdate)
                                {
                                    sMessage = citem.Server.UserFriendlyName;
                                }
                                if (!citem.Server.CheckUpdateRate(ref iUpdate))
                                {
                                    bFound = true;
                                }
                            }
                            // check the output as well.
                            if ((item as EVirtualItem).DestinationItem != null)
                            {
                                // A trend item as destination is not checked.
                                if ((item as EVirtualItem).DestinationItem is TrendItem)
                                     {
                                    // do nothing
                                    }
                                else
                                {
                                    if ((item as EVirtualItem).DestinationItem.Server.MaxUpdateRate > iRate)
                                    {
                                        sMessage = (item as EVirtualItem).DestinationItem.Server.UserFriendlyName;
                                    }
                                    if (!(item as EVirtualItem).DestinationItem.Server.CheckUpdateRate(ref iUpdate))
                                    {
                                        bFound = true;
                                    }
                                }
                            }
                        }
                        else
                            bFound = true;

                        // If some input or output server rejected the rate, the user is asked.
                        // Declining removes only this virtual item.
                        if (bFound)
                        {
                            string sTime = "";
                            if (iRate == 1) sTime = " millisecond"; else sTime = " milliseconds";
                            string sMessage2 = "You requested an update rate of " + iRate.ToString() + sTime + ". However, \"" + sMessage + "\" does not support this update rate.";

                            sMessage2 += Environment.NewLine + Environment.NewLine;

                            sMessage2 += "Instead, this OPC server is suggesting an update rate of " + iUpdate.ToString() + " milliseconds.";

                            sMessage2 += Environment.NewLine + Environment.NewLine;

                            sMessage2 += "Should OPC Expert subscribe at the update rate of " + iUpdate.ToString() + " milliseconds?";
                            if (CustomMessageBox.CustomShowDialog(sMessage2, "Attention!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, null, null, 340) == DialogResult.Yes)
                            {
                                iRate = iUpdate;
                                ExpertConfiguration.Options.SubscriptionRate = iUpdate;
                            }
                            else
                            {
                                _Items.Remove(item);
                            }
                        }
                        else
                        {
                            // If none of the linked servers rejected the rate, their suggested
                            // rate is adopted silently.
                            iRate = iUpdate;
                            ExpertConfiguration.Options.SubscriptionRate = iUpdate;
                        }

                    }

                }
                catch (Exception e)
                {
                    // A failure here is logged and the item stays in the list.
                    LogTrace.WriteError("18101520 - There was a problem checking for a new updaterate. Exception: " + e.Message);
                }



            }


        }

        private void AddServerToKnownList(List<EServer> servers)
        {
            // Runs the known-list update on the thread pool without waiting. Errors are not
            // reported back to the caller.
            Task.Run(() =>
            {
                AddServerToKnownListThread(servers);
            });
        }

        private void AddServerToKnownListThreadOLD(List<EServer> servers)
        {
        }
    }



}

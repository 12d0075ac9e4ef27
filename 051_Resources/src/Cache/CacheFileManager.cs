/*
 * Reads and writes the XML cache files that hold discovered computers, servers, branches and
 * items, and the separate bridge file that holds a serialized DataTransferEngine. Loading the
 * engine resolves relative paths against the entry assembly's folder, reads the original cache
 * into a dictionary keyed by item alias, deserializes the engine, and then links each engine
 * item's input and destination aliases to those original items. Saving runs the other way.
 * Resource lists are filtered by type, turned into xml* models or EComputer objects, and merged
 * into the existing XML by name, identifier or ID, while the engine is serialized whole over the
 * bridge file. All members are static and share no state beyond the files, so each call reloads
 * what it needs from disk.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using CommonInterfaces;
using Debugging;
using Resources;
using System.Windows.Forms;
using System.Reflection;
using Resources.Extensions;
using Resources.InterProcess;

namespace Cache {

    /// <summary>
    /// Holds no document between calls: each method loads the file it needs, changes it and saves
    /// it, so edits made by one call reach the next only through the disk.
    /// </summary>
    public class CacheFileManager {

        /// <summary>
        /// Entry point for building the engine. Both paths may be relative, in which case they are
        /// taken relative to the entry assembly's folder. Only the bridge file must exist: a
        /// missing original cache yields no original items, so every flat item with an input then
        /// fails to link and is logged. Returns null when the bridge file's root cannot be
        /// deserialized as a DataTransferEngine.
        /// </summary>
        public static DataTransferEngine LoadFile(string originalfilelocation, string bridgefilelocation) {
            List<Resources.Resource> items = new List<Resources.Resource>();
            //local file location?
            if (!Path.IsPathRooted(originalfilelocation)) {
                //get the executing assembly (started opcserveritem.exe)
                string codeBase = Assembly.GetEntryAssembly().CodeBase;
                // CodeBase is a file: URI, so it is parsed and unescaped to get a local path; for
                // example an escaped %20 in a folder name becomes a space.
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // When the assembly path is itself a volume root, that path is used as is.
                // Otherwise the relative name is joined to the assembly's directory: an app at
                // C:\Tools\x.exe and the name cache.xml give C:\Tools\cache.xml.
                if (Path.GetPathRoot(path) == path) //this is in the root directory
                    originalfilelocation = path;
                else
                    originalfilelocation = Path.Combine(Path.GetDirectoryName(path), originalfilelocation);
            }
            //local file location?
            if (!Path.IsPathRooted(bridgefilelocation)) {
                //get the executing assembly (started opcserveritem.exe)
                string codeBase = Assembly.GetEntryAssembly().CodeBase;
                // Resolved the same way as the original cache path above.
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                if (Path.GetPathRoot(path) == path) //this is in the root directory
                    bridgefilelocation = path;
                else
                    bridgefilelocation = Path.Combine(Path.GetDirectoryName(path), bridgefilelocation);
            }
            // Checked only after both paths are resolved, so the exception carries the absolute
            // path that was actually tried.
            if (!File.Exists(bridgefilelocation)) {
                throw new FileNotFoundException("Could not find the specified bridge cache file.", bridgefilelocation);
            }
            DataTransferEngine TransferEngine = LoadCacheItems(originalfilelocation, bridgefilelocation);
            return TransferEngine;
        }

        /// <summary>
        /// Order matters: the original items are read first so that the dictionary exists when the
        /// deserialized engine's aliases are linked against it. Returns null, not an empty engine,
        /// when the bridge root is not a DataTransferEngine.
        /// </summary>
        private static DataTransferEngine LoadCacheItems(string originalcachelocation, string bridgefilelocation) {
            DataTransferEngine virtualserver = null;

            XDocument xmldoc = null;
            //Load Original Items
            Dictionary<string, EItem> originalitems = GetOriginalItems(originalcachelocation);

            //Load the virtual items
            using (StreamReader sr = new StreamReader(bridgefilelocation, true)) {
                 // The second StreamReader argument lets a byte order mark choose the encoding, so
                 // files written as UTF-16, or as UTF-8 with a BOM, both load.
                 xmldoc = XDocument.Load(sr);
            }
            var serializer = new XmlSerializer(typeof(DataTransferEngine));
            // Only the root element is re-read as text, so an XML declaration or anything else
            // outside the root plays no part in deserialization.
            using (StringReader textReader = new StringReader(xmldoc.Root.ToString())) {
                using (var xmlreader = new XmlTextReader(textReader)) {
                    // CanDeserialize checks that the reader sits on an element this serializer
                    // accepts. If it does not, virtualserver stays null and the linking step below
                    // returns at once.
                    if (serializer.CanDeserialize(xmlreader)) {
                        virtualserver = (DataTransferEngine)serializer.Deserialize(xmlreader);
                    }
                }
            }

            // The returned list is discarded here; what matters are the side effects. Aliases are
            // bound to original items, original items get their Tag set, and flat items that fail
            // to link are removed from the engine.
            CreateVirtualCacheItems(virtualserver, originalitems);

            return virtualserver;
        }

        /// <summary>
        /// Loads the server cache, creating an empty one if missing. A file that fails to parse is
        /// copied to .bak and replaced by an empty Root document, so its contents are dropped but
        /// loading continues. If the file cannot be created, a dialog is shown (logged where no user
        /// is there to answer it) and the process exits.
        /// </summary>
        private static List<xmlComputer> LoadCacheItems(string cachefilelocation) {
            List<xmlComputer> computers = new List<xmlComputer>();
            XDocument xmldoc = null;
            //attempt to load the Cache History file
            while (true) {
                 // An IOException, such as a sharing violation while another process holds the
                 // file, loops back and tries the load again at once. Any other exception is
                 // treated as a corrupt file.
                 if (File.Exists(cachefilelocation)) {
                        try {
                            xmldoc = XDocument.Load(cachefilelocation);
                        } catch(IOException) {
                            //file is being read - or used by another process
                            continue;
                        } catch (Exception ex) {
                            LogTrace.WriteError("An error occurred loading the xml Server Cache file: " + ex.ToString() + Path.GetFileName(cachefilelocation));
                            string bakfilelocation = Path.ChangeExtension(cachefilelocation, ".bak");
                            LogTrace.WriteError("Creating a backup of the file: " + bakfilelocation);
                            // Overwrite is on, so a .bak left by an earlier failure is replaced.
                            // For example, cache.xml is copied to cache.bak before cache.xml is
                            // reset to an empty Root.
                            File.Copy(cachefilelocation, bakfilelocation, true);
                            LogTrace.WriteError("Attempting to create a new file: " + cachefilelocation);
                            xmldoc = CreateCacheFile(cachefilelocation);
                        } break;
                } else {
                    try {
                        // CreateCacheFile saves an empty Root document, so a missing file exists
                        // on disk before any computer is read from it.
                        xmldoc = CreateCacheFile(cachefilelocation);
                    } catch (Exception fnfe) {
                        // A service (the UA server host) has no user to answer a window, nor a UI thread to show one on: it logs why it ends.
                        if (!Environment.UserInteractive) LogTrace.WriteError("OPC Expert could not create \"" + cachefilelocation + "\" and must close now: " + fnfe.Message);
                        else CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("OPC Expert could not create file \"Server Cache.xml\" " + Environment.NewLine + Environment.NewLine +
                            "Windows says:" + Environment.NewLine + fnfe.Message + Environment.NewLine + Environment.NewLine + "OPC Expert must be able to create \"Server Cache.xml\" to execute properly." + Environment.NewLine +
                            "Ensure OPC Expert has proper read/write access to the \"" + Assembly.GetExecutingAssembly().Location.Replace("\\OPC Expert.exe", "") + "\" folder." + Environment.NewLine +
                               "OPC Expert must close now.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                                // Exit runs after both branches above, once the message is logged
                                // or the dialog is closed.
                                System.Environment.Exit(1);
                                return computers;
                    }
                    break;
                }
            }

            

            //Check that all items are valid
            foreach (XElement xcomputer in xmldoc.Root.Elements(xmlComputer.ParameterConstants.Computer).ToList()) {
                // A computer whose model reports IsNull is skipped together with all of its
                // servers.
                xmlComputer computer = xcomputer.GetXmlComputer();
                //Check for a valid computer
                if (computer.IsNull) continue;
                //check all servers
                foreach (XElement xserver in xcomputer.Elements(xmlServer.ParameterConstants.Server).ToList()) {
                    xmlServer server = xserver.GetXmlServer();
                    // The server's complete element text, child elements included, is stored under
                    // the RawXml parameter alongside the parsed fields.
                    server.Parameters.Add(xmlServer.ParameterConstants.RawXml, xserver.ToString());
                    computer.Servers.Add(server);
                }
                computers.Add(computer);
            }
            return computers;
        }

        /// <summary>
        /// Reads the server cache, creating it if it is missing, and converts the xml models into
        /// resources tied to the given local computer and network.
        /// </summary>
        public static List<Resource> ProcessCacheItems(string cachefilelocation, EComputer localcomputer, ENetwork entirenetwork) {
            List<Resource> resources = new List<Resource>();
            List<xmlComputer> computers = LoadCacheItems(cachefilelocation);
            //don't make a virtual server in CacheManager (let the server needing it find it.
            resources = computers.GetResourcesFromCacheResources(localcomputer, entirenetwork);
            return resources;
        }

        /// <summary>
        /// Builds the alias-keyed lookup used to link engine items. Items with a null alias are
        /// left out, and when two items share an alias the first one met wins, in computer, server,
        /// item order. A missing file gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, EItem> GetOriginalItems(string originalcachelocation) {
            Dictionary<string, EItem> originalitems = new Dictionary<string, EItem>();
            List<EComputer> resourcecomputers = DeSerializeCacheResources(originalcachelocation);
            //Load Original Items
            foreach (EComputer resourcecomputer in resourcecomputers) {
                foreach (EServer resourceserver in resourcecomputer.Servers) {
                    foreach (KeyValuePair<string, EItem> item in resourceserver.Items)
                        if (item.Value.Alias != null && !originalitems.ContainsKey(item.Value.Alias))
                            originalitems.Add(item.Value.Alias, item.Value);
                }

            }
            return originalitems;
        }

        /// <summary>
        /// Walks the same tree as GetOriginalItems but keys each item by a concatenated path: the
        /// computer's BrowsePath, then the server identifier, then the item identifier, or the
        /// BrowsePath for SQL items. There is no separator, so PC1 + SrvA + Tag1 gives PC1SrvATag1.
        /// A null item identifier is concatenated as empty text, so such items key on computer plus
        /// server, and only the first of them is kept.
        /// </summary>
        public static Dictionary<string, EItem> GetOriginalCacheItems(string originalcachelocation) {
            Dictionary<string, EItem> originalitems = new Dictionary<string, EItem>();
            List<EComputer> resourcecomputers = DeSerializeCacheResources(originalcachelocation);
            //Load Original Items
            foreach (EComputer resourcecomputer in resourcecomputers) {
                foreach (EServer resourceserver in resourcecomputer.Servers) {
                    foreach (KeyValuePair<string, EItem> item in resourceserver.Items) {
                        //NOTE - I have seen that GetItemIdentifier return null when it doesn't have an Itemid
                        // This only happens when Full Browse = false
                        string browsepath = resourcecomputer.BrowsePath + resourceserver.GetIdentifier() + (item.Value is SQLItem ? item.Value.BrowsePath : item.Value.GetItemIdentifier());
                        if (!originalitems.ContainsKey(browsepath)) originalitems.Add(browsepath, item.Value);
                    }
                }
            }
            return originalitems;
        }

        /// <summary>
        /// Writes the original items into the cache file in merge mode, so cached items that are
        /// not in the list survive, and then overwrites the bridge file with the serialized engine.
        /// Cast and ToList make a new list, so the type filtering in SerializeCacheResources leaves
        /// the caller's list alone. The result of SerializeCacheResources is not checked, so true
        /// comes back even when nothing was left to write.
        /// </summary>
        private static bool SaveCacheItems(List<Resources.EItem> originalitems, DataTransferEngine virtualserver, string originalcachelocation, string bridgefilelocation)
        {
            //save two items: the original items, and the bridge items
            //NOTE: Never save Undefined branches
            List<xmlBranch> xbranches = new List<xmlBranch>();
            //since the cache server doesn't own these items, make dummy computer and network objects
            //use the passed location items
            EComputer tempcomputerholder = new EComputer(null, "localhost");
            ENetwork tempnetworkholder = new ENetwork(null, "Entire Network");
            SerializeCacheResources(originalcachelocation, originalitems.Cast<Resources.Resource>().ToList<Resources.Resource>(), false);
            SaveVirtualCacheItems(bridgefilelocation, virtualserver);
            return true;
        }
        public static bool MoveItemsInCache(string bridgefilelocation, Dictionary<EVirtualItem, List<string>> Folderpath) {

            return true;
        }
        /// <summary>
        /// Wraps the resource in a new list, so the in-place filtering done by the list overload
        /// never touches a list the caller owns.
        /// </summary>
        public static bool SaveCacheItems(string path, Resource resource) {
            return SaveCacheItems(path, new List<Resource> { resource });
        }

        /// <summary>
        /// Merges resources into the XML cache at path. The list passed in is filtered in place:
        /// network, virtual, SQL, AE, CSV branch, diagnostic, nested-item, manually added, Modbus
        /// master and AppID-less OPC entries are removed from the caller's own list before anything
        /// is written. Returns false when nothing is left, and true after the merge even if the
        /// final save fails. Any other exception is logged and rethrown.
        /// </summary>
        public static bool SaveCacheItems(string path, List<Resource> resources) {
            XDocument xdoc = null;
            try {
                //remove the Network Driver from the saved items
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is ENetwork;
                   }
                );
                //remove the virtual server from the saved items - there can be only one
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is EVirtualServer;
                   }
                );
                //NEW - not saving items
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is EVirtualItem;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is VirtualBranch;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource s) {
                       return s is SQLItem;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource s) {
                       return s is SQLArchiveServer;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource s) {
                       return s is AEServer;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource s) {
                       return s is CSVBranch;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource s) {
                       return s is DiagnosticServer;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource s) {
                       return s is DiagnosticBranch;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is DiagnosticItem;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource r) {
                       // Items whose parent is another item are dropped, so only items that sit
                       // directly under servers or branches are stored.
                       return r is EItem && r.Parent is EItem;
                   }
                );
                //Modbus Filters - no user cannot browse, but they can add or prepare the browse
                resources.RemoveAll(
                   delegate (Resource r) {
                       // This matches any EServer, not only Modbus ones, whose DiscoverySource is
                       // ManualAdd.
                       return r is EServer && (r as EServer).DiscoverySource == EServer.ServerDiscoveryType.ManualAdd;
                   }
                );
                //filter out Local servers that have no AppID set
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is OPCServer && (r as OPCServer).AppID == Guid.Empty;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is ModbusMasterServer;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is ModbusMasterItem;
                   }
                );
                resources.RemoveAll(
                   delegate (Resource r) {
                       return r is ModbusMasterBranch;
                   }
                );
                
                // xdoc is always null at this point, so the file is always read or created first.
                // A missing file is written out as an empty Root even when the call then returns
                // false below.
                if (xdoc == null) {
                   if (!File.Exists(path)) {
                      //create a new xml file
                      xdoc = CreateCacheFile(path);
                   } else {
                      xdoc = XDocument.Load(path);
                   }
                }
                if (resources == null || resources.Count == 0)
                   return false;
               
                XElement xcomputer = null;
                XElement xserver = null;
                List<xmlComputer> cacheresources;
                // The filtered resources are turned into xmlComputer models. The loops below walk
                // those models, not the resources, except for the CSV server lookup.
                cacheresources = resources.GetCacheItemsFromResources();
                lock (xdoc) {
                   foreach (xmlComputer computer in cacheresources) {
                      // Computers are matched on their Name attribute ignoring case, so PC1 and
                      // pc1 share one element. A new element carries only the Name attribute.
                      if (!xdoc.Root.Elements(xmlComputer.ParameterConstants.Computer).Attributes(xmlComputer.ParameterConstants.Name).ToList().Exists(x => x.Value.ToUpper() == computer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper()))
                         xdoc.Root.Add(new XElement(xmlComputer.ParameterConstants.Computer, new XAttribute(xmlComputer.ParameterConstants.Name, computer.Parameters[xmlComputer.ParameterConstants.Name])));
                      // Every Computer element is expected to carry a Name attribute, because the
                      // Value of its first attribute is read without a null check.
                      xcomputer = xdoc.Root.Elements(xmlComputer.ParameterConstants.Computer).FirstOrDefault(x => x.Attributes(xmlComputer.ParameterConstants.Name).FirstOrDefault().Value.ToUpper() == computer.Parameters[xmlComputer.ParameterConstants.Name].ToUpper());
                      //save all the servers
                      foreach (xmlServer server in computer.Servers) {
                         if (server.GetIdentifier.ToLower() == "00000000-0000-0000-0000-000000000000") continue;
                         // Servers are matched by identifier ignoring case. Only a server that is
                         // not yet present gets a new element, built by CreateXmlElementServer
                         // without its location.
                         if (!xcomputer.Elements(xmlServer.ParameterConstants.Server).GetServeridentifiers().ToList<string>().Exists(x => x.ToLower() == server.GetIdentifier.ToLower())) {
                            XElement xnewserver = CreateXmlElementServer(server, false);
                            // CSV server types are written by XmlSerializer as one whole element
                            // instead of the attribute form. The continue then skips the item and
                            // branch merge below for them.
                            if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVReadServer).Name ||
                                server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVBundleServer).Name ||
                                server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVSArchiveServer).Name) {
                               //csv servers are saved as a whole
                               EServer csvserver = resources.FirstOrDefault(r => r is EServer && r.GetType().Name == server.Parameters[xmlServer.ParameterConstants.Type] && (r as EServer).GetIdentifier().ToLower() == server.GetIdentifier.ToLower()) as EServer;
                               // When the list holds only items of the CSV server and not the
                               // server itself, the server is taken from its first CSVItem.
                               if (csvserver == null) {
                                  CSVItem csvitem = resources.FirstOrDefault(r => r is CSVItem && (r as CSVItem).Server.GetIdentifier().ToLower() == server.GetIdentifier.ToLower()) as CSVItem;
                                  csvserver = csvitem.Server;
                               }
                               XDocument serverdoc = new XDocument();
                               XmlSerializer serverserializer = new XmlSerializer(csvserver.GetType());
                               using (XmlWriter writer = serverdoc.CreateWriter()) {
                                  serverserializer.Serialize(writer, csvserver);
                               }
                               // Serializing into a separate XDocument and parsing its text yields
                               // a standalone element that is added under the computer.
                               xcomputer.Add(XElement.Parse(serverdoc.ToString()));
                               continue;
                            }
                            xcomputer.Add(xnewserver);
                         }
                         // Re-read after a possible add, so xserver is the element now in the
                         // document, whether old or new. A CSV server that was already present
                         // takes this path and goes through the item and branch merge like any
                         // other server.
                         xserver = xcomputer.Elements(xmlServer.ParameterConstants.Server).FirstOrDefault(x => x.GetServeridentifier().ToLower() == server.GetIdentifier.ToLower());
                         //save all the items
                         foreach (xmlItem item in server.Items) {
                            // Items are matched on their ID attribute by exact, case-sensitive
                            // comparison, unlike computers and servers.
                            XElement xitem = xserver.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);
                            if (xitem == null) {
                               //write the new tag
                               XElement xnew = new XElement(xmlItem.ParameterConstants.Item);
                               // Every item parameter becomes an attribute. XAttribute rejects a
                               // null value, so each item parameter needs a non-null value here;
                               // branch parameters below are null-checked instead.
                               foreach (KeyValuePair<string, string> keyvalue in item.Parameters)
                                  xnew.Add(new XAttribute(keyvalue.Key, keyvalue.Value));
                               // Watchdog holds XML text that is parsed into a child element. Text
                               // that is not well-formed throws, which ends the whole save through
                               // the outer catch.
                               if (!string.IsNullOrEmpty(item.Watchdog))
                                  xnew.Add(XElement.Parse(item.Watchdog));
                               xserver.Add(xnew);
                            } else {
                               // On an existing item, SetAttributeValue overwrites matching
                               // attributes and adds new ones. Attributes that are not among the
                               // parameters are kept, and a null value removes its attribute.
                               foreach (KeyValuePair<string, string> keyvalue in item.Parameters)
                                  xitem.SetAttributeValue(keyvalue.Key, keyvalue.Value);
                               if (!string.IsNullOrEmpty(item.Watchdog)) {
                                  //replace the item
                                  if (xitem.Element(xmlItem.ParameterConstants.WatchDog) != null)  xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                                  xitem.Add(XElement.Parse(item.Watchdog));
                               } else {
                                  //if there are watchdogs - delete them
                                  if (xitem.Element(xmlItem.ParameterConstants.WatchDog) != null) xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                               }
                            }
                         }
                         //save the branches
                         foreach (xmlBranch branch in server.Branches) {
                            XElement xbranch = null;
                            // Branches are matched on their ID attribute by exact comparison. A
                            // new branch element gets only the parameters with non-null values as
                            // attributes.
                            if (!xserver.Elements(xmlBranch.ParameterConstants.Branch).Attributes(xmlBranch.ParameterConstants.ID).ToList<XAttribute>().Exists(x => x.Value == branch.Parameters[xmlBranch.ParameterConstants.ID])) {
                               xbranch = new XElement(xmlBranch.ParameterConstants.Branch);
                               foreach (KeyValuePair<string, string> keyvalue in branch.Parameters)
                                  if (keyvalue.Value != null) xbranch.Add(new XAttribute(keyvalue.Key, keyvalue.Value));
                               xserver.Add(xbranch);
                            } else 
                               xbranch = xserver.Elements(xmlBranch.ParameterConstants.Branch).First(x => x.Attribute(xmlBranch.ParameterConstants.ID).Value == branch.Parameters[xmlBranch.ParameterConstants.ID]);
                            // Runs for new and existing branches alike, merging child branches and
                            // items into the branch element.
                            AddAllBranches(xbranch, branch);
                         }
                      }
                   }
                   try {
                      // Write errors are swallowed, so the method still returns true when the file
                      // could not be saved and the merged document is lost.
                      xdoc.Save(path);
                   } catch (Exception) {
                      //maybe the file is opened for edit - let it fail
                   }
                }
                return true;
            } catch (Exception ex) {
                LogTrace.WriteError("An error occurred in SaveCacheItems:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Merges resources into the EComputer-serialized cache file. Its type filter is narrower
        /// than the one in SaveCacheItems, so SQL items, AE servers and Modbus types are kept, and
        /// the caller's list is filtered in place. Every remaining resource must be a computer,
        /// server, branch or item, or GetComputers throws. The file is rebuilt each time: existing
        /// computers are read back, merged with the new ones, and all of them are serialized again
        /// under a fresh Root.
        /// </summary>
        public static bool SerializeCacheResources(string filelocation, List<Resource> resources, bool deleteresources) {
            //NOTE: resources cannot contain a Network Driver, or a Virtual Server
            try {
                //remove the Network Driver from the saved items
                resources.RemoveAll(delegate (Resource r) { return r is ENetwork; });
                //remove the virtual server from the saved items - there can be only one
                resources.RemoveAll(delegate (Resource r) { return r is EVirtualServer; });
                //NEW - not saving items
                resources.RemoveAll(delegate (Resource r) { return r is EVirtualItem; });
                resources.RemoveAll(delegate (Resource r) { return r is VirtualBranch; });
                resources.RemoveAll(delegate (Resource s) { return s is SQLArchiveServer; });
                resources.RemoveAll(delegate (Resource s) { return s is CSVBranch; });
                resources.RemoveAll(delegate (Resource s) { return s is DiagnosticServer; });
                resources.RemoveAll(delegate (Resource s) { return s is DiagnosticBranch; });
                resources.RemoveAll(delegate (Resource r) { return r is EItem && r.Parent is EItem; });
                // An empty list after filtering returns false without reading or touching the
                // file.
                if (resources == null || resources.Count == 0)
                    return false;
                //Get all the unique computers from the resources
                List<EComputer> resourcecomputers = GetComputers(resources);
                List<EComputer> cachecomputers = new List<EComputer>();

                //load the existing cache items
                cachecomputers = CacheFileManager.DeSerializeCacheResources(filelocation);

                foreach (EComputer resourcecomputer in resourcecomputers) {
                    //if the cache doesn't have the computer
                    if (!cachecomputers.Exists(c => c.BrowsePath == resourcecomputer.BrowsePath))
                        cachecomputers.Add(resourcecomputer);
                    else {
                        //copy the resource computer to the cache
                        CopyResourcestoCacheResources(cachecomputers, resourcecomputers, deleteresources);
                    }
                }
                //save the list
                XDocument doc = new XDocument(new XElement("Root"));
                foreach (EComputer branch in cachecomputers) {
                    XDocument doc2 = new XDocument();
                    // Each computer is serialized with its runtime type, so derived computer types
                    // keep their own fields. The text is reparsed and appended under the new Root.
                    XmlSerializer serializer2 = new XmlSerializer(branch.GetType());
                    using (XmlWriter writer = doc2.CreateWriter()) {
                        serializer2.Serialize(writer, branch);
                    }
                    doc.Root.Add(XElement.Parse(doc2.ToString()));
                }
                //save the last hardware item
                try {
                    // A failed save is ignored, and true is still returned.
                    doc.Save(filelocation);
                } catch (Exception) {
                    //file could be opened for edit - let it fail
                }
                return true;
            } catch (Exception ex) {
                LogTrace.WriteError("An error occurred in SaveCacheItems:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Reads the cache file back into EComputer objects, one per Computer element under Root. A
        /// missing file gives an empty list, and a file that is not XML throws from Load. An
        /// element that CanDeserialize rejects still adds an entry, a null, so the list length
        /// always equals the number of Computer elements.
        /// </summary>
        public static List<EComputer> DeSerializeCacheResources(string filelocation) {
            XDocument xmldoc = null;
            List<EComputer> resourcehardwareitems = new List<EComputer>();
            //attempt to load the Cache History file
            if (!File.Exists(filelocation)) {
                return resourcehardwareitems;
            }
            xmldoc = XDocument.Load(filelocation);
            //Check that all items are valid
            foreach (XElement itemnode in xmldoc.Root.Elements(xmlComputer.ParameterConstants.Computer)) {
                EComputer resourcehardwareitem = null;
                // A new serializer is built for each element; CanDeserialize checks that the
                // element is one that EComputer deserialization accepts.
                var serializer = new XmlSerializer(typeof(EComputer));
                using (StringReader textReader = new StringReader(itemnode.ToString())) {
                    using (var xmlreader = new XmlTextReader(textReader)) {
                        if (serializer.CanDeserialize(xmlreader)) {
                            resourcehardwareitem = (EComputer)serializer.Deserialize(xmlreader);
                        }
                    }
                }
                resourcehardwareitems.Add(resourcehardwareitem);
            }
            return resourcehardwareitems;
        }

        /// <summary>
        /// Merges resource computers into the cache list in place. Computers match on BrowsePath
        /// ignoring case and servers on exact Url; an unmatched computer or server is added as is.
        /// For a matched server, items are joined by key, and an existing key keeps the cached
        /// item. With deleteresources on, cached keys absent from the resource server are removed.
        /// For example, cache {A,B} and resource {B,C} give {A,B,C} in merge mode and {B,C} with
        /// delete on, where B is still the cached object.
        /// </summary>
        private static void CopyResourcestoCacheResources(List<EComputer> cachecomputers, List<EComputer> resourcecomputers, bool deleteresources) {
            foreach (EComputer resourcecomputer in resourcecomputers) {
                EComputer cachecomputer = cachecomputers.FirstOrDefault(c => c.BrowsePath.ToUpper() == resourcecomputer.BrowsePath.ToUpper());
                if (cachecomputer == null)
                    cachecomputers.Add(resourcecomputer);
                else { //we have same path - see if it contains resource servers;
                    foreach (EServer server in resourcecomputer.Servers) {
                        EServer cacheserver = cachecomputer.Servers.FirstOrDefault(s => s.Url == server.Url); //only match the progid
                        if (cacheserver == null)
                            cachecomputer.Servers.Add(server);
                        else {
                            //add the new items
                            foreach (KeyValuePair<string, EItem> itempair in server.Items) {
                                if (!cacheserver.Items.ContainsKey(itempair.Key)) {
                                    cacheserver.Items.Add(itempair.Key, itempair.Value);
                                }
                            }
                            if (deleteresources) {
                                //delete missing items
                                foreach (KeyValuePair<string, EItem> itempair in cacheserver.Items.ToList()) {
                                    if (!server.Items.ContainsKey(itempair.Key)) {
                                        cacheserver.Items.Remove(itempair.Key);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each resource to its owning computer: servers through Computer, and branches and
        /// items through their Server's Computer. The HashSet drops repeats under EComputer's
        /// equality, so several items of one computer give one entry. Any other resource type
        /// throws, so the caller's type filter must remove such types first.
        /// </summary>
        private static List<EComputer> GetComputers(List<Resource> resources) {
            HashSet<EComputer> resourcehardwareitems = new HashSet<EComputer>();
            foreach (Resource resource in resources) {
                if (resource is EComputer) resourcehardwareitems.Add(resource as EComputer);
                else if (resource is EServer) resourcehardwareitems.Add((resource as EServer).Computer);
                else if (resource is EBranch) resourcehardwareitems.Add((resource as EBranch).Server.Computer);
                else if (resource is EItem) resourcehardwareitems.Add((resource as EItem).Server.Computer);
                else throw new NotImplementedException(resource.GetType().Name + " is not implemented in GetComputers()");
            }
            return resourcehardwareitems.ToList<EComputer>();
        }

        /// <summary>
        /// Writes an empty Root document to the path, replacing any file there, and returns that
        /// same in-memory document so callers can fill it without reloading.
        /// </summary>
        private static XDocument CreateCacheFile(string filelocation) {
            //create a new xml file
            XDocument doc = new XDocument(new XElement("Root"));
            doc.Save(filelocation);
            return doc;
        }

        /// <summary>
        /// Serializes the engine with its runtime type into memory first, and only then empties and
        /// rewrites the bridge file. A serialization error therefore leaves the old file untouched,
        /// but a failure during the save itself can leave the file empty. Returns true on success;
        /// exceptions are logged and rethrown.
        /// </summary>
        private static bool SaveVirtualCacheItems(string bridgefilelocation, DataTransferEngine virtualserver) {
            XDocument xdoc = null;
            try {
                xdoc = new XDocument();
                lock (xdoc) {
                    XDocument doc2 = new XDocument();
                    XmlSerializer serializer2 = new XmlSerializer(virtualserver.GetType());
                    using (XmlWriter writer = doc2.CreateWriter()) {
                        serializer2.Serialize(writer, virtualserver);
                    }
                    //Delete this old file before saving
                    File.WriteAllText(bridgefilelocation, string.Empty);
                    doc2.Save(bridgefilelocation);
                }
                return true;
            } catch (Exception ex) {
                LogTrace.WriteError("An error occurred in SaveCacheItems:" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Removes entries for the given resources from the XML file at the path, read in the
        /// Computer, Server and Item layout. Returns false when the file is missing or the list is
        /// empty, and true after processing even if the final save fails. For each computer model,
        /// a resource whose BrowsePath equals the computer name removes the whole Computer element.
        /// Otherwise a server element is removed when an EServer with the same identifier is in the
        /// list; if not, only the items whose ID equals an EItem's BrowsePath, ignoring case, are
        /// removed.
        /// </summary>
        public static bool DeleteCacheItems(string bridgefilelocation, List<Resource> resourceitems) {
            XDocument xdoc = null;
            try {
                if (!File.Exists(bridgefilelocation))
                    //nothing to delete
                    return false;
                xdoc = XDocument.Load(bridgefilelocation);
                if (resourceitems == null || resourceitems.Count == 0)
                    return false;
                //Get the items to delete
                List<xmlComputer> cachecomputers = ResourceTransformations.GetCacheItemsFromResources(resourceitems.Cast<Resource>().ToList<Resource>());
                lock (xdoc) {
                    foreach (xmlComputer cachecomputer in cachecomputers) {

                        if (cachecomputer.IsNull) continue;
                        // The computer element is found by exact Name match. When none is found,
                        // servers are looked up directly under Root instead.
                        XElement xserver = xdoc.Root.Elements(xmlComputer.ParameterConstants.Computer).ToList().FirstOrDefault(x => x.Attributes(xmlComputer.ParameterConstants.Name).First().Value == cachecomputer.Parameters[xmlComputer.ParameterConstants.Name]);
                        //is the server being deleted?
                        if (resourceitems.Exists(r => r.BrowsePath == cachecomputer.Parameters[xmlComputer.ParameterConstants.Name])) {
                            if (xserver != null)
                                xserver.Remove();
                        } else {
                            foreach (xmlServer server in cachecomputer.Servers) {
                                XElement xnode = null;
                                if (xserver == null)
                                    xnode = xdoc.Root.Elements(xmlServer.ParameterConstants.Server).FirstOrDefault(x => x.GetServeridentifier().ToLower() == server.GetIdentifier.ToLower());
                                else
                                    xnode = xserver.Elements(xmlServer.ParameterConstants.Server).FirstOrDefault(x => x.GetServeridentifier().ToLower() == server.GetIdentifier.ToLower());
                                // A server named in the list loses its whole element, items and
                                // branches included, and the item checks are skipped.
                                if (resourceitems.Where(r => r is EServer).ToList().Exists(s => (s as EServer).GetIdentifier().ToLower() == server.GetIdentifier.ToLower())) {//browse
                                    if (xnode != null) xnode.Remove();
                                    continue;
                                }                         
                                foreach (xmlItem item in server.Items) {
                                    XElement xitem = null;
                                    // Without a server element, items are looked up directly under
                                    // Root.
                                    if (xnode == null)
                                        xitem = xdoc.Root.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);
                                    else
                                        xitem = xnode.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);
                                    // Item IDs are compared with EItem BrowsePath ignoring case;
                                    // items not named in the list are kept.
                                    if (resourceitems.Where(r => r is EItem).ToList().Exists(s => s.BrowsePath.ToLower() == item.Parameters[xmlItem.ParameterConstants.ID].ToLower())) {//browse
                                        if (xitem != null) xitem.Remove();
                                    }
                                }
                            }

                        }
                    }
                    try {
                        xdoc.Save(bridgefilelocation);
                    } catch (Exception) {
                        //maybe the file is opened for edit - let it fail
                    }
                }
                return true;
            } catch (Exception ex) {
                LogTrace.WriteError("An error occurred in SaveCacheItems:" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Builds an attribute-only Server element. Type, Name and Alias are always set, and
        /// Location only when addlocation is true. The Type value, compared against runtime type
        /// names, then picks which extra attributes are copied; an OPCServer, for example, also
        /// gets ProgID, GUID, ConnectionWait, MaxItemsSub and ReconnectFailtoAdd. SetAttributeValue
        /// with a null value leaves that attribute out. A Type that is not listed throws
        /// NotImplementedException, so a new server type needs its own branch here.
        /// </summary>
        public static XElement CreateXmlElementServer(xmlServer server, bool addlocation) {
            XElement xserver = null;
            xserver = new XElement(xmlServer.ParameterConstants.Server);
            xserver.SetAttributeValue(xmlServer.ParameterConstants.Type, server.Parameters[xmlServer.ParameterConstants.Type]);
            if (addlocation)
                xserver.SetAttributeValue(xmlServer.ParameterConstants.Location, server.Parameters[xmlServer.ParameterConstants.Location]);
            xserver.SetAttributeValue(xmlServer.ParameterConstants.Name, server.Parameters[xmlServer.ParameterConstants.Name]);
            xserver.SetAttributeValue(xmlServer.ParameterConstants.Alias, server.Parameters[xmlServer.ParameterConstants.Alias]);
            if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(OPCServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.GUID, server.Parameters[xmlServer.ParameterConstants.GUID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ConnectionWait, server.Parameters[xmlServer.ParameterConstants.ConnectionWait]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.MaxItemsSub, server.Parameters[xmlServer.ParameterConstants.MaxItemsSub]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ReconnectFailtoAdd, server.Parameters[xmlServer.ParameterConstants.ReconnectFailtoAdd]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(XiServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(UAServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(ArduinoServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(RedundantServer).Name) {
                xserver.SetAttributeValue(xmlRedundantServer.ParameterConstants.FailOverMode, server.Parameters[xmlRedundantServer.ParameterConstants.FailOverMode]);
                xserver.SetAttributeValue(xmlRedundantServer.ParameterConstants.PromoteToPrimary, server.Parameters[xmlRedundantServer.ParameterConstants.PromoteToPrimary]);
                // Each member of a redundant server is nested as a child Server element, built
                // recursively with its location included.
                foreach (xmlServer xrserver in (server as xmlRedundantServer).Servers)
                   xserver.Add(CreateXmlElementServer(xrserver, true));
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(EVirtualServer).Name ||
                        server.Parameters[xmlServer.ParameterConstants.Type] == typeof(DataTransferEngine).Name) {
                //don't save the Bridge
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVBundleServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVReadServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVSArchiveServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(HDAServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.GUID, server.Parameters[xmlServer.ParameterConstants.GUID]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(SQLArchiveServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(UAServerMimic).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(MqttServerPublisher).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(MqttServerSubscriber).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.Options, server.Parameters[xmlServer.ParameterConstants.Options]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(AzureServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(CSVBundleServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(RestApiServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.URL, server.Parameters[xmlServer.ParameterConstants.URL]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.Options, server.Parameters[xmlServer.ParameterConstants.Options]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(RedundantServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(AEServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.GUID, server.Parameters[xmlServer.ParameterConstants.GUID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ConnectionWait, server.Parameters[xmlServer.ParameterConstants.ConnectionWait]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ReconnectFailtoAdd, server.Parameters[xmlServer.ParameterConstants.ReconnectFailtoAdd]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(OpcXmlServer).Name) {
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.GUID, server.Parameters[xmlServer.ParameterConstants.GUID]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ConnectionWait, server.Parameters[xmlServer.ParameterConstants.ConnectionWait]);
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ReconnectFailtoAdd, server.Parameters[xmlServer.ParameterConstants.ReconnectFailtoAdd]);
            } else if (server.Parameters[xmlServer.ParameterConstants.Type] == typeof(ModbusMasterServer).Name) {                
                //User can't change a modbus master protocol
                xserver.SetAttributeValue(xmlServer.ParameterConstants.ProgID, server.Parameters[xmlServer.ParameterConstants.ProgID]);
            }
            else throw new NotImplementedException("Cannot create xml element from server type: " + server.Parameters[xmlServer.ParameterConstants.Type]);
            return xserver;
        }

        /// <summary>
        /// Merges an xmlBranch tree into its element depth first. Each child branch is matched by
        /// ID or created with its non-null parameters, then filled recursively before this branch's
        /// own items are merged. Items follow the same rules as the server-level item merge in
        /// SaveCacheItems: an exact ID match, parameters written as attributes, and the watchdog
        /// child replaced or removed.
        /// </summary>
        public static void AddAllBranches(XElement xbranch, xmlBranch branch) {
            //add child branches first
            foreach (xmlBranch bran in branch.Branches) {
                XElement xchildbranch = null;
                if (!xbranch.Elements(xmlBranch.ParameterConstants.Branch).Attributes(xmlBranch.ParameterConstants.ID).ToList<XAttribute>().Exists(x => x.Value == bran.Parameters[xmlBranch.ParameterConstants.ID])) {
                    xchildbranch = new XElement(xmlBranch.ParameterConstants.Branch);
                    foreach (KeyValuePair<string, string> keyvalue in bran.Parameters)
                        if (keyvalue.Value != null) xchildbranch.Add(new XAttribute(keyvalue.Key, keyvalue.Value));
                    xbranch.Add(xchildbranch);
                } else
                    xchildbranch = xbranch.Elements(xmlBranch.ParameterConstants.Branch).First(x => x.Attribute(xmlBranch.ParameterConstants.ID).Value == bran.Parameters[xmlBranch.ParameterConstants.ID]);
                // Recursion runs for new and existing child branches alike, so deep trees are
                // merged level by level.
                AddAllBranches(xchildbranch, bran);
            }
            //add the items
            foreach (xmlItem item in branch.Items) {
                //find the existing item - if not exists, add it
                XElement xitem = xbranch.Elements(xmlItem.ParameterConstants.Item).FirstOrDefault(x => x.Attribute(xmlItem.ParameterConstants.ID).Value == item.Parameters[xmlItem.ParameterConstants.ID]);
                if (xitem == null) {
                    //write the new tag
                    XElement xnew = new XElement(xmlItem.ParameterConstants.Item);
                    foreach (KeyValuePair<string, string> keyvalue in item.Parameters)
                        xnew.Add(new XAttribute(keyvalue.Key, keyvalue.Value));
                    if (!string.IsNullOrEmpty(item.Watchdog))
                        xnew.Add(XElement.Parse(item.Watchdog));
                    xbranch.Add(xnew);
                } else {
                    foreach (KeyValuePair<string, string> keyvalue in item.Parameters)
                        xitem.SetAttributeValue(keyvalue.Key, keyvalue.Value);
                    //if there was a watchdog - save it as a node
                    if (!string.IsNullOrEmpty(item.Watchdog)) {
                        //replace the item
                        if (xitem.Element(xmlItem.ParameterConstants.WatchDog) != null) xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                        xitem.Add(XElement.Parse(item.Watchdog));
                    } else {
                        //if there are watchdogs - delete them
                        if (xitem.Element(xmlItem.ParameterConstants.WatchDog) != null) xitem.Element(xmlItem.ParameterConstants.WatchDog).Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Links each engine item to the original items by alias, then returns what is left of
        /// FlatItems. A null engine gives an empty list. Flat items whose input or non-null
        /// destination is missing are logged and removed after both loops. Calculations are never
        /// removed; a calculation input alias that is not a key in originalitems is left out.
        /// </summary>
        public static List<Resource> CreateVirtualCacheItems(DataTransferEngine thevirtualserver, Dictionary<string, EItem> originalitems)
        {
            List<Resource> resources = new List<Resource>();
            if (thevirtualserver == null)
                return resources;
            List<string> TempIDsToRemove = new List<string>();
            foreach (EVirtualItem virtualitem in thevirtualserver.FlatItems.Values)
            {
                //We need to go back to using the OPC Item if possible
                if (virtualitem.Watchdog.Configured)
                    virtualitem.Watchdog.Triggers.ForEach(t => t.SetItem(virtualitem));
                
                foreach (string inputitem in virtualitem.InputAliases)
                {
                    // A missing input marks the item for removal, but the loop goes on, so inputs
                    // found before and after it are still attached. An item with two missing
                    // inputs is listed once per missing input.
                    if(!originalitems.ContainsKey(inputitem)){
                        TempIDsToRemove.Add(virtualitem.BrowsePath);
                        LogTrace.WriteError("22013150 - There was an error loading item from configuration. Can not find the input item: " + inputitem + ". Virtual ID: " + virtualitem.BrowsePath);
                        continue;
                    }
                    EItem theeitem = originalitems[inputitem];
                    virtualitem.AddInputItem(theeitem);
                    // Tag on the original item points to the last virtual item linked to it, so an
                    // input shared by several items ends up tagged with the one processed last.
                    theeitem.Tag = virtualitem;
                }
                // A null destination keeps the item with no destination, while a non-null alias
                // that is not found marks the item for removal.
                if ((virtualitem.DestinationAlias != null) && originalitems.ContainsKey(virtualitem.DestinationAlias))
                {
                    virtualitem.SetDestinationItem(originalitems[virtualitem.DestinationAlias]);
                    virtualitem.DestinationItem.Tag = virtualitem;
                } else if(virtualitem.DestinationAlias != null) {
                    TempIDsToRemove.Add(virtualitem.BrowsePath);
                    LogTrace.WriteError("22013151 - There was an error loading item from configuration. Can not find the destination item: " + virtualitem.DestinationAlias + ". Virtual ID: " + virtualitem.BrowsePath);
                }else{
                    continue;
                }
            }
            //If there are any calculations, link and finish setting up those as well
            foreach (EVirtualItem calculationitem in thevirtualserver.Calculations.Values)
            {
                //We need to go back to the opc item.
                if (calculationitem.Watchdog.Configured)
                    calculationitem.Watchdog.Triggers.ForEach(t => t.SetItem(calculationitem));

                foreach (string inputitem in calculationitem.InputAliases)
                {
                    if (!originalitems.TryGetValue(inputitem, out EItem theeitem))
                        continue;
                    calculationitem.AddInputItem(theeitem);
                    theeitem.Tag = calculationitem;
                }
                // An unknown destination alias leaves the calculation without a destination, and
                // nothing is logged.
                if (calculationitem.DestinationAlias != null && originalitems.ContainsKey(calculationitem.DestinationAlias))
                {
                    calculationitem.SetDestinationItem(originalitems[calculationitem.DestinationAlias]);
                    calculationitem.DestinationItem.Tag = calculationitem;
                }
            }
            // Removal waits until both loops finish so that FlatItems is not changed while its
            // Values are being enumerated. Entries are removed by their browse path key.
            foreach (string str in TempIDsToRemove)
            {
                thevirtualserver.FlatItems.Remove(str);
            }
            // Only FlatItems go into the result; calculations are linked in place on the engine
            // but are not returned.
            resources.AddRange(thevirtualserver.FlatItems.Values.Cast<Resource>());
            return resources;
        }

        /// <summary>
        /// Rebuilds a VirtualBranch tree and its virtual items from an xmlBranch tree, returning
        /// every branch and item created, with children listed before their parent branch. Items
        /// without a DestinationItem parameter, or whose destination is not an original item, are
        /// skipped. Input aliases that are not original items are dropped without notice.
        /// </summary>
        static List<Resource> AddAllBranches(DataTransferEngine theserver, xmlBranch cachebranch, VirtualBranch parentbranch, Dictionary<string, EItem> originalitems) {
            List<Resource> resources = new List<Resource>();
            //Add the branches
            foreach (xmlBranch bran in cachebranch.Branches)
            {
                // Each branch is built and filled recursively before it is registered with its
                // parent under its identifier.
                VirtualBranch branch = new VirtualBranch(parentbranch, bran.Parameters[xmlBranch.ParameterConstants.Name], bran.Parameters[xmlBranch.ParameterConstants.BranchID], false); //this will attach the branch to the server
                //Add child branches
                List<Resource> resourceitems = AddAllBranches(theserver, bran, branch, originalitems);
                parentbranch.Branches.Add(branch.GetIdentifier(), branch);
                resources.AddRange(resourceitems);
                resources.Add(branch);
            }
            //Add items within branch
            foreach (xmlItem item in cachebranch.Items)
            {
                string expression = item.Parameters[xmlItem.ParameterConstants.Expression];

                List<Resource> inputitems = new List<Resource>();
                string inputexpression = item.Parameters[xmlItem.ParameterConstants.InputItems];
                // Input aliases are pulled out of the InputItems text using the original item
                // keys; any that are not found in originalitems are dropped below.
                List<string> aliases = EVirtualItem.GetAliasesFromInputItems(inputexpression, originalitems.Keys.ToList());
                foreach (string originalidentifier in aliases)
                {
                    EItem oitem;
                    originalitems.TryGetValue(originalidentifier, out oitem);
                    if (oitem != null)
                    {
                        inputitems.Add(oitem);
                    }
                }

                string destinationitemstr;
                if (item.Parameters.ContainsKey(xmlItem.ParameterConstants.DestinationItem))
                    destinationitemstr = item.Parameters[xmlItem.ParameterConstants.DestinationItem];
                else continue; //Unfinished item can not be added breaks in some cases otherwise.
                EItem destinationitem;
                originalitems.TryGetValue(destinationitemstr, out destinationitem);
                if (destinationitem == null) //somebody deleted an item from the original server - this will occur
                    continue;
                string name = item.Parameters[xmlItem.ParameterConstants.Name];
                string datatypestr = item.Parameters[xmlItem.ParameterConstants.DataType];
                // The type lookup does not throw and ignores case. An unknown type name gives
                // null, which is passed on as the item's type.
                Type theType = Type.GetType(datatypestr, false, true);
                EVirtualItem vitem = null;
                // With no parent branch, the item belongs directly to the engine.
                if (parentbranch == null) vitem = new EVirtualItem(theserver, inputitems, name, theType, expression, null, destinationitem, false, false);
                else vitem = new EVirtualItem(parentbranch, inputitems, name, theType, expression, null, destinationitem, false, false);

                string updaterate = item.Parameters[xmlItem.ParameterConstants.UpdateRate];
                int rate = -1;
                // A missing or non-numeric rate falls back to 1000; for example, 500 stays 500 and
                // an empty value becomes 1000.
                if (!int.TryParse(updaterate, out rate)) rate = 1000;
                vitem.Properties.UpdateRate = rate;
                // The item is registered in the same container it was created under, keyed by its
                // identifier.
                if (parentbranch == null) theserver.Items.Add(vitem.GetItemIdentifier(), vitem);
                else parentbranch.Items.Add(vitem.GetItemIdentifier(), vitem);

                resources.Add(vitem);
            }
            return resources;
        }

        /// <summary>
        /// Converts each Branch child of the element with AddChildItems and appends the results to
        /// cacheitem's branches in document order.
        /// </summary>
        static void ProcessBranches(xmlBranch cacheitem, XElement xbranch) {
            foreach (XElement branch in xbranch.Elements(xmlBranch.ParameterConstants.Branch).ToList()) {
                xmlBranch branch2 = ResourceTransformations.AddChildItems(branch);
                cacheitem.Branches.Add(branch2);
            }
        }
        /// <summary>
        /// Public entry for saving both files: the original items go to the cache file in merge
        /// mode, then the engine is written over the bridge file.
        /// </summary>
        public static void SaveSetup(List<EItem> originalitems, DataTransferEngine virtualserver, string originalfilelocation, string virtualfilelocation) {
            SaveCacheItems(originalitems, virtualserver, originalfilelocation, virtualfilelocation);
        }

        /// <summary>
        /// Reloads the original cache on every call and scans it in order. An item matches when its
        /// browse path, its server's ProgID identifier and its computer's browse path all equal
        /// those of ItemToFind, ignoring case. Returns the first match, or null. Only items that
        /// have an alias are searched, because the alias-keyed lookup leaves the others out.
        /// </summary>
        internal static EItem GetItem(EItem ItemToFind, string originalfilelocation) {
            //retrieve the original items
            Dictionary<string, EItem> originalitems = GetOriginalItems(originalfilelocation);

            foreach (KeyValuePair<string, EItem> original in originalitems) {
                if (original.Value.BrowsePath.ToUpper() == ItemToFind.BrowsePath.ToUpper() &&
                  original.Value.Server.GetProgIDIdentifier().ToUpper() == ItemToFind.Server.GetProgIDIdentifier().ToUpper() &&
                  original.Value.Server.Computer.BrowsePath.ToUpper() == ItemToFind.Server.Computer.BrowsePath.ToUpper()
                  ) {
                    return original.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Overwrites the file at cachefilelocation with the serialized engine; nothing is merged.
        /// </summary>
        public static void UpdateItems(DataTransferEngine virtualserver, string cachefilelocation) {
            SaveVirtualCacheItems(cachefilelocation, virtualserver);
        }

        private static string Branchholdername = "__Undefined";
    }


}

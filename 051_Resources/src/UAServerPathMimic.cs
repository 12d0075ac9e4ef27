/*
 * Represents a shortcut to a node deep inside another server's browse tree, presented as a server
 * in its own right. The constructor strips the computer level and the mimic ID from the given path
 * and stores the result. On the first Browse, that path is walked one segment at a time from the
 * base server's top-level resources, and the resource it reaches is cached. Later Browse calls
 * return that resource's children. Static helpers build shortcut instances, turn them to and from
 * XML, and build an options document. ReadXml and WriteXml add the two path fields to the base
 * class's XML.
 */
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// 3/7/2024 modified class to convert original ShortcutServerCrawling.txt behavior (see below)
    /// </summary>
    /// <remarks>
    /// 9/6/2023 created a descendant of UAServer class as a place holder for path characteristics which will allow the 
    /// class to "redirect" data retrieval to another OPC Express UA Server. It will be used by the path crawling coroutine.
    /// Once added to the download list the downstream classes will need to handle the differences.
    /// </remarks>
    /// 
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public class UAServerPathMimic : UAServerMimic, IXmlSerializable
    {
        /// <summary>
        /// Path that Browse resolves, with the computer and mimic ID removed; null or empty makes
        /// Browse list the server root instead.
        /// </summary>
        string TrimmedShortcutPath { get; set; }
        /// <summary>
        /// Last segment of the path given to the constructor, or the value read back from XML.
        /// </summary>
        public string ShortcutName { get; private set; }
        public string ServerPrefix { get; set; }

        /// <summary>
        /// Cached result of resolving TrimmedShortcutPath; it stays null until a Browse resolves
        /// the path.
        /// </summary>
        public Resource ShorcutResource { get; private set; }
        /// <summary>
        /// Stays empty until BrowseShortcutResources reaches the last segment of the path.
        /// </summary>
        public string ShortcutPath { get; private set; } = "";

        public static string DllName { get; private set; } = $"Shortcut Server Plugin.dll";

        public Dictionary<string, Resource> ShortcutResources { get; private set; } = new Dictionary<string, Resource>();
        /// <summary>
        /// Static, so setting it switches every instance to returning ShortcutResources from
        /// Browse.
        /// </summary>
        public static bool AllowMultipleShortcutPaths { get; set; } = false;
        public bool UseLocalDatapool { get; set; } = false;

        /// <summary>
        /// Final Product for Shortcut Creation
        /// </summary>
        public UAServerPathMimic()
            : base()
        {

        }

        /// <summary>
        /// Takes off the computer item at the beginning of the path
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="serverdescription"></param>
        /// <param name="shortcut_path">The path that the user would like to client to display</param>
        public UAServerPathMimic(Resource parent, ApplicationDescription serverdescription, string mimicserverid, string shortcut_path) : base(parent, serverdescription, mimicserverid)
        {
            // Must be copied before the next two calls, because both split the path on this
            // separator.
            DirectoryPathSeparator = parent.DirectoryPathSeparator;
            TrimmedShortcutPath = GetTrimmedShortcutPath(shortcut_path);
            ShortcutName = GetShortcutName(shortcut_path, DirectoryPathSeparator);
        }

        //init the computer and other miscellaneous items
        public void Initialize()
        {
            // Takes the host from Url, so Url must already hold a parsable URI when this is
            // called.
            if (Computer == null)
                Computer = new EComputer(null, new UriBuilder(Url).Host);
        }

        public override List<Resource> Browse()
        {
            // With no shortcut path, this acts as a normal server and browses from its own root.
            if (string.IsNullOrEmpty(TrimmedShortcutPath))
                return base.Browse(this);

            if (AllowMultipleShortcutPaths)
            {
                // Each stored shortcut resource is browsed, and the resources themselves are
                // returned rather than their children.
                foreach (var _kvp in ShortcutResources)
                {
                    _kvp.Value.Browse();
                }

                return ShortcutResources.Values.ToList();
            }

            // Resolution is lazy; if it fails, ShorcutResource stays null and the next Browse
            // tries again.
            if (ShorcutResource == null)
                BrowseShortcutResources(TrimmedShortcutPath);

            return ShorcutResource?.Browse() ?? new List<Resource>();
        }

        private string TrimComputerLevel(string shortcut_path)
        {
            // Drops every segment equal to the parent's BrowsePath, wherever it appears, then
            // rejoins the rest with the same separator.
            string[] split = shortcut_path.Split(new[] { DirectoryPathSeparator }, StringSplitOptions.None);
            List<string> shortcutPath = new List<string>();

            for (int i = 0; i < split.Count(); i++)
            {
                if (!split[i].Equals(this.Parent.BrowsePath)) {
                    shortcutPath.Add(split[i]);
                }
            }

            return String.Join(DirectoryPathSeparator, shortcutPath.ToArray());
        }

        private string GetTrimmedShortcutPath(string shortcut_path)
        {
            // Example with separator "->", parent path "HOST" on the local machine and mimic ID
            // "Srv": "HOST (This Computer)->Srv->Folder->Tag" gives "Folder->Tag".
            string[] split = shortcut_path.Split(new[] { DirectoryPathSeparator }, StringSplitOptions.None);
            List<string> shortcutPath = new List<string>();

            for(int i = 0; i < split.Count(); i++)
            {
                string path_object = split[i];

                //we are removing the computer from the path
                if(i == 0)
                {
                    // Only the first segment is cleaned of the marker; the cleaned value is used
                    // for comparisons, but the raw split segment is what gets kept.
                    path_object = path_object.Replace("(This Computer)", String.Empty).Trim();

                    try
                    {
                        // If constructing the EComputer throws, the first segment is not skipped
                        // here and falls through to the mimic-ID check below.
                        EComputer computer = new EComputer(null, Parent.BrowsePath);
                        if (computer.IsLocal && path_object.Equals(Parent.BrowsePath))
                            continue;
                    }
                    catch(Exception e)
                    {

                    }
                }

                // Any segment equal to the mimic ID is dropped, at any position.
                if (!path_object.Equals(TheMimicID))
                {
                    if (i > 0 && !path_object.Equals(this.Parent.BrowsePath))
                        shortcutPath.Add(split[i]);
                    else
                        shortcutPath.Add(split[i]);
                }
            }

            // The result is always joined with "->", whatever DirectoryPathSeparator is.
            return String.Join("->", shortcutPath.ToArray());
        }

        private void BrowseShortcutResources(string shorcut_path)
        {
            string[] split = shorcut_path.Split(new[] { DirectoryPathSeparator }, StringSplitOptions.None);
            Resource previous_resource = null;

            for (int i = 0; i < split.Count(); i++)
            {

                if (i == 0)
                {
                    // The first segment is matched against the server's top-level resources, by
                    // original name or by friendly name, and the first match is taken.
                    List<Resource> resources = base.Browse();
                    var result = resources.Where(r => r.GetOriginalName.Equals(split[i]) || r.UserFriendlyName.Equals(split[i]));
                    if (result != null)
                    {
                        previous_resource = result.FirstOrDefault();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    //each iteration through the loop will result in a recast - starting with a branch.
                    if (previous_resource is EBranch branch)
                    {
                        branch.Browse();
                        // Each later segment is looked up only among the current branch's
                        // sub-branches after browsing it. If nothing matches, previous_resource
                        // becomes null, and no later step can set the shortcut.
                        var result = branch.Branches.Values.Where(r => r.GetOriginalName.Equals(split[i]) || r.UserFriendlyName.Equals(split[i]));
                        if (result != null)
                        {
                            previous_resource = result.FirstOrDefault();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (previous_resource is Resources.EItem item)
                    {
                        // An item cannot be descended into, so it is recorded as the shortcut and
                        // previous_resource stays on it for the remaining segments.
                        ShorcutResource = item;
                    }
                }

                if (i == split.Count() - 1 && previous_resource != null)
                {
                    // Reached only on the last segment with a match; a failed lookup leaves
                    // ShorcutResource unset unless an item was hit earlier.
                    ShorcutResource = previous_resource;
                    ShortcutPath = ShorcutResource.BrowsePath;

                    if(ShorcutResource is EBranch branch)
                    {
                        if (!ShortcutPath.Contains(branch.Server.ProgID))
                        {
                            // Example: a branch whose server ProgID is "Srv" and whose BrowsePath
                            // is "Folder->Sub" gives "Srv.Folder->Sub".
                            ShortcutPath = $"{branch.Server.ProgID}.{ShortcutPath}";
                            Console.WriteLine("ShortcutPath set to \"{0}\"", ShortcutPath);
                        }
                    }
                }
            }
        }

        private void BrowseShortcutResources()
        {
            try
            {

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public static string GetShortcutPath(Resource resource)
        {
            // Removes every occurrence of this machine's name followed by the separator. On
            // machine "HOST", "HOST->Srv->Tag" becomes "Srv->Tag"; paths of other computers are
            // left unchanged.
            return resource.BrowsePath.Replace($"{System.Environment.MachineName}{resource.DirectoryPathSeparator}", string.Empty);
        }
        public static string GetShortcutName(string shortcut_path, string separator = "->")
        {
            // Split always yields at least one element, so an empty path gives an empty name,
            // while a null path throws.
            return shortcut_path.Split(new[] { separator }, StringSplitOptions.None).LastOrDefault();
        }

        //deserializing WITHOUT the constructor - use basic C# serialization
        public static UAServerPathMimic XmlToUAServerPathMimic(string xml_string)
        {
            // Any failure, including XML whose root is not a "Server" element, returns null
            // instead of throwing.
            try
            {
                var xml_serializer = new XmlSerializer(typeof(UAServerPathMimic));
                {
                    using (StringReader read = new StringReader(xml_string))
                    {
                        // DTD processing is prohibited and no resolver is set, so the input cannot
                        // pull in external entities.
                        using (XmlReader reader = new XmlTextReader(read) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                        {
                            if (xml_serializer.CanDeserialize(reader))
                            {
                                var un_resource = xml_serializer.Deserialize(reader) as UAServerPathMimic;
                                return un_resource;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public static UAServerMimic XmlToUAServerMimic(string xml_string)
        {
            try
            {
                // Same steps as above but for the base type; null means the XML could not be read
                // as a UAServerMimic.
                var xml_serializer = new XmlSerializer(typeof(UAServerMimic));
                {
                    using (StringReader read = new StringReader(xml_string))
                    {
                        using (XmlReader reader = new XmlTextReader(read) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                        {
                            if (xml_serializer.CanDeserialize(reader))
                            {
                                var un_resource = xml_serializer.Deserialize(reader) as UAServerMimic;
                                return un_resource;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public static string SerializeToXml(UAServerPathMimic server)
        {


            var sb = new StringBuilder();
            // Default writer settings, so the output keeps its XML declaration and namespace
            // attributes, unlike SerializeToXmlString.
            using (XmlWriter xw = XmlWriter.Create(sb))
            {
                XmlSerializer x = new XmlSerializer(typeof(UAServerPathMimic));
                x.Serialize(xw, server);
            }

            return sb.ToString();
        }

        public static string SerializeToXmlString(UAServerPathMimic server)
        {
            //this causes the xmlns attributes to be left off in the Shortcut (when saved to file)
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Leaving out the declaration lets SerializeToXmlDocument put this string into a
            // document fragment, which does not accept a declaration.
            settings.OmitXmlDeclaration = true;
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

            StringBuilder stringBuilder = new StringBuilder();
            using (var xw = XmlWriter.Create(stringBuilder, settings)) //<-passes above configuration
            {
                XmlSerializer x = new XmlSerializer(typeof(UAServerPathMimic));
                x.Serialize(xw, server, ns);
            }

            return stringBuilder.ToString();
        }

        public static XmlDocument SerializeToXmlDocument(UAServerPathMimic server)
        {
            if (server == null)
                return null;

            XmlDocument document = new XmlDocument();

            //get the shortcut as an XML string
            XmlDocumentFragment fragment = document.CreateDocumentFragment();
            // Gives a document shaped as <Root><Server .../></Root>.
            fragment.InnerXml = SerializeToXmlString(server);

            XmlElement root = document.CreateElement("Root");
            root.AppendChild(fragment);
            document.AppendChild(root);

            return document;
        }

        public static XmlDocument SerializeXmlOptions(Resource resource)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("Root");

            XmlElement Server = document.CreateElement("Options");
            // Produces <Root><Options Path="..." Name="..."/></Root>, where Path has this
            // machine's prefix removed and Name is the last BrowsePath segment.
            Server.SetAttribute("Path", GetShortcutPath(resource));
            Server.SetAttribute("Name", GetShortcutName(resource.BrowsePath, resource.DirectoryPathSeparator));

            root.AppendChild(Server);
            document.AppendChild(root);

            return document;

        }

        //Break the string on the "->" delimiter and return the second element
        private static string GetProgID(string path)
        {
            // Example: "HOST->Srv->Tag" gives "Srv"; a path with no "->" comes back unchanged.
            var progID = path.Split(new[] { "->" }, StringSplitOptions.None);
            if (progID.Count() > 1)
                return progID[1];

            return path;
        }
        private static UriBuilder DataPoolDiscoveryURI()
        {
            // Points at this machine's datapool.
            return DataPoolDiscoveryURI(Environment.MachineName);
        }
        private static UriBuilder DataPoolDiscoveryURI(string computer_name)
        {
            //Constructs a UriBuilder that can be used for directing to the datapool of another computer
            return new UriBuilder("opc.tcp", computer_name, 57888, "opcexpert");
        }

        /// <summary>
        /// The resource must be an EBranch or an EServer; for anything else, progID is read through
        /// a null cast and throws.
        /// </summary>
        public static UAServerPathMimic CreateMimicPathServer(string computer, Resource resource, bool tunnel = true)
        {
            computer = computer.Replace("(This Computer)", string.Empty).Trim();
            
            EComputer mimic_computer = new EComputer(null, computer);

            string progID;

            if(resource is EBranch branch)
            {
                progID = branch.Server.ProgID;
            }
            else
            {
                progID = (resource as EServer).ProgID;
            }

            // Applies only to a non-tunnelled EServer. Because tunnel is false here, the inner
            // test reduces to the server's computer not being local, and in that case the server's
            // BrowsePath becomes the ID and the mimic is placed on this machine.
            if (resource is EServer server && !tunnel)
            {
                //We should no longer use this structure - BrowsePath returns the identifier - not desired for this use case
                if(!(server.Computer.IsLocal && !tunnel))
                {
                    progID = (resource as EServer).BrowsePath;
                    mimic_computer = new EComputer(null, Environment.MachineName);
                }
            }

            // Example: computer "HOST" and ProgID "Srv" give the name "HOST->Srv Shortcut".
            LocalizedText description = new LocalizedText(computer + "->" + progID + " Shortcut");

            ApplicationDescription serverDescription = new ApplicationDescription
            {
                DiscoveryUrls = new StringCollection { DataPoolDiscoveryURI(tunnel ? computer : Environment.MachineName).ToString() },
                ApplicationName = description,
            };

            var shortcutPath = resource.BrowsePath;

            // Example: a non-tunnelled EBranch on a remote computer keeps that computer as its
            // parent but reads through this machine's datapool, so it is flagged. A remote EServer
            // never reaches here, since its mimic computer was switched to this machine.
            if (!mimic_computer.IsLocal && !tunnel)
            {
                return new UAServerPathMimic(mimic_computer, serverDescription, progID, shortcutPath) { UseLocalDatapool = true };
            }

            return new UAServerPathMimic(mimic_computer, serverDescription, progID, shortcutPath);
        }

        //Overridden methods for I_XmlSerializable - ensure UAServerPathMimic Implements Any Stored Variables 
        #region For Xml Serialization

        public new XmlSchema GetSchema()
        {
            return base.GetSchema();
        }

        /// <summary>
        /// Because the class lists IXmlSerializable again, XmlSerializer calls these hiding methods
        /// rather than the base ones. A missing attribute leaves the matching property null.
        /// </summary>
        public new void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            TrimmedShortcutPath = reader.GetAttribute("TrimmedShortcutPath");
            ShortcutName = reader.GetAttribute("ShortcutName");
        }

        public new void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // Only these two shortcut fields are written here; ShortcutPath, ServerPrefix and
            // UseLocalDatapool are not added by this method.
            writer.WriteAttributeString("TrimmedShortcutPath", TrimmedShortcutPath);
            writer.WriteAttributeString("ShortcutName", ShortcutName);
        }
        #endregion //For Xml Serialization

    }
}

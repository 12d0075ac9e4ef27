/*
 * Pairs an EItem with a string identifier and round-trips only that identifier through XML, as an
 * ItemID attribute. After ReadXml, EItem stays unset. GetApiItemID builds an identifier from the
 * item's kind and its server's ProgID. A static, lock-guarded cache of Resource objects lets
 * GetUniqueID and ReferenceCheck reuse computer, server and item objects for paths seen before
 * instead of creating new ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using CommonInterfaces;

using Opc.Ua;

using Resources;
using Resources.Extensions;

namespace ExpertModals
{
    public class BrowserTrendItem: IXmlSerializable
    {
        public EItem EItem
        {
            get; set;
        }

        public string ItemID
        {
            get; set;
        }

        public BrowserTrendItem()
        {
        }

        public BrowserTrendItem(EItem item)
        {
            EItem = item;
            // The datapool identifier, joined with "->", is the value that WriteXml stores.
            ItemID = item.GetDatapoolIdentifier(true, "->");
        }

        /// <summary>
        /// REST API items return their browse path unchanged. Other items get an id that depends on
        /// the server's ProgID, compared case-insensitively through ToLower.
        /// </summary>
        public static string GetApiItemID(EItem item)
        {
            if (item is RestApiItem)
            {
                return (item as RestApiItem).ApiBrowsePath;
            }

            else
            {
                string id = item.GetItemIdentifier();
                // An empty ProgID triggers Connect before the ProgID is read on the next line.
                if (string.IsNullOrEmpty(item.Server.ProgID)) {
                    item.Server.Connect();
                }
                string sProgIDLower = item.Server.ProgID.ToLower();

                // For archive servers the id gets the namespace 2 prefix if it lacks one. For
                // example, "Tank1" becomes "ns=2;s=Tank1" and is returned as
                // "ProgID->ns=2;s=Tank1". This check runs first because such ProgIDs contain
                // "opcexpert" but do not end with it.
                if (sProgIDLower.Contains("opcexpertarchiveserver")) {
                    if (!id.StartsWith(string.Format("ns={0};s=", 2))) {
                        id = string.Format("ns={0};s={1}", 2, id);
                    }
                }

                else if (sProgIDLower.EndsWith("opcexpert")) {
                    // ProgIDs ending in "opcexpert" have the prefix removed and return the bare
                    // id, with no ProgID in front.
                    if (id.StartsWith(string.Format("ns={0};s=", 2))) {
                        // Passing a count of 1 removes only the first match, which the StartsWith
                        // check places at the start.
                        id = regex.Replace(id, string.Empty, 1);
                    }
                    return id;
                }

                // Every other ProgID is joined to the id with "->".
                return string.Format("{0}->{1}", item.Server.ProgID, id);
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Only the ItemID attribute is read, so EItem remains null on a deserialized item.
            ItemID = reader.GetAttribute("ItemID");
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ItemID", ItemID);
        }

        // cache the item discovery so we don't have to redo it over and over.
        private static List<Resource> m_Resources = new List<Resource>();
        /// <summary>
        /// Regex.Escape makes the pattern match the literal "ns=2;s=" prefix, which GetApiItemID
        /// strips.
        /// </summary>
        private static Regex regex = new Regex(Regex.Escape(string.Format("ns={0};s=", 2)));

        /// <summary>
        /// Translates the path into its expert form, then finds or creates cached objects for the
        /// translated computer, server and path. The returned key joins the original computer and
        /// server strings with the corrected path, so the lookup and the key can use different
        /// computer and server values.
        /// </summary>
        private static string GetUniqueID(string sComputer, string sServer, string sItemPath, out UAServer _UAServ, out UAItem _UAItem)
        {
            string sComputerDump = "";
            string sServerDump = "";
            bool b = false;
            string corrected_sitempath = Interfaces.TranslatePathToExpert(sComputer, sServer, sItemPath, "->", out sComputerDump, out sServerDump, out b);

            // **************** GET THE OBJECTS ******

            ReferenceCheck(sComputerDump, sServerDump, corrected_sitempath, b, out _UAServ, out _UAItem);
            return sComputer + sServer + corrected_sitempath;
        }

        private static object ReferenceLock = new object();
        /// <summary>
        /// The lock makes each find-or-add step atomic on the shared list. Without it, concurrent
        /// calls could both miss an entry and add duplicates.
        /// </summary>
        private static void ReferenceCheck(string sComputer, string sServer, string sItemPath, bool bItemHadNodeIdAlready, out UAServer _UAServ, out UAItem _UAItem)
        {
            lock (ReferenceLock)
            {

                // first, find the computer resource...

                string sCompTemp = sComputer;
                EComputer _UAComp = m_Resources.FirstOrDefault(x => x is EComputer && (x as EComputer).BrowsePath == sCompTemp) as EComputer;
                if (_UAComp == null)
                {
                    _UAComp = new EComputer(null, sComputer);
                    m_Resources.Add((Resource)_UAComp);
                }

                // then the server resource
                string sServerTemp = sServer;
                // A server matches on both its Url and its computer's browse path, so the same Url
                // under two computers gives two cached servers.
                _UAServ = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == sServerTemp && (x as EServer).Computer.BrowsePath == sCompTemp) as UAServer;
                if (_UAServ == null)
                {
                    _UAServ = new UAServer(_UAComp, sServer);
                    m_Resources.Add(_UAServ);
                }

                // then, the item resource
                if (sItemPath == null)
                {
                    _UAItem = null;
                    return;
                }

                Opc.Ua.ReferenceDescription re = null;
                // A path that was not already a node id becomes a string identifier in namespace
                // index 2. Otherwise the string itself is parsed as a full node id, such as
                // "ns=2;s=Tank1".
                if (!bItemHadNodeIdAlready)
                {
                    re = new Opc.Ua.ReferenceDescription() {
                        NodeId = new ExpandedNodeId(sItemPath, 2),
                        BrowseName = new QualifiedName(sItemPath),
                        DisplayName = new LocalizedText(sItemPath)
                    };
                }
                else
                {
                    re = new Opc.Ua.ReferenceDescription() {
                        NodeId = new ExpandedNodeId(sItemPath),
                        BrowseName = new QualifiedName(sItemPath),
                        DisplayName = new LocalizedText(sItemPath)
                    };
                }
                

                string sPathTemp = sItemPath;
                // Items are matched by browse path alone, whatever their server. The description
                // built above is used only when a new item is created.
                _UAItem = m_Resources.FirstOrDefault(x => x is UAItem && (x as Resource).BrowsePath == sPathTemp) as UAItem;
                if (_UAItem == null)
                {
                    _UAItem = new UAItem(_UAServ, re);
                    m_Resources.Add(_UAItem);
                }
            }
        }
    }
}

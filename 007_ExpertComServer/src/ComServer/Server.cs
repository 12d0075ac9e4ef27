using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Opc;
using Opc.Da;
using OpcRcw.Comn;
using OpcRcw.Hda;

namespace ComServer
{
    /// <summary>
    /// The server object the class factory hands to each classic client (as IOPCServer): one per connection,
    /// wrapping the managed Data Access server of that connection and passing every call on to it. It keeps the
    /// HDA browse position that HdaBrowser forwards to, and tells the factory when the server shuts down so that the
    /// factory releases it. In-process clients reach it by its ProgID.
    /// </summary>
    [ComVisible(true)]
    [ProgId("OPC.Expert.Classic.Server")]
    [Guid("AAAAAAAA-BBBB-CCCC-DDDD-141126000000")]
    public class Server : OpcRcw.Da.IOPCServer, Opc.Da.IServer, IDisposable
    {
        public delegate void ShutdownEventHandler(Server server);

        /// <summary>Raised when the server shuts down; the factory then releases this connection.</summary>
        public event ShutdownEventHandler ServerShutdown;

        private event ServerShutdownEventHandler ClientShutdown;

        private readonly ExpertComServer.Server m_server;
        private readonly Stack<string> m_hdaPosition = new Stack<string>();
        private bool m_disposed;

        /// <summary>
        /// A connection made in this process by ProgID, without COM: the in-process factory's licence decides as
        /// CreateInstance does; the server gets a new context and its own class id as the argument.
        /// </summary>
        public Server() : this(InProcessContext(), new string[] { typeof(Server).GUID.ToString("B") })
        {
        }

        private static string InProcessContext()
        {
            MyClassFactory.InProcess(new string[] { typeof(Server).GUID.ToString("B") }).ThrowIfNotLicensed();
            // As CreateInstance does, the connection logs under its own context id beside the process log.
            string contextID = Guid.NewGuid().ToString().Substring(0, 8);
            if (Debugging.LogTrace.Initialized)
                Logging.LogManager.GetLogger(contextID).Initialize(Debugging.LogTrace.FolderName, contextID);
            return contextID;
        }

        public Server(string contextID, string[] args)
        {
            m_server = new ExpertComServer.Server(contextID, true, args);
            m_server.DeviceShutdownRequest += OnDeviceShutdown;
        }

        private void OnDeviceShutdown(string reason)
        {
            ClientShutdown?.Invoke(reason);
            ServerShutdown?.Invoke(this);
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            m_server.DeviceShutdownRequest -= OnDeviceShutdown;
            m_server.Dispose();
        }

        #region Opc.Da.IServer
        event ServerShutdownEventHandler Opc.IServer.ServerShutdown
        {
            add { ClientShutdown += value; }
            remove { ClientShutdown -= value; }
        }

        public string GetLocale() => m_server.GetLocale();
        public string SetLocale(string locale) => m_server.SetLocale(locale);
        public string[] GetSupportedLocales() => m_server.GetSupportedLocales();
        public string GetErrorText(string locale, ResultID resultID) => m_server.GetErrorText(locale, resultID);
        public int GetResultFilters() => m_server.GetResultFilters();
        public void SetResultFilters(int filters) => m_server.SetResultFilters(filters);
        public ServerStatus GetStatus() => m_server.GetStatus();
        public ItemValueResult[] Read(Item[] items) => m_server.Read(items);
        public IdentifiedResult[] Write(ItemValue[] values) => m_server.Write(values);
        public ISubscription CreateSubscription(SubscriptionState state) => m_server.CreateSubscription(state);
        public void CancelSubscription(ISubscription subscription) => m_server.CancelSubscription(subscription);
        public BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position) => m_server.Browse(itemID, filters, out position);
        public BrowseElement[] BrowseNext(ref BrowsePosition position) => m_server.BrowseNext(ref position);
        public ItemPropertyCollection[] GetProperties(ItemIdentifier[] itemIDs, PropertyID[] propertyIDs, bool returnValues) => m_server.GetProperties(itemIDs, propertyIDs, returnValues);
        #endregion

        #region IOPCHDA_Browser (through HdaBrowser)
        private string HdaBranch => m_hdaPosition.Count == 0 ? null : m_hdaPosition.Peek();

        private BrowseElement[] BrowseAll(string branch)
        {
            List<BrowseElement> elements = new List<BrowseElement>();
            BrowseFilters filters = new BrowseFilters() { BrowseFilter = browseFilter.all };
            BrowsePosition position;
            elements.AddRange(m_server.Browse(new ItemIdentifier(branch), filters, out position) ?? new BrowseElement[0]);
            while (position != null)
                elements.AddRange(m_server.BrowseNext(ref position) ?? new BrowseElement[0]);
            return elements.ToArray();
        }

        /// <summary>The names at the browse position: branches, leaves, all items below it (flat), or its items by id.</summary>
        public void GetEnum(OPCHDA_BROWSETYPE dwBrowseType, out IEnumString ppIEnumString)
        {
            List<string> names = new List<string>();
            BrowseElement[] elements = BrowseAll(HdaBranch);
            switch (dwBrowseType)
            {
                case OPCHDA_BROWSETYPE.OPCHDA_BRANCH:
                    names.AddRange(elements.Where(e => !e.IsItem).Select(e => e.Name));
                    break;
                case OPCHDA_BROWSETYPE.OPCHDA_LEAF:
                    names.AddRange(elements.Where(e => e.IsItem).Select(e => e.Name));
                    break;
                case OPCHDA_BROWSETYPE.OPCHDA_ITEMS:
                    names.AddRange(elements.Where(e => e.IsItem).Select(e => e.ItemName));
                    break;
                default:
                    Queue<BrowseElement> pending = new Queue<BrowseElement>(elements);
                    while (pending.Count > 0)
                    {
                        BrowseElement e = pending.Dequeue();
                        if (e.IsItem)
                            names.Add(e.ItemName);
                        else
                            foreach (BrowseElement child in BrowseAll(e.ItemName))
                                pending.Enqueue(child);
                    }
                    break;
            }
            ppIEnumString = new EnumString(names);
        }

        public void ChangeBrowsePosition(OPCHDA_BROWSEDIRECTION dwBrowseDirection, string szString)
        {
            switch (dwBrowseDirection)
            {
                case OPCHDA_BROWSEDIRECTION.OPCHDA_BROWSE_UP:
                    if (m_hdaPosition.Count == 0)
                        throw new COMException("The browse position is at the root.", unchecked((int)0x80004005));
                    m_hdaPosition.Pop();
                    break;
                case OPCHDA_BROWSEDIRECTION.OPCHDA_BROWSE_DOWN:
                    BrowseElement branch = BrowseAll(HdaBranch).FirstOrDefault(e => !e.IsItem && e.Name == szString);
                    if (branch == null)
                        throw new COMException("Unknown branch: " + szString, unchecked((int)0x80070057));
                    m_hdaPosition.Push(branch.ItemName);
                    break;
                default:
                    m_hdaPosition.Clear();
                    if (!string.IsNullOrEmpty(szString))
                        m_hdaPosition.Push(szString);
                    break;
            }
        }

        public void GetItemID(string szNode, out string pszItemID)
        {
            BrowseElement element = BrowseAll(HdaBranch).FirstOrDefault(e => e.Name == szNode);
            if (element == null)
                throw new COMException("Unknown node: " + szNode, unchecked((int)0x80070057));
            pszItemID = element.ItemName;
        }

        public void GetBranchPosition(out string pszBranchPos)
        {
            pszBranchPos = HdaBranch ?? string.Empty;
        }

        /// <summary>A string enumerator over a fixed list of names.</summary>
        private class EnumString : IEnumString
        {
            private readonly List<string> m_names;
            private int m_index;

            public EnumString(List<string> names) { m_names = names; }

            public int RemoteNext(int celt, string[] rgelt, out int pceltFetched)
            {
                pceltFetched = 0;
                while (pceltFetched < celt && m_index < m_names.Count)
                    rgelt[pceltFetched++] = m_names[m_index++];
                return pceltFetched == celt ? 0 : 1;
            }

            public void Skip(int celt) { m_index = Math.Min(m_names.Count, m_index + celt); }
            public void Reset() { m_index = 0; }
            public void Clone(out IEnumString ppenum) { ppenum = new EnumString(m_names) { m_index = m_index }; }
        }
        #endregion
    }
}

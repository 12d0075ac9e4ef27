// Stand-in for the COM wrappers of the OPC Classic .NET API (OpcNetApi.Com.dll), namespace OpcCom.Da20: the wrapper of
// a Data Access 2.0 server. It passes every call on to the server object found for the URL and checks item ids by
// asking that server for their properties.
using System;
using System.Collections.Generic;
using Opc;
using Opc.Da;

namespace OpcCom.Da20
{
    /// <summary>A Data Access 2.0 server reached through the factory.</summary>
    public class Server : Opc.Da.IServer
    {
        // Protected, as the COM object of the real wrapper: EServer.GetBrowserInterface reads it by reflection.
        protected readonly Opc.Da.IServer m_server;

        public Server(URL url, Opc.Da.IServer server)
        {
            Url = url;
            m_server = server ?? throw new ArgumentNullException(nameof(server));
            m_server.ServerShutdown += reason => ServerShutdown?.Invoke(reason);
        }

        public event ServerShutdownEventHandler ServerShutdown;

        public URL Url { get; }

        /// <summary>True when the server knows the item id.</summary>
        public bool ElementisValid(string itemID) => ElementisValid(new List<string> { itemID })[0];

        /// <summary>For each item id, true when the server knows it (its data type property can be read).</summary>
        public List<bool> ElementisValid(List<string> itemIDs)
        {
            List<bool> valid = new List<bool>();
            if (itemIDs == null || itemIDs.Count == 0) return valid;
            ItemIdentifier[] ids = itemIDs.ConvertAll(id => new ItemIdentifier(id)).ToArray();
            ItemPropertyCollection[] results = m_server.GetProperties(ids, new PropertyID[] { Property.DATATYPE }, false);
            for (int i = 0; i < ids.Length; i++)
                valid.Add(results != null && i < results.Length && results[i] != null && results[i].ResultID.Succeeded());
            return valid;
        }

        public void Dispose() => m_server.Dispose();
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
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Opc.Ua;
using Resources;
using Resources.InterProcess;

namespace Expert_Server_Configuration
{
    /// <summary>
    /// The client side of a running bridge or archive server: its bridge items, setup (option) items and
    /// summary items, and the server methods that pause, re-rate, poll or turn around its bridges.
    /// The plug-in device is the object named after the service (the DeviceName the creator writes); the
    /// bridge methods are its children, with the ID of the method's name (<see cref="BridgeMethods"/>),
    /// taking the item IDs as an XML list of strings. Each bridge item has a child
    /// "&lt;item ID&gt;.ItemInformation" that holds its <see cref="Expert_Server_Configuration.ItemInformation"/> as XML.
    /// </summary>
    public partial class UAServerManager
    {
        /// <summary>The IDs of the bridge server's methods.</summary>
        public static class BridgeMethods
        {
            public const string ReturnAllItems = "ReturnAllItems";
            public const string GetForwardItems = "GetForwardItems";
            public const string ReturnSummaryItems = "ReturnSummaryItems";
            public const string PauseBridging = "BMPauseBridging";
            public const string ChangeUpdateRate = "BMChangeUpdateRate";
            public const string ChangeForwardUpdateRate = "BMChangeForwardUpdateRate";
            public const string ChangeItemUpdateStatus = "BMChangeItemUpdateStatus";
            public const string PollSourceItems = "BMPollSourceItems";
            public const string ChangeForwardDirection = "BMChangeForwardDirection";
        }

        private const string ItemInformationChild = "ItemInformation";
        private readonly Dictionary<string, ItemInformation> m_iteminformation = new Dictionary<string, ItemInformation>();
        private readonly Dictionary<string, UAItem> m_bridgeitems = new Dictionary<string, UAItem>();

        /// <summary>The object of the plug-in device on the server, which holds the bridge methods.</summary>
        private UABranch DeviceBranch => UAServerHelper.CreateBranchReference(Server, ServiceName);

        private IList<object> CallBridgeMethod(string method, params object[] arguments)
        {
            UABranch device = DeviceBranch;
            UAItem methoditem = UAServerHelper.CreateItemReference(device, method, method);
            return Server.CallMethod(device, methoditem, arguments) ?? new List<object>();
        }

        private static string ToXmlList(IEnumerable<UAItem> items)
        {
            var serializer = new XmlSerializer(typeof(List<string>));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, items.Select(GetItemID).ToList());
                return writer.ToString();
            }
        }

        private static string GetItemID(UAItem item) => item.Item.NodeId.Identifier?.ToString();

        /// <summary>A UA item for an ID the server returned: a full node ID ("ns=0;i=2257", "i=2257") or an item ID of the device.</summary>
        private UAItem CreateItem(string id)
        {
            if (id.StartsWith("i=") || id.StartsWith("ns=0;"))
            {
                var reference = new ReferenceDescription
                {
                    NodeId = new ExpandedNodeId(NodeId.Parse(id)),
                    BrowseName = new QualifiedName(id),
                    DisplayName = new LocalizedText(id),
                };
                return new UAItem(Server, reference);
            }
            return UAServerHelper.CreateItemReference(DeviceBranch, id, id);
        }

        /// <summary>The output of a method that returns item IDs, as UA items.</summary>
        private List<UAItem> ToItems(IList<object> output)
        {
            var ids = (output.FirstOrDefault() as IEnumerable<string>) ?? (output.FirstOrDefault() as string)?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            return ids.Where(i => !string.IsNullOrEmpty(i)).Select(CreateItem).ToList();
        }

        private List<UAItem> RememberItems(List<UAItem> items)
        {
            foreach (UAItem item in items) m_bridgeitems[GetItemID(item)] = item;
            return items;
        }

        /// <summary>The bridge and calculation items the server runs.</summary>
        public List<UAItem> GetBridgeItems() => RememberItems(ToItems(CallBridgeMethod(BridgeMethods.ReturnAllItems, "Items", "")));

        /// <summary>The forward items of the store and forwards the server runs.</summary>
        public List<UAItem> GetForwardBridgeItems() => RememberItems(ToItems(CallBridgeMethod(BridgeMethods.GetForwardItems, "Items", "")));

        /// <summary>Each setup item (the options of one server the bridge uses) with the option items under it.</summary>
        public Dictionary<UAItem, List<UAItem>> GetSetupItems()
        {
            var output = new Dictionary<UAItem, List<UAItem>>();
            foreach (UAItem setup in ToItems(CallBridgeMethod(BridgeMethods.ReturnAllItems, "Options", "")))
            {
                output[setup] = Server.Browse(setup).OfType<UAItem>().ToList();
            }
            return output;
        }

        /// <summary>The option items of all the servers the bridge uses.</summary>
        public List<UAItem> GetServerOptionItems() => GetSetupItems().SelectMany(s => s.Value.Count > 0 ? s.Value : new List<UAItem> { s.Key }).ToList();

        /// <summary>The items the summary page of a forward server shows.</summary>
        public List<UAItem> GetAllSummaryItems() => ToItems(CallBridgeMethod(BridgeMethods.ReturnSummaryItems));

        /// <summary>Writes changed option items to the server.</summary>
        public List<ItemContainer> WriteOptions(List<ItemContainer> options) => Server.WriteItems(options);

        public bool ChangePauseStatus(List<UAItem> items, bool pause) => Call(items, BridgeMethods.PauseBridging, pause.ToString());

        public bool ChangeUpdateRate(List<UAItem> items, int updaterate) => Call(items, BridgeMethods.ChangeUpdateRate, updaterate.ToString());

        public bool ChangeForwardUpdateRate(List<UAItem> items, int updaterate) => Call(items, BridgeMethods.ChangeForwardUpdateRate, updaterate.ToString());

        /// <summary>Turns the ItemInformation updates of the items on or off.</summary>
        public bool ChangeUpdatesEnabled(List<UAItem> items, bool enable) => Call(items, BridgeMethods.ChangeItemUpdateStatus, enable.ToString());

        /// <summary>Turns single ItemInformation members of each item on or off (one status an item).</summary>
        public bool ChangeUpdatesEnabled(List<UAItem> items, List<ItemInformationStatus> statuses)
        {
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, statuses);
                return Call(items, BridgeMethods.ChangeItemUpdateStatus, Convert.ToBase64String(stream.ToArray()));
            }
        }

        /// <summary>Reads the sources ("Input") or destinations ("Output") of the items again.</summary>
        public IList<object> PollSourceItems(List<UAItem> items, string direction)
        {
            if (items == null || items.Count == 0) return new List<object>();
            return CallBridgeMethod(BridgeMethods.PollSourceItems, ToXmlList(items), direction);
        }

        /// <summary>Starts (Forward) or stops the reverse direction of forward items.</summary>
        public bool ChangeForwardItemDirection(List<UAItem> items, EVirtualItem.Direction direction) => Call(items, BridgeMethods.ChangeForwardDirection, direction.ToString());

        private bool Call(List<UAItem> items, string method, string argument)
        {
            if (items == null || items.Count == 0) return false;
            try
            {
                CallBridgeMethod(method, ToXmlList(items), argument);
                return true;
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("The call of " + method + " on " + ServiceName + " failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The ItemInformation of a bridge item as the server last published it, read when it is not
        /// known yet; <see cref="RefreshItems"/> reads all of them again.
        /// </summary>
        public ItemInformation GetItemInformation(UAItem item)
        {
            if (item == null) return new ItemInformation();
            string id = GetItemID(item);
            if (!m_iteminformation.TryGetValue(id, out ItemInformation information))
            {
                m_bridgeitems[id] = item;
                ReadItemInformation(new List<string> { id });
                m_iteminformation.TryGetValue(id, out information);
            }
            return information ?? new ItemInformation();
        }

        /// <summary>Reads the ItemInformation of every known bridge item again.</summary>
        public void RefreshItems()
        {
            if (!Connected) return;
            ReadItemInformation(m_bridgeitems.Keys.ToList());
        }

        private void ReadItemInformation(List<string> ids)
        {
            if (ids.Count == 0 || !Connected) return;
            UABranch device = DeviceBranch;
            var nodes = ids.ToDictionary(id => (EItem)UAServerHelper.CreateItemReference(device, id + "." + ItemInformationChild, ItemInformationChild), id => id);
            foreach (ItemContainer value in Server.ReadItems(nodes.Keys.ToList()) ?? new List<ItemContainer>())
            {
                if (value?.Item != null && nodes.TryGetValue(value.Item, out string id) && StatusCode.IsGood(value.StatusCode))
                    m_iteminformation[id] = ItemInformation.GetItemInformation(value.Value as string);
            }
        }
    }
}

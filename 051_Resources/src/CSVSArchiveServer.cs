using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resources.Drivers;

namespace Resources
{
    /// <summary>
    /// The CSV archive of a store-and-forward server. It archives like CSVBundleServer and hands
    /// the archived rows on as lines (the group row "*", then alias, value, quality, time, MessageID)
    /// through LiveLineUpdate, which StoreAndForward sends to its forward client.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public partial class CSVSArchiveServer : CSVBundleServer
    {
        public CSVSArchiveServer() { }

        /// <summary>
        /// Flag bits of the bad qualities archived when a source server disconnects or reconnects
        /// (the defaults of DataTransferEngine.ServerConnectionStatus).
        /// </summary>
        public enum SpecialQuality
        {
            ServerDisconnected = 54,
            ServerReconnected = 55
        }

        public delegate void LineUpdate(object sender, List<string> lineupdatelist);

        [field: NonSerialized]
        public event LineUpdate LiveLineUpdate;

        public CSVSArchiveServer(Resource parent, string name, CSVSettings settings)
            : base(parent, name, settings)
        {
        }

        /// <summary>
        /// One archive line for the update: alias, value, quality, time as the settings format it, and
        /// the MessageID of the last row archived (the update's own row when it was written alone).
        /// </summary>
        public string ConvertToCsvUpdate(ItemContainer container) => ConvertToCsvUpdate(container, m_messageid);

        private string ConvertToCsvUpdate(ItemContainer container, int messageid)
        {
            return string.Join(",", container.Item.Alias, Convert.ToString(container.Value, CultureInfo.InvariantCulture),
                container.StatusCode.Code, GetItemTime(Settings, container.SourceTimeStamp), messageid);
        }

        /// <summary>
        /// Archives the updates and hands on their lines with the MessageIDs of their rows: the base
        /// numbers the group row ("*") first, then one row per CSV item update.
        /// </summary>
        public override bool WriteItemsUpdate(List<ItemContainer> ItemValues)
        {
            List<string> lines;
            lock (CSVWriteDocumentLock)
            {
                int group = m_messageid + 1;
                if (!base.WriteItemsUpdate(ItemValues)) return false;
                List<ItemContainer> written = ItemValues.Where(c => c.Item is CSVItem).ToList();
                lines = written.Select((c, i) => ConvertToCsvUpdate(c, group + 1 + i)).ToList();
                if (written.Count > 0) lines.Insert(0, "*," + (written[0].Item as CSVItem).Subscription?.Alias + ",," + GetItemTime(Settings, DateTime.Now) + "," + group);
            }
            LiveLineUpdate?.Invoke(this, lines);
            return true;
        }

        /// <summary>
        /// Returns the updates, marked Bad when they could not be archived.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            if (!WriteItemsUpdate(itemstowrite))
                itemstowrite.ForEach(c => c.StatusCode = Opc.Ua.StatusCodes.Bad);
            return itemstowrite;
        }
    }
}

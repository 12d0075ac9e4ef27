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
    /// each archived update on as a line (alias, value, quality, time) through LiveLineUpdate, which
    /// StoreAndForward sends to its forward client.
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
        /// One archive line for the update: alias, value, quality, time as the settings format it.
        /// </summary>
        public string ConvertToCsvUpdate(ItemContainer container)
        {
            return string.Join(",", container.Item.Alias, Convert.ToString(container.Value, CultureInfo.InvariantCulture),
                container.StatusCode.Code, GetItemTime(Settings, container.SourceTimeStamp));
        }

        public override bool WriteItemsUpdate(List<ItemContainer> ItemValues)
        {
            bool result = base.WriteItemsUpdate(ItemValues);
            if (result)
                LiveLineUpdate?.Invoke(this, ItemValues.Where(c => c.Item != null).Select(ConvertToCsvUpdate).ToList());
            return result;
        }

        /// <summary>
        /// Returns the updates that could not be archived.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            return WriteItemsUpdate(itemstowrite) ? new List<ItemContainer>() : itemstowrite;
        }
    }
}

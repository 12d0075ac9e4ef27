using System.Collections.Generic;
using PlugIn;
using PlugIn.Helpers;
using System.Linq;

namespace OPC_Expert_File_Server_Plugin
{
    /// <summary>
    /// Represents a subscription for a file-based OPC server, managing data change events and periodic polling for updated items.
    /// </summary>
    /// <remarks>The FileSubscription class enables clients to monitor and receive updates for a set of items
    /// using a specified update rate. It provides methods to add, remove, and enable or disable items, as well as to poll
    /// for changes and raise events when data changes occur. This class is typically used in scenarios where OPC clients
    /// need to track real-time data from a file source.</remarks>
    public class FileSubscription : DeviceSubscription
    {
        /// <summary>
        /// Gets or sets the interval, in milliseconds, between update operations.
        /// </summary>
        public int UpdateRate { get; set; }

        /// <summary>
        /// Gets or sets the name associated with the file subscription.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the subscription is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Occurs when data has changed. Subscribers can use this event to respond to data updates.
        /// </summary>
        public event DataChange DataChanged;

        /// <summary>
        /// Gets or sets the collection of device items managed by this instance, keyed by their unique names.
        /// </summary>
        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();

        private System.Timers.Timer PollTimer = new System.Timers.Timer();

        /// <summary>
        /// Initializes a new instance of the FileSubscription class with the specified name and update rate.
        /// </summary>
        /// <param name="name">The name to assign to the subscription. This identifies the subscription instance.</param>
        /// <param name="updaterate">The interval, in milliseconds, at which the subscription polls for updates. Must be a positive integer.</param>
        public FileSubscription(string name, int updaterate )
        {
            Name = name;

            // The handler is attached once, here, before any Start call. Enable can then start and
            // stop the timer repeatedly without adding the handler again.
            PollTimer.Elapsed += PollTimer_Elapsed;
            // System.Timers.Timer throws if the interval is zero or negative, so a non-positive
            // update rate fails at construction time. UpdateRate is only stored and never read
            // back into the timer, so assigning it later does not change the poll rate.
            PollTimer.Interval = updaterate;
            UpdateRate = updaterate;
        }

        /// <summary>
        /// Adds a collection of items to the current set and raises the data changed event to notify listeners.
        /// </summary>
        /// <remarks>After adding the items, any subscribers registered for data change notifications will be
        /// informed of the change. Newly added items start with a status of waiting for initial data.</remarks>
        /// <param name="items">A list of IDeviceItem objects to add. Cannot be null. All items in the list will be enabled if the collection is enabled.</param>
        /// <returns>Always true.</returns>
        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (var item in items)
            {
                // An ItemID that is already present keeps its existing item and status, and the
                // incoming duplicate is not stored. It still goes through the enable step and is
                // still passed to the event.
                if (!this.Items.ContainsKey(item.ItemID))
                {
                    // 0x80AD0000 is the OPC UA BadWaitingForInitialData code, so clients see the
                    // item as having no value until the poll delivers its first update.
                    item.Properties.StatusCode = 0x80AD0000;
                    this.Items.Add(item.ItemID, item);
                } 

                if (this.Enabled)
                {
                    // Items are looked up by ID, so the stored instance is updated, which may not
                    // be the one passed in. Items are only switched on here, so adding to a
                    // disabled subscription leaves their Enabled value as it was.
                    Items[item.ItemID].Enabled = this.Enabled;
                }
            } 

            // Listeners get the whole input list, duplicates included, and the event fires even
            // when nothing new was stored or the list is empty.
            this.DataChanged?.Invoke(this, items);

            return true;
        }

        /// <summary>
        /// Enables or disables the subscription and starts or stops its polling.
        /// </summary>
        /// <param name="enable">Specify <see langword="true"/> to enable the subscription; specify <see langword="false"/> to disable it.</param>
        /// <returns>Always <see langword="true"/>.</returns>
        public bool Enable(bool enable)
        {
            this.Enabled = enable;

            // The timer is created with its default AutoReset, so once started it keeps firing
            // every interval until Enable(false) stops it. Enabling an already enabled
            // subscription simply starts the running timer again.
            if (enable)
                PollTimer?.Start();
            else
                PollTimer?.Stop();

            return true;
        }

        /// <summary>
        /// Enables or disables the specified items. Items that are not part of the subscription are skipped.
        /// </summary>
        /// <param name="items">The list of items to enable or disable. Each item must have a unique identifier. Cannot be null.</param>
        /// <param name="enable">true to enable the specified items; false to disable them.</param>
        /// <returns>The list of items that was passed in.</returns>
        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (var item in items)
            {
                if (!this.Items.ContainsKey(item.ItemID))
                    continue;

                // The stored instance for the ID is updated, not the passed-in object. The
                // returned list is the input list, so it can hold objects that were skipped here.
                Items[item.ItemID].Enabled = enable;
            }

            return items;
        }

        /// <summary>
        /// Handles data change notifications and forwards the event to subscribers.
        /// </summary>
        /// <remarks>Use this method to propagate data change events to interested parties. If there are no
        /// subscribers, the event is not raised.</remarks>
        /// <param name="sender">The object that initiated the data change notification.</param>
        /// <param name="items">The list of items whose data has changed. Cannot be null.</param>
        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            // The subscription itself is always passed as the sender, whatever sender was given to
            // this method.
            this.DataChanged?.Invoke(this, items);
        }

        /// <summary>
        /// Returns the specified device items unchanged.
        /// </summary>
        /// <param name="items">A list of <see cref="IDeviceItem"/> instances for which to read values. Cannot be null.</param>
        /// <returns>A list containing the provided <paramref name="items"/>. The values of the items are not modified by this
        /// method.</returns>
        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            return items;
        }

        /// <summary>
        /// Does nothing for this subscription.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Removes the specified items from the collection and raises the DataChanged event.
        /// </summary>
        /// <remarks>After calling this method, any listeners subscribed to the DataChanged event will be
        /// notified of the change.</remarks>
        /// <param name="items">A list of items to remove from the collection. Each item must have a unique identifier. Cannot be null.</param>
        /// <returns>Always true.</returns>
        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (var item in items)
            {
                // Removing an ID that is not present is skipped. The event still reports the full
                // input list, including IDs that were never in the subscription.
                this.Items.Remove(item.ItemID);
            }

            this.DataChanged?.Invoke(this, items);

            return true;
        }

        /// <summary>
        /// Handles the Elapsed event of the PollTimer, reading updated device items and raising the DataChanged event if
        /// new data is available.
        /// </summary>
        /// <remarks>This method is typically used to periodically poll for changes in device items and
        /// notify subscribers when updated data is available. If no enabled items are present, no event is
        /// raised.</remarks>
        /// <param name="sender">The source of the Elapsed event. This parameter is typically ignored.</param>
        /// <param name="e">An object that contains the event data for the Elapsed event.</param>
        private void PollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This runs on a thread-pool thread and can overlap with calls to AddItems or
            // RemoveItems. The snapshot is copied into a list so that later changes to Items do
            // not affect this pass.
            var enableditems = Items.Values.Where(i => i.Enabled).ToList();

            // If no items are enabled, no event is raised, even when items have pending updates.
            if (enableditems.Count == 0)
                return;

            var updateditems = ReadCache(enableditems);

            if (updateditems.Count > 0)
            {
                OnDataChanged(this, updateditems);
            }
        }

        /// <summary>
        /// Retrieves the subset of device items from the specified collection that are pending a property
        /// update.
        /// </summary>
        /// <param name="enableditems">A list of device items to filter. Each item is evaluated for pending property updates.</param>
        /// <returns>A list containing only those device items from the input collection that have a pending property
        /// update.</returns>
        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            List<IDeviceItem> updated = new List<IDeviceItem>();
            foreach (var item in enableditems)
            {
                // Reading the pending flag clears it, so each update is reported once.
                if (item.Properties.PendingPropertyUpdate)
                {
                    updated.Add(item);                    
                }
            }

            return updated;
        }
    }
}

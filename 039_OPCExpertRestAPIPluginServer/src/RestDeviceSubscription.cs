/*
 * Keeps a named set of device items keyed by item ID. While enabled, a timer that fires every
 * UpdateRate milliseconds sends items with pending property updates to DataChanged listeners.
 * AddItems and RemoveItems change the Items map and raise DataRequested with the same list.
 * EnableItems sets each known item's Enabled flag, then subscribes or unsubscribes the RestItem
 * entries on their owning RestDevice, with one call per device. Enable starts or stops the timer,
 * so polling runs only between Enable(true) and Enable(false), and WriteItems hands values to each
 * writable item's SetValue.
 */
using PlugIn;
using PlugIn.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Xml.Serialization;
using System.Timers;
using Resources;
using OPC_Expert_Rest_API_Plugin_Server.Web_Utilities;
using ItemProperties = PlugIn.ItemProperties;
using DataChange = PlugIn.DataChange;
using ItemContainer = PlugIn.ItemContainer;

namespace OPC_Expert_Rest_API_Plugin_Server
{
	public class RestDeviceSubscription : DeviceSubscription
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public event DataChange DataChanged;
		public event DataRequest DataRequested;
		public ulong SubscriptionTimeout { get; set; }
		/// <summary>
		/// Keyed by ItemID. AddItems keeps the first instance stored for an ID, so a later item
		/// with the same ID only updates the stored item's Enabled flag.
		/// </summary>
		public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();

		public int UpdateRate { get; set; } = 1000;
		public List<IDeviceItem> EnabledItems { get; set; } = new List<IDeviceItem>();
		private System.Timers.Timer PollTimer = new System.Timers.Timer();
		private Dictionary<string, DateTime> ItemTimestamps { get; set; } = new Dictionary<string, DateTime>();

		public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);


		/// <summary>
		/// The timer interval is in milliseconds and must be positive, because the Interval setter
		/// throws otherwise. The timer is not started here; Enable(true) starts it.
		/// </summary>
		public RestDeviceSubscription(string name, int updaterate)
		{
			Name = name;
			PollTimer.Elapsed += PollTimer_Elapsed;
			PollTimer.Interval = updaterate;
			UpdateRate = updaterate;
		}

		/// <summary>
		/// An item expires when its last recorded read in ItemTimestamps is older than
		/// SubscriptionTimeout milliseconds, e.g. a read 5000 ms ago against a 3000 ms timeout.
		/// Items with no timestamp never expire. Expired items are gathered first and handled after
		/// the loop, not while Items is being enumerated.
		/// </summary>
		private void CheckItemTimeout()
		{
            try
            {
				List<IDeviceItem> expiredItems = new List<IDeviceItem>();
				foreach (KeyValuePair<string, IDeviceItem> item in Items)
				{
					if (ItemTimestamps.TryGetValue(item.Key, out DateTime lastRead))
					{
						var time = (DateTime.Now - lastRead).TotalMilliseconds;
						if (time > SubscriptionTimeout)
						{
							ItemTimestamps.Remove(item.Key);
							if (Items.TryGetValue(item.Key, out IDeviceItem itemToDisable))
							{
								expiredItems.Add(itemToDisable);
							}
						}
					}
				}

				if (expiredItems.Any())
				{
					EnableItems(expiredItems, false);
					RemoveItems(expiredItems);
				}
			}
            catch (Exception ex)
            {
				Utilities.WriteLog(ex);
            }
		}

		/// <summary>
		/// Each tick runs on a thread pool thread. Nothing is raised when no item has a pending
		/// update.
		/// </summary>
		private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			List<IDeviceItem> items = ReadCache();

			if (items.Count > 0)
				OnDataChanged(this, items);
		}

		private List<IDeviceItem> ReadCache()
		{
			List<IDeviceItem> foundItems = new List<IDeviceItem>();

			foreach (var item in Items)
			{
				// Both flags are required, so a pending update on a disabled item is not reported.
				// ReadCache does not clear PendingPropertyUpdate.
				if (item.Value.Enabled && item.Value.Properties.PendingPropertyUpdate)
					foundItems.Add(item.Value);
			}

			return foundItems;
		}

		public bool AddItems(List<IDeviceItem> items)
		{
			foreach (var item in items)
			{
				if (!Items.ContainsKey(item.ItemID))
				{
					Items.Add(item.ItemID, item);
				}

				// When the subscription is already enabled, new and existing items are enabled at
				// once. Otherwise their Enabled flag is left as it was.
				if (Enabled)
				{
					Items[item.ItemID].Enabled = Enabled;
				}
			}

			// Raised with the caller's whole list, including IDs that were already present.
			DataRequested?.Invoke(this, items);
			return true;
		}

		public bool Enable(bool enable)
		{
			this.Enabled = enable;

			if (enable)
				PollTimer?.Start();
			else
				PollTimer?.Stop();

			return true;
		}

		public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
		{
			foreach (var item in items)
			{
				if (!Items.ContainsKey(item.ItemID))
				{
					continue;
				}
				else
					Items[item.ItemID].Enabled = enable;
			}
			// The filter runs over the argument list, not the map, so RestItem entries missing
			// from Items are still sent to their devices.
			var EItems = items.Where(i => i is RestItem).Cast<RestItem>();
			// Copied because SubscribeToItems takes the rate by ref. The value it leaves is what
			// the logs report, and it carries into the next device's call.
			int updateRate = UpdateRate;

			foreach (var grouping in EItems.GroupBy(i => i.EItem.Server))
			{
				// The device is connected before either subscribing or unsubscribing.
				if (!grouping.Key.Connected)
				{
					grouping.Key.Connect();
				}
				var mappedItems = grouping.Select(i => i.EItem).ToList();
				if (!enable)
				{
					grouping.Key.UnSubscribeToItems(mappedItems, false);
					continue;
				}
				Utilities.WriteLog("Attempting to subscribe to {0} item(s) from \"{1}\"", mappedItems.Count, grouping.Key.UserFriendlyName);
				if (grouping.Key.SubscribeToItems(mappedItems, ref updateRate))
				{
					Utilities.WriteLog("Successfully subscribe to {0} item(s) from \"{1}\" at an update rate of {2}", mappedItems.Count, grouping.Key.UserFriendlyName, updateRate);

				}
				else
				{
					Utilities.WriteLog("Could not successfully subscribe to {0} item(s) from \"{1}\" at an update rate of {2}", mappedItems.Count, grouping.Key.UserFriendlyName, updateRate);
				}
			}
			return items;
		}

		public void OnDataChanged(object sender, List<IDeviceItem> items)
		{
			DataChanged?.Invoke(this, items);
		}

		public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
		{
			return items;
		}

		public void Refresh()
		{
		}

		public bool RemoveItems(List<IDeviceItem> items)
		{
			foreach (var item in items)
			{
				Items.Remove(item.ItemID);
			}
			DataRequested?.Invoke(this, items);
			return true;
		}

		public List<IDeviceItem> WriteItems(List<ItemContainer> items)
		{
			foreach (var item in items)
			{
				if (item.Item.Properties.Writeable)
				{
					item.Item.SetValue(new ItemProperties()
					{
						Value = item.Value,
						SourceTimestamp = DateTime.UtcNow,
						StatusCode = item.StatusCode,
					});
				}
				else
				{
				}
			}

			// Returns every requested item, whether or not it was writable.
			List<IDeviceItem> WrittenItems = items.Select(i => i.Item).ToList();
			return WrittenItems;
		}

	}
}

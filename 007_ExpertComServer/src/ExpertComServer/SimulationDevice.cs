/*
 * Exposes simulated items to the server's cache and serves browse, property, read and write
 * requests for them. Initialize stores the cache, adds a heartbeat item and starts a pool thread
 * that updates every DeviceItem about every 50 ms until Dispose sets the disposed flag.
 * LoadCacheItems copies EItem resources from SystemSimulationDriver into m_items, keyed by browse
 * path, and links them into the stored cache, so it needs Initialize to have run first. Reads,
 * writes and property lookups go through m_items under a lock on this, while browsing and item or
 * branch checks ask SystemSimulationDriver instead.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using Opc.Da;
using System.Linq;
using OpcRcw;
using Opc;
using Resources;
using Debugging;
using Resources.InterProcess;

namespace ExpertComServer
{
	/// <see cref="IDevice"/>
	[ComVisible(false)]
	internal class SimulationDevice : IDevice
	{
		#region Public Interface - Always

		/// <summary>
		/// Becomes true only at the end of Initialize; until then Browse does nothing and
		/// IsKnownItem and IsKnownBranch return false.
		/// </summary>
		public bool m_initialized { get; private set;}

		/// <summary>
		/// Gets the Name of this device.
		/// </summary>
		/// <value>The name of device.</value>
		public string Name { get; private set; }

		#endregion

		#region Private Members

		#region Tags
		private const string SERVER = "Server";
		private const string BROWSE_ELEMENT = "BrowseElement";
		private const string ITEM = "Item";
		private const string CHILDREN = "Children";
		private const string ELEMENT_NAME = "ElementName";
		private const string SELF_REG_INFO = "SelfRegInfo";
		#endregion
		#region Standard Properties
		private const int DATATYPE = 1;
		private const int VALUE = 2;
		private const int QUALITY = 3;
		private const int TIMESTAMP = 4;
		private const int ACCESSRIGHTS = 5;
		private const int SCANRATE = 6;
		private const int EUTYPE = 7;
		private const int EUINFO = 8;
		#endregion

		#region Custom Properties
		private const int ENGINEERINGUINTS = 100;
		private const int DESCRIPTION = 101;
		private const int HIGHEU = 102;
		private const int LOWEU = 103;
		private const int TIMEZONE = 108;
		//analog 
		private const int MINIMUM_VALUE = 109;
		private const int MAXIMUM_VALUE = 110;
		private const int VALUE_PRECISION = 111;
		#endregion
		/// <summary>
		/// The Dictionary of DeviceItems maintained by the server.
		/// </summary>
		private Dictionary<string, DeviceItem> m_items = new Dictionary<string, DeviceItem>();

		/// <summary>
		/// Contains nodes in the address space
		/// </summary>
		private Cache m_cache = null;

		/// <summary>
		/// The separator used in path ID's
		/// </summary>
		private string m_separator = "->";

		/// <summary>
		/// True if the object has been disposed.
		/// </summary>
		private bool m_disposed = false;

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes the device.
		/// </summary>
		/// <param name="separator">The separator used in path ID's.</param>
		public SimulationDevice(string separator)
		{
			m_initialized= false;

			Name = "SimulationDevice.Local";
			
			// Joins branch and item names in IDs built here; with "->" the heartbeat ID is
			// "_ClassicSystemItems->Heartbeat".
			m_separator = separator;
		}
		#endregion

		#region IDevice Members
		
		public bool Initialize(Cache cache)
		{
			lock (this)
			{
				if (m_disposed) throw new ObjectDisposedException("Device");

				// The caller's culture is saved so it can be put back once the address space has
				// been built under en-US.
				CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");			

				// LoadCacheItems links items through this field, so before Initialize it has no
				// cache to use.
				m_cache = cache;

				try
				{
					BuildAddressSpace(cache);
				}
				catch (Exception)
				{
					throw;
				}

				// start simulation.
				ThreadPool.QueueUserWorkItem(OnUpdate);

				Thread.CurrentThread.CurrentCulture = currentCulture;

				m_initialized = true;
				return true;
			}
		}

		/// <see cref="IDevice.Dispose"/>
		public void Dispose()
		{
			lock (this)
			{
				// OnUpdate reads this flag under the same lock on each cycle and leaves its loop,
				// so the simulation stops within about one 50 ms tick.
				m_disposed = true;
			}
		}

		public void LoadCacheItems(List<Resources.InterProcess.xmlComputer> items)
		{
			List<Resource> resources = new List<Resource>();
			try
			{
				// The driver is built from the given items only on the first call; later calls
				// take its existing Items list.
				if (!Resources.InterProcess.SystemSimulationDriver.Initialized)
					resources = Resources.InterProcess.SystemSimulationDriver.InitializeFromCacheFile(items);
				else
					resources.AddRange(Resources.InterProcess.SystemSimulationDriver.Items.Cast<Resource>());
			}
			catch(Exception)
			{
				throw;
			}

			// Only EItem resources become device items; any other resource types in the list are
			// passed over.
			foreach(var v in resources.Where(r => r is Resources.EItem))
			{
				try
				{
					lock (this)
					{
						// A browse path already in the dictionary is not added again, so repeated
						// loads keep the first DeviceItem, but the cache link below is still made
						// each time.
						if (!m_items.ContainsKey(v.BrowsePath))
							m_items.Add(v.BrowsePath, new DeviceItem(v.BrowsePath, (Resources.EItem)v));
					}
					
					// The browse path is given as both ID arguments, the same way Browse links
					// items by their key.
					m_cache.AddItemAndLink(this,  v.UserFriendlyName, v.BrowsePath, v.BrowsePath);

				}
				catch (Exception)
				{
					throw;
				}

				
			}
		}


		/// <see cref="IDevice.Browse"/>
		public void Browse(Cache cache, string element)
		{
			lock (this)
			{
				LogTrace.WriteMethodLog(true, "SimulationDevice.Browse: " + element);

				if (!m_initialized)
					return;

				if (Resources.InterProcess.SystemSimulationDriver.SystemBranches.Count == 0)
					return;

				#region Determine the correct element when first browsed
				// A null element is the first browse; only the first system branch is linked and
				// nothing below it.
				if (element == null)
				{
					var rootelement = Resources.InterProcess.SystemSimulationDriver.SystemBranches.First();
					cache.AddBranchAndLink(rootelement.BrowsePath);
					return;
				}
				#endregion

				// FirstOrDefault returns null for an unknown element, which has nothing to browse.
				var currentBranch = Resources.InterProcess.SystemSimulationDriver.SystemBranches.FirstOrDefault(b => b.BrowsePath == element);

				if (currentBranch == null)
					return;

				// Child branches are linked first, then items, each item by its dictionary key
				// with its friendly name as the display name.
				foreach(var branch in currentBranch.Branches)
					cache.AddBranchAndLink(branch.Value.BrowsePath);

				foreach (var item in currentBranch.Items)
					cache.AddItemAndLink(this, item.Value.UserFriendlyName, item.Key, item.Key);

				LogTrace.WriteMethodLog(false, "SimulationDevice.Browse: " + element);
			}
		}

		/// <see cref="IDevice.BuildAddressSpace"/>
		public bool BuildAddressSpace(Cache cache)
		{
			lock (this)
			{
				// create classic system items.
				cache.AddBranchAndLink("_ClassicSystemItems");

				// The heartbeat item is made here and not taken from the driver; a second call on
				// the same device throws ArgumentException from Dictionary.Add because the key
				// already exists.
				DeviceItem item = new DeviceItem(@"_ClassicSystemItems" + m_separator + "Heartbeat", "Heartbeat");
				m_items.Add(@"_ClassicSystemItems" + m_separator + "Heartbeat", item);
				cache.AddItemAndLink(this, item.ItemName, item.ItemID, item.ItemID);
				return true;
			}
		}

		/// <see cref="IDevice.ClearAddressSpace"/>
		public void ClearAddressSpace(Cache cache)
		{
			lock (this)
			{
				// Only the driver's items are unlinked; the heartbeat item and its branch stay in
				// the cache.
				foreach (Resources.EItem item in Resources.InterProcess.SystemSimulationDriver.Items)
				{
					cache.RemoveItemAndLink(item.BrowsePath);
				}
			}
		}

		/// <see cref="IDevice.IsKnownItem"/>
		public bool IsKnownItem(string itemID)
		{
			lock (this)
			{
				if(!m_initialized)
					return false;

				// Whether an item is known comes from the driver, not from m_items.
				return Resources.InterProcess.SystemSimulationDriver.IsSystemItem(itemID);
			}
		}

		/// <see cref="IDevice.IsKnownBranch"/>
		public bool IsKnownBranch(string path)
		{
			
			LogTrace.WriteMethodLog(true, " IsKnownBranch");

			
			if (!m_initialized)
				return false;

			if (path == null || path.Length == 0) return false;

			// "_System" counts as a branch without looking at the driver's branch list.
			if (path == "_System")
			{
				return true;
			}

			lock (Resources.InterProcess.SystemSimulationDriver.SystemBranches)
			{
				LogTrace.WriteMethodLog(false, " IsKnownBranch");

				return Resources.InterProcess.SystemSimulationDriver.SystemBranches.Exists(b => b.BrowsePath == path);
			}
		}

		/// <see cref="IDevice.GetAvailableProperties"/>
		public ItemPropertyCollection GetAvailableProperties(string itemID, bool returnValues)
		{
			lock (this)
			{
				ItemPropertyCollection properties = new ItemPropertyCollection();

				properties.ItemName = itemID;
				properties.ItemPath = null;
				properties.ResultID = ResultID.S_OK;
				properties.DiagnosticInfo = null;

				// On a miss TryGetValue leaves item null, and the caller gets the prepared
				// collection with only the unknown-item result set.
				m_items.TryGetValue(itemID, out DeviceItem item);

				if (item == null)
				{
					properties.ResultID = ResultID.Da.E_UNKNOWN_ITEM_NAME;
					return properties;
				}

				// When the item is found, its own collection replaces the one prepared above.
				return item.GetAvailableProperties(returnValues);
			}
		}

		/// <see cref="IDevice.GetAvailableProperties"/>
		public ItemPropertyCollection GetAvailableProperties(string itemID, PropertyID[] propertyIDs, bool returnValues)
		{
			lock (this)
			{
				ItemPropertyCollection properties = new ItemPropertyCollection();

				properties.ItemName = itemID;
				properties.ItemPath = null;
				properties.ResultID = ResultID.S_OK;
				properties.DiagnosticInfo = null;

				m_items.TryGetValue(itemID, out DeviceItem item);

				if (item == null)
				{
					properties.ResultID = ResultID.Da.E_UNKNOWN_ITEM_NAME;
					return properties;
				}

				return item.GetAvailableProperties(propertyIDs, returnValues);
			}
		}

		/// <see cref="IDevice.Read"/>
		public ItemValueResult Read(string itemID, PropertyID propertyID)
		{

			LogTrace.WriteMethodLog(true, "SimulationDevice:Read: " + itemID);

			lock (this)
			{
				ItemValueResult result = new ItemValueResult();

				result.ItemName = itemID;
				result.ItemPath = null;
				result.ResultID = ResultID.S_OK;
				result.DiagnosticInfo = null;

				m_items.TryGetValue(itemID, out DeviceItem item);

				if (item == null)
				{
					result.ResultID = ResultID.Da.E_UNKNOWN_ITEM_NAME;
					return result;
				}

				LogTrace.WriteMethodLog(false, "SimulationDevice:Read: " + itemID);
				return item.Read(propertyID);
			}
		}

		/// <see cref="IDevice.Read"/>
		public ItemValueResult Read(object serverhandle, string itemID, PropertyID propertyID)
		{
			lock (this)
			{

				// The server handle is not used; the nested lock on this is allowed because
				// Monitor locks are re-entrant.
				return Read(itemID, propertyID);

			}
		}

		/// <summary>
		/// Each item is read on its own lock, so the values in one result list can come from
		/// different simulation cycles.
		/// </summary>
		public List<ItemValueResult> DeviceRead(Subscription osub, List<SubscriptionItem> items)
		{
			List<ItemValueResult> results = new List<ItemValueResult>();
			foreach (var item in items)
			{
				var value = Read(item.ItemID, Property.VALUE);

				// The subscription's handles are copied onto each result so the caller can match
				// results to its items.
				value.ServerHandle = item.ServerHandle;
				value.ClientHandle = item.ClientHandle;

				results.Add(value);

			}

			return results;
		}

		public List<ItemValueResult> DeviceRead(List<Item> items)
		{
			List<ItemValueResult> results = new List<ItemValueResult>();

			foreach (var item in items)
			{
				// The results keep the item name set by Read; no handles are copied here.
				results.Add(Read(item.ItemName, Property.VALUE));
			}

			return results;
		}

		/// <see cref="IDevice.Write"/>
		public IdentifiedResult Write(string itemID, PropertyID propertyID, ItemValue value)
		{
			lock (this)
			{
				m_items.TryGetValue(itemID, out DeviceItem item);

				if (item == null)
				{
					return new IdentifiedResult(itemID, ResultID.Da.E_UNKNOWN_ITEM_NAME);
				}

				return item.Write(propertyID, value);
			}
		}

		/// <summary>
		/// Every value is written with the same propertyID, and the nested Write re-enters the lock
		/// already held.
		/// </summary>
		public List<IdentifiedResult> Write(Subscription sub, List<ItemValue> ItemValues, PropertyID propertyID)
		{
			var results = new List<IdentifiedResult>();

			lock (this)
			{
				foreach (var iv in ItemValues)
				{
					var result = Write(iv.ItemName, propertyID, iv);

					// Handles from each incoming value are copied so the result can be matched to
					// its request.
					result.ClientHandle = iv.ClientHandle;
					result.ServerHandle = iv.ServerHandle;

					results.Add(result);
				}

				return results;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Called when the server is automatically updates devices.
		/// </summary>
		private void OnUpdate(object stateInfo)
		{
			// msec holds the tick count at the start of a cycle and, after the cycle, how long it
			// took.
			int msec = 0;
			long cycle = 0;

			while (true)
			{
				// The sleep is cut by the last cycle's length to keep a 50 ms period; a 20 ms
				// cycle gives a 30 ms sleep, while 0 ms or 50 ms and more gives the full 50.
				Thread.Sleep((msec > 0 && msec < 50) ? 50 - msec : 50);

				msec = Environment.TickCount;

				lock (this)
				{
					if (m_disposed)
					{
						break;
					}

					foreach (DeviceItem item in m_items.Values)
					{
						// An exception from one item is dropped so the other items are still
						// updated in the same cycle.
						try
						{
							// The running cycle count and the nominal 50 ms period are passed to
							// each item.
							item.Update(cycle, 50);
						}
						catch (Exception)
						{
						}
					}
				}

				msec = Environment.TickCount - msec;
				cycle++;
			}
		}



		/// <summary>
		/// Reads a property of a known item.
		/// </summary>
		public ItemValueResult ReadProperty(string ItemID, PropertyID property)
		{
			lock (this)
			{
				LogTrace.WriteMethodLog(true, "ReadProperty: ItemID: " + ItemID);

				// The check asks the driver, and the value then comes from the item in m_items.
				if(!IsKnownItem(ItemID))
				{
					LogTrace.WriteError("Unable to find item: " + ItemID);
					return new ItemValueResult(ItemID, ResultID.Da.E_UNKNOWN_ITEM_NAME);
				}

				DeviceItem deviceItem = m_items[ItemID];

				return deviceItem.Read(property);
			}
		}

		#endregion

		#region Subscription Support

		public List<ItemResult> AddItems(Subscription sub, List<SubscriptionItem> items)
		{
			LogTrace.WriteMethodLog(true, "SimulationDevice:AddItems");

			lock (this)
			{
				List<ItemResult> results = new List<ItemResult>(items.Count);

				foreach (var item in items)
				{
					//Check the validity of the item
					
					ItemResult result = new ItemResult(new ItemIdentifier(item.ItemID));

					// Empty IDs and IDs outside every system branch get the first error code, and
					// only paths that pass get the unknown-item check.
					if (item.ItemID == null || item.ItemID.Length == 0 || !IsValidPath(item.ItemID))
						result.ResultID = new ResultID(unchecked((int)0xC0040008));
					else if (!IsKnownItem(item.ItemID))
						result.ResultID = new ResultID(unchecked((int)0xC0040007));
					else result.ResultID = ResultID.S_OK;

					results.Add(result);
				}

				LogTrace.WriteMethodLog(false, "SimulationDevice:AddItems");

				return results;

			}
		}

		public bool EnableSubscription(Subscription sub, bool enable)
		{
			// Nothing is stored; the requested state is just returned.
			return enable;
		}

		#endregion

		//Checks that the path starts with a known system branch
		private bool IsValidPath(string path)
		{

            LogTrace.WriteMethodLog(true, " IsValidPath: " + path);

            var isValid = false;

			if (path == null || path.Length == 0) return false;

			
			// Every branch is checked, and one match makes the path valid; a path such as
			// "Area->Tag" passes if any branch path is "Area" or a shorter prefix of it.
			foreach (EBranch branch in SystemSimulationDriver.SystemBranches)
			{
				var branchpath = branch.BrowsePath;

				if (path.StartsWith(branchpath))
					isValid = true;
			}

            LogTrace.WriteMethodLog(false, " IsValidPath: " + path + "return: " + isValid.ToString());
            return isValid;
		}

        /// <summary>
        /// This overload always throws; subscription reads go through the overload that takes a
        /// Subscription.
        /// </summary>
        public List<ItemValueResult> DeviceRead(List<SubscriptionItem> items)
        {
            throw new NotSupportedException();
        }

        public event ServerShutdownEventHandler DeviceShutDownRequest;
    }
}

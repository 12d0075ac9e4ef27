/*
 * Presents one subscription per server as a single ISubscription for a RedundantServer, routing
 * each call by the failover mode in the server's RedundantServerOptions. In Manual mode calls go
 * to every wrapped subscription, though most paths skip disconnected servers. In Cold and Hot mode
 * they go only to the subscription whose server is the current server. Client-facing items are
 * RedundantItem wrappers holding one wrapped item per server; AddItems sets each wrapped item's
 * Tag to its wrapper so OnDataChange can map inner changes back before raising DataChanged.
 * DiagnosticItem entries are handled locally and never sent to a server. Server is cast with `as`
 * and dereferenced directly, so it must be a RedundantServer.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Opc;
using Opc.Da;
using Debugging;
using Resources.InterProcess;
using Resources.Extensions;

#endregion

namespace Resources
{
	[Serializable]
	public class RedundantSubscription : ISubscription
	{
		public event DataChange DataChanged;

		/// <summary>
		/// One inner subscription per server; entries are matched by Server, and
		/// UpdateInternalReference replaces an entry in place.
		/// </summary>
		private List<ISubscription> m_subscriptions = new List<ISubscription>();

		/// <summary>
		/// Server must be assigned first, because CurrentSubscription casts it to find the current
		/// server. Name and UpdateRate come from that subscription, and Items starts empty.
		/// </summary>
		public RedundantSubscription(EServer server, List<ISubscription> subscriptions)
		{
			Server = server;
			m_subscriptions.AddRange(subscriptions);
			Name = CurrentSubscription.Name;
			UpdateRate = CurrentSubscription.UpdateRate;
			Items = new SafeList<EItem>();
		}

		public ISubscription CurrentSubscription
		{
			get
			{
				// First throws InvalidOperationException when no wrapped subscription belongs to
				// the current server, so every caller of this property depends on that match
				// existing.
				return m_subscriptions.First(s => s.Server == (Server as RedundantServer).CurrentServer);
			}
		}

		public List<ISubscription> Subscriptions
		{
			get { return m_subscriptions; }
		}

		/// <summary>
		/// Diagnostic items pass through unchanged; other changed items are mapped to their wrapper
		/// through Tag, which receives the inner properties. Example: in Hot mode with current
		/// server A, a change list holding one item from A and one from B yields only A's wrapper.
		/// </summary>
		internal void OnDataChange(object sender, List<EItem> ItemsChanged)
		{
            if (ItemsChanged == null || ItemsChanged.Count == 0) return;
            List<EItem> outputItems = new List<EItem>(ItemsChanged.Count);
            outputItems.AddRange(ItemsChanged.Where(i => i is DiagnosticItem));

			foreach (EItem item in ItemsChanged)
			{
				EItem rItem = item.Tag as EItem;
                // In Manual mode changes from every server are forwarded; in the other modes,
                // changes from a non-current server are dropped.
                if ((Server.Options as RedundantServer.RedundantServerOptions).FailoverMode != RedundantServer.FailOverMode.Manual && item.Server != (Server as RedundantServer).CurrentServer) continue;
                if (rItem != null)
				{
					rItem.SetProperties(item.Properties);
					outputItems.Add(rItem);
				}
			}

            // The event is raised only when at least one item survives the filtering.
            if (outputItems.Count() > 0) 
                if (DataChanged != null) DataChanged(sender, outputItems);
		}

		public bool Write(List<ItemContainer> ItemValues)
		{
				// Each container in the caller's list is rewritten to hold the wrapper's
				// CurrentItem, so every Item must be a RedundantItem and the list is changed in
				// place.
				foreach (ItemContainer c in ItemValues) c.Item = (c.Item as RedundantItem).CurrentItem; 
				bool retVal = CurrentSubscription.Write(ItemValues);
			return retVal;

		}

		public bool AddItems(List<EItem> items)
		{
			bool retVal = false;

            // Diagnostic items are registered and activated locally, with a reset value if they
            // have none yet.
            if (items.Exists(i => i is DiagnosticItem))
            {
                foreach (EItem item in items.Where(i => i is DiagnosticItem))
                {
                    Items.Add(item);
                    item.Subscription = this;
                    item.Active = true;
                    if (item.Properties.Value == null)
                        (item as DiagnosticItem).ResetValue();
                }
                // A list of only diagnostic items returns true without contacting any server.
                if (items.All(i => i is DiagnosticItem))
                {
                    retVal = true;
                    return retVal;
                }
            }

            // Only Manual and Hot have a case here, so in Cold mode no wrapped items are added and
            // false is returned for a non-diagnostic list.
            switch ((Server.Options as RedundantServer.RedundantServerOptions).FailoverMode)
            {
                case RedundantServer.FailOverMode.Manual:
                case RedundantServer.FailOverMode.Hot:
                    {
                        foreach (ISubscription subscription in m_subscriptions)
                        {
                            if (!subscription.Server.Connected)
                            {
                                continue;
                            }

                            List<EItem> subItems = new List<EItem>();
                            foreach (var item in items)
                            {
                                if (item is DiagnosticItem) 
                                    continue;
                                foreach (var rItem in (item as RedundantItem).WrappedItems)
                                {
                                    if (rItem.Server == subscription.Server)
                                        subItems.Add(rItem);
                                    // Tag is set on every wrapped item, not just this server's, so
                                    // OnDataChange can map changes from any server back to the
                                    // wrapper.
                                    rItem.Tag = item;
                                }
                            }
                            // retVal is overwritten on each pass, so it reflects only the last
                            // connected subscription's result.
                            retVal = subscription.AddItems(subItems);
                            foreach (EItem item in subItems)
                            {
                                EItem rItem = items.Where(i => i is RedundantItem).FirstOrDefault(r => (r as RedundantItem).WrappedItems.Contains(item));
                                // A nonzero ResultID marks a failed add. The first queued
                                // ResourceInfo entry moves to the wrapper, and an
                                // InvalidOperationException from that is swallowed.
                                if (item.Properties.ResultID != 0)
                                {
                                    try
                                    {
                                        if (item.ResourceInfo.Count > 0)
                                        {
                                            rItem.ResourceInfo.EnqueueIfUnique(item.ResourceInfo.Dequeue());
                                        }
                                    }
                                    catch (InvalidOperationException)
                                    {
                                    }
                                    LogTrace.WriteError("We have encountered an error adding items to the RedundantSubscription: Error: " + item.Properties.ResultID);
                                    // An item-level DA error on the current server marks the
                                    // wrapper Fail without switching servers.
                                    if (IsDaError(item.Properties.ResultID) && item.Server == (Server as RedundantServer).CurrentServer)
                                    {
                                        rItem.Active = false;
                                        rItem.State = EItem.ItemState.Fail;
                                        LogTrace.WriteError("This error has been determined to be an item error: " + item.Properties.ResultID);
                                        LogTrace.WriteError("No failover will take place.");
                                    }
                                    else if ((Server as RedundantServer).CurrentServer == item.Server)
                                    {
                                        rItem.Active = false;
                                        LogTrace.WriteError("This error is not item related, we are initiating a switchover of the Redundantserver...");
                                        (Server as RedundantServer).InitiateSwitchOver();
                                    }
                                    else
                                    {
                                        LogTrace.WriteError("This error is not item related, we are NOT initiating a switchover of the Redundantserver because this error was on the secondary server...");

                                    }
                                }
                                else if ((Server as RedundantServer).CurrentServer == item.Server)
                                {
                                    rItem.SetProperties(item.Properties);
                                }
                                // The wrapper is reached once per server, so this guard keeps it
                                // in Items a single time.
                                if (!Items.Exists(i => i == rItem))
                                    Items.Add(rItem);
                                rItem.Subscription = this;
                                rItem.Active = true;
                                rItem.Properties.UpdateRate = UpdateRate;
                            }
                        }
                        break;
                    }
            }

			return retVal;

		}

        /// <summary>
        /// Determines whether the result code represents an item related DA error.
        /// </summary>
        /// <param name="code">The result code.</param>
        private bool IsDaError(int code)
        {
            Opc.ResultID retVal = new Opc.ResultID (code);
            return ComUtilities.GetResultID(retVal);
        }

        /// <summary>
        /// Enables the subscription.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public void Enable(bool enable)
		{
			// Returns early when the state is unchanged, so repeated calls do not reach any
			// server.
			if (Enabled == enable) return;
			switch ((Server.Options as RedundantServer.RedundantServerOptions).FailoverMode)
			{
				case RedundantServer.FailOverMode.Manual:
					{
						// Manual mode toggles every wrapped subscription, including ones on
						// disconnected servers; Cold and Hot touch only the current one.
						foreach (var subscription in Subscriptions)
						{
							subscription.Enable(enable);
						}
						break;
					}
				case RedundantServer.FailOverMode.Cold:
				case RedundantServer.FailOverMode.Hot:
					{
						CurrentSubscription.Enable(enable);
						break;
					}
			}
			Enabled = enable;
		}

		/// <summary>
		/// Enables the the list of items in this subscription.
		/// </summary>
		/// <param name="items">The items Returned to the method will be the original list said in the first argument</param>
		/// <param name="enable">if set to <c>true</c> [enable].</param>
		public List<EItem> EnableItems(List<EItem> items, bool enable)
		{
            LogTrace.WriteMethodLog(true, "RedundantSubscription:EnableItems: enable:" + enable.ToString());
            // Diagnostic items are toggled locally; if the list holds nothing else, no server is
            // contacted.
            bool onlyDiagnostics = false;
            if (items.Exists(i => i is DiagnosticItem))
            {
                foreach (var iii in items.Where(i => i is DiagnosticItem))
                    iii.Enabled = enable;

                onlyDiagnostics = items.All(i => i is DiagnosticItem);
            }

			if (!onlyDiagnostics)
			{
			var retVal = new Dictionary<RedundantItem, EItem>();
			switch ((Server.Options as RedundantServer.RedundantServerOptions).FailoverMode)
			{
				case RedundantServer.FailOverMode.Manual:
					{
						foreach (ISubscription sub in m_subscriptions)
						{
							if (!sub.Server.Connected) continue;
							// The map is cleared for each server so that it pairs each wrapper
							// with that server's wrapped item. Each wrapper ends with the Enabled
							// value from the last connected server, and First throws if a wrapper
							// has no item for a server.
							retVal.Clear();
							foreach (var item in items)
							{
								if (item is RedundantItem) retVal.Add(item as RedundantItem, (item as RedundantItem).WrappedItems.First(ii => ii.Server == sub.Server));
							}
							sub.EnableItems(retVal.Values.ToList(), enable);
							foreach (var kvp in retVal)
							{
								kvp.Key.Enabled = kvp.Value.Enabled;
							}
						}
						break;
					}
				case RedundantServer.FailOverMode.Cold:
				case RedundantServer.FailOverMode.Hot:
					{
						foreach (var item in items)
						{
							// Cold and Hot mode send only each wrapper's CurrentItem to the
							// current subscription.
							if (item is RedundantItem) retVal.Add(item as RedundantItem, (item as RedundantItem).CurrentItem);
						}
						CurrentSubscription.EnableItems(retVal.Values.ToList(), enable);
						foreach (var kvp in retVal)
						{
							kvp.Key.Enabled = kvp.Value.Enabled;
						}
						break;
					}
			}
			}
			// When enabling, every item in the list re-initializes its trigger, diagnostic items
			// included. The caller's list instance is returned.
			for (int i = 0; i < items.Count; i++)
			{
				if (enable) items[i].ReInitializeTrigger();
			}
            LogTrace.WriteMethodLog(false, "RedundantSubscription:EnableItems: enable:" + enable.ToString());
            return items;
		}

		/// <summary>
		/// Enables all items in this subscription.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> [enable].</param>
		public List<EItem> EnableItems(bool enable)
		{
			bool onlyDiagnostics = false;
			if (Items.Exists(i => i is DiagnosticItem))
			{
				foreach (var iii in Items.Where(i => i is DiagnosticItem))
					iii.Enabled = enable;

				onlyDiagnostics = Items.All(i => i is DiagnosticItem);
			}

			if (!onlyDiagnostics)
			{
			switch ((Server.Options as RedundantServer.RedundantServerOptions).FailoverMode)
			{
				case RedundantServer.FailOverMode.Manual:
					{
						foreach (ISubscription sub in m_subscriptions)
						{
							sub.EnableItems(enable);
						}
						break;
					}
				case RedundantServer.FailOverMode.Cold:
				case RedundantServer.FailOverMode.Hot:
					{
						CurrentSubscription.EnableItems(enable);
						break;
					}
			}
			}
			// Each item in Items is set to the requested state after the server calls, whatever
			// those calls reported.
			foreach (EItem item in Items)
			{
				item.Enabled = enable;
				if (enable)
					item.ReInitializeTrigger();
			}
			return Items.ToList();
		}


		/// <summary>
		/// Reads the items.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <returns>The Results List of EItem updates read from the server</returns>
		public List<EItem> ReadItems(List<EItem> items)
		{
			List<EItem> returnItems = new List<EItem>(items.Count);
			// Only the current server is read, and only RedundantItem entries are requested; First
			// throws if a wrapper lacks an item for that server.
			List<EItem> request = items.Where(ii => ii is RedundantItem).Select(i => (i as RedundantItem).WrappedItems.First(ii => ii.Server == CurrentSubscription.Server)).ToList();
			List<EItem> results = CurrentSubscription.ReadItems(request);
			foreach (EItem item in results)
			{
				// Each result is matched to the wrapper in Items that contains it and gets its
				// properties. Wrappers come first in the returned list, followed by diagnostic
				// items, which are returned without being read.
				EItem rItem = Items.First(i => i is RedundantItem && (i as RedundantItem).WrappedItems.Contains(item));
				rItem.SetProperties(item.Properties);
				returnItems.Add(rItem);
			}

            foreach(DiagnosticItem d in items.Where(d=> d is DiagnosticItem))
                returnItems.Add(d);

			return returnItems;
		}

		/// <summary>
		/// Refreshes this subscription.
		/// </summary>
		public void Refresh()
		{
			// Diagnostic items are turned off and on locally, and only the current subscription is
			// refreshed.
			foreach (DiagnosticItem item in Items.Where(i => i is DiagnosticItem))
			{
				item.Enabled = false;
				item.Enabled = true; 
			}

			CurrentSubscription.Refresh();
		}

		/// <summary>
		/// Removes the items.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <returns></returns>
		public bool RemoveItems(List<EItem> items)
		{
			bool retVal = false;
			// Wrapped items are removed from each connected subscription, and retVal keeps only
			// the last result.
			foreach (ISubscription sub in m_subscriptions)
			{
				if (!sub.Server.Connected) 
					continue;
				List<EItem> subItems = items.Where(i => i is RedundantItem).Select(i => (i as RedundantItem).WrappedItems.First(ii => ii.Server == sub.Server)).ToList();
				retVal = sub.RemoveItems(subItems);
			}
			// Every passed item is stopped, deactivated and detached locally, whatever the server
			// calls returned.
			items.ForEach(t => { t.Watchdog.Stop(); t.Active = false; t.Enabled = false; t.Subscription = null; Server.ActiveItems.Remove(t); t.State = EItem.ItemState.Disconnected; Items.Remove(t); });

			// Once Items is empty, the subscription removes itself from its Server.
			if (Items.Count == 0) Server.RemoveSubscription(this);
			return retVal;
		}

		internal void UpdateInternalReference(ISubscription innersubscription)
		{
            if (innersubscription == null)
            {
                LogTrace.WriteError("UpdateInternalReference: A NULL subscription was passed into the method");
                return;
            }
            // A subscription for a known server replaces the old one at the same index, keeping
            // list order; one for a new server is appended.
            int index = m_subscriptions.FindIndex(s => s.Server == innersubscription.Server);
			if (index < 0)
			{
				m_subscriptions.Add(innersubscription);
			}
			else
			{
				m_subscriptions.RemoveAt(index);
				m_subscriptions.Insert(index, innersubscription);
			}
		}

        /// <summary>
        /// Every wrapped subscription takes the new rate, so it still holds after a switch-over.
        /// </summary>
        public bool Modify(int updaterate)
        {
            bool retVal = true;
            // Each subscription is called even after one fails. Example: with two subscriptions
            // where the second returns false, retVal becomes false and UpdateRate stays unchanged,
            // while the first subscription keeps the new rate.
            foreach (ISubscription s in m_subscriptions) retVal &= s.Modify(updaterate);
            if (retVal) UpdateRate = updaterate;
            return retVal;
        }

        #region ISubscription Members


        public string Alias { get; set; }

        public object Clienthandle { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Holds the wrappers and diagnostic items handed to clients, not the per-server wrapped
        /// items.
        /// </summary>
        public SafeList<EItem> Items { get; set; }

        public string Name { get; set; }

        public EServer Server { get; set; }

        public int UpdateRate { get; set; }

        #endregion
    }
}

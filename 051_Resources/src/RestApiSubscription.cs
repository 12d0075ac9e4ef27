/*
 * Keeps a list of items and polls a REST server on a timer, raising DataChanged with whatever
 * items the server returns. AddItems attaches items to the subscription, and EnableItems turns
 * them on, registers them with the server to obtain RestApiSubscriptionID, and starts the timer.
 * Each tick reads by that ID when one is held, and otherwise by an explicit list of the enabled
 * items. RemoveItems detaches items, marks them disconnected with bad status, and unsubscribes on
 * the server either by ID or by item paths. Server requests are made only when Server is a
 * RestApiServer.
 */
using System;
using Newtonsoft.Json;
using Opc.Ua;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Collections.Concurrent;
using System.Threading;
using Resources;
using System.Linq;
using Resources.InterProcess;
using System.Timers;

namespace Resources
{
	[Serializable]
	public class RestApiSubscription : ISubscription
	{
		public string RestApiSubscriptionID { get; set; }
		public EServer Server { get; set; } // --- EServerinstance
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public object Clienthandle { get; set; }
		public string Alias { get; set; }
		public int UpdateRate { get; set; } = 1000;
		public event DataChange DataChanged;
		public SafeList<EItem> Items { get; set; } = new SafeList<EItem>();
		/// <summary>
		/// Created with each instance but idle until Enable(true) starts it.
		/// </summary>
		System.Timers.Timer PollTimer = new System.Timers.Timer();
		// ---------------------------------- constructors ------------------------------------

		public RestApiSubscription(EServer server, string name, int rate)
		{
			Server = server;
			Name = name;
			UpdateRate = rate;

			// The interval is set only here, so a later change to UpdateRate does not change the
			// polling period; a rate of zero or less makes the Interval assignment throw.
			PollTimer.Elapsed += PollTimer_Elapsed;
			PollTimer.Interval = UpdateRate;
			
		}

		// ------------------------------------- methods --------------------------------------
		public bool AddItems(List<EItem> items)
		{
			// Items has a public setter and may have been set to null, so it is recreated before
			// use.
			Items = Items ?? new SafeList<EItem>();
			List<EItem> additional_items = new List<EItem>();
			// Duplicates are checked only against Items, so the same item listed twice in the
			// argument passes this test both times.
			items.ForEach(it => {
				if (!Items.Contains(it))
				{
					additional_items.Add(it);
				}
				});

			// Only newly added items are bound to this subscription and given its rate; items
			// already present are left unchanged.
			foreach (EItem item in additional_items)
			{
				item.Subscription = this;
				item.Properties.UpdateRate = UpdateRate;
				item.Active = true;
			}
			Items.AddRange(additional_items);
			Server.UpdateActiveItemDiagnostic();
			return true;
		}
		
       public void Enable( bool enable)
        {
         
            Enabled = enable;

			if (Enabled)
			{
				   PollTimer?.Start();
			}
			else
			{
				PollTimer?.Stop();
			}
            Server.UpdateActiveItemDiagnostic();
        }

		public List<EItem> EnableItems(List<EItem> items, bool enable)
		{
			// The foreach casts each element to RestApiItem, so any other EItem type throws
			// InvalidCastException here.
			foreach (RestApiItem item in items)
			{
				item.Enabled = enable;
				item.State = EItem.ItemState.Asynchronous;
				// Matches by reference; an argument item not held in Items is still flagged above
				// but does not affect the enabled count.
				EItem subItem = Items.FirstOrDefault(i => (object)i == item);
				if (subItem != null &&  subItem!= null)
				{
					subItem.Enabled = enable;
				}
			}
			// Computed after the flags change and used both to build the registration query and to
			// decide whether to stop polling.
			List<EItem> enabledItemsAfterUpdate = GetEnabledItems(Items);

			if (enable)
			{
				// We need to notify the server about our subs and associated items in case we are subscribed on self created subs(e.g. via REST API)
				RestApiServer restApiServer = Server as RestApiServer;
					if (restApiServer != null)
					{
						try
						{
							string subscriptionQuery = RestApiServer.GetSubscriptionApiString(enabledItemsAfterUpdate, UpdateRate);
							JsonWrapper jWrapper = restApiServer.RestWebClient.GetRequest(subscriptionQuery, 30000);
							// The server may answer with a subscription object or with a plain
							// dictionary holding "ID"; either one sets the ID that later reads and
							// unsubscribes use.
							if (jWrapper.JData.TryCastTo(out JSubscription createdClientReadSubscription))
							{
								RestApiSubscriptionID = createdClientReadSubscription.ID;
							}
							else if (jWrapper.JData.TryCastTo(out Dictionary<string, object> associatedSubscriptionIDRaw))
							{
								if (associatedSubscriptionIDRaw.TryGetValue("ID", out var associatedSubscriptionID))
								{
									RestApiSubscriptionID = associatedSubscriptionID.ToString();
								}
							}
						}
						catch (Exception Error)
						{
							restApiServer.WriteLog(Error);
						}
					}
				     // Runs even if registration failed, in which case polling falls back to
				     // reading the explicit item list.
				     Enable(true);
			}
			else
			{
                //If there are no items left then switch off the sub
                if (!enabledItemsAfterUpdate.Any())
				{
					// Polling stops only once no enabled RestApiItem is left in Items.
					Enable(enable);
				}
			}

			Server.UpdateActiveItemDiagnostic();
			
			return items;
		}
        /// <summary>
        /// Sets the flag on every held item without touching the timer or the server, and returns a
        /// copy of the list.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {
            foreach (EItem item in Items)
            {
                item.Enabled = enable;
            }

            return Items.ToList();
        }

        

        public bool Modify(int updaterrate)
		{
			return true;
		}

		public List<EItem> ReadItems(List<EItem> items)
		{
			return items;
		}

        public void Refresh()
        {
		}

		/// <summary>
		/// Remove a list of items from the subscription.
		/// </summary>
		/// <param name="items">Items to remove</param>
		/// <returns>false if the subscription holds no items, otherwise true.</returns>

		public bool RemoveItems(List<EItem> items)
		{
			// An empty subscription returns false before any item is reset or any request is sent.
			if(Items == null || Items.Count == 0)
			{
				return false;
			}

			// Every item in the argument is reset and disconnected, even one that this
			// subscription does not hold.
			foreach (EItem c in items)
			{
				if(Items.Contains(c))
				{
					Items.Remove(c);
				}
				// notify items that it is no longer being subscribed to.

				c.Subscription = null;
				c.Active = false;
				
				//we are not on the server anymore
				c.State = EItem.ItemState.Disconnected;
				c.Enabled = false;

				if (c.Properties.UseStatusCode)
					c.Properties.StatusCode = StatusCodes.Bad;
				else c.Properties.SetQuality(8u);
				
			}
			RestApiServer serverInstance = Server as RestApiServer;
			if (serverInstance != null)
			{
				try
				{
					// With an ID, the whole server-side subscription is dropped, not only the
					// listed items; clearing the ID makes later ticks read by item list.
					if (RestApiSubscriptionID != null && !String.IsNullOrEmpty(RestApiSubscriptionID))
					{
						//API subscription ID is known and therefore, we simply unsubscribe server side for all associated items, even though they might not be all subscribed by this OPC Core application
						String query = @"unsubscribe?";
						query = RestAPIConcreteExtensions.AddApiParameter(query, "subscription", RestApiSubscriptionID);
						JsonWrapper jWrapper = serverInstance.RestWebClient.GetRequest(query, 30000);
						if (jWrapper.JData.TryCastTo(out string responseString))
						{
							serverInstance.WriteLog("Server Response: {0}", responseString);
						}
						else if (jWrapper.JData.TryCastTo(out List<string> unsubscribedItems))
						{
							foreach (string unsubscribedItem in unsubscribedItems)
							{
								serverInstance.WriteLog("Successfully unsubscribed from \"{0}\"", unsubscribedItem);
							}
						}
						RestApiSubscriptionID = null;
					}
					else {
						// Without an ID, each item adds one parameter: "item" with its
						// ApiBrowsePath when that is set, otherwise "path" with its BrowsePath.
						IEnumerable<RestApiItem> All_restApiItems = items.Cast<RestApiItem>();
						String query = @"unsubscribe?";
                        foreach (var restApiItem in All_restApiItems)
						{
							if (String.IsNullOrEmpty(restApiItem.ApiBrowsePath))
							{
								query = RestAPIConcreteExtensions.AddApiParameter(query, "path", restApiItem.BrowsePath);
							}
							else
							{
								query = RestAPIConcreteExtensions.AddApiParameter(query, "item", restApiItem.ApiBrowsePath);
							}
						}
						JsonWrapper jWrapper = serverInstance.RestWebClient.GetRequest(query,30000);
						if (jWrapper.JData.TryCastTo(out List<string> unsubscribedItems))
						{
							foreach (string unsubscribedItem in unsubscribedItems)
							{
                                serverInstance.WriteLog("Successfully unsubscribed from \"{0}\"", unsubscribedItem);
                            }
						}
					}
				}
				catch (Exception Error)
				{
                    serverInstance.WriteLog(Error);
                }
			}		
			// Server exceptions are logged rather than thrown, so a non-empty subscription returns
			// true even when the unsubscribe request fails.
			Server.UpdateActiveItemDiagnostic();
			return true;
		}

		/// <summary>
		/// Write a list of items.
		/// </summary>
		/// <param name="ItemValues"></param>
		/// <returns></returns>
		public bool Write(List<ItemContainer> ItemValues)
		{
			return true;
		}

		public void OnDataChanged(List<EItem> items)
		{
			// Public entry point for raising DataChanged with a given list of items.
			OnDataChanged(this, items);
		}

		void OnDataChanged(object sender, List<EItem> items)
		{
			// Let consumers know about changed items
			DataChanged?.Invoke(this, items);
		}

		/// <summary>
		/// Runs on a thread-pool thread for each tick, so if a request lasts longer than the
		/// interval, ticks can overlap; every exception is caught and logged because async void
		/// cannot pass errors to a caller.
		/// </summary>
		private async void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			EServer base_class = this.Server;
			RestApiServer server = base_class as RestApiServer;
			if (server != null)
			{
				try
				{
					List<EItem> changed_items = new List<EItem>();

					if (RestApiSubscriptionID != null && !String.IsNullOrEmpty(RestApiSubscriptionID))
					{
						//If an API subscription ID is available, use it to query only itemIDs that are subscribed in this context, otherwise just use all items
						String request = @"read?";

						request = RestAPIConcreteExtensions.AddApiParameter(request, "subscription", RestApiSubscriptionID);

						// The exception flag is added only when reading by subscription ID, never
						// on the item-list path.
						if (server.ReadByException)
						{
							request = RestAPIConcreteExtensions.AddApiParameter(request, "exception", true);
						}

						List<EItem>  result_items = await server.SendSubscriptionQueryJson(request);
						changed_items.AddRange(result_items);
					}
					else
					{
						List<EItem> enabledItems = GetEnabledItems(Items);
						if (enabledItems.Count == 0)
						{
							// With no enabled items, the tick ends without sending any request.
							return;
						}
						String request = RestApiServer.GetReadApiString(enabledItems);

						List<EItem> items = await server.SendSubscriptionQueryJson(request);
						changed_items.AddRange(items);

					}

					if (changed_items.Any())
					{
						// Raised only when the server returned at least one item.
						DataChanged.Invoke(this, changed_items);
					}
				}
				catch (Exception server_error)
				{
					server.WriteLog(server_error);
				}
			}

		}
		/// <summary>
		/// Throws on null; returns only the items that are RestApiItem and enabled, ignoring every
		/// other EItem type.
		/// </summary>
		private static List<EItem> GetEnabledItems(SafeList<EItem> source)
		{
			if(source == null)
				throw new ArgumentException();

			List<EItem> restApiItems = new List<EItem>();
			foreach (EItem item in source)
			{
				RestApiItem restItem = item as RestApiItem;
				if (restItem != null)
				{
					if (item.Enabled)
					{
						restApiItems.Add(restItem);
					}
				}
			}
			return restApiItems;
		}
		
	}
}

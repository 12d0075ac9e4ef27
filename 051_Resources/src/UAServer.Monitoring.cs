/*
 * Manages the OPC UA side of a server connection: subscribing items, hooking and unhooking session
 * keep-alive and publish-error handlers, disconnecting, and reacting to failed keep-alives. The
 * methods share the session in m_session, the server State, m_communicationopen, IsMonitoring and
 * the SubscriptionManager. StartMonitoring attaches the session handlers; a bad keep-alive then
 * stops the SubscriptionManager, calls StopMonitoring and moves the server to Reconnecting.
 * Disconnect also calls StopMonitoring before closing the session, so the handlers are gone before
 * the session is closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using Debugging;
using Opc.Ua;
using Opc.Ua.Client;
using static Resources.EComputer;

namespace Resources
{
	public partial class UAServer : EServer, IXmlSerializable, IHistorical, IAlarmsConditions
	{
		/// <summary>
		/// Browses the item's node in the inverse direction and builds a UABranch for each returned
		/// reference, overwriting the previous one, so the result comes from the last reference, or
		/// is null when the browse returns none.
		/// </summary>
		private UABranch GetParentFromServer(ItemContainer itemcontainer)
		{
			UABranch ret = null;
			var browser = new Browser(this.Pointer as Session);
			ReferenceDescriptionCollection refrencecollection = new ReferenceDescriptionCollection();

			browser.BrowseDirection = BrowseDirection.Inverse;

			refrencecollection = browser.Browse((itemcontainer.Item as UAItem).Item.NodeId);

			foreach (var refrence in refrencecollection)
			{
				ret = new UABranch(this, refrence);
			}

			return ret;
		}

		/// <summary>
		/// Returns true at once for an empty list. Otherwise it either hands the items to the
		/// subscription manager (RunStartSequence) or adds them to a subscription keyed by update
		/// rate, drops failed items, sets item states from the server state, and queues status
		/// messages. iUpdateRate is passed by ref to AddSubscription, and the possibly changed
		/// value is used for SubscribeRate and the items' UpdateRate.
		/// </summary>
		public override bool SubscribeToItems(List<EItem> _rItems, ref int iUpdateRate)
		{
			#region InitialSubscribing
			// Working copy, so extra trigger items can be added without changing the caller's
			// list.
			var rItems = new List<EItem>();
			bool ret;
			ResourceInfo resourceInfo;
			ISubscription sub;
			bool bcreating;
			string sSubscriptionName;
			bool bAsync;

			if (_rItems.Count == 0)
			{
				ret = true;
			}
			else
			{
				#region RedundancyTriggerSubscribe
				foreach (var eItem in _rItems)
				{
					rItems.Add(eItem);

					// The literal is lowered to "/redundancy", so this matches only a URL ending
					// in that lowercase text. For such a server, the first browsed child of each
					// item whose BrowsePath ends in "Trigger" is subscribed as well.
					if (Url.EndsWith("/Redundancy".ToLower()))
					{
						var items = eItem.Browse();

						var item = items.FirstOrDefault(a => a.BrowsePath.EndsWith("Trigger")) as EItem;

						if (item != null) rItems.Add(item);
					}
				}
				#endregion

				resourceInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
				resourceInfo.Source = GetType().Name;
				// rItems holds at least one item here, because _rItems was not empty and every
				// entry was copied.
				resourceInfo.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
				resourceInfo.DestinationComputerName = null;
				resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
				resourceInfo.ErrorCode = 2264924160u;
				resourceInfo.Date = DateTime.Now;

				if (rItems.Count() == 1)
				    resourceInfo.Description = "Attempting to subscribe to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;
				else
				    resourceInfo.Description = "Attempting to subscribe to " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;

				ResourceInfo.EnqueueIfUnique(resourceInfo);

				resourceInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
				resourceInfo.Source = GetType().Name;

				// This path passes a copy of _rItems, without any added trigger items, to the
				// manager under the rate as its key. It then starts the start sequence and reports
				// success without touching item states.
				if (RunStartSequence)
				{
					var SubscribeItems = new List<EItem>();

					AddItemsToSubscriptionManager(iUpdateRate.ToString(), iUpdateRate, _rItems.ToList());

					InitiateStartSequence();

					ret = true;
				}
				else
				{
					bcreating = false;

					// Items with the same rate share a subscription: a rate of 1000 gives the name
					// "1000".
					sSubscriptionName = iUpdateRate.ToString();
					sub = AddSubscription(sSubscriptionName, true, ref iUpdateRate, ref bcreating);

					if (sub == null)

						ret = false;

					else
					{
						SubscribeRate = iUpdateRate;

						if (!bcreating) AddDataChangedEvent(sub);

						// If AddItems reports failure and every item is in Fail, the first item's
						// queued message is moved to the shared queue and the call returns false.
						// If only some items failed, it continues and drops them below.
						if (!sub.AddItems(rItems))
						{
							if (rItems.TrueForAll(i => i.State == EItem.ItemState.Fail))
							{
								var resInfo = rItems[0].ResourceInfo.Dequeue();

								ResourceInfo.EnqueueIfUnique(resInfo);

								return false;
							}
						}
						// Walks backwards so RemoveAt does not shift items that have not been
						// visited yet.
						for (var i = rItems.Count - 1; i >= 0; i--)
						{
							if (rItems[i].State == EItem.ItemState.Fail)
								rItems.RemoveAt(i);
						}

						if (rItems.Count == 0)
							ret = false;
						else
						{
							bAsync = true;
							foreach (var eItem in rItems)
							{
								// Copies the server state onto each item. Server states not listed
								// here leave the item's state unchanged.
								switch (State)
								{
									case ServerState.Disconnected:
									case ServerState.Reconnecting:
									case ServerState.None:
									case ServerState.PartialDisconnect:
										eItem.State = EItem.ItemState.Disconnected;
										break;
									case ServerState.Asynchronous:
									case ServerState.Synchronous:
										bAsync = true;
										eItem.State = EItem.ItemState.Asynchronous;
										break;

									case ServerState.Fail:
										eItem.State = EItem.ItemState.Fail;
										break;
								}
								eItem.Properties.UpdateRate = iUpdateRate;
							}

							// Except skips items that are already active, so subscribing an item
							// twice does not duplicate it in ActiveItems.
							ActiveItems.AddRange(rItems.Except(ActiveItems));

							if (State == ServerState.Asynchronous)
							{
								Debugging.LogTrace.WriteInfo("Refreshing subscription on " + UserFriendlyName + " Server");
								try
								{
									Debugging.LogTrace.WriteInfo("Finished Refreshing subscription on " + UserFriendlyName + " Server");
								}
								catch (Exception)
								{
								}
							}

							resourceInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
							resourceInfo.Source = GetType().Name;

							// A single item gets a message naming it, while several items get a
							// message with their count and the update rate.
							if (rItems.Count() == 1)
							{
								resourceInfo.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
								resourceInfo.DestinationComputerName = null;
								if (bAsync)
								{
									resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
									resourceInfo.ErrorCode = 2264924160u;
									resourceInfo.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
								}
								else
								{
									resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Warning;
									resourceInfo.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName + "\" from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
								}
								resourceInfo.Date = DateTime.Now;
								SendMessage();
							}
							else
							{
								resourceInfo.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
								resourceInfo.DestinationComputerName = null;
								if (bAsync)
								{
									resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
									resourceInfo.ErrorCode = 2264924160u;
									resourceInfo.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
								}
								else
								{
									resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Warning;
									resourceInfo.Description = "OPC Expert tried to subscribe " + rItems.Count().ToString() + " items from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
								}
								resourceInfo.Date = DateTime.Now;
							}

							ResourceInfo.EnqueueIfUnique(resourceInfo);
							SendMessage();

							ret = true;
						}
					}
				}
			}
			#endregion

			return ret;
		}

		public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
		{
			base.UnSubscribeToItems(rItems, bDeleteSubscription);
		}

		/// <summary>
		/// Detaches the keep-alive handler, and the publish-error handler when CheckPublishError is
		/// set, then stops the health checker. Exceptions while detaching are logged rather than
		/// thrown, and the method returns true in every case.
		/// </summary>
		public override bool StopMonitoring()
		{
			if (m_session != null)
			{
				try
				{
					m_session.KeepAlive -= m_session_KeepAlive;
					if (CheckPublishError)
						m_session.PublishError -= M_session_PublishError;
				}
				catch (Exception)
				{
					Debugging.LogTrace.WriteWarning("An error occurred removing the event hookups for the StopMonitoring");
				}
			}

			if (HealthChecker != null)
				HealthChecker.Stop();
			IsMonitoring = false;
			return true;
		}

		/// <summary>
		/// Stops any reconnect and disposes the countdown timer first. Under the lock, the states
		/// Disconnected, Fail, None and Reconnecting only update flags and return, so the session
		/// is not closed in those states. Other states stop monitoring and the subscription
		/// manager, close the session and queue a message.
		/// </summary>
		public override void Disconnect()
		{
			try
			{
				StopReconnect();
			}
			catch (Exception)
			{
				IsReconnecting = false;
				Debugging.LogTrace.WriteError(String.Format("An error occurred stopping the reconnect in the disconnect for the uasserver: {0}", BrowsePath));

			}
			
            m_countdowntimer?.Dispose();

			lock (this)
			{
				ResourceInfo resourceInfo;

				if (_State == ServerState.Disconnected)
				{
					Connected = false;
					return;
				}

				if (_State == ServerState.Fail || _State == ServerState.None)
				{
					_State = ServerState.Disconnected;
					Connected = false;
					return;
				}

				if (_State == ServerState.Reconnecting)
				{
					Connected = false;
					_State = ServerState.Disconnected;
					return;
				}

				StopMonitoring();
				SubscriptionManager.Stop();
				SubscriptionManager.ClearWork();

				try
				{
					// A UASession is closed but m_session keeps its reference. Any other session
					// is closed and the field is set to null.
					if (m_session is UASession uaSession)
					{
						uaSession.Close();
					}
					else
					{
						m_session?.Close();
						m_session = null;
					}
				}
				catch (Exception e)
				{
					Debugging.LogTrace.WriteError("Session.Close() " + e.ToString());
				}

				resourceInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
				resourceInfo.Source = GetType().Name;

				resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
				resourceInfo.ErrorCode = 2264924160u;
				resourceInfo.DestinationComputerName = null;
				resourceInfo.Description = "Disconnected from " + UserFriendlyName + " successfully.";
				resourceInfo.Date = DateTime.Now;

				ResourceInfo.EnqueueIfUnique(resourceInfo);

				Connected = false;
				State = ServerState.Disconnected;
			}
		}

		/// <summary>
		/// Removes the handlers before adding them, so repeated calls never leave a handler
		/// registered twice. If m_session is null, adding the handlers throws
		/// NullReferenceException, the server moves to Reconnecting, and the method returns
		/// whatever IsMonitoring already held.
		/// </summary>
		public override bool StartMonitoring()
		{
			lock (this.m_monitorlock)
			{
				#region KeepAlive Event
				try
				{
					m_session.KeepAlive -= m_session_KeepAlive;
					if (CheckPublishError)
						m_session.PublishError -= M_session_PublishError;

				}
				catch (NullReferenceException) //Ignore it, as it doesn't exist yet
				{
				}
				#endregion

				try
				{
					m_session.KeepAlive += m_session_KeepAlive;
					if (CheckPublishError)
						m_session.PublishError += M_session_PublishError;


					IsMonitoring = true;
				}
				catch (NullReferenceException)
				{
					if (State != ServerState.Reconnecting)
						State = ServerState.Reconnecting;
				}

				return IsMonitoring;
			}
		}

		/// <summary>
		/// Runs only while connected with CheckPublishError set. It clears m_communicationopen,
		/// which stays false until a good keep-alive sets it again.
		/// </summary>
		private void M_session_PublishError(ISession session, PublishErrorEventArgs e)
		{
			if (this.Connected)
			{
				if (CheckPublishError)
				{
					Debugging.LogTrace.WriteError("24040451 - An error occurred sending a publishing request: " + e?.Status?.ToLongString());
					Debugging.LogTrace.WriteError("Inner result: " + e?.Status?.InnerResult?.ToLongString());
					Debugging.LogTrace.WriteError("Ceasing all operations until the cause has been determined via the keepalive.");

					m_communicationopen = false;
				}
			}
		}

		/// <summary>
		/// Ignored while reconnecting. A good status resets m_unknownCounter, reopens communication
		/// and writes the current time to the LastContact diagnostic item, if one exists. A bad
		/// status tears down monitoring, as described below.
		/// </summary>
		private void m_session_KeepAlive(ISession session, KeepAliveEventArgs e)
		{
			if (State == ServerState.Reconnecting)
				return;

			if (e != null && m_session != null)
			{
				if (ServiceResult.IsGood(e.Status))
				{
					m_unknownCounter = 0;
					m_communicationopen = true;

					var lastContact = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);

					lastContact?.ForceWrite(DateTime.Now);
				}
				else
				{
					// Logs session details, stops the subscription manager and monitoring, then
					// sets Reconnecting. Because of that state, later keep-alive callbacks return
					// early while the session's subscriptions are disposed and the failure is
					// reported.
					if (State != ServerState.Reconnecting)
					{
						Debugging.LogTrace.WriteError("Keep alive update: " + e.CurrentState.ToString());
						Debugging.LogTrace.WriteError("Keep alive status: " + e.Status?.ToString());
						Debugging.LogTrace.WriteError("Keep alive status error code: 0x" + e.Status.Code.ToString("X"));
						Debugging.LogTrace.WriteError("Keep alive status error StatusCode: " + e.Status.StatusCode.ToString());
						Debugging.LogTrace.WriteError("Session.SessionTimeout: " + m_session?.SessionTimeout);
						Debugging.LogTrace.WriteError("Session.SessionId: " + m_session?.SessionId);
						Debugging.LogTrace.WriteError("Session.OperationTimeout: " + m_session?.OperationTimeout);
						Debugging.LogTrace.WriteError("Session.TransportChannel.OperationTimeout: " + m_session?.TransportChannel?.OperationTimeout);
						Debugging.LogTrace.WriteError("Session.Connected: " + m_session?.Connected);
						Debugging.LogTrace.WriteError("Session.Disposed: " + m_session?.Disposed);
						Debugging.LogTrace.WriteError("Session.OutstandingRequestCount: " + m_session?.OutstandingRequestCount);
						Debugging.LogTrace.WriteError("Session.KeepAliveInterval: " + m_session?.KeepAliveInterval);
						Debugging.LogTrace.WriteError("Session.LastKeepAliveTime: " + m_session?.LastKeepAliveTime.ToLocalTime());
						Debugging.LogTrace.WriteError("Session.KeepAliveStopped: " + m_session?.KeepAliveStopped);

						m_communicationopen = false;
						

						SubscriptionManager.Stop();

						StopMonitoring();

						State = ServerState.Reconnecting;

						foreach (Subscription subscription in m_session?.Subscriptions)
						{
							subscription.Dispose();
						}

						// Raises the keep-alive failure only when the computer is Active or
						// ServerArePresent, so no failure is raised for a computer in any other
						// state.
						if (Computer.State == ComputerState.Active || Computer.State == ComputerState.ServerArePresent)
							CheckException(new ExpertException(ServerErrorCode.UAKeepAliveFail, e.Status.Code));

						SendMessage();
					}
				}
			}
			else
			{
				switch (e.CurrentState)
				{
					case global::Opc.Ua.ServerState.Running:
						break;
					case global::Opc.Ua.ServerState.Failed:
						break;
					case global::Opc.Ua.ServerState.NoConfiguration:
						break;
					case global::Opc.Ua.ServerState.Suspended:
						break;
					case global::Opc.Ua.ServerState.Shutdown:
						break;
					case global::Opc.Ua.ServerState.Test:
						break;
					case global::Opc.Ua.ServerState.CommunicationFault:
						break;
					case global::Opc.Ua.ServerState.Unknown:
						break;
				}
			}
		}


	}
}

/*
 * Subscribes items to an OPC UA server, watches the session through keep-alive and publish-error
 * events, disconnects, and turns exceptions into ResourceInfo messages for the user.
 * SubscribeToItems either hands items to a start sequence or adds them to a subscription named
 * after the update rate. It then drops failed items and sets each remaining item's state from the
 * server state. Keep-alive callbacks drive the shared m_communicationopen flag, and a bad status
 * moves the server to Reconnecting and reports through CheckException. StartMonitoring needs an
 * existing m_session; StopMonitoring and Disconnect undo its event hookups. CheckException unwraps
 * an exception, derives a numeric code, and picks the message text by that code.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

using Opc;

using Opc.Ua;
using Opc.Ua.Client;

using Opc.Uaold.Client;

using Debugging;

namespace Resources
{
	public partial class UAServerOLD : EServer, IXmlSerializable, IHistorical
	{
		#region OPCUA subscribe methods

		/// <summary>
		/// Returns true for an empty list, and true once items go to the start sequence. Otherwise
		/// it returns true only if at least one item survived subscription. iUpdateRate is passed
		/// by ref into AddSubscription, so the caller sees the rate actually granted; that rate is
		/// also written into each item's properties and into the messages.
		/// </summary>
		public override bool SubscribeToItems(List<EItem> _rItems, ref int iUpdateRate)
		{
			// pItems is a working copy. It may grow with Trigger children and later shrink as
			// failed items are removed, while _rItems stays as the caller passed it.
			List<EItem> pItems = new List<EItem>();
			ResourceInfo pResourceDescription;
			ISubscription pSubscription;
			bool RetainOldSubscription;

			if (_rItems.Count == 0)
			{
				return true;
			}

			foreach (EItem rItem in _rItems)
			{

				pItems.Add(rItem);

				// For a server whose Url ends with the lowercased "/Redundancy" suffix, each
				// item's browsed children are searched. The first child whose BrowsePath ends in
				// "Trigger" is subscribed alongside the item, but only when it is an EItem.
				if (Url.EndsWith($"/Redundancy".ToLower()))
				{
					List<Resource> ResourceItems = rItem.Browse();
					if (ResourceItems.FirstOrDefault(att => att.BrowsePath.EndsWith("Trigger")) is EItem TriggerResource)
						pItems.Add(TriggerResource);
				}

			}

			// An informational "attempting" message is queued before any subscription work, worded
			// for one item or as a count. pItems[0] exists here because the empty case already
			// returned.
			pResourceDescription = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
			pResourceDescription.Source = this.GetType().Name;
			pResourceDescription.ComputerName = pItems[0].Server.Computer.UserFriendlyName;
			pResourceDescription.DestinationComputerName = null;
			pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Information;
			pResourceDescription.ErrorCode = 0x87000000;
			pResourceDescription.Date = System.DateTime.Now;
			if (pItems.Count() == 1) pResourceDescription.Description = "Attempting to subscribe to \"" + pItems[0].UserFriendlyName + "\" from " + pItems[0].Server.UserFriendlyName + " on " + pItems[0].Server.Computer.UserFriendlyName;
			else pResourceDescription.Description = "Attempting to subscribe to " + pItems.Count().ToString() + " items from " + pItems[0].Server.UserFriendlyName + " on " + pItems[0].Server.Computer.UserFriendlyName;
			ResourceInfo.EnqueueIfUnique(pResourceDescription);


			pResourceDescription = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
			pResourceDescription.Source = this.GetType().Name;


			// When RunStartSequence is set, the subscription manager gets a copy of _rItems, not
			// pItems, so Trigger children added above are not passed. The start sequence then
			// takes over, and true is returned without waiting for its outcome.
			if (RunStartSequence)
			{
				AddItemsToSubscriptionManager(iUpdateRate, _rItems.ToList());
				InitiateStartSequence();

				return true;
			}
			else
			{
				RetainOldSubscription = false;
				// The subscription name is the requested rate as text; for example, a rate of 1000
				// gives the name "1000", so requests at the same rate use the same name.
				// RetainOldSubscription comes back telling whether an existing subscription was
				// reused.
				string rname = iUpdateRate.ToString();

				pSubscription = this.AddSubscription(rname, true, ref iUpdateRate, ref RetainOldSubscription);

				if (pSubscription == null)
				{
					return false;
				}

				SubscribeRate = iUpdateRate;
				// The data-changed hookup is made only when AddSubscription did not report reusing
				// an existing subscription.
				if (!RetainOldSubscription)
				{
					AddDataChangedEvent(pSubscription);
				}

				// A false result from AddItems ends the call only when every item is in Fail
				// state. In that case the entry dequeued from the first item's own ResourceInfo
				// queue is re-queued globally so its reason is shown, and false is returned. A
				// partial failure falls through to the cleanup below.
				if (!pSubscription.AddItems(pItems))
				{
					if (pItems.TrueForAll(i => i.State == EItem.ItemState.Fail))
					{
						ResourceInfo temp = pItems.First().ResourceInfo.Dequeue();
						ResourceInfo.EnqueueIfUnique(temp);
						return false;
					}
				}

				// The loop runs backwards so RemoveAt never shifts an index not yet visited. For
				// example, [A fail, B ok, C fail] removes C at 2 and then A at 0, leaving [B].
				for (int ic = pItems.Count - 1; ic >= 0; ic--)
				{
					if (pItems[ic].State == EItem.ItemState.Fail)
						pItems.RemoveAt(ic);
				}

				// This covers AddItems returning true while every item still ended up in Fail
				// state: nothing is subscribed, so false is returned.
				if (pItems.Count == 0) return false;

				// The flag becomes true only when the server state is Asynchronous or Synchronous,
				// and it chooses between the success wording and the warning wording below. State
				// is read once per item, but it is the same server property each time.
				bool OPCAsyncState = false;

				foreach (EItem pItem in pItems)
				{
					// Each item mirrors the server. Disconnected, Reconnecting, None and
					// PartialDisconnect give Disconnected; Asynchronous and Synchronous both give
					// Asynchronous; Fail gives Fail. Any other server state leaves the item's
					// state as AddItems left it.
					switch (State)
					{
					case ServerState.Disconnected:
					case ServerState.Reconnecting:
					case ServerState.None:
					case ServerState.PartialDisconnect:
						pItem.State = EItem.ItemState.Disconnected;
						break;
					case ServerState.Asynchronous:
					case ServerState.Synchronous:
						OPCAsyncState = true;
						pItem.State = EItem.ItemState.Asynchronous;
						break;
					case ServerState.Fail:
						pItem.State = EItem.ItemState.Fail;
						break;

					}
					pItem.Properties.UpdateRate = iUpdateRate;

				}
				// Except drops items that are already active, so subscribing again does not
				// duplicate entries in ActiveItems. Being set-based, Except also collapses
				// duplicates within pItems itself.
				this.ActiveItems.AddRange(pItems.Except(ActiveItems));
				if (State == ServerState.Asynchronous)
				{
					LogTrace.WriteInfo("Refreshing subscription on " + UserFriendlyName + " Server");
					try
					{
						LogTrace.WriteInfo("Finished Refreshing subscription on " + UserFriendlyName + " Server");
					}
					catch (Exception)
					{
					}
				}

				// The outcome message replaces the earlier "attempting" one. It is Information
				// with the granted rate, e.g. "as fast as once every 500 milliseconds", when
				// callbacks are expected. Otherwise it is a Warning that points to the previous
				// connection error, and that variant sets no ErrorCode.
				pResourceDescription = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
				pResourceDescription.Source = this.GetType().Name;
				if (pItems.Count() == 1)
				{
					pResourceDescription.ComputerName = pItems[0].Server.Computer.UserFriendlyName;
					pResourceDescription.DestinationComputerName = null;

					if (OPCAsyncState)
					{
						pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Information;
						pResourceDescription.ErrorCode = 0x87000000;
						pResourceDescription.Description = "Subscribed to \"" + pItems[0].UserFriendlyName + "\" from " + pItems[0].Server.UserFriendlyName + " on " + pItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
					}
					else
					{
						pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Warning;
						pResourceDescription.Description = "OPC Expert tried to subscribe to item \"" + pItems[0].UserFriendlyName + "\" from \"" + pItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + System.Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions."
							;

					}
					pResourceDescription.Date = DateTime.Now;
					SendMessage();
				}
				else
				{
					pResourceDescription.ComputerName = pItems[0].Server.Computer.UserFriendlyName;
					pResourceDescription.DestinationComputerName = null;

					if (OPCAsyncState)
					{
						pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Information;
						pResourceDescription.ErrorCode = 0x87000000;
						pResourceDescription.Description = "Subscribed " + pItems.Count().ToString() + " items from " + pItems[0].Server.UserFriendlyName + " on " + pItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
					}
					else
					{
						pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Warning;
						pResourceDescription.Description = "OPC Expert tried to subscribe " + pItems.Count().ToString() + " items from \"" + pItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + System.Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions."
							;
					}
					pResourceDescription.Date = DateTime.Now;
				}
				ResourceInfo.EnqueueIfUnique(pResourceDescription);
				SendMessage();
				return true;
			}
		}
		/// <summary>
		/// Adds nothing to the base behaviour; both the item list and bDeleteSubscription are
		/// passed through unchanged.
		/// </summary>
		public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
		{
			base.UnSubscribeToItems(rItems, bDeleteSubscription);
		}
		#endregion //OPCUA subscribe methods
		#region OPCUA connection methods




		/// <summary>
		/// Detaches the keep-alive handler, and the publish-error handler when CheckPublishError is
		/// set. Removal with new delegates over the same methods matches the ones StartMonitoring
		/// attached, because delegate equality compares target and method. IsMonitoring is cleared
		/// even when there is no session or detaching threw, and the method always returns true.
		/// </summary>
		public override bool StopMonitoring()
		{
			if (m_session != null)
			{
				try
				{
					m_session.KeepAlive -= new Opc.Uaold.Client.KeepAliveEventHandler(m_session_KeepAlive);
					// CheckPublishError must hold the same value here as when StartMonitoring ran;
					// otherwise the publish-error hookup stays attached after monitoring stops.
					if (CheckPublishError)m_session.PublishError -= new Opc.Uaold.Client.PublishErrorEventHandler(M_session_PublishError);
				}
				catch (Exception)
				{
					LogTrace.WriteWarning("An error occurred removing the event hookups for the StopMonitoring");
				}
			}
			IsMonitoring = false;
			return true;
		}

		/// <summary>
		/// First stops any reconnect attempt, where a failure only clears IsReconnecting and is
		/// logged, and disposes the countdown timer. Then, under lock(this), it acts by _State.
		/// Disconnected only clears Connected. Fail, None and Reconnecting become Disconnected
		/// without teardown. Any other state stops monitoring and the subscription manager, closes
		/// the session, and queues an informational message.
		/// </summary>
		public override void Disconnect()
		{
            try
            {
				StopReconnect();
			}
            catch (Exception e)
            {
				IsReconnecting = false;
				LogTrace.WriteError($"An error occured stopping the reconnect in the disconnect for the uasserver: {this.BrowsePath}");
            }

			m_countdowntimer?.Dispose();


            // The early exits write the _State backing field directly, while the full teardown
            // path at the end assigns through the State property.
            lock (this)
            {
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

                // Handlers are detached before the session closes. A keep-alive with a bad status
                // raised during close then cannot reach m_session_KeepAlive and start the
                // Reconnecting path.
                StopMonitoring();
                SubscriptionManager.Stop();

                try
                {

					// m_session is cleared only if Close does not throw. On an exception the
					// reference stays set and the error is logged, yet the state still ends as
					// Disconnected below.
					m_session?.Close();
					m_session = null;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("Session.Close() " + e.ToString());
                }
                ResourceInfo pResourceDescription = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
                pResourceDescription.Source = this.GetType().Name;
                pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Information;
                pResourceDescription.ErrorCode = 0x87000000;
                pResourceDescription.DestinationComputerName = null;
                pResourceDescription.Description = "Disconnected from " + this.UserFriendlyName + " successfully.";
                pResourceDescription.Date = DateTime.Now;
                ResourceInfo.EnqueueIfUnique(pResourceDescription);

				Connected = false;
				State = ServerState.Disconnected;
			}
		}





		/// <summary>
		/// Runs under m_monitorlock. It first removes any existing hookups, so repeated calls never
		/// leave two, and then attaches KeepAlive, plus PublishError when CheckPublishError is set.
		/// A null m_session surfaces as NullReferenceException: during the detach it is ignored,
		/// and during the attach it moves the server to Reconnecting. IsMonitoring then keeps its
		/// previous value, and that value is what the method returns.
		/// </summary>
		public override bool StartMonitoring()
		{
            lock (m_monitorlock)
            {
				try
				{
					m_session.KeepAlive -= new Opc.Uaold.Client.KeepAliveEventHandler(m_session_KeepAlive);
					if (CheckPublishError) m_session.PublishError -= new Opc.Uaold.Client.PublishErrorEventHandler(M_session_PublishError);
				}
				catch (NullReferenceException)
				{
				}

				try
				{
					m_session.KeepAlive += new Opc.Uaold.Client.KeepAliveEventHandler(m_session_KeepAlive);
					if (CheckPublishError) m_session.PublishError += new Opc.Uaold.Client.PublishErrorEventHandler(M_session_PublishError);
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
		/// Acts only while Connected and CheckPublishError are both set. It logs the status and its
		/// inner result, then clears m_communicationopen. Only a good keep-alive in
		/// m_session_KeepAlive sets that flag back to true. The null-conditional chain lets a
		/// missing status log as empty text instead of throwing.
		/// </summary>
		private void M_session_PublishError(Opc.Uaold.Client.Session session, Opc.Uaold.Client.PublishErrorEventArgs e)
		{
			if (Connected && CheckPublishError)
			{
				LogTrace.WriteError("An error occurred sending a publishing request: " + e?.Status?.ToLongString() );
				LogTrace.WriteError("Inner result: " +  e?.Status?.InnerResult?.ToLongString());
				LogTrace.WriteError("Ceasing all operations until the cause has been determined via the keepalive.");
				m_communicationopen = false;
			}
		}

		/// <summary>
		/// Returns at once while Reconnecting, so repeated bad keep-alives do not repeat the
		/// teardown. A good status resets m_unknownCounter, reopens communication, and writes the
		/// current time to the LastContact diagnostic item if one exists. A bad status logs session
		/// details, stops the subscription manager and monitoring, switches to Reconnecting, and
		/// disposes the session's subscriptions. It reports UAKeepAliveFail with the status code
		/// only while the computer is Active or ServerArePresent.
		/// </summary>
		private void m_session_KeepAlive(Opc.Uaold.Client.Session session, Opc.Uaold.Client.KeepAliveEventArgs e)
		{
			if (State == ServerState.Reconnecting)
			{
				return;
			}
			if(e != null && m_session != null)
			{ 
				if (Opc.Uaold.ServiceResult.IsGood(e.Status))
				{
					m_unknownCounter = 0;
					m_communicationopen = true;
					DiagnosticItem dlastcommunication = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
					dlastcommunication?.ForceWrite(DateTime.Now);
				}
				else
				{
					if (State != ServerState.Reconnecting)
					{
						#region Information
						LogTrace.WriteError("Keep alive update: " + e.CurrentState.ToString());
						LogTrace.WriteError("Keep alive status: " + e.Status?.ToString());
						LogTrace.WriteError("Keep alive status error code: 0x" + e.Status.Code.ToString("X"));
						LogTrace.WriteError("Keep alive status error StatusCode: " + e.Status.StatusCode.ToString());


						LogTrace.WriteError("Session.SessionTimeout: " + m_session.SessionTimeout.ToString());
						LogTrace.WriteError("Session.SessionId: " + m_session.SessionId?.ToString());
						LogTrace.WriteError("Session.OperationTimeout: " + m_session.OperationTimeout.ToString());
						LogTrace.WriteError("Session.TransportChannel.OperationTimeout: " + m_session.TransportChannel?.OperationTimeout.ToString());
						LogTrace.WriteError("Session.Connected: " + m_session.Connected.ToString());
						LogTrace.WriteError("Session.Disposed: " + m_session.Disposed.ToString());
						LogTrace.WriteError("Session.OutstandingRequestCount: " + m_session.OutstandingRequestCount.ToString());
						LogTrace.WriteError("Session.KeepAliveInterval: " + m_session.KeepAliveInterval.ToString());
						LogTrace.WriteError("Session.LastKeepAliveTime: " + m_session.LastKeepAliveTime.ToString());
						LogTrace.WriteError("Session.KeepAliveStopped: " + m_session.KeepAliveStopped.ToString());
						#endregion

						// State is set to Reconnecting before the subscriptions are disposed, so
						// any keep-alive arriving during the disposal returns at the top of this
						// method.
						m_communicationopen = false;
						SubscriptionManager.Stop();
						StopMonitoring();
						State = ServerState.Reconnecting; 


						foreach (Opc.Uaold.Client.Subscription subs in m_session.Subscriptions)
						{
							subs.Dispose();
						}

						// check if the computer is still there;
						if (Computer.State == EComputer.ComputerState.Active || Computer.State == EComputer.ComputerState.ServerArePresent)
							CheckException(new ExpertException(ServerErrorCode.UAKeepAliveFail, e.Status.Code));

						SendMessage();
					}
				}
			}
			else
			{
				switch (e.CurrentState)
				{
				case Opc.Uaold.ServerState.Unknown:
					break;
				case Opc.Uaold.ServerState.Running:
					break;
				case Opc.Uaold.ServerState.Failed:
					break;
				case Opc.Uaold.ServerState.NoConfiguration:
					break;
				case Opc.Uaold.ServerState.Suspended:
					break;
				case Opc.Uaold.ServerState.Test:
					break;
				case Opc.Uaold.ServerState.CommunicationFault:
					break;
				case Opc.Uaold.ServerState.Shutdown:
					break;
				}
			}
		}
		#endregion //OPCUA connection methods

		#region Error Handling

		/// <summary>
		/// Builds an Error-level ResourceInfo; a null e is logged and gives empty text. If e is an
		/// ExpertException, the code is the ServerCode of the innermost exception when that is also
		/// an ExpertException, and otherwise e's own. For other exceptions, the code is the
		/// innermost ServiceResultException's status code, or Marshal.GetHRForException of the
		/// innermost exception. All paths except the base fallback queue the message, send it if
		/// bSendMessage is set, and return the description.
		/// </summary>
		override public string CheckException(Exception e, bool bSendMessage)
		{
			ResourceInfo pResourceDescription = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
			pResourceDescription.Source = this.GetType().Name;
			pResourceDescription.MessageLevel = Resources.ResourceInfo.Level.Error;

            // The log line is written before the null check. Environment.StackTrace is the current
            // thread's stack, not the exception's, so a null e still logs where the call came
            // from.
            LogTrace.WriteError("Caught exception, and currently in the UASserver CheckException method. Server: " + UserFriendlyName + ". Computer: " + this.Computer.UserFriendlyName + ". Exception : " + System.Environment.NewLine + System.Environment.NewLine + e?.Message + System.Environment.StackTrace);
			if (e == null)
				return "";

			// Walks to the innermost exception. For example, a wrapper whose InnerException is a
			// SocketException yields that SocketException, which the 0x80004005 case below needs.
			Exception ine = e;
			while (ine.InnerException != null)
			{
				ine = ine.InnerException;
			}

			// The int-to-uint cast keeps the bit pattern in the default unchecked context; for
			// example, an HRESULT of -2147467259 becomes 0x80004005 and matches that case.
			if (e as ExpertException != null)
				pResourceDescription.ErrorCode = (uint)((ine as ExpertException) ?? (ExpertException)e).ServerCode;
			else
				pResourceDescription.ErrorCode = (uint)(ine is Opc.Uaold.ServiceResultException ? (int)(ine as Opc.Uaold.ServiceResultException).Result.StatusCode.Code : Marshal.GetHRForException(ine));

			// Codes 0 to 7 are described by the name of the matching Opc.Uaold.ServerState member;
			// for example, code 6 yields CommunicationFault's name. The larger codes select fixed
			// problem, cause and suggested-action texts.
			switch (pResourceDescription.ErrorCode)
			{
			case 6:
				pResourceDescription.Description = Opc.Uaold.ServerState.CommunicationFault.ToString();
				break;
			case 0:
				pResourceDescription.Description = Opc.Uaold.ServerState.Running.ToString();
				break;
			case 1:
				pResourceDescription.Description = Opc.Uaold.ServerState.Failed.ToString();
				break;
			case 7:
				pResourceDescription.Description = Opc.Uaold.ServerState.Unknown.ToString();
				break;
			case 2:
				pResourceDescription.Description = Opc.Uaold.ServerState.NoConfiguration.ToString();
				break;
			case 4:
				pResourceDescription.Description = Opc.Uaold.ServerState.Shutdown.ToString();
				break;
			case 5:
				pResourceDescription.Description = Opc.Uaold.ServerState.Test.ToString();
				break;
			case 3:
				pResourceDescription.Description = Opc.Uaold.ServerState.Suspended.ToString();
				break;
			case 0x80131501:
				pResourceDescription.Description = "Problem: OPC Expert could not connect to the OPC UA server called \"" + UserFriendlyName + "\""
						+ System.Environment.NewLine + "Cause: The OPC server endpoint (i.e. connection) is no longer valid.  This is probably because the OPC server is no longer running (it may have crashed or been manually shutdown)."
						+ System.Environment.NewLine + "Suggested action: Restart this OPC server and try the connection again.";
				break;
			case 0x80131500:
				break;
			case 0x80131509:
                pResourceDescription.Description = "A time out occurred trying to connect to the " + UserFriendlyName + " server."
						+ System.Environment.NewLine
						+ System.Environment.NewLine + "Cause: This is likely due to the following:"
						+ System.Environment.NewLine + "\t- There is an application listening on the port number specified, but it is not an OPC Server"
						+ System.Environment.NewLine + "Suggested action: Make sure the Server URL contains the correct:"
						+ System.Environment.NewLine + "\t- port number."
						+ System.Environment.NewLine + "\t- Computer name."
						+ System.Environment.NewLine + "\t- And Endpoint path.";
				break;
			case 0x80820000:
                pResourceDescription.Description = "OPC Expert could not connect to " + UserFriendlyName + " on computer \"" + this.Computer.BrowsePath + "\""
						+ System.Environment.NewLine + "Cause: No application is listening on the specified port.  Note: OPC Expert was able reach " + Computer.BrowsePath + " on the network (i.e. the computer is active)."
						+ System.Environment.NewLine + "Suggested actions:"
						+ System.Environment.NewLine + "\tEnsure " + UserFriendlyName + " is running on the computer called " + this.Computer.UserFriendlyName
						+ System.Environment.NewLine + "\tEnsure the Server URL contains the correct:"
						+ System.Environment.NewLine + "\t\t- Port number"
						+ System.Environment.NewLine + "\t\t- Computer name"
						+ System.Environment.NewLine + "\t\t- Endpoint path";
				break;
			case 0x87000009:
				pResourceDescription.Description = "Lost connection with an underlying server that the " + UserFriendlyName + " server on " + this.Computer.UserFriendlyName + " is connect too unexpectedly.";
				pResourceDescription.Description += System.Environment.NewLine + "Cause: This is likely due to any of the following:";
				pResourceDescription.Description += System.Environment.NewLine + "\t- The OPC COM server was suddenly terminated (maybe through Windows Task Manager), or";
				pResourceDescription.Description += System.Environment.NewLine + "\t- The underlying COM server for the " + UserFriendlyName + " server unexpectedly crashed";
				pResourceDescription.Description += System.Environment.NewLine + "Suggested action: OPC Expert will automatically attempt an OPC server reconnection.";
				break;

			// The description comes from the computer's socket-level CheckException, with sending
			// off, and only when the innermost exception is a SocketException.
			case 0x80004005:
				if (ine is System.Net.Sockets.SocketException)
					pResourceDescription.Description = this.Computer.CheckException(ine as System.Net.Sockets.SocketException, false);
				break;
			case 0x8700000E:
				pResourceDescription.Description = "Problem: OPC Expert could not find its own OPC UA certificate in the Windows certificate store"
					+ System.Environment.NewLine + "Cause: OPC Expert’s OPC UA certificate was either not installed or deleted.  This certificate should be located in the Windows certificate store in the following folder: (Certificates -> UA Applications -> Certificates)."
					+ System.Environment.NewLine + "Suggested action: Do the following in OPC Expert"
					+ System.Environment.NewLine + "- In OPC Expert’s main menu, select (Tools -> Options)"
					+ System.Environment.NewLine + "- Refer to the “General” tab"
					+ System.Environment.NewLine + "- Check the \"Install OPC UA certificate\" checkbox"
					+ System.Environment.NewLine + "- Click the OK button";
				break;
            case 0x80080000:
				pResourceDescription.Description = "Problem: An error occurred returning date from the " + UserFriendlyName + " server." + System.Environment.NewLine
					+ "Cause: This occurs when the UA Server has reached the message size limit and cannot send the message." + System.Environment.NewLine
					+ "Suggested actions: Increase the TransportQuotas of the UA server on the " + this.Computer.BrowsePath + " computer." + System.Environment.NewLine
					+" Increase the \"MaxMessageSize\" option for the UA Server";
				break;
			case 0x80770000:
				pResourceDescription.Description = "Problem: An error occurred adding a subscription to the " + UserFriendlyName + " server." + System.Environment.NewLine
					+ "Cause: This occurs when the UA Server has reached the subscription limit and will not accept any more subscriptions." + System.Environment.NewLine
					+ "Suggested actions: Restart the OPC UA server on the  " + this.Computer.BrowsePath + " computer." + System.Environment.NewLine
					+ "Wait for expired subscriptions\\connections to timeout. " + System.Environment.NewLine
					+ " Increase the \"MaxSubscriptionCount\" option for the UA Server";
				break;
			case 0x800E0000:
				pResourceDescription.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server." + System.Environment.NewLine
					+ "Cause: This occurs when the UA Server has not fully initialized or has been shutdown." + System.Environment.NewLine
					+ "Suggested action: Ensure the UA Server is running on the " + this.Computer.BrowsePath + " computer.  If the server is running, retry the connection.";
				break;
			case 0x80230000:
				pResourceDescription.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server." + System.Environment.NewLine
					+ "Cause: This occurs when the local computer and the remote computer \"" + this.Computer.BrowsePath + "\" times are too far apart." + System.Environment.NewLine
					+ "Suggested action: Sync the computer times, or increase the \"MaxRequestAge\" parameter for the server \"" + UserFriendlyName + " on computer \"" + this.Computer.BrowsePath + "\"";

				break;
			case 0x80BD0000:
				pResourceDescription.Description = "Problem: There was an issue performing a HistoryRead for the " + UserFriendlyName + " server."
					 + System.Environment.NewLine + "Cause: The timestamps specified in the HistoryRead call was not a valid time." + System.Environment.NewLine
					 + "Suggested action: Specify a valid timestamp and/or specify the number of items to return.";
				break;
			case 0x80130000:
				//Bad_SecurityChecksFailed

				pResourceDescription.Description = "Problem: The UA security check has failed for the " + UserFriendlyName + " server." + System.Environment.NewLine
					+ "Cause: The OPC Expert certificate may have been rejected by the server." + System.Environment.NewLine
					+ "Suggested action: Use a different endpoint labeled \"None\" or \"Accept\" or \"Trust\" the OPC Expert certificate from the " + UserFriendlyName + " server.";
				break;
			// e itself must be an ExpertException here, because InnerHResult is read from it
			// directly. An inner code of 0x80310000 selects the fixed cause text; any other inner
			// code is rendered through Opc.Uaold.StatusCode.
			case 0x87000010:
				pResourceDescription.Description = "Problem: OPC Expert stopped recieving keep alive updates from the OPC UA server called \"" + UserFriendlyName + "\"";
				if ((e as ExpertException).InnerHResult == 0x80310000)
					pResourceDescription.Description += System.Environment.NewLine + "Cause: This could be happening because: "
						+ System.Environment.NewLine + "- The server has been shutdown. (it may have crashed or been manually shutdown)"
						+ System.Environment.NewLine + "- There is a network issue between the server and client."
						+ System.Environment.NewLine + "Suggested action: Restart this OPC UA server and try the connection again.";
				else
					pResourceDescription.Description += System.Environment.NewLine + "The status code encountered: " + new Opc.Uaold.StatusCode((e as ExpertException).InnerHResult).ToString();
				break;
			// A ServiceResultException takes its text from GetStatusCodeMessage. Anything else
			// goes to base.CheckException with sending off, and that text is returned at once, so
			// this method neither queues nor sends that message itself.
			default:
				if (ine is Opc.Uaold.ServiceResultException)
				{
					string pMessage = GetStatusCodeMessage((ine as Opc.Uaold.ServiceResultException).Result.StatusCode);
					pResourceDescription.Description = "An error occurred.  UA defines this error as: " + pMessage;
				}
				else
				{
					pResourceDescription.Description = base.CheckException(e, false);

					return pResourceDescription.Description;
				}
				break;
			}
			ResourceInfo.EnqueueIfUnique(pResourceDescription);
			if (bSendMessage)
				SendMessage();
			return pResourceDescription.Description;
		}
		#endregion
	}
}

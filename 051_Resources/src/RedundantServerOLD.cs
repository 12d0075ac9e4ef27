/*
 * Presents several member servers as one logical server: reads, writes and browsing go to a
 * current member while the others stand by. The constructor turns off each member's own reconnect,
 * resubscribe and monitoring so that this class drives them, and subscriptions are mirrored on
 * every connected member through RedundantSubscription wrappers. A lost member reaches
 * CheckStatus, which fails over through InitiateSwitchOver when that member was current and then
 * starts a reconnect. Reconnect later raises RedundantServerConnected so RecoverServer can rebuild
 * the member. The current and primary members live in the Servers collection, and m_lock
 * serializes RecoverServer against InitiateSwitchOver.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Opc.Da;
using Opc.Ua;
using Xi.Contracts;
using Xi.Contracts.Data;
using Debugging;
using Resources.Extensions;
using System.Threading;
using System.Net.NetworkInformation;
using System.ComponentModel;

namespace Resources
{
	/// <summary>
	/// Serialized under the element name "Server"; the member list is kept in m_servers and exposed
	/// through Servers, whose CurrentServer and PrimaryServer drive most decisions below.
	/// </summary>
	[XmlRoot("Server")]
	[Serializable]
	public class RedundantServerOLD : EServer, IXmlSerializable
	{
		public ServerCollection Servers { get { return m_servers; } }
		/// <summary>
		/// Both the primary and the current member are held by the collection, not by this class,
		/// so reassigning Servers.CurrentServer or Servers.PrimaryServer anywhere changes what
		/// these properties return.
		/// </summary>
		public EServer PrimaryServer { get { return Servers.PrimaryServer; } }
		/// <summary>
		/// The setter has an empty body, so assignments through this property are discarded; the
		/// current member changes only through Servers.CurrentServer.
		/// </summary>
		public EServer CurrentServer { get { return Servers.CurrentServer; } set { } }

		public FailOverMode FailoverMode { get { return m_failovermode; } }

        public bool PromoteToPrimary { get { return m_promotetoprimary; } set { m_promotetoprimary = value; } }

		/// <summary>
		/// True when every member Url ends with "/opcexpert", compared case-insensitively; with no
		/// members TrueForAll returns true. CreateWrappedItems and CreateWrappedBranches use it to
		/// choose between a path-based NodeId and the original node's NodeId.
		/// </summary>
		public bool IsExpertRedundancy { get { return Servers.TrueForAll(s => s.Url.ToLower().EndsWith("/OpcExpert".ToLower())); } }

		/// <summary>
		/// Taken by RecoverServer and the private InitiateSwitchOver; RecoverServer calls
		/// InitiateSwitchOver while holding it, which works because a C# lock is reentrant on the
		/// same thread.
		/// </summary>
		private object m_lock = new object();
		/// <summary>
		/// Held around CheckStatus when Server_PropertyChanged sees a member enter the Reconnecting
		/// state.
		/// </summary>
		private object m_statuslock = new object();
		/// <summary>
		/// Serializes the public, manual InitiateSwitchOver so that two manual switches cannot pick
		/// the next member at the same time.
		/// </summary>
		private object m_outerlock = new object();

		private ServerCollection m_servers = new ServerCollection();

		private FailOverMode m_failovermode;
		private bool m_promotetoprimary;
		/// <summary>
		/// Built once in the constructor by CreateUniqueID and compared by Equals.
		/// </summary>
		private string m_uniqueID;

		/// <summary>
		/// Serializes Server_PropertyChanged, so member events that arrive on different threads are
		/// handled one at a time.
		/// </summary>
		private object m_testlock = new Object();

		/// <summary>
		/// The members are passed to the base constructor and also added to Servers; the list must
		/// not be empty, because CreateUniqueID reads the first member's Url.
		/// </summary>
		public RedundantServerOLD(Resource parent, String name, List<EServer> servers, FailOverMode failovermode, bool promoteserver) :
			base(parent, servers)
		{

			Servers.AddRange(servers);
			DirectoryPathSeparator = ">>";

			m_failovermode = failovermode;
			m_promotetoprimary = promoteserver;

			// Each member is configured so that only this redundant server reconnects,
			// resubscribes and monitors it; leaving the members' own logic on would make two
			// owners race for the same connection.
			foreach (EServer server in Servers)
			{
				server.AutoReconnect = false;
				server.ResubscribeOnConnect = false;
				server.AutoMonitorServer = false;
				// After this line each member's computer lists only that member, which is what
				// lets Computer_PropertyChanged take Servers.FirstOrDefault() as the affected
				// member.
				server.Computer.Servers.RemoveAll(delegate(EServer s) { return s != server; });
				// Xi and UA members are reached by URL, so the computer monitors the port parsed
				// from that URL.
				if (server is XiServer || server is UAServer)
					server.Computer.MonitorPort = new Uri(server.Url).Port;
				//If the server is connected over a proxy, the computer in inaccessible, and should ignore it
				server.Computer.ReconnectServers = false;
				// Member URLs are appended with no separator, so Url is their plain concatenation
				// in list order.
				Url += server.Url;
			}

            // Set so that DoneConnect starts monitoring after a successful connect.
            AutoMonitorServer = true;

			UserFriendlyName = name;
			// Must run before BrowsePath and DirectoryPath are built, because they use the ProgID
			// that CreateCOMServerInfo assigns.
			CreateCOMServerInfo();
			BrowsePath = Computer.BrowsePath + DirectoryPathSeparator + UserFriendlyName;
			BrowsePath = Computer.BrowsePath + DirectoryPathSeparator + ProgID;

			DirectoryPath.AddRange(parent.DirectoryPath);
			DirectoryPath.Add(new BrowseObject(GetType(), ProgID));

            // Runs after UserFriendlyName, m_failovermode and m_promotetoprimary are set, because
            // the identifier is built from them.
            m_uniqueID = CreateUniqueID();

            // Creates the diagnostic items that DoneConnect, CheckStatus and the event handlers
            // later look up by type and name.
            CreateSystemItems(VirtualBranch.StandardBranchTypes._RedundantDiagnostics);


			// Collection changes such as a new CurrentServer update the Host diagnostic through
			// Serverslist_Propertychanged.
			Servers.PropertyChanged += new PropertyChangedEventHandler(Serverslist_Propertychanged);

		}

		/// <summary>
		/// Builds the display name from the members' identifiers and delegates to the main
		/// constructor.
		/// </summary>
		public RedundantServerOLD(Resource parent, List<EServer> servers, RedundantServerOLD.FailOverMode failovermode, bool promoteserver) :
			this(parent, SetName(servers), servers, failovermode, promoteserver)
		{
		}

		/// <summary>
		/// Joins each member identifier with " - " and then cuts the string at the last hyphen. For
		/// identifiers A and B this gives "Redundant Server (A - B - ", then "Redundant Server (A -
		/// B ", and finally "Redundant Server (A - B )". With an empty list there is no hyphen,
		/// LastIndexOf returns -1, and Remove throws.
		/// </summary>
		private static String SetName(List<EServer> servers)
		{
			String Name = "Redundant Server (";

			foreach (EServer s in servers)
				Name += s.GetProgIDIdentifier() + " - ";

			Name = Name.Remove(Name.LastIndexOf("-"));

			Name += ")";

			return Name;

		}

		/// <summary>
		/// Uses Hot failover and promotes the member that takes over to primary.
		/// </summary>
		public RedundantServerOLD(Resource parent, List<EServer> servers) :
			this(parent, servers, RedundantServerOLD.FailOverMode.Hot, true)
		{
		}

		/// <summary>
		/// Only UserFriendlyName changes here; ProgID, BrowsePath and the unique identifier built
		/// in the constructor keep their old values.
		/// </summary>
		public bool SetName(String name)
		{
			UserFriendlyName = name;
			return true;
		}


		/// <summary>
		/// Switching between Hot and Warm while connected enables or disables items on every member
		/// other than the current one. The new mode is stored
		/// only after the switch succeeds.
		/// </summary>
		public void UpdateMode(RedundantServerOLD.FailOverMode mode)
		{
			// Selecting the mode that is already active does nothing, so subscriptions are not
			// touched again.
			if (mode == m_failovermode)
				return;

			// While disconnected only the stored mode changes; Connect and the other mode switches
			// read it later.
			if (Connected)
			{
				switch (mode)
				{
					case FailOverMode.Hot:
						// Hot keeps backup members' items enabled, so that a switchover only has
						// to move CurrentServer.
						foreach (EServer s in Servers.Where(m => m != CurrentServer))
						{
							foreach (ISubscription sub in s.Subscriptions)
								sub.EnableItems(true);
						}
						break;
					case FailOverMode.Warm:
                        // Warm disables items on every member except the current one;
                        // InitiateSwitchOver enables them again on whichever member takes over.
                        foreach (EServer s in Servers.Where(m => m != CurrentServer))
						{
							foreach (ISubscription sub in s.Subscriptions)
								sub.EnableItems(false);
						}
						break;
					case FailOverMode.Cold:
						// The exception is thrown before the assignment below, so the stored mode
						// stays as it was.
						throw (new NotImplementedException());
				}
			}

			m_failovermode = mode;
		}

		/// <summary>
		/// Manual failover: drops the current member (it will be reconnected as a backup) and moves
		/// to the next available one. Returns false when no member could take over.
		/// </summary>
		public bool InitiateSwitchOver()
		{
			lock (m_outerlock)
			{
				// The member is captured before switching, because CurrentServer changes during
				// the switch.
				var serv = CurrentServer;

				// Only a connected member that is not already reconnecting is dropped, and it is
				// dropped on its own thread so the switch below does not wait for the disconnect.
				if (serv.Connected && !serv.IsReconnecting)
				{
					new Thread(() =>
					{
						serv.Disconnect();
						serv.State = ServerState.Reconnecting;

					}).Start();
				}

				// If no member is available the result is null and the private overload returns
				// false without changing the current member.
				EServer newserver = Servers.NextAvailable();

				bool success = InitiateSwitchOver(newserver);

				return success;
			}
		}

		/// <summary>
		/// Unwraps every RedundantItem to its current inner item and asks that item's server for
		/// properties. The server type is taken from the first item only, and entries that are not
		/// RedundantItem are skipped. Results are copied back through each inner item's Tag, which
		/// must refer to its RedundantItem wrapper. The method returns true whatever happens.
		/// </summary>
		public override bool GetItemProperties(List<EItem> items, bool getvalues = false)
		{
            LogTrace.WriteMethodLog(true, "RedundantSever.GetItemProperties");

			List<EItem> inneritems = new List<EItem>();

			// If the first entry is not a RedundantItem, both server variables below stay null and
			// no properties are fetched.
			items.Where(i => i is RedundantItem).ToList().ForEach(r => inneritems.Add((r as RedundantItem).CurrentItem));

			var opcserver = items.FirstOrDefault() is RedundantItem ? (items.FirstOrDefault() as RedundantItem).CurrentItem.Server as OPCServer : null;
			var uaserver = items.FirstOrDefault() is RedundantItem ? (items.FirstOrDefault() as RedundantItem).CurrentItem.Server as UAServer : null;

			// The OPC DA and UA branches differ only in the item type they copy back; getvalues is
			// not passed on and false is used instead.
			if (opcserver != null)
			{
				opcserver.GetItemProperties(inneritems, false);

				foreach (var item in inneritems)
				{
					if (item is OPCItem)
						(item.Tag as RedundantItem).SetProperties(item.Properties);
				}
			}

			if (uaserver != null)
			{
				uaserver.GetItemProperties(inneritems, false);

                foreach (var item in inneritems)
				{
					if (item is UAItem)
						(item.Tag as RedundantItem).SetProperties(item.Properties);
				}
			}

            LogTrace.WriteMethodLog(false, "RedundantSever.GetItemProperties");
			return true;
		}

		public override void Connect()
		{
            // An already connected redundant server or one with no members returns without any
            // state change.
            if (Connected) 
				return;

			if (m_servers.Count == 0)
			{
				return;
			}

			// Old messages are cleared so that ResourceInfo describes only this attempt.
			if (ResourceInfo.Count > 0)
				ResourceInfo.Clear();

            

			// BState stays Waiting until DoneConnect sets it back to None at its end.
			if (BState != Resource.BaseState.Waiting)
			    BState = Resource.BaseState.Waiting;

			switch (m_failovermode)
			{
				case FailOverMode.Hot:
					// Hot and Warm both connect every member; in Warm the backup items are only
					// disabled later, when subscriptions are built.
					m_servers.ForEach(delegate(EServer s) { s.Connect(); });
					break;

				case FailOverMode.Warm:
					m_servers.ForEach(delegate(EServer s) { s.Connect(); });
					break;

				case FailOverMode.Cold:
					throw (new NotImplementedException(FailOverMode.Cold.ToString() + " connection"));

				default:
					throw (new NotImplementedException(m_failovermode.ToString() + " connection"));
			}

			DoneConnect();
		}

		/// <summary>
		/// Sets the overall connection from the members and picks a current member if needed. For
		/// example, with three members where only the second and third connected and the first was
		/// current, the second becomes current, and also primary when promotion is on. State
		/// becomes Asynchronous only when all members connected and Synchronous when only some did;
		/// it becomes Fail when none connected.
		/// </summary>
		private void DoneConnect()
		{
			Connected = Servers.Any(new Func<EServer, bool>(s => s.Connected));
            
			if (Connected)
			{
				// Only a disconnected current member is replaced; a connected one stays current
				// even if it is not the primary.
				if (!CurrentServer.Connected)
				{
					Servers.CurrentServer = Servers.First(new Func<EServer, bool>(s => s.Connected));
                    if (m_promotetoprimary)
                        Servers.PrimaryServer = Servers.CurrentServer;
				}

				if (Servers.TrueForAll(new Predicate<EServer>(s => s.Connected)))
					State = ServerState.Asynchronous;
				else
					State = ServerState.Synchronous;

				foreach (EServer server in Servers)
				{
					// Each handler is removed before it is added. Removing a delegate that is not
					// attached does nothing, so repeated connects leave exactly one subscription
					// per event.
					server.PropertyChanged -= new PropertyChangedEventHandler(Server_PropertyChanged);
					server.Computer.PropertyChanged -= new PropertyChangedEventHandler(Computer_PropertyChanged);
					server.PropertyChanged += new PropertyChangedEventHandler(Server_PropertyChanged);
					server.Computer.PropertyChanged += new PropertyChangedEventHandler(Computer_PropertyChanged);
				}

				// Subscriptions that survive from an earlier connection are rebuilt on the newly
				// connected members.
				if (Subscriptions.Count > 0)
					ReSubscribeItems();

				if (AutoMonitorServer)
					StartMonitoring();

				ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
				info.Source = GetType().Name;
				info.MessageLevel = ResourceInfo.Level.Information;
				info.ErrorCode = (UInt32) ServerErrorCode.Normal;
				info.Description = "Connected successfully to Redundant server: " + this.UserFriendlyName;
				info.Date = DateTime.Now;
				this.ResourceInfo.EnqueueIfUnique(info);
			}
			else
			{
				// When every member failed, one queued message from each member is moved into this
				// server's queue, so the failure reasons show here.
				foreach (EServer server in Servers)
				{
					if (server.ResourceInfo.Count > 0)
						this.ResourceInfo.EnqueueIfUnique(server.ResourceInfo.Dequeue());
				}

				State = ServerState.Fail;
			}

			// The members' queues are cleared after they have been read above, so old member
			// messages are not reported again by CheckStatus.
			FlushSourceMessages();


			// The key "ServerStatus" plus the member's computer browse path matches the per-member
			// items made in CreateSystemItems.
			foreach (EServer s in m_servers)
				GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + s.Computer.BrowsePath).ForceWrite(s.State.ToString());

            BState = Resource.BaseState.None;
		}

		public override bool CheckForDisconnection(Exception e)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Hooks the wrapper's OnDataChange to the inner subscription of each connected member,
		/// then hooks the wrapper itself to SubscriptionDataChanged. Calling RemoveDataChangedEvent
		/// first, and pairing each += with a -=, keeps a repeated call from delivering every change
		/// twice.
		/// </summary>
		public override void AddDataChangedEvent(ISubscription subscription)
		{
			RedundantSubscription redundantsubscription = subscription as RedundantSubscription;
			RemoveDataChangedEvent(subscription);

			switch (m_failovermode)
			{
				case FailOverMode.Hot:
				case FailOverMode.Warm:
					foreach (EServer server in Servers)
					{
						if (!server.Connected)
							continue;

						// First throws if a connected member has no inner subscription in the
						// wrapper, so the wrapper must have been built while that member was
						// connected.
						var innersub = (subscription as RedundantSubscription).Subscriptions.First(s => s.Server == server);

						server.AddDataChangedEvent(innersub);
						innersub.DataChanged -= new DataChange((subscription as RedundantSubscription).OnDataChange);
						innersub.DataChanged += new DataChange((subscription as RedundantSubscription).OnDataChange);


					}
					break;
				case FailOverMode.Cold:
					Servers.CurrentServer.AddDataChangedEvent((subscription as RedundantSubscription).CurrentSubscription);
					(subscription as RedundantSubscription).CurrentSubscription.DataChanged -= new DataChange((subscription as RedundantSubscription).OnDataChange);
					(subscription as RedundantSubscription).CurrentSubscription.DataChanged += new DataChange((subscription as RedundantSubscription).OnDataChange);
                    break;
			}

			subscription.DataChanged += new DataChange(SubscriptionDataChanged);
		}

		/// <summary>
		/// A copy of the template's rate is passed so that the template itself is not changed when
		/// the rate is revised.
		/// </summary>
		ISubscription AddSubscription(ISubscription template, ref bool exists)
		{
			int rate = template.UpdateRate;
			return AddSubscription(template.Name, template.Enabled, ref rate, ref exists);
		}

		/// <summary>
		/// Returns an existing redundant subscription with the same name and rate, or builds one
		/// from an inner subscription on each connected member. Returns null if no member accepted
		/// it or a member revised the rate.
		/// </summary>
		public override ISubscription AddSubscription(String sName, bool active, ref int iUpdateRate, ref bool bExists)
		{
			ISubscription addedsubscription = null;
			List<ISubscription> addedsubscriptions = new List<ISubscription>();

			LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

			try
			{
				// Every match sets bExists, and the loop keeps going, so the last matching wrapper
				// is the one returned.
				foreach (RedundantSubscription rs in Subscriptions)
					if (rs.Name == sName && rs.UpdateRate == iUpdateRate)
					{
						bExists = true;
						addedsubscription = rs;
					}

				if (!bExists)
				{
					try
					{
						
						switch (m_failovermode)
						{
							case FailOverMode.Hot:
							case FailOverMode.Warm:
								// Disconnected members and members whose AddSubscription throws
								// are skipped, so the list holds entries only for members that
								// were reached, in Servers order.
								foreach (EServer server in Servers)
								{
									ISubscription sub = null;
									try
									{
										if (!server.Connected)
										{
											continue;
										}

										// Each member gets its own copy of the rate, so one
										// member's revision does not change the request sent to
										// the next member.
										int innerrate = iUpdateRate;
										bool innerexists = false;
										sub = server.AddSubscription(sName, active, ref innerrate, ref innerexists);
									}
									catch (Exception e)
									{
										LogTrace.WriteError("An error occurred adding an item to the " + server.UserFriendlyName + " server on computer " + server.Computer.UserFriendlyName + e.ToString());
										LogTrace.WriteError("Skipping the addsubscription");
										continue;
									}

									addedsubscriptions.Add(sub);
								}
								break;
							case FailOverMode.Cold:
								int currentrate = iUpdateRate;
								bool currentexists = false;
								ISubscription currentsub = Servers.CurrentServer.AddSubscription(sName, active, ref currentrate, ref currentexists);
								addedsubscriptions.Add(currentsub);
								break;
						}
					}
					catch (Exception e)
					{
						LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
						return null;
					}

					// All members must run at the requested rate. If any one revised it,
					// every inner subscription just created is rolled back.
					if (addedsubscriptions.FirstOrDefault() == null || addedsubscriptions.Any(a => a != null && a.UpdateRate != iUpdateRate))
					{
						ISubscription revised = addedsubscriptions.FirstOrDefault();
						LogTrace.WriteWarning("Revised update rate is different than the update rate requested: " + iUpdateRate.ToString() + " Revised:" + (revised == null ? "none" : revised.UpdateRate.ToString()));

						if (addedsubscriptions.FirstOrDefault() != null)
						{
							// Each entry is removed from the member at the same position in
							// Servers, which pairs them correctly only when the list was filled in
							// Servers order with no gaps.
							for (int i = 0; i < addedsubscriptions.Count; i++)
							{
								if (addedsubscriptions[i] != null)
									Servers[i].RemoveSubscription(addedsubscriptions[i]);
							}
						}

						return null;
					}


					// The wrapper owns the inner subscriptions and relays their data changes
					// through OnDataChange once AddDataChangedEvent wires it.
					addedsubscription = new RedundantSubscription(this, addedsubscriptions);
				}
			}
			catch (Exception e)
			{
                CheckException(e, false);
				return null;
			}

			// Also applies to an existing wrapper, so asking again with active true enables it.
			if (active)
				addedsubscription.Enable(true);

			// Only new wrappers are added, so a name and rate pair is registered once.
			if (!bExists)
			{
				Subscriptions.Add(addedsubscription);
			}

			return addedsubscription;

		}

		public override List<Resource> EnumerateResources()
		{
			List<Resource> resources = base.EnumerateResources();
            return resources;
		}

		/// <summary>
		/// The browse always reads from the current member and then caches wrappers for each new
		/// branch and item. The return value is all cached branches followed by all cached items,
		/// not only those of the level just browsed.
		/// </summary>
		public override List<Resource> Browse(Resource rLevel)
		{
            // Browsing connects first, so the current member is chosen before it is used.
            if (!Connected)
                Connect();

			List<Resource> returnresources = null;

			switch (m_failovermode)
			{
				case FailOverMode.Hot:
					returnresources = Servers.CurrentServer.Browse();
					break;
				case FailOverMode.Warm:
					returnresources = Servers.CurrentServer.Browse();
					break;
				case FailOverMode.Cold:
					returnresources = Servers.CurrentServer.Browse();
					break;
			}

            if (m_failovermode != FailOverMode.Cold && returnresources.Count > 0)
            {
                if (Servers.CurrentServer is XiServer)
                    throw new NotImplementedException("Xi Server browse is not currently supported.");
                else if (Servers.CurrentServer is UAServer)
                {
                    
                    // On a UA member the browse goes down into the DataPool folder and then into
                    // its first child not named "_ExpertSystem".
                    Resource datapool = returnresources.FirstOrDefault(i => i.BrowsePath.ToLower() == "DataPool".ToLower());

                    if (datapool != null)
                    {
                        returnresources = datapool.Browse();
                        Resource sourceSubfolder = returnresources.FirstOrDefault(i => i.UserFriendlyName != "_ExpertSystem");
                        // If DataPool has no other child, the cached wrappers are returned without
                        // browsing further.
                        if (sourceSubfolder == null)
                        {
                            var returnresources2 = Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
                            return returnresources2;
                        }
                        else
                        {
                            returnresources = sourceSubfolder.Browse();
                        }
                    }
                }
            }

           

			foreach (Resource resource in returnresources)
			{
				if (resource is EBranch)
				{
					// Existing branches are found by identifier, so browsing again does not create
					// duplicates; the expert diagnostics branch is never wrapped.
					if (!BranchExists((resource as EBranch).GetIdentifier()))
					{
						if (resource.UserFriendlyName != VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())
						{
							// The wrapper pairs the browsed branch with counterparts built for
							// each other member.
							List<EBranch> wrappedbranches = CreateWrappedBranches(resource as EBranch);
							RedundantBranch b = new RedundantBranch(this, wrappedbranches);
							Branches.Add(b.GetIdentifier(), b);
						}
					}
				}
				else if (resource is EItem)
				{
					// Items follow the same rule as branches: one RedundantItem per identifier,
					// holding the browsed item and its counterparts on the other members.
					if (!ItemExists((resource as EItem).GetItemIdentifier()))
					{
						List<EItem> wrappeditems = CreateWrappedItems(resource as EItem);
						RedundantItem i = new RedundantItem(this, wrappeditems);
						Items.Add(i.GetItemIdentifier(), i);
					}
				}
			}

			if (!HasItems)
				HasItems = true;

			var returnvalues = Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();

			return returnvalues;
		}

		public override Opc.Da.ServerStatus CheckServerStatus()
		{
			// Status and update-rate checks go only to the current member; backup members are not
			// asked.
			return CurrentServer.CheckServerStatus();
		}

		public override bool CheckUpdateRate(ref int rate)
		{
			return CurrentServer.CheckUpdateRate(ref rate);
		}

		public override void Disconnect()
		{
            // Clearing IsReconnecting first makes a Reconnect loop running on this server stop at
            // its next one-second tick.
            IsReconnecting = false;

            // A server that is still reconnecting is marked disconnected through the backing field
            // first, and then the State property is set below.
            if (_State == ServerState.Reconnecting)
            {
                Connected = false;
                _State = ServerState.Disconnected;
            }

			State = ServerState.Disconnected;

			// Monitoring is stopped before the members disconnect.
			StopMonitoring();

            foreach (EServer server in m_servers)
				server.Disconnect();

			Connected = false;
		}

		public override void ReadItems(List<EItem> lItems)
		{
			List<EItem> readitems = null;

			// Items whose current inner item is on another member are dropped, and the matching
			// outer items are kept alongside so indexes line up.
			readitems = lItems.Select(i => (i as RedundantItem).CurrentItem).Where(ii => ii.Server == CurrentServer).ToList();
			// readsources is filtered with the same test as readitems, so index i refers to the
			// same item in both lists.
			List<EItem> readsources = lItems.Where(i => (i as RedundantItem).CurrentItem.Server == CurrentServer).ToList();

			CurrentServer.ReadItems(readitems);

			for (int i = 0; i < readitems.Count; i++)
			{
				// The inner item's properties are copied to the wrapper. Each wrapper gets its own
				// message, but the text counts the whole request, such as "Polled 3 items from
				// ...".
				readsources[i].SetProperties(readitems[i].Properties);
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                if (lItems.Count() == 1)
                    info.Description = "Polled " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
                else
                    info.Description = "Polled " + lItems.Count().ToString() + " items from " + UserFriendlyName;
                info.MessageLevel = ResourceInfo.Level.Information;
                info.ErrorCode = (UInt32)ServerErrorCode.Normal;
                readsources[i].ResourceInfo.EnqueueIfUnique(info);
			}
		}

		/// <summary>
		/// In Hot and Warm each member's inner subscription is removed from that member and from
		/// the wrapper, and the wrapper is then dropped from this server's Subscriptions.
		/// </summary>
		public override void RemoveSubscription(ISubscription Subscription)
		{
			ISubscription removesubscription = null;

			switch (m_failovermode)
			{
				case FailOverMode.Hot:
				case FailOverMode.Warm:
					foreach (var server in Servers)
					{
						removesubscription = (Subscription as RedundantSubscription).Subscriptions.FirstOrDefault(s => s.Server == server);

						server.RemoveSubscription(removesubscription);

						(Subscription as RedundantSubscription).Subscriptions.Remove(removesubscription);
					}
					break;

				case FailOverMode.Cold:
					removesubscription = (Subscription as RedundantSubscription).Subscriptions.FirstOrDefault(s => s.Server == Servers.CurrentServer);

					Servers.CurrentServer.RemoveSubscription(removesubscription);

					(Subscription as RedundantSubscription).Subscriptions.Remove(removesubscription);
					break;
			}

			Subscriptions.Remove(Subscription);
		}

		public override bool StartMonitoring()
		{
			// A second call returns true without touching the members.
			if (IsMonitoring)
				return IsMonitoring;

			switch (m_failovermode)
			{
				case FailOverMode.Hot:
				case FailOverMode.Warm:
					foreach (EServer s in Servers)
					{
						// Marking each computer ServerArePresent lets Reconnect's loop and the
						// state checks in Server_PropertyChanged and CheckStatus act on that
						// member.
						s.Computer.State = EComputer.ComputerState.ServerArePresent;
						s.Computer.BState = Resource.BaseState.None;
                        // Members that are already down are put straight into Reconnecting rather
                        // than monitored.
                        if (s.Connected)
							s.StartMonitoring();
						else
							s.State = ServerState.Reconnecting;
					}
					break;
				case FailOverMode.Cold:
					//for now just do the primary server
					PrimaryServer.StartMonitoring();
					break;
			}

			IsMonitoring = true;

			return IsMonitoring;
		}

		public override bool StopMonitoring()
		{
			// Each member's computer monitor and the member monitor are both stopped; the return
			// value is always true.
			switch (m_failovermode)
			{
				case FailOverMode.Hot:
				case FailOverMode.Warm:
					foreach (EServer s in Servers)
					{
						if (s.Computer.IsMonitoring)
							s.Computer.StopMonitoring();

						s.StopMonitoring();
					}
					break;
				case FailOverMode.Cold:
					//for now just do the primary server
					PrimaryServer.StopMonitoring();
					break;
			}


			IsMonitoring = false;

			return !IsMonitoring;
		}

		public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
		{
			// A rate faster than MaxUpdateRate is rejected with an exception before anything is
			// subscribed.
			if (iUpdateRate < MaxUpdateRate)
				throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

			//The subscription method needs to work on a new List, it needs to keep rItems as the one it is, otherwise
			//when used with ActiveItems.AddRange it causes a break because you cannot modify a list you are iterating over
			//and by using the private value it locks up the variable and only a single variable can be subscribed
			List<EItem> items = new List<EItem>();

			//First remove the list of duplicate items
			foreach (EItem redundantitem in rItems)
				if (redundantitem.Active)
					items.Add(redundantitem);

			// Items that are already active are removed from the caller's own list, so after this
			// call rItems holds only the items being subscribed now.
			foreach (EItem item in items)
				rItems.Remove(item);

			if (rItems.Count == 0)
				return false;

			List<EItem> Items = new List<EItem>();

			foreach (EItem i in rItems)
				Items.Add(i);

			// If the first item already belongs to a subscription, its rate replaces the requested
			// one and is returned through iUpdateRate.
			if (Items[0].Subscription != null)
				iUpdateRate = Items[0].Subscription.UpdateRate;

			foreach (EItem i in rItems)
				i.Properties.UpdateRate = iUpdateRate;

			// The subscription is named after its rate, so a rate of 1000 ms gives the name
			// "1000"; all items at that rate share one wrapper, because AddSubscription matches on
			// name and rate.
			string sName = iUpdateRate.ToString();

			bool bExists = false;

			ISubscription pNewSubscription = AddSubscription(sName, true, ref iUpdateRate, ref bExists);

			if (pNewSubscription == null)
				return false;

			SubscribeRate = iUpdateRate;

			// A reused wrapper already has its events wired, so only a new one is hooked.
			if (!bExists)
				AddDataChangedEvent(pNewSubscription);

			pNewSubscription.AddItems(Items);
			pNewSubscription.EnableItems(Items, true);

			// Failed items are removed by walking backwards, so that removal does not shift the
			// indexes still to be visited.
			for (int j = Items.Count-1; j >= 0; j--)
			{
				if (Items[j].State == EItem.ItemState.Fail)
					Items.RemoveAt(j);
			}


			if (Items.Count == 0)
				return false;

			foreach (EItem i in Items)
			{
				// Item state follows the server: Asynchronous only when every member is connected,
				// otherwise Synchronous.
				if (State == ServerState.Asynchronous)
					i.State = EItem.ItemState.Asynchronous;
				else
					i.State = EItem.ItemState.Synchronous;

				i.Properties.UpdateRate = iUpdateRate;
			}


			try
			{
				// If the add throws InvalidOperationException it is tried once more; a second
				// failure is not caught.
				ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

			ResourceInfo success = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
			success.Source = GetType().Name;
			// The success or warning text is built from the first item's server and computer, with
			// a separate wording for one item and for several.
			if (Items.Count() == 1)
			{
				success.ComputerName = Items[0].Server.Computer.UserFriendlyName;
				success.DestinationComputerName = null;

				if (State == ServerState.Asynchronous)
				{
					success.MessageLevel = ResourceInfo.Level.Information;
					success.ErrorCode = (UInt32)ServerErrorCode.Normal;
					success.Description = "Subscribed to \"" + Items[0].UserFriendlyName + "\" from " + Items[0].Server.UserFriendlyName + " on " + Items[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
				}
				else if (State == ServerState.Synchronous)
				{
					success.ErrorCode = (UInt32)ServerErrorCode.SubscribedItemSynchronously;
					success.MessageLevel = ResourceInfo.Level.Warning;
					success.Description = "OPC Expert tried to subscribe to item \"" + Items[0].UserFriendlyName + "\" from \"" + Items[0].Server.UserFriendlyName + "\" but failed to receive callbacks" + Environment.NewLine +
					" Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
				}

				success.Date = DateTime.Now;
			}
			else
			{
				success.ComputerName = Items[0].Server.Computer.UserFriendlyName;
				success.DestinationComputerName = null;

				if (State == ServerState.Asynchronous)
				{
					success.MessageLevel = ResourceInfo.Level.Information;
					success.ErrorCode = (UInt32)ServerErrorCode.Normal;
					success.Description = "Subscribed " + Items.Count().ToString() + " items from " + Items[0].Server.UserFriendlyName + " on " + Items[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
				}
				else
				{
					success.MessageLevel = ResourceInfo.Level.Warning;
					success.Description = "OPC Expert tried to subscribe " + Items.Count().ToString() + " items from \"" + Items[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine +
					" Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
				}
				success.Date = DateTime.Now;
			}


			if (success.Description != "")
			{
				this.ResourceInfo.EnqueueIfUnique(success);
			}

			return true;
		}

		/// <summary>
		/// Inner handlers are detached only while State is Asynchronous; the wrapper's own
		/// SubscriptionDataChanged handler is always detached.
		/// </summary>
		internal override void RemoveDataChangedEvent(ISubscription subscription)
		{
			if (State == ServerState.Asynchronous)
			{
				switch (m_failovermode)
				{
					case FailOverMode.Hot:
					case FailOverMode.Warm:
						foreach (EServer server in Servers)
						{
							if (!server.Connected)
								continue;

							var innersub = (subscription as RedundantSubscription).Subscriptions.First(s => s.Server == server);
							server.RemoveDataChangedEvent(innersub);
							innersub.DataChanged -= new DataChange((subscription as RedundantSubscription).OnDataChange);
						}

						break;
					case FailOverMode.Cold:
						Servers.CurrentServer.RemoveDataChangedEvent((subscription as RedundantSubscription).CurrentSubscription);
						(subscription as RedundantSubscription).CurrentSubscription.DataChanged -= new DataChange((subscription as RedundantSubscription).OnDataChange);
						break;
				}
			}

			subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
		}

		protected override void ServerShutdown(string sreason)
		{
			throw new NotImplementedException();

		}

		/// <summary>
		/// Each wrapper's item list is copied before ClearSubscriptions empties the subscriptions.
		/// Each wrapper is then rebuilt through AddSubscription with the old name, rate and enabled
		/// flag. The saved items are added back, and only those that were enabled are enabled
		/// again. A wrapper that AddSubscription rejects loses its items.
		/// </summary>
		internal override void ReSubscribeItems()
		{
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + this.UserFriendlyName);

			Dictionary<ISubscription, List<EItem>> subsitems = new Dictionary<ISubscription, List<EItem>>();

			foreach (ISubscription sub in Subscriptions)
			{
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + sub.Name);
				subsitems.Add(sub, new List<EItem>(sub.Items));
			}

			// Clears the members' subscriptions as well as the wrappers.
			ClearSubscriptions();

			foreach (var value in subsitems)
			{
                if (value.Key.Name.ToLower().Contains("System"))
				{
					continue;
				}

				bool bExists = false;
				ISubscription addSub = AddSubscription(value.Key, ref bExists);

				if (addSub == null)
					continue;

				if (!bExists)
					AddDataChangedEvent(addSub);

				addSub.AddItems(value.Value);

				addSub.EnableItems(value.Value.Where(i => i.Enabled).ToList(), true);

			}

            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + this.UserFriendlyName);
		}

		/// <summary>
		/// Members are cleared before the wrappers, so no member keeps an inner subscription whose
		/// wrapper is gone.
		/// </summary>
		internal override void ClearSubscriptions()
		{
			foreach (EServer server in m_servers)
			{
				server.ClearSubscriptions();
			}

			base.ClearSubscriptions();
		}

		/// <summary>
		/// The base class formats the message, which is also written to the LastKnownError
		/// diagnostic and returned to the caller.
		/// </summary>
		public override string CheckException(Exception e, bool bSendMessage)
		{
			DiagnosticItem d = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError);

			string s = base.CheckException(e, bSendMessage);

			if (d != null)
				d.ForceWrite(s);

			UpdateAllDiagnosticItemsOfType(d);

			return s;

		}

		/// <summary>
		/// On a CurrentServer change the sender is taken as the new current member, and Host shows
		/// the machine name for a local computer or the computer browse path otherwise.
		/// </summary>
		void Serverslist_Propertychanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "CurrentServer":
					{
						DiagnosticItem host = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
						if (host != null)
							host.ForceWrite((sender as EServer).Computer.IsLocal ? System.Environment.MachineName : (sender as EServer).Computer.BrowsePath);

						UpdateAllDiagnosticItemsOfType(host);

						break;
					}
				default:
					break;
			}
		}

        protected override void CreateSystemItems(VirtualBranch.StandardBranchTypes branch)
		{
			VirtualBranch b;
			// The virtual branch is reused when one with this name exists, so calling this again
			// adds items to the same branch.
			if (!Branches.ContainsKey(branch.ToString()))
			{
				b = new VirtualBranch(this, branch);
				Branches.Add(b.GetIdentifier(), b);
			}
			else
				b = Branches[branch.ToString()] as VirtualBranch;


			ItemProperties p = new ItemProperties();
			p.DataType = typeof(bool);
			p.Description = "Forces a reconnection of the server.";
			p.Writeable = true;
			p.Validated = true;

			DiagnosticItem rescbrowseconnection = new DiagnosticItem(b, DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectServer, "ResetConnectionsToAllServers", p, true);
			rescbrowseconnection.ForceWrite(false);
			b.Items.Add(rescbrowseconnection.GetItemIdentifier(), rescbrowseconnection);

			// Writing true to this item fires the trigger, which runs ReconnectAction.
			ExpertTrigger t = new ExpertTrigger(rescbrowseconnection);
			t.ValueChange.Enabled = true;
			t.ValueChange.ValueOperandOne.Enabled = true;
			t.ValueChange.ValueOperandOne.Operand = "0";
			t.ValueChange.ValueOperandOne.Value = true.ToString();
			t.WaitForGoodStatus = true;

			ReconnectAction a = new ReconnectAction();

			rescbrowseconnection.CreateWatchdog(new List<Trigger> { t }, new List<Action> { a });


            // The base items are created after the reset item; the items below are added only when
            // GetDiagnosticItem cannot find them, so repeated calls do not duplicate them.
            base.CreateSystemItems(branch);

			if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host) == null)
			{
				p = new ItemProperties();
				p.DataType = typeof(string);
				p.Description = "Shows the current host of the Redandant Server";
				p.Validated = true;
				p.Writeable = false;

				DiagnosticItem host = new DiagnosticItem(b, DiagnosticItem.DefaultDiagnosticItemTypes.Host, DiagnosticItem.DefaultDiagnosticItemTypes.Host.ToString(), p, true);
				if (host != null) host.ForceWrite(CurrentServer.Computer.IsLocal ? System.Environment.MachineName : CurrentServer.Computer.BrowsePath);
				b.Items.Add(host.GetItemIdentifier(), host);
			}

			if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier) == null)
			{
				p = new ItemProperties();
				p.DataType = typeof(string);
				p.Description = "Shows the server progid or url in redundancy";
				p.Validated = true;
				p.Writeable = false;

				DiagnosticItem pid = new DiagnosticItem(b, DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier, DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier.ToString(), p, true);
				if (pid != null)
					pid.ForceWrite(PrimaryServer.GetProgIDIdentifier());
				b.Items.Add(pid.GetItemIdentifier(), pid);

			}

			foreach (EServer s in m_servers)
			{
				// One status item per member, keyed by "ServerStatus" plus the computer browse
				// path; DoneConnect and Server_PropertyChanged look it up by the same key.
				if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + s.Computer.BrowsePath) == null)
				{
					string computerbrowsepath = s.Computer.BrowsePath;
					p = new ItemProperties();
					p.DataType = typeof(string);
					p.Description = "Shows the current status of the server on computer: " + computerbrowsepath;
					p.Validated = true;
					p.Writeable = false;
                    DiagnosticItem serverpater = new DiagnosticItem(b, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + computerbrowsepath, p, true);
                    serverpater.ForceWrite(s.State.ToString());
                    b.Items.Add(serverpater.GetItemIdentifier(), serverpater);

				}
			}

			if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError) == null)
			{
				p = new ItemProperties();
				p.DataType = typeof(string);
				p.Description = "Shows the last known error encountered by the server";
				p.Validated = true;
				p.Writeable = false;

				DiagnosticItem lastknownerror = new DiagnosticItem(b, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError.ToString(), p, true);
				if (lastknownerror != null)
					lastknownerror.ForceWrite("N/A");
				b.Items.Add(lastknownerror.GetItemIdentifier(), lastknownerror);
			}


			if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Failover) == null)
			{
				p = new ItemProperties();
				p.DataType = typeof(bool);
				p.Description = "When value changes it switches connections from the primary to the secondary";
				p.Validated = true;
				p.Writeable = true;

				DiagnosticItem failover = new DiagnosticItem(b, DiagnosticItem.DefaultDiagnosticItemTypes.Failover, DiagnosticItem.DefaultDiagnosticItemTypes.Failover.ToString(), p, true);
				failover.ForceWrite(false);

				// Writing true to Failover fires a RedundancyAction bound to this server with
				// InitiateSwitchOver set, which gives a manual switch from a diagnostic write.
				t = new ExpertTrigger(failover);

				RedundancyAction a2 = new RedundancyAction();
				a2.SetServer(this);

				t.ValueChange.Enabled = true;
				t.ValueChange.ValueOperandOne.Enabled = true;
				t.ValueChange.ValueOperandOne.Operand = "0";
				t.ValueChange.ValueOperandOne.Value = true.ToString();
				a2.InitiateSwitchOver = true;

				// An active watchdog already attached to the item is disposed before a new one is
				// created.
				if (failover.Watchdog != null && failover.Watchdog.Active)
					failover.Watchdog.Dispose();

				failover.CreateWatchdog(new List<Trigger> { t }, new List<Action> { a2 });


				b.Items.Add(failover.GetItemIdentifier(), failover);

			}
		}

		/// <summary>
		/// Plain concatenation with no separators: name "R", first member Url "U", Hot mode and
		/// promotion on give "RUHotTrue". Two instances with the same name, first Url, mode and
		/// flag therefore compare equal.
		/// </summary>
		private string CreateUniqueID()
		{
			string id = "";
			id = UserFriendlyName;

			id += m_servers.First().Url;
			id += m_failovermode.ToString();
			id += m_promotetoprimary.ToString();

			return id;
		}

		private void CreateCOMServerInfo()
		{
			// An AppID already set is kept; a new GUID is made only when it is empty.
			if (AppID == Guid.Empty)
				AppID = Guid.NewGuid();

			// ProgID is "RedundantServer" followed by each member's computer browse path after a
			// dot, so members on computers A and B give "RedundantServer.A.B".
			ProgID = @"RedundantServer";
			foreach (EServer e in m_servers)
			{
				ProgID = ProgID + "." + e.Computer.BrowsePath;
			}

			Description = UserFriendlyName;

		}

		public override bool Equals(object obj)
		{
			// Equality uses only the unique identifier, so any object that is not a
			// RedundantServerOLD is unequal.
			RedundantServerOLD rs = obj as RedundantServerOLD;

			if (rs == null)
				return false;

			if (rs.m_uniqueID == this.m_uniqueID)
				return true;

			return false;
		}

		void Computer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// The constructor left each computer with only its own member, so FirstOrDefault
				// is the member on the computer that lost the network; it is marked Reconnecting
				// and handed to CheckStatus for failover.
				case "NoNetwork":

					Console.WriteLine("NoNetwork: " + (sender as EComputer).DirectoryPath);
					var failedserver = (sender as EComputer).Servers.FirstOrDefault();
                    failedserver.SetState(ServerState.Reconnecting);

					CheckStatus(failedserver);
					break;
				case "NetworkGood":
					Console.WriteLine("NetworkGood: " + (sender as EComputer).DirectoryPath);
					// When the network returns, a reconnect of that member is started after
					// ReconnectTime, except in Cold mode.
					var server = (sender as EComputer).Servers.FirstOrDefault();

					if(m_failovermode != FailOverMode.Cold)
						StartReconnect(server, ReconnectTime);

					break;
				default:
					break;
			}
		}

		void Server_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Events from a nested redundant server are ignored here.
			if (sender is RedundantServerOLD)
				return;
            
			lock (m_testlock)
			{

                if (sender is EServer)
                {
					// Every member event, whatever its property, refreshes that member's status
					// diagnostic before the switch below.
					DiagnosticItem d = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + (sender as EServer).Computer.BrowsePath);

					if (d != null) 
						d.ForceWrite((sender as EServer).State.ToString());

					UpdateAllDiagnosticItemsOfType(d);
				}

				

				switch (e.PropertyName)
				{
					case "ServerState":
						// A lost member is handled only while its computer is Active or
						// ServerArePresent, so a computer that has itself gone away does not cause
						// failover from here.
						if ((sender as EServer).Computer.State == EComputer.ComputerState.Active || (sender as EServer).Computer.State == EComputer.ComputerState.ServerArePresent)
						{
							if ((sender as EServer).State == EServer.ServerState.Reconnecting)
							{
								lock (m_statuslock)
								{
									CheckStatus(sender as EServer);
								}
							}
                        }
                        break;

					case "SubscriptionUpdate":
                        break;

					// Raised by Reconnect after a member reconnects; RecoverServer rebuilds the
					// member's subscriptions before the recovery message is queued and sent.
					case "RedundantServerConnected":
						System.Console.WriteLine("Server Connected: " + (sender as EServer).Computer.DirectoryPath);
                        RecoverServer(sender as EServer);

						ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
						info.Source = GetType().Name;
						info.MessageLevel = ResourceInfo.Level.Information;
						info.ErrorCode = (UInt32)ServerErrorCode.Normal;
						info.Description = (sender as EServer).UserFriendlyName + " on computer " + (sender as EServer).Computer.UserFriendlyName + " connection has been re-established.";

						if ((sender as EServer) == PrimaryServer && !m_promotetoprimary)
						{
							info.Description += Environment.NewLine;
							info.Description = "Receiving data from Primary server " + (sender as EServer).UserFriendlyName + " on computer " + (sender as EServer).Computer.UserFriendlyName;
						}

						info.Date = DateTime.Now;
						this.ResourceInfo.EnqueueIfUnique(info);
						SendMessage();
                        break;

					case "MessageInfo":

						break;

					default:
						Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
						Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
						Console.WriteLine("Property: " + e.PropertyName);
						Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
						break;
				}
			}
		}

		/// <summary>
		/// Finds the best error for the lost member, records it, and fails over if that member was
		/// current. It then starts a reconnect. Messages are dequeued until the first one at Error
		/// level. The computer's queue is read only when the member's queue is empty, and messages
		/// skipped along the way are discarded. If no error is found, serverstatus keeps its
		/// default level and the LastKnownError item is left as it was.
		/// </summary>
		private void CheckStatus(EServer server)
		{
			ResourceInfo serverstatus = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
			ResourceInfo bestserverstatus = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
			serverstatus.Source = GetType().Name;
			bestserverstatus.Source = GetType().Name;


			//First, try to get the best error message to describe the failure
			if (server.ResourceInfo.Count > 0)
			{
				bool keepinnerlooping = true;
				do
				{
					ResourceInfo info = server.ResourceInfo.Dequeue();

					if (info.MessageLevel == ResourceInfo.Level.Error)
					{
						serverstatus = info;
						keepinnerlooping = false;
					}
					else if (server.ResourceInfo.Count == 0)
					{
						keepinnerlooping = false;
						LogTrace.WriteError("05051601 = There was an error trying to look for the inner execption. Server: " + server.UserFriendlyName + ". Computer: " + server.Computer.UserFriendlyName);
					}
				} while (keepinnerlooping);
			}
			else
			{
				if (server.Computer.ResourceInfo.Count > 0)
				{
					bool keepouterlooping = true;
					do
					{
						ResourceInfo info = server.Computer.ResourceInfo.Dequeue();

						if (info.MessageLevel == ResourceInfo.Level.Error)
						{
							serverstatus = info;
							keepouterlooping = false;
						}
						else if (server.Computer.ResourceInfo.Count == 0)
						{
							keepouterlooping = false;
							LogTrace.WriteError("05051601 = There was an error trying to look for the inner execption. Server: " + server.UserFriendlyName);
						}
					} while (keepouterlooping);
				}
			}

			bestserverstatus.ErrorCode = serverstatus.ErrorCode;

			ResourceInfo info2 = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
			info2.Source = GetType().Name;
			info2.MessageLevel = ResourceInfo.Level.Error;
			info2.ErrorCode = serverstatus.ErrorCode;
			info2.Description = server.UserFriendlyName + " on computer " + Computer.UserFriendlyName + " has lost connection.";



			info2.Description += Environment.NewLine;

			SendMessage();

			
			if (serverstatus.MessageLevel == ResourceInfo.Level.Error)
			{
				DiagnosticItem lastknown = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError);

				if (lastknown != null)
					lastknown.ForceWrite(serverstatus.Description);

				UpdateAllDiagnosticItemsOfType(lastknown);
			}



			// Losing any member drops the server to Synchronous, because not all members can now
			// deliver callbacks.
			if (State != ServerState.Synchronous)
				State = ServerState.Synchronous;

			if (server == Servers.CurrentServer)
			{
				bool abandonfailover = false;
				// A loss of a backup member skips this block and only queues the warning in the
				// else branch.
				EServer s = Servers.NextAvailable();


				// With no member to switch to, every Host diagnostic reads "No OPC Connection" and
				// State becomes Fail.
				if (s == null)
				{
					if (bestserverstatus.MessageLevel != ResourceInfo.Level.Error)
						bestserverstatus.MessageLevel = ResourceInfo.Level.Error;

					bestserverstatus.Description = "No connected servers are available.  When a redundant server becomes reconnected, OPC Expert will switch to the server.";

					DiagnosticItem d1 = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);

					d1.ForceWrite("No OPC Connection");

					foreach (ISubscription subo in Subscriptions)
					{
						foreach (var dxx in subo.Items.Where(i => i is DiagnosticItem && i.UserFriendlyName == "Host"))
							if (dxx != d1)
								(dxx as DiagnosticItem).ForceWrite("No OPC Connection");
					}

					State = ServerState.Fail;
				}
				else
				{
					bestserverstatus.MessageLevel = ResourceInfo.Level.Warning;
					bestserverstatus.Description = "Falling back to server: " + s.UserFriendlyName + " on computer " + s.Computer.UserFriendlyName;
					// If the switch fails, the fallback message is not queued and the failure is
					// only logged.
					bool success = InitiateSwitchOver(s);

					if (!success)
					{
						LogTrace.WriteError("Fail over to " + s.Computer.UserFriendlyName + " failed.");
						LogTrace.WriteError("Abandoning the Failover...");
						abandonfailover = true;
					}
				}

				if (!abandonfailover)
				{
					bestserverstatus.Date = DateTime.Now;
					this.ResourceInfo.EnqueueIfUnique(bestserverstatus);
					SendMessage();
				}

			}
			else
			{
				ResourceInfo info3 = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
				info3.Source = GetType().Name;
				info3.MessageLevel = ResourceInfo.Level.Warning;
				info3.ErrorCode = serverstatus.ErrorCode;
				info3.Description = server.UserFriendlyName + " on computer " + server.Computer.UserFriendlyName + " has lost connection.";



				info3.Description += Environment.NewLine;

				info3.Description += "This server is currently serving as a backup server.  OPC Expert will continue to attempt to re-establish the connection to this server automatically.";

				info3.Date = DateTime.Now;
				this.ResourceInfo.EnqueueIfUnique(info3);
				SendMessage();


			}

			// In Hot and Warm, a member whose computer is still reachable is put into the
			// reconnect cycle after ReconnectTime.
			if (m_failovermode != FailOverMode.Cold &&
				(server.Computer.State == EComputer.ComputerState.Active
				|| server.Computer.State == EComputer.ComputerState.ServerArePresent))
			{
				StartReconnect(server, ReconnectTime);
			}
		}

        /// <summary>
        /// Rebuilds a member that has just reconnected. Its inner subscriptions are cleared and
        /// remade for each wrapper, with the items added disabled, and the references are
        /// refreshed. When no other member is connected this member becomes primary, or the current
        /// member when promotion is off. Hot then enables its items, and Warm switches back if it
        /// is the primary. Any failure puts the member back into Reconnecting and returns false.
        /// </summary>
        private bool RecoverServer(EServer server)
        {
            lock (m_lock)
            {

                // While the redundant server is disconnected nothing is rebuilt; Connect and
                // ReSubscribeItems deal with all members together.
                if (!Connected)
                {
                    return false;
                }

                LogTrace.WriteInfo("17102501 - A server has recovered from a disconnection, resetting up the server.");

           
        
                server.ClearSubscriptions();

                if (!server.Connected)
                    return false;

                 LogTrace.WriteInfo("17102502 - FailoverMode: " + FailoverMode.ToString());
                 
                switch (FailoverMode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:

                        foreach (RedundantSubscription subscription in Subscriptions)
                        {
                            int iUpdateRate = subscription.UpdateRate;
                            // The member returns a subscription with the wrapper's name and rate;
                            // null means the member cannot take it yet.
                            ISubscription sub = server.AddSubscription(subscription.Name, subscription.Enabled, ref iUpdateRate);

                            if (sub == null)
                            {
                                LogTrace.WriteInfo("17102503 - We have failed send to do a reconnection again");
                                server.State = ServerState.Reconnecting;
                                return false;
                            }

                            // The wrapper's reference for this member is updated to the
                            // subscription just created.
                            subscription.UpdateInternalReference(sub);

                            List<EItem> inneritems = new List<EItem>();

                            foreach (EItem item in subscription.Items)
                            {
                                if (!(item is RedundantItem))
                                    continue;

                                EItem inneritem = (item as RedundantItem).WrappedItems.First(ii => ii.Server == server);

                                if (inneritem == null)
                                {
                                    LogTrace.WriteError("An error occurred trying to find the secondary item: " + item.BrowsePath + " for the server " + server.ProgID + " on computer " + server.Computer.BrowsePath + "." +
                                        "This can cause this item to not work if this server is acting as the primary server.  Make sure this item exists in the server address space.");
                                    continue;
                                }

                                // Inner items are added disabled, so a Warm backup does not send
                                // data until it becomes current; Hot enables them further down.
                                inneritem.Enabled = false;
                                inneritems.Add(inneritem);
                            }


                            try
                            {
                                sub.AddItems(inneritems);

                                server.AddDataChangedEvent(sub);
                                sub.DataChanged -= new DataChange(subscription.OnDataChange);
                                sub.DataChanged += new DataChange(subscription.OnDataChange);

                            }
                            catch (Exception)
                            {
                                LogTrace.WriteInfo("17102504 - We have failed send to do a reconnection again");
                                server.State = ServerState.Reconnecting;
                                return false;
                            }
                        }
                        break;

                    case FailOverMode.Cold:
                        server.Disconnect();
                        break;
                }

                UpdateInternalSubscriptionReferences(server);

                // If this is now the only connected member, the server stays Synchronous and this
                // member has to take over.
                if (Servers.Where(s => s != server).ToList().TrueForAll(s => !s.Connected))
                {
                    if (State != ServerState.Synchronous)
                        State = ServerState.Synchronous;

                    // With promotion on, the member becomes primary, and every Host diagnostic,
                    // including copies held in subscriptions, is rewritten to its host.
                    if (m_promotetoprimary)
                    {
                        Servers.PrimaryServer = server;
                        DiagnosticItem host = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                        
                        host.ForceWrite(Servers.PrimaryServer.Computer.IsLocal ? System.Environment.MachineName : Servers.PrimaryServer.Computer.BrowsePath);

                        foreach (ISubscription subscription in Subscriptions)
                        {
                            foreach (var d in subscription.Items.Where(i => i is DiagnosticItem && i.UserFriendlyName == "Host"))
                                if (d != host)
                                    (d as DiagnosticItem).ForceWrite(Servers.PrimaryServer.Computer.IsLocal ? System.Environment.MachineName : Servers.PrimaryServer.Computer.BrowsePath);
                        }

                    }
                    else
                    {
                        // Without promotion the member becomes current through InitiateSwitchOver,
                        // and the method returns here without the Hot enabling and monitoring
                        // below.
                        return InitiateSwitchOver(server); 
                    }
                }

                switch (m_failovermode)
                {
                    case FailOverMode.Hot:
                        try
                        {
                            foreach (var sub in server.Subscriptions)
                                sub.EnableItems(true);
                        }
                        catch (Exception)
                        {
                            LogTrace.WriteInfo("17102505 - We have failed send to do a reconnection again");
                            server.State = ServerState.Reconnecting;
                            return false;
                        }
                        break;
                    default:
                        // In Warm a recovered primary takes over again, because the primary is
                        // where data is expected when promotion is off.
                        if (server == PrimaryServer)
                        {

                            System.Console.WriteLine("Server is primary, initiating switchover.");

                            InitiateSwitchOver(server);

                        }
                        break;
                }


                // Back to Asynchronous only once every other member is connected as well.
                if (Servers.Where(s => s != server).ToList().TrueForAll(s => s.Connected))
                {
                    if (State != ServerState.Asynchronous)
                    {

                        LogTrace.WriteInfo("17102506 - All servers are connect, set to asynchronous.");
                        State = ServerState.Asynchronous;
                    }
                }
                if (AutoMonitorServer)
                    server.StartMonitoring();

                return true;
            }
        }

		private bool IsDaError(int code)
		{
			Opc.ResultID resid = new Opc.ResultID(code);
			return resid.GetResultID();
		}

		/// <summary>
		/// Makes newserver the current member. A null or disconnected member gives false with
		/// nothing changed. Warm also enables every item the new member holds. If that fails, the
		/// member is disconnected on another thread and false is returned, although CurrentServer
		/// has already been reassigned by then. With promotion on, a successful switch also makes
		/// it primary.
		/// </summary>
		private bool InitiateSwitchOver(EServer newserver)
		{
			lock (m_lock)
			{
				LogTrace.WriteMethodLog(true, "InitiateSwitchOver: ");
                LogTrace.WriteInfo("InitiateSwitchOver call stack: " + Environment.NewLine + Environment.StackTrace.ToString());

				bool success = true;

				if (newserver == null)
				{
					LogTrace.WriteError("Server to switch over to is null.  This could be becuase no server is currently available to switch over to");
					success = false;
				}
				else if (!newserver.Connected)
				{
					success = false;
				}
				else
				{

					Servers.CurrentServer = newserver;

					switch (m_failovermode)
					{
						// Hot backups already have enabled items, so moving CurrentServer is all
						// that is needed.
						case FailOverMode.Hot:
							break;
						case FailOverMode.Warm:

							ISubscription sub = null;

							try
							{
								foreach (ISubscription s in newserver.Subscriptions)
								{
									sub = s;
									s.EnableItems(true);
								}
							}
							catch (Exception e)
							{

								LogTrace.WriteError("An error occurred enabling the new servers subscriptions. " + e.ToString());

								if (newserver.Connected && !newserver.IsReconnecting)
								{
									new Thread(() =>
									{
										newserver.Disconnect();
										newserver.State = ServerState.Reconnecting;

									}).Start();
								}

								return false;

							}

							break;
						case FailOverMode.Cold:
							throw (new NotImplementedException("Cold failover is not implemented."));
					}


					if (m_promotetoprimary)
						Servers.PrimaryServer = newserver;
				}


				LogTrace.WriteMethodLog(false, "InitiateSwitchOver: computer:" + (newserver == null ? "server is null" : newserver.Computer.UserFriendlyName) + " new server:" + (newserver == null ? "server is null" : newserver.UserFriendlyName));

				return success;
			}
		}

		/// <summary>
		/// For each of the member's subscriptions, finds the wrapper holding an inner subscription
		/// with the same member, rate and name. The old entry is replaced at the same index and the
		/// data handler is rewired. First throws if no wrapper matches, and a member that is not
		/// part of this server raises ExpertException.
		/// </summary>
		private void UpdateInternalSubscriptionReferences(EServer server)
		{
			if (!Servers.Contains(server))
				throw(new ExpertException(ServerErrorCode.NotFound, "The " + server.UserFriendlyName + " server is not part of the redundant server"));


			foreach (ISubscription sub in server.Subscriptions)
			{
				RedundantSubscription redundantsub = Subscriptions.First(s => (s as RedundantSubscription).Subscriptions.Exists(ss => ss.Server == server && ss.UpdateRate == sub.UpdateRate && ss.Name == sub.Name)) as RedundantSubscription;

				int index = redundantsub.Subscriptions.FindIndex(ss => ss.Server == server && ss.UpdateRate == sub.UpdateRate && ss.Name == sub.Name);

				redundantsub.Subscriptions.RemoveAt(index);
				// Inserting at the same index keeps the order of the wrapper's inner
				// subscriptions.
				redundantsub.Subscriptions.Insert(index, sub);

				sub.DataChanged -= new DataChange(redundantsub.OnDataChange);
				sub.DataChanged += new DataChange(redundantsub.OnDataChange);
			}
		}

		private void FlushSourceMessages()
		{
			// Clears every member's message queue.
			foreach (EServer server in Servers)
			{
				server.ResourceInfo.Clear();
			}
		}

		/// <summary>
		/// Accepts either (member, seconds) or just (seconds) for this redundant server. For
		/// Reconnect(member, 5) the countdown runs 5 down to 1 with one-second sleeps, raising
		/// ReconnectState each second, then calls Connect. Later rounds wait ReconnectTime. A
		/// server that is already reconnecting is not looped again, and no recovery is raised for
		/// it.
		/// </summary>
		internal override void Reconnect(params object[] param)
		{
			EServer reconnectserver = param[0] as EServer;
			int reconnectwaitvalue = 0;

			if (reconnectserver == null)
			{
				reconnectserver = this;
				reconnectwaitvalue = (int)param[0];
			}
			else
				reconnectwaitvalue = (int)param[1];

			LogTrace.WriteMethodLog(true, "ReconnectThread: " + reconnectserver.BrowsePath);

			bool reconnected = false;

            if (!reconnectserver.IsReconnecting)
            {
                
				uint previouserrorcode = 0;

				// Retries only while the member's computer reports its servers as present. If the
				// computer drops to another state, the loop ends without a connection and no
				// recovery notification is sent.
				while (!reconnectserver.Connected && reconnectserver.Computer.State == EComputer.ComputerState.ServerArePresent)
				{
					reconnectserver.IsReconnecting = true;
					reconnectserver.ReconnectingIn = reconnectwaitvalue;

					for (; reconnectserver.ReconnectingIn > 0; reconnectserver.ReconnectingIn--)
					{
						// Stops early when IsReconnecting is cleared, for example by Disconnect,
						// or when this server's computer is Disconnected; ReconnectingIn set to -1
						// means no countdown is running.
						if (!reconnectserver.IsReconnecting || this.Computer.State == EComputer.ComputerState.Disconnected)
						{
                            LogTrace.WriteInfo("17103005 - returning from reconnecting: " + reconnectserver.Computer.UserFriendlyName);
							reconnectserver.ReconnectingIn = -1;
							this.OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", reconnectserver));
							reconnectserver.IsReconnecting = false;
							LogTrace.WriteMethodLog(false, "ReconnectThread: " + reconnectserver.BrowsePath);
							return;
						}

						try
						{
							//The try catch is to catch a race condition if the computer stops because the property changes
							this.OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", reconnectserver));
						}
						catch (Exception)
						{
						}

						Thread.Sleep(1000);
					}

					reconnectserver.ReconnectingIn = -1;
					this.OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", reconnectserver));

					try
					{
                        LogTrace.WriteInfo("Connecting to the server: " + reconnectserver.UserFriendlyName);

                        // Exceptions from Connect are swallowed, so the loop simply tries again on
                        // the next round.
                        reconnectserver.Connect();

                        LogTrace.WriteInfo("Server connected: " + reconnectserver.Connected.ToString());
                    }
					catch (Exception)
					{
						//don't put anything here, I don't know why but it needs to remain blank
					}

					this.OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", reconnectserver));

					if (reconnectserver.ResourceInfo.Count > 0)
					{
						try
						{
							// A message is sent only when the code at the head of the member's
							// queue differs from previouserrorcode.
							if (reconnectserver.ResourceInfo.Peek()?.ErrorCode != previouserrorcode)
							{
								SendMessage();
							}
						}
						catch (InvalidOperationException)
						{
							//Sometimes since this is threaded the count gets checked, then emptied before it gets peeked
						}
					}


					Thread.Sleep(1000);
					reconnectwaitvalue = ReconnectTime;
				}

				BState = Resource.BaseState.None;
				// The recovery notification below is sent only when the member ended connected,
				// and never for a nested redundant server.
				reconnected = reconnectserver.Connected;
                reconnectserver.IsReconnecting = false;
			}

			//if a redundancy server is acting as a server for this redundancy, continue
			if (reconnected && reconnectserver.GetType() != typeof(RedundantServerOLD))
				Server_PropertyChanged(reconnectserver, new PropertyChangedEventArgs("RedundantServerConnected"));

			LogTrace.WriteMethodLog(false, "ReconnectThread: " + reconnectserver.BrowsePath);
		}

		/// <summary>
		/// Returns the original item first, followed by one counterpart for each other member in
		/// Servers order. A counterpart's path swaps the original computer's browse path for the
		/// other member's; for example "A&gt;&gt;Tag1" on computer A becomes "B&gt;&gt;Tag1" for
		/// computer B. OPC DA counterparts keep the original BrowsePath as ItemName, and UA
		/// counterparts use the swapped path as a string NodeId in namespace 3 only when
		/// IsExpertRedundancy is true. Any other item type throws.
		/// </summary>
		internal List<EItem> CreateWrappedItems(EItem wrappeditem)
		{
			List<EItem> items = new List<EItem>();
			items.Add(wrappeditem);

			foreach (EServer innerserver in Servers)
			{
				if (innerserver != wrappeditem.Server)
				{
					string id = wrappeditem.BrowsePath;

					id = id.Replace(wrappeditem.Server.Computer.BrowsePath, innerserver.Computer.BrowsePath);

					Resource parent = innerserver;

					if (wrappeditem.GetType() == typeof(OPCItem))
					{
						BrowseElement be = new BrowseElement();
						be.IsItem = true;
						be.HasChildren = false;
						be.ItemName = wrappeditem.BrowsePath;
						be.Name = wrappeditem.UserFriendlyName;

						OPCItem opcbranch = new OPCItem(parent, be);
						items.Add(opcbranch);
					}
					else if (wrappeditem.GetType() == typeof(XiItem))
					{
						ObjectAttributes oa = new ObjectAttributes();
						oa.Name = wrappeditem.UserFriendlyName;
						oa.InstanceId = new InstanceId(null, null, id);

						XiItem xibranch = new XiItem(parent, oa);
						xibranch.Properties = wrappeditem.Properties;
						xibranch.Properties.DataType = wrappeditem.Properties.DataType;
						items.Add(xibranch);

					}
					else if (wrappeditem.GetType() == typeof(UAItem))
					{
						UAItem originalitem = wrappeditem as UAItem;

						ReferenceDescription rd = null;
						if (IsExpertRedundancy)
							rd = new ReferenceDescription()
							{
								NodeId = new ExpandedNodeId(id, (ushort)3),
								BrowseName = new QualifiedName(wrappeditem.UserFriendlyName),
								DisplayName = new LocalizedText(wrappeditem.UserFriendlyName)
							};
						else // If non-expert UAServer then
							rd = new ReferenceDescription()
							{
								NodeId = new ExpandedNodeId(originalitem.Item.NodeId),
								BrowseName = new QualifiedName(originalitem.Item.BrowseName),
								DisplayName = new LocalizedText(originalitem.Item.DisplayName)
							};

						UAItem uaitem = new UAItem(parent, rd);
						uaitem.Properties = wrappeditem.Properties;
						
						items.Add(uaitem);
					}
					else
						throw (new NotImplementedException("Redundant Server does not currently support the item type:" + wrappeditem.GetType().Name));


				}
			}

			return items;

		}

		/// <summary>
		/// Finds, among the member's enumerated resources, the one whose BrowsePath equals the
		/// original parent's path with the computer part swapped; returns null when none matches.
		/// </summary>
		private Resource GetItemParent(EServer server, EItem wrappeditem)
		{
			Resource itemParent = wrappeditem.Parent;

			string newpath = itemParent.BrowsePath.Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);

			Resource newparent = null;
			//this is done because the server could have changed at this point
			foreach (Resource r in server.EnumerateResources())
			{
				if (r.BrowsePath == newpath)
				{
					newparent = r;
					break;
				}
			}

			return newparent;

		}

		/// <summary>
		/// Mirrors CreateWrappedItems for branches: the original branch comes first, then one
		/// counterpart per other member. Both the path and the friendly name have the computer
		/// browse path swapped. Xi counterparts are also added to their parent's Branches. Expert
		/// UA counterparts use the swapped path in namespace 2, while others copy the original
		/// node's identifiers. Any other branch type throws.
		/// </summary>
		internal List<EBranch> CreateWrappedBranches(EBranch wrappedbranch)
		{
			List<EBranch> branches = new List<EBranch>();

			Resource parent = null;

			LogTrace.WriteInfo("CreateWrappedBranches: " + wrappedbranch.UserFriendlyName);

			branches.Add(wrappedbranch);

			foreach (EServer innerserver in Servers)
			{
				if (innerserver != wrappedbranch.Server)
				{
					string id = wrappedbranch.BrowsePath;
					string friendlyname = wrappedbranch.UserFriendlyName;

					id = id.Replace(wrappedbranch.Server.Computer.BrowsePath, innerserver.Computer.BrowsePath);
					friendlyname = friendlyname.Replace(wrappedbranch.Server.Computer.BrowsePath, innerserver.Computer.BrowsePath);

					parent = innerserver;


					if (wrappedbranch.GetType() == typeof(OPCBranch))
					{
						BrowseElement be = new BrowseElement();
						be.IsItem = false;
						be.HasChildren = true;
						be.ItemName = friendlyname;
						be.Name = friendlyname;

						OPCBranch opcbranch = new OPCBranch(parent, be);
						branches.Add(opcbranch);
					}
					else if (wrappedbranch.GetType() == typeof(XiBranch))
					{
						//If a branch hasnt been created yet on the current server, create it.
						//This method is used because a redundant server can be on another, redundant server
						if (parent == null)
						{
							parent = CreateTheBaseBranch(innerserver);
					        
                            innerserver.Branches.Add((parent as EBranch).GetIdentifier(), parent as EBranch);
						}

						ObjectAttributes oa = new ObjectAttributes();
						oa.Name = friendlyname;
						oa.IsLeaf = false;
						oa.InstanceId = new InstanceId(null, null, id);

						XiBranch xibranch = new XiBranch(parent, oa);
						if (parent is EServer)
							(parent as EServer).Branches.Add(xibranch.GetIdentifier(), xibranch);
						else
							(parent as EBranch).Branches.Add(xibranch.GetIdentifier(), xibranch);

						branches.Add(xibranch);


					}
					else if (wrappedbranch.GetType() == typeof(UABranch))
					{
						//If a branch hasnt been created yet on the current server, create it.
						//This method is used because a redundant server can be on another, redundant server
						if (parent == null)
						{
							parent = CreateTheBaseBranch(innerserver);
							innerserver.Branches.Add(((parent as EBranch).GetIdentifier()), parent as EBranch);
						}

						UABranch originalbranch = wrappedbranch as UABranch;

						ReferenceDescription rd = null;
						if (IsExpertRedundancy)
							rd = new ReferenceDescription() { NodeId = new ExpandedNodeId(id, (ushort)2), BrowseName = new QualifiedName(originalbranch.UserFriendlyName), DisplayName = new LocalizedText(originalbranch.UserFriendlyName) };
						else // If non-expert UAServer then
							rd = new ReferenceDescription() { NodeId = new ExpandedNodeId(originalbranch.NodeIdentifier.NodeId), BrowseName = new QualifiedName(originalbranch.NodeIdentifier.BrowseName), DisplayName = new LocalizedText(originalbranch.NodeIdentifier.DisplayName) };

						UABranch uabranch = new UABranch(parent, rd);
						branches.Add(uabranch);

					}
					else
						throw (new NotImplementedException(wrappedbranch.GetType().Name));


				}
			}

			return branches;

		}

		/// <summary>
		/// Builds a branch named after the member's computer browse path; for a UA member this path
		/// is a string NodeId in namespace 2, and for any type other than Xi or UA the result is
		/// null.
		/// </summary>
		private EBranch CreateTheBaseBranch(EServer server)
		{
			EBranch branch = null;

			if (server is XiServer)
			{
				ObjectAttributes oa = new ObjectAttributes();
				oa.Name = server.Computer.BrowsePath;
				oa.IsLeaf = false;
				oa.InstanceId = new InstanceId(null, null, server.Computer.BrowsePath);
				branch = new XiBranch(server, oa);
			}
			else if (server is UAServer)
			{
				ReferenceDescription rd = new ReferenceDescription() { NodeId = new ExpandedNodeId(server.Computer.BrowsePath, (ushort)2), BrowseName = new QualifiedName(server.Computer.BrowsePath), DisplayName = new LocalizedText(server.Computer.BrowsePath) };
				branch = new UABranch(server, rd);
			}

			return branch;
		}

		/// <summary>
		/// Each wrapper is unwrapped to its current inner item and the whole batch is written
		/// through the current member; the list returned holds inner items, not wrappers.
		/// </summary>
		public override List<EItem> WriteItems(List<ItemContainer> itemstowrite)
		{
            List<ItemContainer> writeitems = new List<ItemContainer>();

			foreach (var item in itemstowrite)
			{
                writeitems.Add(new ItemContainer((item.Item as RedundantItem).CurrentItem, item.Value, item.Quality, item.SourceTimeStamp));
			}

            List<EItem> written = CurrentServer.WriteItems(writeitems);


			return written;

        }

        public override bool CheckForDisconnection(uint errorcode)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Splits innerID on this server's separator and keeps only the first and last segments.
        /// For innerID "X&gt;&gt;Y&gt;&gt;Z", computer "B" and member separator "&gt;&gt;" the id
        /// is "B&gt;&gt;X&gt;&gt;Z", which is returned as the string form of an ExpandedNodeId in
        /// namespace 3.
        /// </summary>
        internal string CreateWrappedItemPathsForTunnel(EServer innerserver, string innerID)
        {
            List<string> splitinnerid = innerID.Split(new string[] { DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string id = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + splitinnerid.First() + innerserver.DirectoryPathSeparator + splitinnerid.Last();

            string nodeid = new ExpandedNodeId(id, (ushort)3).ToString();

            return nodeid;
        }

        /// <summary>
        /// Same as the item form, but a one-segment id such as "X" gives "B&gt;&gt;X", and the node
        /// is in namespace 2.
        /// </summary>
        internal string CreateWrappedBranchPathsForTunnel(EServer innerserver, string innerID)
		{
			List<string> splitinnerid = innerID.Split(new string[] { DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string id = "";

            if (splitinnerid.Count == 1)
                id = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + splitinnerid.First();
            else
            id = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + splitinnerid.First() + innerserver.DirectoryPathSeparator + splitinnerid.Last();

            string nodeid = new ExpandedNodeId(id, (ushort)2).ToString();

            return nodeid;
		}



        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Name and FailOverMode are read from attributes, and the mode is parsed without regard to
        /// case.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            UserFriendlyName = reader.GetAttribute("Name");
            m_failovermode = (FailOverMode)Enum.Parse(m_failovermode.GetType(), reader.GetAttribute("FailOverMode"), true);
            throw new NotImplementedException();
        }



        /// <summary>
        /// Type, Name, FailOverMode and PromoteToPrimary are written as attributes; each member is
        /// serialized into its own new writer, and a member that is not IXmlSerializable raises
        /// NotSupportedException.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("Name", this.UserFriendlyName);
            writer.WriteAttributeString("FailOverMode", m_failovermode.ToString());
            writer.WriteAttributeString("PromoteToPrimary", this.PromoteToPrimary.ToString());

            XmlSerializer xs = null;
            foreach (EServer s in this.Servers)
            {
                XmlWriter w = XmlWriter.Create(new StringBuilder());

                if (s is IXmlSerializable)
                {
                    xs = new XmlSerializer(s.GetType());
                    xs.Serialize(w, s);
                }
                else
                    throw (new NotSupportedException("XML Serializing is currently not supported for the server type: " + s.GetType()));
            }

            throw new NotImplementedException();

        } 
        #endregion

        /// <summary>
        /// True when the resource's BrowsePath equals the current member's computer browse path.
        /// </summary>
        private bool rt(Resource i)
        {
            return i.BrowsePath == Servers.CurrentServer.Computer.BrowsePath;
        }

		/// <summary>
		/// Hot keeps items enabled on every connected member, so a switchover only moves
		/// CurrentServer; Warm enables items only on the current member and turns them on at
		/// switchover.
		/// </summary>
		public enum FailOverMode
		{
			Hot = 0,
			Warm = 1,
			Cold = 2
		}
	}
}

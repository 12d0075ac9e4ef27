using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static CommonInterfaces.Interfaces;
using Debugging;
using System.Runtime.Serialization;
using Opc.Da;
using System.Threading;
using System.Data.SqlClient;
using Quality = Opc.Da.Quality;
using System.Data;
using CommonInterfaces;

namespace Resources
{
	/// <summary>
	/// The grandParent of most of the Resources in the ESQLServer Tree. Holds onto the
	/// SQLServer connections for all DBTables below
	/// </summary>
	[Serializable]
	public class ESQLServer : EServer
	{
		#region MEMBER FIELDS

		[NonSerialized]
		public SqlConnection MainDBConnection = null;
		public string SQLServerName;
		#endregion


		public ESQLServer(Resource parent, object pointer, string serverName): base(parent, pointer) //  url 
		{
			Url = pointer.ToString();
			UserFriendlyName = serverName;
			SQLServerName = serverName;
			//create my place in the browse tree
			BrowsePath = parent.BrowsePath + DirectoryPathSeparator + UserFriendlyName;
			//create directorypath
			DirectoryPath.AddRange(parent.DirectoryPath);
			DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
		}


		/// <summary>
		/// Add a subscription to the main SQL connection.
		/// </summary>
		/// <param name="sName">The name of the subscription which is also the update rate in ms</param>
		/// <param name="active">Indicates whether or not the subscription is active</param>
		/// <param name="iUpdateRate">The update rate in ms.</param>
		/// <param name="bExists">Indicates whether or not the subscription already exists</param>
		/// <returns>An ISubscription back to the calling resource</returns>
		public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
		{
			DBSubscription theSub = null;
			LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");
			try
			{
				// A match needs both the same name and the same rate. If several match, the last
				// one is used. bExists is passed by ref and is never reset here, so a caller that
				// passes true gets null back.
				foreach (DBSubscription sub in Subscriptions)
					if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
					{
						bExists = true;
						theSub = sub;
					}

				if (!bExists)
				{
					try
					{
						theSub = new DBSubscription(this, sName, iUpdateRate);
						theSub.Enabled = active;
						theSub.UpdateRate = iUpdateRate;
						theSub.Name = sName;
					}
					catch (Exception e)
					{
						LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e);
					}
					// If the constructor threw, theSub is null and this line throws; the outer
					// catch then returns null.
					iUpdateRate = theSub.UpdateRate;
				}
			}
			catch (Exception e)
			{
				CheckException(e, true);
				return null;
			}
			// The subscription is added to the list only after it has been fully built, so a
			// failed build leaves Subscriptions unchanged.
			if (!bExists)
			{
				Subscriptions.Add(theSub);
			}
			LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");
			return theSub;
		}


		/// <summary>
		/// Remove a subscription
		/// </summary>
		public override void RemoveSubscription(ISubscription Subscription)
		{
			try
			{
				RemoveDataChangedEvent(Subscription);
				Subscriptions.Remove(Subscription);
			}
			catch (Exception e)
			{
				LogTrace.WriteError("2013093001 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + e.Message);
			}
		}


		/// <summary>
		/// Nothing happens here; values for subscribed items arrive through the subscription's
		/// DataChanged event.
		/// </summary>
		public override List<ItemContainer> ReadItems(List<EItem> lItems)
		{
			//nothing to do here
			return new List<ItemContainer>();
		}


		public override Opc.Da.ServerStatus CheckServerStatus()
		{
			Opc.Da.ServerStatus status = new Opc.Da.ServerStatus();

			if (MainDBConnection == null || MainDBConnection.State == ConnectionState.Closed || MainDBConnection.State == ConnectionState.Broken)
				status.ServerState = Opc.Da.serverState.failed;
			else
				status.ServerState = Opc.Da.serverState.running;

			return status;
		}


		public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
		{
			List<EItem> itemsToRemove = new List<EItem>();
			ISubscription theSubscription;
			bool bExists = false;

			//we have to remove all active items
			foreach (EItem item in rItems)
				if (item.Active)
					itemsToRemove.Add(item);

			foreach (EItem item in itemsToRemove)
				rItems.Remove(item);

			// if we don't have anything to subscribe to, return false 
			if (rItems.Count == 0)
				return false;

			// get the update rate

			if ((rItems[0] as ISISItem).Subscription != null)
				iUpdateRate = (rItems[0] as ISISItem).Subscription.UpdateRate;

			string name = iUpdateRate.ToString();
			theSubscription = AddSubscription(name, true, ref iUpdateRate, ref bExists);
			// The handler is attached only to a new subscription, so an existing one never gets it
			// twice. This happens before the null check, so a null subscription is passed through
			// first.
			if (!bExists)
				AddDataChangedEvent(theSubscription);

			if (theSubscription == null)
				return false;

			SubscribeRate = iUpdateRate;

			AddItems(theSubscription, rItems);

			theSubscription.EnableItems(rItems, true);
			//now remove all items with fail state
			for (int i = rItems.Count - 1; i >= 0; --i)
			{
				if (rItems[i].State == EItem.ItemState.Fail)
					rItems.RemoveAt(i);
			}

			if (rItems.Count == 0)
				return false;

			bool bAsync = false;
			bool bSync = false;

			foreach (EItem item in rItems)
			{
				if (State == ServerState.Asynchronous)
				{
					item.State = EItem.ItemState.Asynchronous;
					bAsync = true;
				}
				else
				{
					item.State = EItem.ItemState.Synchronous;
					bSync = true;
				}

				item.Properties.UpdateRate = iUpdateRate;
			}

			if (State == ServerState.Asynchronous)
			{
				LogTrace.WriteInfo("Refreshing subscription on " + UserFriendlyName + " Server");
				try
				{
					theSubscription.Refresh();
					LogTrace.WriteInfo("Finished Refreshing subscription on " + UserFriendlyName + " Server");
				}
				catch (Exception)
				{ }
			}
				// Every item gets the same state, taken from the server State, so bAsync and bSync
				// never differ within one call.
				if (rItems.Count() == 1)
				{
					ResourceInfo.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
					ResourceInfo.DestinationComputerName = null;
					if (bAsync)
					{
						ResourceInfo.MessageLevel = Level.ON_SERVICE;
						ResourceInfo.ErrorCode = 0x87000000;
						ResourceInfo.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + @""" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName +
													", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
					}
					else
					{
						ResourceInfo.MessageLevel = Level.ON_DEMAND;
						ResourceInfo.Description = @"OPC Expert tried to subscribe to this item """ + rItems[0].UserFriendlyName +
												@""" from """ + rItems[0].Server.UserFriendlyName + @""" but failed to receive callbacks.";
					}
					ResourceInfo.Date = DateTime.Now;
				}
				else
				{
					ResourceInfo.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
					ResourceInfo.DestinationComputerName = null;
					if (bAsync && !bSync)
					{
						ResourceInfo.MessageLevel = Level.ON_SERVICE;
						ResourceInfo.ErrorCode = 0x87000000;
						ResourceInfo.Description = "Subscribed " + rItems.Count() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName +
													", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
					}
					else
					{
						ResourceInfo.MessageLevel = Level.ON_DEMAND;
						ResourceInfo.Description = "OPC Expert tried to subscribe " + rItems.Count() + " items from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks.";
					}
					ResourceInfo.Date = DateTime.Now;
				}
				LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");

				return true;

		}

		/// <summary>
		/// Standard subscription action. Adds the items to the Subscription.
		/// </summary>
		/// <param name="sSubscription">Subscription to which the items will be added.</param>
		/// <param name="rItems">EItems to be added to subscription.</param>
		public override void AddItems(ISubscription sSubscription, List<EItem> rItems)
		{
			// The lock covers both the subscription call and the list updates, so another thread
			// never sees one done without the other. The Contains checks keep each item from being
			// added twice.
			lock (olock)
			{
				sSubscription.AddItems(rItems);
				foreach (EItem item in rItems)
				{
					if (!ActiveItems.Contains(item))
						ActiveItems.Add(item);
					if (!Items.Contains(item))
						Items.Add(item);
				}
			}
		}


		public override bool StopMonitoring()
		{
			return true;
		}


		/// <summary>
		/// Close the database session
		/// </summary>
		public override void Disconnect()
		{
			if (MainDBConnection != null)
			{
				try
				{
					MainDBConnection.Close();
				}
				catch (Exception e)
				{
					LogTrace.WriteError("Caught an exception in the database disconnect method. Exception: " + e.Message);
				}
				// Table connections are closed only when MainDBConnection exists. Connected is
				// always set to false, even if closing fails.
				foreach (EDBTable table in Branches.Where(t => t is EDBTable))
				{
					if (table.DBConnection != null)
					{
						try
						{
							table.DBConnection.Close();
						}
						catch (Exception e)
						{
							LogTrace.WriteError("Caught an exception in the database disconnect method. Exception: " + e.Message);
						}
					}
				}
			}
			State = ServerState.Disconnected;
			Connected = false;
		}

		public override bool StartMonitoring()
		{
			return true;
		}


		/// <summary>
		/// Query the currently connected instance of SQL Server
		/// </summary>
		/// <param name="sQuery">SQL Query to run against SQL Server</param>
		/// <param name="Conn">Connection to SQL Server to use to execute the query</param>
		/// <returns>List of strings containing results</returns>
		public List<string> WriteQuery(string sQuery, SqlConnection Conn)
		{
			// Only the first column of each row is read, as a string. The caller's query lists the
			// name first, so only database names come back.
			SqlCommand myCommand = new SqlCommand(sQuery, Conn);
			SqlDataReader myReader = myCommand.ExecuteReader();
			List<string> sre = new List<string>();

			bool notValid = true;
			while (notValid)
			{
				if (myReader.Read())
				{
					string sResult = myReader.GetString(0);
					sre.Add(sResult);
				}
				else
					notValid = false;
			}
			myReader.Close();
			return sre;
		}


		public override List<Resource> Browse(Resource rLevel)
		{
			List<Resource> returnList = new List<Resource>();
			bool test = false;
			if (!Connected)
				Connect();

			if (!Connected)
				return new List<Resource>();

			if (!test)
			{
				try
				{
					// Database ids 1 to 4 are skipped, which leaves out the system databases, and
					// any name starting with ReportServer is excluded too.
					string s = @"
                        SELECT name, database_id, create_date, owner_sid
FROM sys.databases
WHERE database_id > 4 AND NOT name Like 'ReportServer%'";
					List<string> sResults = WriteQuery(s, MainDBConnection);
					EDBTable send;
					foreach (string nominee in sResults)
					{
						send = new EDBTable(this, nominee);

						LogTrace.WriteInfo("Found and created a new database. Path: " + send.BrowsePath);
						// A new EDBTable is built for every result, so Contains only finds it
						// again if EDBTable's equality compares by value; returnList holds only
						// the tables added in this call.
						if (!Branches.Contains(send))
						{
							Branches.Add(send);
							returnList.Add(send);
						}
					}
				}
				catch (Exception e)
				{
					MessageBox.Show("Could not connect to ISIS database because: " + e.Message);
				}
			}
			return returnList;
		}

		/// <summary>
		/// Try to connect to our export database server
		/// </summary>
		public override void Connect()
		{
			ConnectToServer();
		}


		public override bool CheckUpdateRate(ref int rate)
		{
			return true;
		}


		protected override void ServerShutdown(string sreason)
		{

			ResourceInfo.MessageLevel = Level.ON_SERVICE;
			ResourceInfo.ErrorCode = 0x87000000;
			ResourceInfo.ComputerName = Computer.UserFriendlyName;
			ResourceInfo.DestinationComputerName = null;
			ResourceInfo.Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on "
										+ Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
			ResourceInfo.Date = DateTime.Now;
			SendMessage();
			LogTrace.WriteCSV(DateTime.Now + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":500:" + ResourceInfo.Description);

			// Disconnect runs on a worker thread, but Join blocks this thread until it finishes.
			// The second SendMessage and the WasConnected state therefore always come after the
			// connections are closed and State has been set to Disconnected.
			Thread myThread = new Thread(new ThreadStart(() => { Disconnect(); }));
			myThread.Start();
			myThread.Join();

			SendMessage();
			State = ServerState.WasConnected;
		}


		/// <summary>
		/// Attempt to add a SubscriptionDataChanged Event
		/// </summary>
		/// <param name="subscription"></param>
		public override void AddDataChangedEvent(ISubscription subscription)
		{
			LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
			DBSubscription dbSubscription = subscription as DBSubscription;
			// The handler is attached only for Asynchronous servers; in any other state the
			// subscription returns without callbacks.
			if (State == ServerState.Asynchronous)
			{
				try
				{
					dbSubscription.DataChanged += SubscriptionDataChanged;
				}
				catch (Exception e)
				{
					CheckException(e, true);
					return;
				}
			}
			LogTrace.WriteInfo("Finished DataChanged event to the " + UserFriendlyName + " Server");
		}


		/// <summary>
		/// Handler for SubscriptionDataChanged event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="ChangedItems"></param>
		private void SubscriptionDataChanged(object sender, List<EItem> ChangedItems)
		{
			OnPropertyChanged(ChangedItems, new System.ComponentModel.PropertyChangedEventArgs("SubscriptionUpdate"));
		}

		/// <summary>
		/// Re-add any files we may have lost connection with
		/// </summary>
		internal override void ReSubscribeItems()
		{
			Subscriptions.Clear();

			// Items are copied with ToList because Subscribe may change Items during the loop.
			// Active is cleared first because SubscribeToItems skips items that are already
			// active.
			foreach (var eItem in Items.ToList())
			{
				EItem xItem = eItem;
				if (!xItem.Active)
					xItem.State = EItem.ItemState.ManualPoll;
				else
				{
					xItem.Active = false;
					int iUpdateRate = xItem.Properties.UpdateRate;
					xItem.Subscribe(ref iUpdateRate);
				}
			}

			foreach (EDBTable branch in Branches)
			{
				foreach (var eItem in branch.Items.ToList())
				{
					EItem x = eItem;
					if (!x.Active)
						x.State = EItem.ItemState.ManualPoll;
					else
					{
						x.Active = false;
						int iUpdateRate = x.Properties.UpdateRate;
						x.Subscribe(ref iUpdateRate);
					}
				}
			}
		}

		internal override void RemoveDataChangedEvent(ISubscription subscription)
		{
			if (State == ServerState.Asynchronous)
			{
				try
				{
					// Items are disabled before the handler is removed. Both happen only in the
					// Asynchronous state, which is the only state where AddDataChangedEvent
					// attaches the handler.
					subscription.EnableItems(null, false);
					// in case of removal remove data change from subscription
					subscription.DataChanged -= SubscriptionDataChanged;
				}
				catch (Exception e)
				{
					CheckException(e, true);
				}
			}
		}


		/// <summary>
		/// Clears the connection pointer before the object is serialized
		/// </summary>
		/// <param name="context"></param>
		[OnSerializing]
		private void CleanObject(StreamingContext context)
		{
			// Pointer holds the live SqlConnection. It is cleared before serialization and set
			// back afterwards, because MainDBConnection is NonSerialized and cannot be written
			// out.
			Pointer = null;
		}


		/// <summary>
		/// Restores the connection pointer after the object has been serialized
		/// </summary>
		/// <param name="context"></param>
		[OnSerialized]
		private void RestoreObject(StreamingContext context)
		{
			// Runs after serialization finishes, whether or not it succeeded, and puts back the
			// live connection that CleanObject cleared.
			Pointer = MainDBConnection;
		}


		/// <summary>
		/// Create instance of Database
		/// </summary>
		public void CreateDatabase(string sDataBaseName, string name, string filename)
		{
			// Any existing database with this name is dropped first, so this call replaces it and
			// loses its data. The name goes through QuoteLiteral inside the string comparison and
			// through QuoteIdentifier where it is used as an identifier; a null name becomes an
			// empty one.
			string sCommand = (@"if exists
                    (
                        select	[name]
                        from	sys.databases
                        where	[name] = '" + QuoteLiteral(sDataBaseName) + @"'
                    )
                    drop database " + QuoteIdentifier(sDataBaseName) + @"

                    create database	" + QuoteIdentifier(sDataBaseName) + @" 
                    on 
                    (
                        name		='" + QuoteLiteral(name) + @"',	
                        filename	='" + QuoteLiteral(filename) + @"', 
                        size		=5MB, 
                        filegrowth	=2MB
                    )");
			SqlCommand myCommand = new SqlCommand(sCommand, MainDBConnection);
			myCommand.ExecuteNonQuery();
		}

		public bool DeleteDatabase(string db)
		{
			try
			{
				//check to see if the database is being used by any subscriptions. if it is being used, we'll need to remove it so that the database is released 
				//so that it can be deleted
				EDBTable table = Branches.Find(t => t is EDBTable && t.UserFriendlyName == db) as EDBTable;
				if (table != null)
				{
					// The subscription list is copied before the loop because RemoveSubscription
					// changes Subscriptions while it runs.
					List<ISubscription> subscriptions = Subscriptions.ToList();
					foreach (var item in subscriptions)
					{
						bool bShared = item.Items.Any(i => i.Branch.UserFriendlyName != db);
						// The items are also copied, because ei.Remove() can change the
						// subscription's item list during the loop.
						foreach (EItem ei in item.Items.ToList())
						{
							if (ei.Branch.UserFriendlyName == db)
							{
								ei.Remove();
								if (!bShared)
									RemoveSubscription(item);
							}
						}
					}
				}

				// Setting single_user with rollback immediate ends other sessions and rolls back
				// their open work, so the drop that follows does not wait on connections that
				// still use the database.
				string sCommand = (@"alter database " + QuoteIdentifier(db) + @" set single_user with rollback immediate
                                  alter database " + QuoteIdentifier(db) + @" set multi_user with rollback immediate
                                  drop database " + QuoteIdentifier(db));

				SqlCommand myCommand = new SqlCommand(sCommand, MainDBConnection);
				int iReturn = myCommand.ExecuteNonQuery();

				// Schema statements report minus one rows; a failed drop throws and returns false.
				return true;

			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}


		/// <summary>
		/// Wraps a database name in brackets so it can be used safely as an identifier
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
		}


		/// <summary>
		/// Escapes a value so it can be used safely inside a quoted SQL string
		/// </summary>
		private static string QuoteLiteral(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}


		/// <summary>
		/// Check user permissions
		/// </summary>
		/// <returns></returns>
		private bool CheckUserPermissions()
		{
			LogTrace.WriteInfo("Entering CheckUserPermissions");
			try
			{
				// Demanding unrestricted SqlClientPermission throws a SecurityException if the
				// calling code lacks that permission; this is reported as false.
				SqlClientPermission pe = new SqlClientPermission(System.Security.Permissions.PermissionState.Unrestricted);
				pe.Demand();
				return true;
			}
			catch (Exception e)
			{
				LogTrace.WriteInfo("Check User Permissions FAILED because " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Connect to server - this method is only used to connect to the OPC Server not a subscription on the server
		/// </summary>
		private void ConnectToServer()
		{
			// A new SqlConnection is made on every call, with Url as the connection string; any
			// earlier MainDBConnection is replaced without being closed here.
			MainDBConnection = new SqlConnection(Url);
			BState = BaseState.Waiting;
			Pointer = MainDBConnection;
			try
			{
				LogTrace.WriteInfo("myConnection.Open()");

				MainDBConnection.Open();
				// State must be Asynchronous before ReSubscribeItems runs, because
				// AddDataChangedEvent only attaches the DataChanged handler in that state.
				State = ServerState.Asynchronous;
				Connected = true;
				foreach (EDBTable table in Branches.Where(t => t is EDBTable))
				{
					// Only tables that have items and no connection are connected, so tables that
					// were only browsed get no connection of their own.
					if (table.DBConnection == null && table.Items.Count() > 0)
					{
						table.Connect();
					}
				}

				// ReSubscribeItems clears Subscriptions and subscribes each active item again, so
				// this happens only when subscriptions were present before.
				if (Subscriptions.Count > 0)
					ReSubscribeItems();


				ResourceInfo.ComputerName = Computer.UserFriendlyName;
				ResourceInfo.Date = DateTime.Now;
				ResourceInfo.Description = "Connected to " + UserFriendlyName + " database";
				ResourceInfo.ErrorCode = 0x80000007;
				ResourceInfo.MessageLevel = Level.ON_SERVICE;
				ResourceInfo.ServerName = UserFriendlyName;

				BState = BaseState.None;
			}
			catch (Exception e)
			{
				// On failure everything is closed again and State ends as Disconnected. The
				// HRESULT of the exception becomes the error code.
				Disconnect();
				ResourceInfo.ComputerName = Computer.UserFriendlyName;
				ResourceInfo.Date = DateTime.Now;
				ResourceInfo.Description = "There was a problem connecting to the database. Exception: " + e.Message;
				ResourceInfo.ErrorCode = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);
				ResourceInfo.MessageLevel = Level.HARDWARE_FAILURE;
				ResourceInfo.ServerName = UserFriendlyName;
				BState = BaseState.Fail;
			}
		}
	}
}

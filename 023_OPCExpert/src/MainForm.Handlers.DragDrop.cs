/*
 * Handles drops onto the tree view and picks an action from the payload type (a TreeNode, one
 * EItem or a List<EItem>) and from the resource types of the dragged object and the tree's
 * selected node. Dropping a server onto a server builds a redundant pair and hosts it as a new OPC
 * UA service. Items can instead go to an archive or MQTT service, be pasted into a server or
 * computer, start a Modbus item dialog, or be bridged item to item. The helpers at the end keep
 * the data-pool and auto-browse cache files in step, and several steps share the form's
 * UaServices, m_UAServers, m_localcomputer and uaconfigupdatequeued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using Debugging;
using Expert_Server_Configuration;
using ExpertModals;
using Opc.Ua;
using OPCExpert.Modals;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Resources.Modals;

namespace OPCExpert
{
	public partial class MainForm : Form
	{
		#region Drag and Drop

		private void tvTreeList_DragDrop(Object sender, DragEventArgs e)
		{
			#region OPC Drag Drop
			// The drop target is always the tree's SelectedNode, not the node under the drop
			// point, so every branch below reads the destination from SelectedNode.Tag.
			TreeView tvTreeList = sender as TreeView;
			if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
			{
				TreeNode tnSource = null;
				try
				{
					// If the payload can't be read as a TreeNode, the error is shown and rethrown,
					// so the rest of the handler does not run.
					tnSource = (TreeNode)e.Data.GetData(typeof(TreeNode));
				}
				catch (Exception ex)
				{
					CustomMessageBox.CustomShowDialog(ex.Message, "OPC Expert", MessageBoxButtons.OK);
					throw;
				}

				var sourceresource = tnSource.Tag as Resource;
				var destresource = tvTreeList.SelectedNode.Tag as Resource;
				if ((sourceresource != null) && (destresource != null))
				{

					// create a redundant pair
					if ((sourceresource as EServer != null) && (destresource as EServer != null))
					{
						EServer servsource = (EServer) sourceresource;
						EServer servdest = (EServer) destresource;
						// The source server is the primary, and the destination is offered as the
						// only candidate partner in the redundancy dialog.
						Redundancy redform = new Redundancy(m_localcomputer, servsource, new List<EServer>{servdest});
						DialogResult result = redform.ShowDialog();
						if (result == DialogResult.OK)
						{
							// create a service for redundant server
							RedundantServer redundantserver = redform.Server;
							// Searches for a port no existing UA service uses, starting at 57896.
							// Each pass moves up by one for every service found on the current
							// candidate and repeats until a pass finds no clash. For example, with
							// services on 57896 and 57897 listed in that order, one pass ends at
							// 57898 and the next pass confirms it.
							int port = 57896;   // next free port
							int portindex = 1;
							// The same name is used as the UaServices key, the service name and
							// the display name of the new service.
							string servicename = redundantserver.GetOriginalName;
							bool bportused = false;
							do
							{
								bportused = false;
								// iterate uaServices checking all the ports
								foreach(KeyValuePair<string, UAServerManager> kvp in UaServices)
								{
									int uaserviceport = kvp.Value.ServerCreator.ServerURL.Port;
									if (uaserviceport == port)
									{
										port = port + 1;
										portindex = portindex + 1;
										bportused = true;
									}
								}
							} while (bportused == true);	
							// An existing service with this name blocks creation. The port just
							// chosen is dropped and nothing else changes.
							if (UaServices.ContainsKey(servicename))
							{
								CustomMessageBox.CustomShowDialog(String.Format("Redundant server already exists."+
								                                                "  Remove the {0} service and create again to edit.", servicename));
							}
							else
							{
								UAServerCreator Creator =
									new UAServerCreator(
										servicename, new UriBuilder("opc.tcp", Environment.MachineName.ToLower(), port, "Redundancy").ToString(),
										servicename,
										UAServerCreator.ServerType.Redundancy, redform.RunAsService, null);

								UAServerManager redundantuaservice;
								// Reuses a manager already registered under the creator's service
								// name, otherwise wraps the new creator.
								if (!UaServices.TryGetValue(Creator.ServiceName, out redundantuaservice))
									redundantuaservice = new UAServerManager(Creator);

								// The hosted configuration is built only on first install. A fresh
								// computer with its server list cleared holds just the new
								// redundant server.
								if (!Creator.Installed)
								{
									Creator.Install();
									EComputer computer = new EComputer (null, redundantserver.Computer.BrowsePath) ;
									computer.Servers.Clear() ;

									// Converts the options' failover mode to
									// RedundantServer.FailOverMode by name, and Enum.Parse throws
									// if that name has no matching member.
									RedundantServer.FailOverMode mode = (RedundantServer.FailOverMode)Enum.Parse (typeof(RedundantServer.FailOverMode),  ((redundantserver.Options as RedundantServer.RedundantServerOptions).FailoverMode).ToString());
									List<EServer> servers = new List<EServer>() ;
									if(redform.UseTunneledRedundancy){
										foreach (EServer servset in redundantserver.Servers) {
											ApplicationDescription appdscr = new ApplicationDescription();
											appdscr.DiscoveryUrls = new Opc.Ua.StringCollection();
											UriBuilder url = new UriBuilder("opc.tcp", servset.Computer.BrowsePath, 57888, "opcexpert");
											appdscr.DiscoveryUrls.Add(url.ToString());
											appdscr.ApplicationName = new LocalizedText(servset.UserFriendlyName);
											UAServerMimic mimic = new UAServerMimic(new EComputer(null, servset.Computer.BrowsePath), appdscr, servset.GetProgIDIdentifier());
											servers.Add(mimic);
										}
									}
									else
										servers.AddRange(redundantserver.Servers);

									// The copy is bound to the fresh computer and given the
									// dialog's options, then registered both on that computer and
									// in the creator's cached resources.
									RedundantServer newserver = new RedundantServer(computer, redundantserver.UserFriendlyName, servers, redundantserver.Options as RedundantServer.RedundantServerOptions) ;
									computer.Servers.Add(newserver) ;
									Creator.AddCachedResource(new List<Resource> { newserver}) ;
									// Switching to a service stops the manager, sets the flag on
									// both creator and manager, and installs the service. It also
									// sets uaconfigupdatequeued, which this method only ever sets,
									// so later a restart rather than a plain start is issued.
									if (Creator.RunAsService)
									{
										redundantuaservice.Stop();
										Creator.RunAsService = true;
										redundantuaservice.RunningAsService = true;
										Creator.InstallService();
										uaconfigupdatequeued = true;
									}
								}
                          
								// Config and auto-browse entries are saved before the server is
								// started or restarted on its own thread, which keeps the UI
								// responsive.
								SaveUAServer(Creator, redundantuaservice);
								AddServerToAutoBrowseFile(redundantuaservice.Server);
								if (uaconfigupdatequeued)
									new Thread(() => RestartUAServer(redundantuaservice)).Start();
								else
									new Thread(() => StartUAServer(redundantuaservice)).Start();
                          
								// A failure to cache the server is logged and posted to the
								// message list instead of being thrown, because the service has
								// already been started by this point.
								try
								{
									AddServerToXMLCache(redundantuaservice.Server);
								}
								catch (Exception ex1)
								{
									LogTrace.WriteError("15120301 - There was an error saving the redundant server. Exception: " + ex1.Message);
									ResourceInfo resourceInfo = new ResourceInfo (redundantserver.UserFriendlyName, redundantserver.Computer.UserFriendlyName);
									resourceInfo.Source = ("OPC Expert");
									resourceInfo.Date = DateTime.Now;
									resourceInfo.bShowInHex = true;
									resourceInfo.Description = ("There was an error saving the redundant server." +
									                            "Exception: " + ex1.Message);
									resourceInfo.MessageLevel = ResourceInfo.Level.Error;
									SendMessageToListView(resourceInfo);
								}
								// The COM mimic copies the source's COM info and adds
								// ".Redundancy" to the ProgID and " (Redundancy)" to the
								// description. It gets a new random GUID and points at the
								// redundant UA service's URL; an HDA source gets an HDA mimic, and
								// any other source gets a DA mimic.
								if (redform.EnableCOMServer)
								{
									ServerInfo comserverinfo = servsource.GetServerCOMInfo();
									ServerInfo currentinf = new ServerInfo();
									currentinf.ProgID = comserverinfo.ProgID + ".Redundancy";
									currentinf.GUID = Guid.NewGuid().ToString();
									currentinf.Description = comserverinfo.Description + " (Redundancy)";
									if (sourceresource as HDAServer != null)
										InstallMimicServer("localhost", currentinf, ServerConnectionType.MimicHDA, "", "", redundantuaservice.ServerCreator.ServerURL.ToString());
									else
										InstallMimicServer("localhost", currentinf, ServerConnectionType.MimicDA, "", "", redundantuaservice.ServerCreator.ServerURL.ToString());
								}
								// Refreshes the local computer's tree node after a fixed 3-second
								// delay on a separate thread.
								new Thread(() =>
								{
									Thread.Sleep(3000);
									RefreshNode((m_localcomputer.Tag as Nodes).tnLeftTree);
								}).Start();
							}
						}
					}


					else if (sourceresource as EItem != null && destresource as MqttServerSubscriber != null)
					{
						// This branch must stay ahead of the generic server branch. A subscriber
						// is passed on as an EServer and would otherwise be pasted into like any
						// server.
						List<EItem> items = new List<EItem>();
						items.Add(sourceresource as EItem);
						DrapDropToArchive(items, destresource as EServer);
					}
					else if (sourceresource as EItem != null && destresource as EServer != null)
					{
						// Pastes into the destination server on that server's own computer.
						PasteItems((sourceresource as EItem), (destresource as EServer).Computer, (destresource as EServer));
					}
					else if (sourceresource as EItem != null &&  destresource as EComputer != null) // drop to a computer
					{
						// A null server lets PasteItems decide where on the computer the item
						// goes.
						PasteItems((sourceresource as EItem), (destresource as EComputer), null);
					}
					else if ((sourceresource as EServer != null) && (destresource as EComputer != null)) // drop to a Computer
					{
						PasteServer((sourceresource as EServer), (destresource as EComputer));
					}
					else if (AllowModbusDragDrop(sourceresource, destresource))
					{
						// AllowModbusDragDrop decides whether the pair qualifies, and the
						// destination is then treated as a UA branch.
						CreateModbusItemDialog(destresource as UABranch, sourceresource as EItem);
					} 
					// item-to-item
					else if (sourceresource as EItem != null && destresource as EItem != null)
					{
						// Any other pair is bridged only when both ends are items; a combination
						// not matched above is ignored.
						BridgeItems((EItem) sourceresource, (EItem) destresource, true);
					}
				}
			}
			#endregion
			#region Items
			else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
			{
				// Create a TreeNode given dropped item
				EItem tnSource = null;
				// A failed read is only reported, and tnSource stays null, so the null check below
				// keeps anything from being bridged.
				try
				{
					tnSource = (EItem)e.Data.GetData(typeof(EItem));
				}
				catch (Exception ex)
				{
					CheckWindowsException(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
				}

				// Find out the target item
				var sourceresource = tnSource as EItem;
				var destresource = tvTreeList.SelectedNode.Tag as Resource;
				if ((sourceresource != null) && (destresource as EItem != null))
				{
					//item-to-item
					BridgeItems((EItem)sourceresource, (EItem)destresource, true);
				}
			}
			#endregion
			#region Multiple items
			else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
			{
				// Multiple items dropped
				List<EItem> items = null;
				try
				{
					// The list is read by its type-name key, the same key tested in the condition
					// above.
					items = (List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString());
				}
				catch (Exception ex)
				{
					CheckWindowsException(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
				}

				// Find out the target item
				var sourceresource = items[0];
				Resource rDestination = tvTreeList.SelectedNode.Tag as Resource;
				// Every dropped item goes to the archive path together, not just the first.
				if (rDestination as MqttServerSubscriber != null && items != null)
				{
					DrapDropToArchive(items, rDestination as EServer);
				}
				else if (sourceresource as EItem != null &&  rDestination as EComputer != null) // drop to a computer
				{
					// A marquee bar centred on the form is handed to PasteItems so it can report
					// progress. It is only shown, on its own thread, when the program isn't
					// running as a service. The copy runs on a background thread, so it ends when
					// the application exits.
					CustomProgressBar sourceProgressBar = new CustomProgressBar() ;
					sourceProgressBar.StopVisible(false);
					sourceProgressBar.CancelVisible(false);
					sourceProgressBar.SetLocation(this.Location.X + this.Width/2, this.Location.Y + this.Height/2);
					sourceProgressBar.Text = "Copying " + items.Count().ToString() + " items... ";	
					sourceProgressBar.StatusText = "Creating all saved connections...";
					sourceProgressBar.SetStyle(ProgressBarStyle.Marquee);
					if (RunningasService == false)
					{
						Thread SourceProgressThread = new Thread(() => {openThreadProgressBarShowDialog(sourceProgressBar);});
						SourceProgressThread.Start();
					}
					Thread sourceThread = new Thread(() => PasteItems(items, rDestination as EComputer, null, sourceProgressBar));
					sourceThread.IsBackground = true;
					sourceThread.Start();
				}
				else if (sourceresource as EItem != null &&  rDestination as EServer != null) // drop to a server
				{
					// Same flow as the computer drop, but the items are pasted into this server on
					// its computer.
					CustomProgressBar sourceProgressBar = new CustomProgressBar() ;
					sourceProgressBar.StopVisible(false);
					sourceProgressBar.CancelVisible(false);
					sourceProgressBar.SetLocation(this.Location.X + this.Width/2, this.Location.Y + this.Height/2);
					sourceProgressBar.Text = "Copying " + items.Count().ToString() + " items... ";	
					sourceProgressBar.StatusText = "Creating all saved connections...";
					sourceProgressBar.SetStyle(ProgressBarStyle.Marquee);
					if (RunningasService == false)
					{
						Thread SourceProgressThread = new Thread(() => {openThreadProgressBarShowDialog(sourceProgressBar);});
						SourceProgressThread.Start();
					}
					Thread sourceThread = new Thread(() => PasteItems(items, (rDestination as EServer).Computer, (rDestination as EServer), sourceProgressBar));
					sourceThread.IsBackground = true;
					sourceThread.Start();
				}
				else if (AllowModbusDragDrop(sourceresource, rDestination))
				{
					CreateModbusItemDialog(rDestination as UABranch, sourceresource as EItem);
				} 

				//item-to-item
				else if (sourceresource as EItem != null && rDestination as EItem != null)
				{
					// Only the first dropped item is bridged to the destination.
					BridgeItems((EItem)sourceresource, rDestination as EItem, true);
				}
			}
			#endregion
		}
		#endregion
		#region Archive
		/// <summary>
		/// Looks for an existing Archive-type UA service. If there is none and the target is an
		/// MQTT subscriber, the subscriber's settings form supplies the options for a new MQTT
		/// store-and-forward archive, with JsonDynamic switched to SparkplugB. Otherwise each
		/// dragged item becomes a new CSV, SQL or MQTT item for one archive target and is added to
		/// the archive service as a virtual item. The resulting service is started, and any
		/// exception is logged and written to the event log rather than thrown.
		/// </summary>
		private void DrapDropToArchive(List<EItem> items, EServer server)
		{
			var servertab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);
			try
			{
				// The subscriber path is taken only when no archive service exists yet.
				MqttServerSubscriber mqttservsub = servertab == null ? server as MqttServerSubscriber : null;
				if (mqttservsub != null)
				{
					using (AddMqttServer settingsform = new AddMqttServer(mqttservsub))
					{
						settingsform.Initialize();
						ServerInfo serverinfo = settingsform.GetServerOptions();
						if (mqttservsub.ServiceType == MQTT_Library.MQTT.ServiceType.JsonDynamic)
						{
							serverinfo.NewOptions["ServiceType"] = MQTT_Library.MQTT.ServiceType.SparkplugB.ToString();
						}
						servertab = SetupMqttArchiveStoreAndForward(serverinfo,items, null, null);
					}
				}
				else
				{
					// Archive targets are the servers of the archive service's CSV, SQL and MQTT
					// items. They are keyed by friendly name, so many items on one server count
					// once.
					Dictionary<string, EServer> archivetrigs = new Dictionary<string, EServer>();
					foreach (EItem item in servertab.ServerCreator.GetOriginalItems())
					{
						if ((item as CSVItem != null) || (item as SQLItem != null) || (item as MqttItem != null))
						{
							if (!archivetrigs.ContainsKey(item.Server.UserFriendlyName))
								archivetrigs.Add(item.Server.UserFriendlyName, item.Server);

						}
					}

					// With one target it is used directly; with several the user picks one, and
					// cancelling leaves everything unchanged.
					EServer server1 = archivetrigs.Values.FirstOrDefault();


					if (archivetrigs.Count > 1)
					{
						List<Resource> archserves = archivetrigs.Values.ToList().Cast<Resource>().ToList();
						using (GenericItemSelector selector = new GenericItemSelector(archserves))
						{
							if (selector.ShowDialog() != DialogResult.OK)
								return;
							server1 = selector.Selection as EServer;
						}
					}

					List<EVirtualItem> itemsverts = new List<EVirtualItem>();

					foreach (EItem drageditem in items)
					{

						//ok need to create a item of the correct type
						EItem newitem = null;

						// The new item ID joins the source computer's browse path, the server's
						// ProgID and the item identifier with dots, so PC1, Srv.1 and Tag1 give
						// "PC1.Srv.1.Tag1".
						string prodID = drageditem.Server.Computer.BrowsePath + "." + drageditem.Server.ProgID + "." + drageditem.GetItemIdentifier();
						if (server1 as CSVSArchiveServer != null)
						{
							// CSV items get the placeholder alias "temporaryalias". SQL items
							// reuse the target's table name and the dragged item's properties.
							newitem = new CSVItem(server1, drageditem.UserFriendlyName, prodID, new ItemProperties()){Alias = "temporaryalias"};
						}
						else if (server1 as SQLArchiveServer != null)
						{
							newitem = new SQLItem(server1, drageditem.UserFriendlyName, prodID, (server1 as SQLArchiveServer).TableName, drageditem.Properties);
						}
						else if (server1 as MqttServerPublisher != null)
						{
							// MQTT items copy only the data type, and take the alias from the
							// dragged item or, failing that, its friendly name.
							var mqttitem = new MqttItem(server1, prodID,
								new ItemProperties() {DataType= drageditem.Properties.DataType});
							mqttitem.Alias = drageditem.Alias == null ? drageditem.UserFriendlyName : drageditem.Alias;
							newitem = mqttitem;
						}

						EVirtualItem architem = CreateVirtualItem(drageditem, newitem);
						itemsverts.Add((EVirtualItem)architem);
					}

					servertab = AddItemsToServerTab(UAServerCreator.ServerType.Archive, itemsverts);
				}

				if (servertab != null)
					servertab.Start();
				return;
			}
			catch (Exception ex)
			{
				LogTrace.WriteError(ex);
				WriteEventError("OPC Expert", "An error occurred when creating/adding items to the archive server. Error: " + ex,
					Array.Empty<object>());
			}
		}

		#endregion
		private void InstallMimicServer(String host, ServerInfo serverinstallinfo, ServerConnectionType installtype, String datasource, String itempreid, String uaserverurl)
		{
			// The data server executable is unpacked from the program's resources into the
			// resource folder only when it isn't there already.
			if (!File.Exists(Program.ResourceFolder + "/OPC Expert Data Server.exe"))
			{
				Program.ExtractResource("OPC_Expert_Data_Server", Program.ResourceFolder + "/OPC Expert Data Server.exe");
			}


			EComputer.InstallMimicServer(true, serverinstallinfo, installtype, datasource, itempreid, uaserverurl);
		}

		private void AddMimicDataSourceToCache(String host, ServerInfo serverinfo, StartupParams installtype)
		{
			// Skips servers with no ProgID and servers whose UA URL is local. Any other server is
			// added to the cache as a manually added server on the named host.
			if (String.IsNullOrEmpty(serverinfo.ProgID))
				return;

			if (CommonInterfaces.Utilities.IsLocalUrl(installtype.UAServerUrl))
				return;

			EServer server = CreateServerFromServerInfo(new EComputer (null, host), serverinfo);
			server.DiscoverySource = EServer.ServerDiscoveryType.ManualAdd;
			AddServerToXMLCache(server);
		}

		#region XML Cache
		private void ModifyServerInCache(Resources.RedundantServer server)
		{
			// Removes the data-pool entry matching a redundant server with the same members on the
			// local computer, then saves the given server to the data-pool cache file.
			var newresserver = new RedundantServer(m_localcomputer,server.Servers);
			List<Resource> ressy = new List<Resource>(){newresserver};
			Resources.InterProcess.DataPool.DeleteCacheItems(ressy);
			Cache.CacheFileManager.SaveCacheItems(ExpertConfiguration.ServerOptions.DataPoolCacheFileName, server);
		}

		private void RemoveServerFromXiCache(EServer server)
		{
			{
				List<Resource> ressy = new List<Resource>();
				ressy.Add(server);
				DataPool.DeleteCacheItems(ressy);
			}
		}
		/// <summary>
		/// Returns early for servers that must stay out of the cache: the Expert classic server,
		/// OPC servers with a non-zero install type, virtual servers, and the Expert Xi and
		/// /opcexpert UA endpoints (matched without regard to case). AE, Excel and SQL archive
		/// servers are also skipped. Any other server is written to the auto-browse file, but only
		/// when the static cache is off.
		/// </summary>
		private void AddServerToXMLCache(EServer server)
		{
			List<Resource> ressy = new List<Resource>();
			if (server == null)
				return;

			//not save DA or UA Expert Server to cache
			if (server.ProgID == "OPC.Expert.Classic.Server")
				return;

			if ((server as OPCServer) != null && (int)server.InstallType != 0)
				return;

			//no virtual servers in cache
			if ((server as EVirtualServer) != null)
				return;

			if ((server as XiServer) != null && server.Url.EndsWith(XiServer.ExpertXiDiscoveryURL))
				return;

			if ((server as UAServer) != null && server.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
				return;
			//no client server or Excel server in cache
			if ((server as AEServer != null) || (server as ExcelServer != null) ||
			    (server as SQLArchiveServer != null))
			{
				return;
			}

			ressy.Add(server);
			if (!ExpertConfiguration.ServerOptions.UseStaticCache)
			{
				AddServerToAutoBrowseFile(server);
			}
		}

		private void AddServerToAutoBrowseFile(EServer server)
		{
			Cache.CacheFileManager.SaveCacheItems(EComputer.CacheFileName,server);
		}

		private void RemoveServerFromAutoBrowseFile(EServer server)
		{
			Cache.CacheFileManager.DeleteCacheItems(EComputer.CacheFileName, new List<Resource>(){server});
		}


		/// <summary>
		/// Returns whatever DataPool reports for deleting this one server.
		/// </summary>
		private bool DeleteServerFromCache(Resources.EServer server)
		{
			List<Resource> deleteres = new List<Resource>() { server};
			return DataPool.DeleteCacheItems(deleteres);
		}
		private void CleanCache(bool deleteremotecomputers)
		{
			// Removes every cached server. Remote computers are removed as well only when asked,
			// and the local computer is always kept.
			List<Resource> localres = DataPool.ProcessCacheItems(m_localcomputer, m_entirenetwork);
			List<Resource> Servers = localres.Where(r => r is EServer).ToList();
			DataPool.DeleteCacheItems(Servers);
			if (deleteremotecomputers)
			{
				List<Resource> Computers = localres.Where(r => r is EComputer && !((r as EComputer).IsLocal)).ToList();
				DataPool.DeleteCacheItems(Computers);
			}
		}

		private List<EServer> LoadServersFromXmlCache(bool bClearEntireNetwork)
		{
			var nodesToAdd = new List<EServer>();

			try
			{
				// Reinitializes the trigger of every cached item and returns only the cached
				// redundant servers. Clearing the network's computers is optional, and the local
				// computer is marked inactive when it has no servers.
				List<Resource> localres = DataPool.ProcessCacheItems(m_localcomputer, m_entirenetwork);

				foreach (Resource t in localres.Where(t => t is EItem))
					ReInitializeTrigger(t as EItem);
				nodesToAdd = localres.Where(i => i is RedundantServer).Cast<EServer>().ToList();

				if (bClearEntireNetwork)
				{
					m_entirenetwork.Computers.Clear();
				}
				if (m_localcomputer.Servers.Count == 0)
					m_localcomputer.State = EComputer.ComputerState.InActive;
			}
			catch (Exception e)
			{
				// Errors are logged, not thrown, so callers get whatever list was built before the
				// failure, which may be empty.
				LogTrace.WriteError("An error occurred loading servers from the cache file: " + e.ToString());
			}

			return nodesToAdd;
		}
		private void AddOrModifyItemToXMLCache(EItem item)
		{

			// Saves the item to the data-pool cache file, adding it or updating an existing entry.
			Cache.CacheFileManager.SaveCacheItems(ExpertConfiguration.ServerOptions.DataPoolCacheFileName, item);
		}
		#endregion
	}
}

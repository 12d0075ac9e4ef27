/*
 * Shows or hides server nodes in the two server trees according to a set of server-type flags, and
 * keeps the matching menu ticks in step. A server is hidden by detaching its left and right tree
 * nodes and shown again by re-adding them under its computer's nodes, so a detached node (TreeView
 * null) is the only record of the hidden state. Hiding a type is refused while any server of that
 * type is connected, which ends the method early with false. On success every computer's default
 * browse type and the saved options take the form's ServerView value.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using CommonInterfaces;
using CommonInterfaces.Modals;
using Resources;
using Resources.InterProcess;
using Debugging;


namespace OPCExpert
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Returns false only when a hide is refused because a server of that type is connected;
		/// the service shortcut, the cross-thread hand-off, a normal run and a run that throws all
		/// return true. Types are handled one after another in a fixed order (CSV, DA, HDA, AE, Xi,
		/// UA, UA methods, SQL, MQTT, REST), and a refusal leaves the types already processed
		/// changed and those after it untouched.
		/// </summary>
		private bool ShowServers(EComputer.BrowseType type)
		{
			bool bRetVal;
			try
			{
				// When running as a service nothing is changed and the call reports success.
				if (RunningasService)
				{
					bRetVal = true;
					return bRetVal;
				}

				// Tree nodes and menu items are only touched on the thread that owns the controls;
				// a call from another thread re-enters this method on that thread through Invoke,
				// which blocks until it finishes.
				if (lvRealTimeItems.InvokeRequired)
				{
					delboolBrowseType delC = new delboolBrowseType(ShowServers);
					// The inner call's result is discarded, so true is returned here even if the
					// inner call refused a hide.
					lvRealTimeItems.Invoke(delC, new object[] { type });
					bRetVal = true;
					return bRetVal;
				}

				// All is tested as a whole mask, so every bit of All must be set; a value carrying
				// only some of those bits goes to the per-type branch below.
				if ((type & EComputer.BrowseType.All) == EComputer.BrowseType.All)
				{
					foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
					{
						// Servers of every class are re-attached here; servers whose Tag is null
						// or whose left node is null have no tree nodes and are skipped.
						foreach (EServer s in c.Servers.Where(s => s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
						{
							// Only the left node's TreeView is tested, on the rule that left and
							// right nodes are attached and detached together; the right node is
							// added alongside without its own test. A node already in a tree is
							// not added again, so a second call with All adds nothing.
							if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
							{
								(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
								(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
							}
						}
					}
					// Separators and other non-menu entries in DropDownItems fail the type test
					// and are skipped, and the View All entry is left as it is.
					foreach (object o in TSMI_ServersToShow.DropDownItems)
						if (o is ToolStripMenuItem
							&& (o as ToolStripMenuItem).Name != TSMI_ViewAll.Name)
							(o as ToolStripMenuItem).Checked = true;
					// UA methods is not in the server drop-down loop above, so it is ticked
					// separately, as its own flag says (All does not hold it).
					TSMI_ShowUAMethods.Checked = (type & EComputer.BrowseType.UAMethods) == EComputer.BrowseType.UAMethods;
				}
				else
				{
					// Unlike the types that follow, hiding CSV servers does no connected-server
					// check, so it always proceeds.
					if ((type & EComputer.BrowseType.CSV) == EComputer.BrowseType.CSV)
					{
						// ToList takes a snapshot, so the loop walks a fixed copy rather than the
						// live collection.
						foreach (EComputer c in m_ResourceList.ToList().Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.ToList().Where(s => s is CSVBundleServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree != null
									&& (s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowCSVServers.Checked = true;
					}
					else
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.Where(s => s is CSVBundleServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								// TreeNode.Remove detaches the node from its parent and leaves
								// TreeView null, which is what the show branches test to decide
								// whether to re-add it.
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowCSVServers.Checked = false;
					}

					// Example: type = DA | UA while an HDA server is connected. CSV nodes are
					// removed (no check), DA nodes are shown, the HDA hide is refused with the
					// message and false is returned, so AE, Xi, UA, SQL, MQTT and REST keep their
					// previous state and UA stays hidden even though it was requested.
					if ((type & EComputer.BrowseType.DA) == EComputer.BrowseType.DA)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer).ToList())
						{
							foreach (EServer s in c.Servers.Where(s => s is OPCServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null).ToList())
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree != null
									&& (s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowDAServers.Checked = true;
					}
					else
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							// TrueForAll over an empty list is true, so a computer with no DA
							// servers passes. The check runs per computer before that computer's
							// nodes are removed, so with computers A then B where only B has a
							// connected DA server, A's DA nodes are already gone when the refusal
							// happens on B.
							if (!c.Servers.OfType<OPCServer>().ToList().TrueForAll(opc => !opc.Connected))
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								// The tick is put back on because the DA nodes of this computer
								// are still shown; returning here also skips the DefaultBrowseType
								// update and the saved ServerView at the end.
								TSMI_ShowDAServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is OPCServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowDAServers.Checked = false;
					}

					// Same show/hide pattern as DA, limited to HDA servers.
					if ((type & EComputer.BrowseType.HDA) == EComputer.BrowseType.HDA)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.Where(s => s is HDAServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree != null
									&& (s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowHDAServers.Checked = true;
					}
					else
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							// Only HDA servers are checked here; a connected server of another
							// type does not block this hide.
							if (!c.Servers.OfType<HDAServer>().ToList().TrueForAll(opc => !opc.Connected))
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowHDAServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is HDAServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowHDAServers.Checked = false;
					}

					// AE, Xi, UA, SQL, MQTT and REST below repeat the pattern: re-add detached
					// nodes when the flag is set, otherwise refuse if any server of that class is
					// connected, else detach the nodes.
					if ((type & EComputer.BrowseType.AE) == EComputer.BrowseType.AE)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.Where(s => s is AEServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowAandEServers.Checked = true;
					}
					else
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							if (!c.Servers.OfType<AEServer>().ToList().TrueForAll(opc => !opc.Connected))
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowAandEServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is AEServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowAandEServers.Checked = false;
					}

					if ((type & EComputer.BrowseType.Xi) == EComputer.BrowseType.Xi)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.Where(s => s is XiServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowXiServers.Checked = true;
					}
					else
					{
						//Xi server
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							// A refusal for Xi means CSV, DA, HDA and AE have already been applied
							// from this call while UA and the later types have not.
							if (!c.Servers.OfType<XiServer>().ToList().TrueForAll(opc => !opc.Connected))
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowXiServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is XiServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowXiServers.Checked = false;
					}

					if ((type & EComputer.BrowseType.UA) == EComputer.BrowseType.UA)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.Where(s => s is UAServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowUAServers.Checked = true;
					}
					else
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							if (!c.Servers.OfType<UAServer>().ToList().TrueForAll(opc => !opc.Connected)
								)
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowUAServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is UAServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowUAServers.Checked = false;
					}

					// UA methods has no tree nodes of its own here; only its menu tick follows the
					// flag.
					if ((type & EComputer.BrowseType.UAMethods) == EComputer.BrowseType.UAMethods)
					{
						TSMI_ShowUAMethods.Checked = true;
					}
					else
					{
						TSMI_ShowUAMethods.Checked = false;
					}

					if ((type & EComputer.BrowseType.SQL) == EComputer.BrowseType.SQL)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							foreach (EServer s in c.Servers.Where(s => s is SQLArchiveServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowSQLServers.Checked = true;
					}
					else
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							if (!c.Servers.OfType<SQLArchiveServer>().ToList().TrueForAll(opc => !opc.Connected)
								)
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowSQLServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is SQLArchiveServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowSQLServers.Checked = false;
					}



					//MQTT Servers
					if ((type & EComputer.BrowseType.MQTT) == EComputer.BrowseType.MQTT)
					{
						// Both the computer list and the filtered server list are snapshotted with
						// ToList before the loops run.
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer).ToList())
						{
							foreach (EServer s in c.Servers.Where(s => s is MqttServerSubscriber && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null).ToList())
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree != null
									&& (s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowMQTTServers.Checked = true;
					}
					else
					{
						// Checked against MqttServerSubscriber instances only.
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							if (!c.Servers.OfType<MqttServerSubscriber>().ToList().TrueForAll(opc => !opc.Connected)
								)
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowMQTTServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is MqttServerSubscriber && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowMQTTServers.Checked = false;
					}


					//Rest API Server
					if ((type & EComputer.BrowseType.REST) == EComputer.BrowseType.REST)
					{
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer).ToList())
						{
							foreach (EServer s in c.Servers.Where(s => s is RestApiServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null).ToList())
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree != null
									&& (s.Tag as Interfaces.Nodes).tnLeftTree.TreeView == null)
								{
									(c.Tag as Interfaces.Nodes).tnLeftTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnLeftTree);
									(c.Tag as Interfaces.Nodes).tnRightTree.Nodes.Add((s.Tag as Interfaces.Nodes).tnRightTree);
								}
							}
						}
						TSMI_ShowRESTServers.Checked = true;
					}
					else
					{
						// REST is the last type, so passing this check for every computer is the
						// last point at which a hide can still be refused.
						foreach (EComputer c in m_ResourceList.Where(c => c is EComputer))
						{
							if (!c.Servers.OfType<RestApiServer>().ToList().TrueForAll(opc => !opc.Connected)
								)
							{
								CustomMessageBox.CustomShowDialog("You are currently connected to a server of the type you are trying to hide." + Environment.NewLine + "Disconnect from all server types first.", "OPC Expert");
								TSMI_ShowRESTServers.Checked = true;
								return bRetVal = false;
							}

							foreach (EServer s in c.Servers.Where(s => s is RestApiServer && s.Tag != null && (s.Tag as Interfaces.Nodes).tnLeftTree != null))
							{
								if ((s.Tag as Interfaces.Nodes).tnLeftTree.TreeView != null)
								{
									(s.Tag as Interfaces.Nodes).tnLeftTree.Remove();
									(s.Tag as Interfaces.Nodes).tnRightTree.Remove();
								}
							}
						}
						TSMI_ShowRESTServers.Checked = false;
					}
				}

				// The values stored come from the form's ServerView, not from the type argument,
				// so whatever ServerView holds at this point is what every computer and the
				// options receive.
				foreach (EComputer c in m_ResourceList.Where(c => c is EComputer)) c.DefaultBrowseType = ServerView;

				// Stored as the enum's string form in the shared options object.
				ExpertConfiguration.Options.ServerView = ServerView.ToString();
			}
			catch (Exception ex)
			{
				// Any exception, including one thrown part-way through the per-type steps, is
				// logged with its message and not rethrown; trees and menu ticks stay as far as
				// the steps got, and the method falls through to return true.
				LogTrace.WriteImportantInfo("21100504 - Exception showing servers. Error: " + ex.Message);
			}

			// Reached after a normal run or a caught exception; only the refused-hide returns
			// inside the try give false.
			bRetVal = true;

			return bRetVal;
		}
	}
}

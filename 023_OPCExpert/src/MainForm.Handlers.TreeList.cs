/*
 * Drives the two tree views of computers, servers, branches and items: it greys or restores nodes
 * when a computer's state changes, loads children lazily on expand through background workers, and
 * decides drag-and-drop feedback. Each resource's Tag holds a Nodes object that links its node in
 * the left tree with its node in the right tree, so most changes are applied to both. A grey
 * ForeColor marks a disconnected resource, and expand and drag both check for it. DragOver only
 * evaluates a target on the second event over the same node, using lastDragDestination and
 * lastDragDestinationTime, and expands a hovered node after one second.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OPCExpert
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region Private Data
		/// <summary>
		/// Form cursor that DragOver sets when it accepts a copy; refused targets get Cursors.No
		/// instead, and QueryContinueDrag restores the default cursor.
		/// </summary>
		private System.Windows.Forms.Cursor _DropCursor;
		/// <summary>
		/// Set in BeforeExpand to whichever tree had focus when a node was expanded; it is not
		/// updated while bLoadingFromFile is set.
		/// </summary>
		public eFocused LastFocused;
		/// <summary>
		/// Time the pointer first entered lastDragDestination; DragOver uses its age to auto-expand
		/// a hovered node after more than 1000 ms.
		/// </summary>
		private DateTime lastDragDestinationTime;
		/// <summary>
		/// The right-hand tree; every resource node has a twin here, reached through
		/// Nodes.tnRightTree.
		/// </summary>
		private BufferedTreeView tvRightTree;
		/// <summary>
		/// The left-hand tree; its node colour (Nodes.tnLeftTree) is the one ItemDrag checks to
		/// detect a disconnected resource.
		/// </summary>
		private BufferedTreeView tvLeftTree;
		#endregion Private Data

		#region ChangeComputerState
		/// <summary>
		/// Handles only three states: Disconnected greys the computer's servers and drops
		/// selections under it, Fail changes nothing, and ServerArePresent turns server nodes black
		/// and refreshes the toolbar; any other state falls through the switch untouched.
		/// </summary>
		private void ChangeComputerState( Resources.EComputer Computer )
		{
			switch( Computer.State )
			{
				case Resources.EComputer.ComputerState.Disconnected:
					{
						Debugging.LogTrace.WriteInfo( "Computer new state is disconnected" );
						// Servers already marked disconnected get their item state refreshed
						// first, then every server with a Tag has both its tree nodes greyed,
						// whatever its own state.
						foreach( Resources.EServer Server in Computer.Servers )
						{
							if( Server.State == Resources.EServer.ServerState.Disconnected )
								ChangeServerTreeNodeItemState( Server );

							if( Server.Tag != null )
							{
								( Server.Tag as CommonInterfaces.Interfaces.Nodes ).tnLeftTree.ForeColor = SystemColors.GrayText;
								( Server.Tag as CommonInterfaces.Interfaces.Nodes ).tnRightTree.ForeColor = SystemColors.GrayText;
							}
						}

						LookingForNetwork( Computer );

						// remove selection of items belonging to a server under a disconnected computer (preventing the context menu from opening)
						if( tvLeftTree.SelectedNode != null )
						{
							// A selected item or branch is matched through its Server.Computer and
							// a selected server directly; the selection is cleared only on a
							// match, so nodes under other computers and computer nodes themselves
							// stay selected.
							Resources.Resource resource = tvLeftTree.SelectedNode.Tag as Resources.Resource;

							if( resource is Resources.EItem )
							{
								if( ( resource as Resources.EItem ).Server.Computer == Computer )
								{
									tvLeftTree.SelectedNode = null;
								}
							}
							else if( resource is Resources.EBranch )
							{
								if( ( resource as Resources.EBranch ).Server.Computer == Computer )
								{
									tvLeftTree.SelectedNode = null;
								}
							}
							else if( resource is Resources.EServer )
							{
								if( ( resource as Resources.EServer ).Computer == Computer )
								{
									tvLeftTree.SelectedNode = null;
								}
							}
						}

						// Same check as for the left tree; each tree keeps its own selection, so
						// both must be cleared separately.
						if( tvRightTree.SelectedNode != null )
						{
							Resources.Resource resource = tvRightTree.SelectedNode.Tag as Resources.Resource;

							if( resource is Resources.EItem )
							{
								if( ( resource as Resources.EItem ).Server.Computer == Computer )
								{
									tvRightTree.SelectedNode = null;
								}
							}
							else if( resource is Resources.EBranch )
							{
								if( ( resource as Resources.EBranch ).Server.Computer == Computer )
								{
									tvRightTree.SelectedNode = null;
								}
							}
							else if( resource is Resources.EServer )
							{
								if( ( resource as Resources.EServer ).Computer == Computer )
								{
									tvRightTree.SelectedNode = null;
								}
							}
						}

						break;
					}

				// A failed computer leaves colours and selections as they were.
				case Resources.EComputer.ComputerState.Fail:
					{
						break;
					}

				case Resources.EComputer.ComputerState.ServerArePresent:
					{
						Debugging.LogTrace.WriteInfo( "Computer \"" + Computer.UserFriendlyName + "\" is connected." );

						// Only the server nodes turn black here; their descendants keep their
						// colour unless ChangeChildNodeStates is called for them.
						foreach( Resources.EServer Server in Computer.Servers )
						{
							Debugging.LogTrace.WriteInfo( "Server State : " + Server.State.ToString() );

							if( Server.Tag != null )
							{
								( Server.Tag as CommonInterfaces.Interfaces.Nodes ).tnLeftTree.ForeColor = Color.Black;
								( Server.Tag as CommonInterfaces.Interfaces.Nodes ).tnRightTree.ForeColor = Color.Black;
							}
						}

						// A one-element list holding the computer refreshes the toolbar and
						// context menu for it.
						UpdateToolStripAndRightClick( new System.Collections.Generic.List<Resources.Resource> { Computer } );
						break;
					}
			}
		}
		#endregion

		#region State Changes
		/// <summary>
		/// If a Item, Server, Computer becomes disconnect the TreeNode must be
		/// changed to Grey and all of it's children must be grey. 
		/// </summary>
		private void ChangeChildNodeStates( Resources.Resource resource , bool bGrayed )
		{
			// Returns without change when Tag is null or not a Nodes object; the resource's own
			// nodes keep their colour and only their descendants are recoloured.
			if( resource.Tag != null )
			{
				CommonInterfaces.Interfaces.Nodes nodes = resource.Tag as CommonInterfaces.Interfaces.Nodes;

				if( nodes != null )
				{
					if( nodes.tnLeftTree == null ) return;
					RecurseNodes( nodes.tnLeftTree , bGrayed );

					// The right tree is reached only when the left node exists, because a missing
					// left node returns before this point.
					if( nodes.tnRightTree == null ) return;
					RecurseNodes( nodes.tnRightTree , bGrayed );
				}
			}
		}

		/// <summary>
		/// Recursive method to go through the TreeViews and set correct color on all the sub items 
		/// </summary>
		/// <param name="rnode"></param>
		/// <param name="bGrayed"></param>
		private void RecurseNodes( TreeNode rnode , bool bGrayed )
		{
			// Walks all descendants depth first, but not rnode itself; e.g. a server node with
			// branch B holding items I1 and I2 gets B, I1 and I2 set to the same colour.
			foreach( TreeNode tn in rnode.Nodes )
			{
				tn.ForeColor = bGrayed ? SystemColors.GrayText : Color.Black;

				// Leaf nodes need no recursion; the child count only avoids a call with an empty
				// loop.
				if( tn.Nodes.Count > 0 ) // is a Branch
				{
					RecurseNodes( tn , bGrayed );
				}
			}
		}
		#endregion State Changes

		#region TreeList Events
		private void tvTreeList_AfterExpand( object sender , System.Windows.Forms.TreeViewEventArgs e )
		{
			// Clears the flag BeforeExpand sets when it handles a placeholder child, so it spans
			// exactly one expand.
			bExpanding = false;
		}

		/// <summary>
		/// The nodes will then dynamically load branches and items 
		/// when expanded.
		/// </summary>
		private void tvTreeList_BeforeExpand( object sender , System.Windows.Forms.TreeViewCancelEventArgs e )
		{
			TreeView tView = sender as TreeView;
			Resources.Resource resource = e.Node.Tag as Resources.Resource;

			// Grey means disconnected, so the expand is cancelled before any placeholder is
			// touched or any browse or connect starts.
			if( e.Node.ForeColor == SystemColors.GrayText )
			{
				e.Cancel = true;
				return;
			}

			#region Set up the MouseRightClick placeholder node
			// A first child tagged RightClickTreeNode marks a node whose children have not been
			// handled yet.
			if( e.Node.FirstNode.Tag is RightClickTreeNode )
			{
				bExpanding = true;

				// For a placeholder with an empty Name, the first child is removed from the
				// resource's node in both trees together, so left and right stay in step.
				if( ( e.Node.FirstNode.Tag as RightClickTreeNode ).Name == "" ) // for a none root node remove the P.O.S. from below
				{
					( resource.Tag as CommonInterfaces.Interfaces.Nodes ).tnLeftTree.FirstNode.Remove();
					( resource.Tag as CommonInterfaces.Interfaces.Nodes ).tnRightTree.FirstNode.Remove();
					// The right node still having a child after the removal means real content
					// already exists; the Tag is tested again because the first child changed and
					// RightClickNodeCheck may raise tree events.
					if( ( resource.Tag as CommonInterfaces.Interfaces.Nodes ).tnRightTree.FirstNode != null )
					{
						if( RightClickNodeCheck( resource ) )
							if( e.Node.FirstNode.Tag is RightClickTreeNode ) // it's needed because the line above calls tv.Enter_Event
								( e.Node.FirstNode.Tag as RightClickTreeNode ).Browsed = true;
					}
				}

				//when the first node is placed is it's a new node
				if( ( resource.Tag as CommonInterfaces.Interfaces.Nodes ).tnLeftTree.FirstNode == null )
				{
					// An empty left node means nothing has been loaded, so the busy cursor is
					// shown while a worker connects or browses.
					tView.Cursor = Cursors.AppStarting;

					// The worker runs BackgroundThread_Work off the UI thread; the completed
					// handler runs on the UI thread because the worker is started from it.
					BackgroundWorker bw = new BackgroundWorker();
					bw.DoWork += new DoWorkEventHandler( BackgroundThread_Work );
					bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler( BackgroundThread_RunWorkerCompleted );

					// The worker reads a two-element list: the MethodToPerform first, then its
					// target, which is the resource for ConnectToServer and the expanding TreeNode
					// for Browse.
					System.Collections.Generic.List<object> parameters = new System.Collections.Generic.List<object>();

					//First connect if a server
					if( resource is Resources.EServer && !( resource as Resources.EServer ).Connected )
					{
						// An unconnected server is connected first rather than browsed, since it
						// has nothing to browse yet.
						parameters.Add( new MethodToPerform( Method.ConnectToServer ) );
						parameters.Add( resource );

					}
					else
					{
						parameters.Add( new MethodToPerform( Method.Browse ) );
						parameters.Add( e.Node );
					}

					// For an unknown node call browse to try and populate (or remove the plus)
					bw.RunWorkerAsync( parameters );
				}
				else
				{
					// Children already exist here, so only a first-time browse or a reconnect is
					// started.
					RightClickTreeNode fnode = e.Node.FirstNode.Tag as RightClickTreeNode;

					if( ( fnode != null ) && !fnode.Browsed ) // browse can be called independently of left or right tree, but you have to never re-browse - this is the first time condition.
					{
						// The flag is set before the worker starts, so a second expand of the same
						// node cannot start a second browse.
						fnode.Browsed = true;

						BackgroundWorker bw = new BackgroundWorker();
						bw.DoWork += new DoWorkEventHandler( BackgroundThread_Work );
						bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler( BackgroundThread_RunWorkerCompleted );

						System.Collections.Generic.List<object> parameters = new System.Collections.Generic.List<object>();

						parameters.Add( new MethodToPerform( Method.Browse ) );
						parameters.Add( e.Node );

						bw.RunWorkerAsync( parameters );
					}
					else if( resource is Resources.EServer && !( resource as Resources.EServer ).Connected ) // Then  connect
					{
						// A server that was browsed before but is now disconnected is reconnected
						// without browsing again.
						BackgroundWorker bw = new BackgroundWorker();
						bw.DoWork += new DoWorkEventHandler( BackgroundThread_Work );
						bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler( BackgroundThread_RunWorkerCompleted );

						System.Collections.Generic.List<object> parameters = new System.Collections.Generic.List<object>();

						parameters.Add( new MethodToPerform( Method.ConnectToServer ) );
						parameters.Add( resource );

						bw.RunWorkerAsync( parameters );
					}
				}
			}
			#endregion

			// This allows the loading to know which tree to look at when expanding
			if( !bLoadingFromFile )
			{
				if( tvLeftTree.Focused )
				{
					// The bLeftOpen and bRightOpen flags on Nodes record per tree which nodes the
					// user opened.
					LastFocused = eFocused.LeftTree;
					if( e.Node.Tag is Resources.Resource ) ( ( e.Node.Tag as Resources.Resource ).Tag as CommonInterfaces.Interfaces.Nodes ).bLeftOpen = true;
				}
				else if( tvRightTree.Focused )
				{
					LastFocused = eFocused.RightTree;
					if( e.Node.Tag is Resources.Resource ) ( ( e.Node.Tag as Resources.Resource ).Tag as CommonInterfaces.Interfaces.Nodes ).bRightOpen = true;
				}
			}

			// Expanding a branch also updates the GUI for that branch.
			if( e.Node.Tag is Resources.EBranch )
				SetGUI( e.Node.Tag as Resources.Resource );

			// Every path except the cancelled grey node ends here and resets the tree's cursor.
			tView.Cursor = DefaultCursor;
		}
		#endregion TreeList Events

		#region Drag Drop
		private void tvTreeList_QueryContinueDrag( object sender , System.Windows.Forms.QueryContinueDragEventArgs e )
		{
			// Escape and Drop both end the drag, so the form cursor set in DragOver goes back to
			// the default; an ongoing drag keeps it.
			if( e.EscapePressed )
			{
				this.Cursor = DefaultCursor;
			}
			else if( e.Action == System.Windows.Forms.DragAction.Drop )
			{
				this.Cursor = DefaultCursor;
			}
		}

		/// <summary>
		/// Stops the cursor displaying when dragging outside
		/// the mainform rectangle
		/// </summary>
		private void tvTreeList_GiveFeedback( object sender , System.Windows.Forms.GiveFeedbackEventArgs e )
		{
			// Inside the form's client area the system drag cursors are suppressed, so the form
			// cursor chosen in DragOver shows; outside it the system cursors return.
			if( this.ClientRectangle.Contains( this.PointToClient( Control.MousePosition ) ) )
				e.UseDefaultCursors = false;
			else
				e.UseDefaultCursors = true;
		}

		private void tvTreeList_ItemDrag( object sender , System.Windows.Forms.ItemDragEventArgs e )
		{
			// Selects the dragged node and stores it in SelectedDragNode, so DragLeave can restore
			// that selection after DragOver moves it to targets.
			TreeView tView = sender as TreeView;
			TreeNode itemNode = e.Item as TreeNode;

			if( tView != null && itemNode != null && itemNode != null )
			{
				Resources.Resource resource = itemNode.Tag as Resources.Resource;

				if( resource != null && resource != null )
				{
					tView.SelectedNode = itemNode;
					SelectedDragNode = tView.SelectedNode;

					// The left node's colour is checked for either tree; a greyed, disconnected
					// resource is not dragged, though it stays selected.
					if( ( resource.Tag as CommonInterfaces.Interfaces.Nodes ).tnLeftTree.ForeColor == System.Drawing.SystemColors.GrayText )
					{
						return;
					}

					if( IsResourceDraggable( resource ) )
					{
						// Copy is the only effect offered, matching the Copy effects DragOver sets
						// on accepted targets.
						System.Windows.Forms.DataObject dataObj = CreateDataTransferObject( sender , false );
						tView.DoDragDrop( dataObj , System.Windows.Forms.DragDropEffects.Copy );
					}
				}
			}
		}

		/// <summary>
		/// Checks the Items and CSV methods are ready to be dragged
		/// </summary>
		private bool IsResourceDraggable( Resources.Resource resource )
		{
			// Items are draggable unless they are UA method nodes, which pass only when their
			// identifier contains the CSV setup method name; items that are not UAItems are always
			// draggable.
			if( resource is Resources.EItem ) // item
			{
				Resources.UAItem item = resource as Resources.UAItem;
				if( item != null )
				{
					if( item.Item.NodeClass == Opc.Ua.NodeClass.Method ) // method
					{
						return Resources.Extensions.Extensions.GetItemIdentifier( (Resources.EItem)item ).Contains( "Setup Information.GetCSVData" );
					}
				}

				return true;
			}

			// Branches need items under them; servers and computers are always draggable, and any
			// other resource type is refused.
			if( resource is Resources.EBranch && resource.HasItems ) return true;

			if( resource is Resources.EServer ) return true;

			if( resource is Resources.EComputer ) return true;

			return false;
		}

		private void tvTreeList_DragLeave( object sender , EventArgs e )
		{
			// DragOver selects each hovered target, so leaving the tree puts back the node that
			// was being dragged.
			TreeView tView = sender as TreeView;

			//Restore selected node during drag
			if( SelectedDragNode != null )
				tView.SelectedNode = SelectedDragNode;
		}

		private void tvTreeList_DragOver( object sender , DragEventArgs e )
		{
			TreeView tView = sender as TreeView;
			NativeMethods.Scroll( tView );

			// Drag coordinates are in screen space and must be converted to client space before
			// the hit test.
			TreeNode destinationNode = tView.GetNodeAt( tView.PointToClient( new Point( e.X , e.Y ) ) );

			// Only these four data formats are handled; other dragged data leaves the effect and
			// cursor untouched.
			if(
				e.Data.GetDataPresent( typeof( System.Windows.Forms.TreeNode ).ToString() , false ) ||
				e.Data.GetDataPresent( typeof( Resources.EItem ).ToString() , false ) ||
				e.Data.GetDataPresent( typeof( Resources.EServer ).ToString() , false ) ||
				e.Data.GetDataPresent( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() , false ) ) // TreeNodes/EItems being dragged
			{
				if( destinationNode != null )
				{
					// The first event over a new node only records it and the time; the target is
					// judged on a later event over the same node.
					if( destinationNode != lastDragDestination )
					{
						lastDragDestination = destinationNode;
						lastDragDestinationTime = DateTime.Now;
					}
					else
					{
						Resources.Resource Destination = destinationNode.Tag as Resources.Resource;

						#region Item
						// The dragged resource is taken from the first format present, in the
						// order TreeNode, EItem, item list; a list counts only when it holds
						// exactly one item.
						if( Destination is Resources.EItem )
						{
							Resources.Resource resource = null;

							if( e.Data.GetDataPresent( typeof( System.Windows.Forms.TreeNode ).ToString() , false ) )
							{
								System.Windows.Forms.TreeNode tempNode = new TreeNode();

								try
								{
									tempNode = (System.Windows.Forms.TreeNode)e.Data.GetData( typeof( System.Windows.Forms.TreeNode ) );
									if( tempNode == null )
									{
										CheckWindowsException( null , "Internal error 12100501 - OPC Expert received a drag drop event and failed." , false );
									}
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "Internal error 12100501 - OPC Expert received a drag drop event and failed." , false );
								}
								resource = (Resources.Resource)tempNode.Tag;
							}
							else if( e.Data.GetDataPresent( typeof( Resources.EItem ).ToString() , false ) )
							{
								Resources.EItem EI = null;
								try
								{
									EI = (Resources.EItem)e.Data.GetData( typeof( Resources.EItem ) );
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function" , false );
								}
								resource = EI;
							}
							else if( e.Data.GetDataPresent( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() , false ) )
							{
								System.Collections.Generic.List<Resources.EItem> ItemList = new System.Collections.Generic.List<Resources.EItem>();
								try
								{
									ItemList = (System.Collections.Generic.List<Resources.EItem>)e.Data.GetData( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() );
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "OPC Expert error 12100599 - OPC Expert failed to perform drag drop function" , false );
								}
								if( ItemList.Count() == 1 )
									resource = ItemList[0];
							}

							// Virtual items cannot be dropped onto an item.
							if( resource is Resources.EVirtualItem )
							{
								this.Cursor = System.Windows.Forms.Cursors.No;
								e.Effect = System.Windows.Forms.DragDropEffects.None;
								return;
							}

							// A copy is allowed only onto a different, writeable item; dropping
							// onto itself or a read-only item is refused, and a non-item source
							// leaves the effect unset.
							if( resource is Resources.EItem )
							{
								if( resource as Resources.EItem != Destination as Resources.EItem )
								{
									if( ( Destination as Resources.EItem ).Properties.Writeable )
									{ // items are drag copied (to replace contents) - methods are usually read only(may change in R2)
										this.Cursor = _DropCursor;
										e.Effect = System.Windows.Forms.DragDropEffects.Copy;
										tView.SelectedNode = destinationNode;
									}
									else
									{
										this.Cursor = System.Windows.Forms.Cursors.No;
										e.Effect = System.Windows.Forms.DragDropEffects.None;
									}
								}
								else
								{
									this.Cursor = System.Windows.Forms.Cursors.No;
									e.Effect = System.Windows.Forms.DragDropEffects.None;
								}
							}
							return;
						}
						#endregion

						#region Computer
						// Computer targets accept servers, non-virtual items and item lists, but
						// only when they come from a different computer.
						if( Destination is Resources.EComputer )
						{
							Resources.Resource resource = null;

							if( e.Data.GetDataPresent( typeof( System.Windows.Forms.TreeNode ).ToString() , false ) )
							{
								System.Windows.Forms.TreeNode tempnode = new TreeNode();

								try
								{
									tempnode = (System.Windows.Forms.TreeNode)e.Data.GetData( typeof( System.Windows.Forms.TreeNode ) );
									if( tempnode == null )
									{
										CheckWindowsException( null , "Internal error 12100501 - OPC Expert received a drag drop event and failed." , false );
									}
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "Internal error 12100501 - OPC Expert received a drag drop event and failed." , false );
								}
								resource = (Resources.Resource)tempnode.Tag;
							}
							else if( e.Data.GetDataPresent( typeof( Resources.EItem ).ToString() , false ) )
							{
								Resources.EItem EI = null;

								try
								{
									EI = (Resources.EItem)e.Data.GetData( typeof( Resources.EItem ) );
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function" , false );
								}
								resource = EI;
							}
							else if( e.Data.GetDataPresent( typeof( Resources.EServer ).ToString() , false ) )
							{
								Resources.EServer ES = null;
								try
								{
									ES = (Resources.EServer)e.Data.GetData( typeof( Resources.EServer ) );
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function" , false );
								}
								resource = ES;
							}
							else if( e.Data.GetDataPresent( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() , false ) )
							{
								System.Collections.Generic.List<Resources.EItem> ItemList = null;

								try
								{
									ItemList = (System.Collections.Generic.List<Resources.EItem>)e.Data.GetData( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() );
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "OPC Expert error 12100599 - OPC Expert failed to perform drag drop function" , false );
									return;
								}
								// A list is accepted when any item belongs to another computer;
								// e.g. three items with two from the target computer and one from
								// elsewhere give a Copy.
								if( ItemList.FindAll( i => i.Server.Computer != Destination as Resources.EComputer ).Count() > 0 )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}
								return;
							}

							if( resource is Resources.EServer )
							{
								if( ( resource as Resources.EServer ).Computer != Destination as Resources.EComputer )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}
							}
							//Items can only be dragged onto a computer other than their own.
							else if( ( resource is Resources.EItem ) && !( resource is Resources.EVirtualItem ) )
							{
								if( ( resource as Resources.EItem ).Server.Computer != Destination as Resources.EComputer )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}
							}
							return;
						}
						#endregion

						#region Server
						// Server targets treat an item list separately from single TreeNode, EItem
						// or EServer data.
						if( Destination is Resources.EServer ) // and I drag a Item onto it	// and I drag a tree node onto it
						{
							if( e.Data.GetDataPresent( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() , false ) )
							{
								// An MQTT subscriber accepts a list outright; the other-computer
								// check below can also accept it.
								if( Destination is Resources.MqttServerSubscriber )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}

								System.Collections.Generic.List<Resources.EItem> ItemList = null;
								try
								{
									ItemList = (System.Collections.Generic.List<Resources.EItem>)e.Data.GetData( typeof( System.Collections.Generic.List<Resources.EItem> ).ToString() );
								}
								catch( Exception exception )
								{
									CheckWindowsException( exception , "OPC Expert error 12100599 - OPC Expert failed to perform drag drop function" , false );
									return;
								}
								// For other servers, a list is accepted when any item comes from a
								// computer other than the target server's.
								if( ItemList.FindAll( i => i.Server.Computer != ( Destination as Resources.EServer ).Computer ).Count() > 0 )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}
							}
							else
							{
								System.Windows.Forms.TreeNode tempNode = (System.Windows.Forms.TreeNode)e.Data.GetData( typeof( System.Windows.Forms.TreeNode ) );
								// The single resource comes from the node's Tag, or else from the
								// EItem data, or else from the EServer data.
								Resources.Resource resource = tempNode != null ? (Resources.Resource)tempNode.Tag : ( e.Data.GetData( typeof( Resources.EItem ) ) ?? e.Data.GetData( typeof( Resources.EServer ) ) ) as Resources.Resource;

								// A server dropped onto another server is accepted; a single item
								// is accepted only by an MQTT subscriber; everything else is
								// refused.
								if( resource is Resources.EServer && resource != Destination )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}
								else if(
									( resource is Resources.EItem ) &&
									( Destination is Resources.MqttServerSubscriber ) )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
								}
								else
								{
									this.Cursor = System.Windows.Forms.Cursors.No;
									e.Effect = System.Windows.Forms.DragDropEffects.None;
								}

							}
						}
						#endregion

						#region Branch
						else
						{
							// Every other target, branches included, ends here; only a UABranch
							// can accept a drop, decided by AllowModbusDragDrop.
							Resources.UABranch branch = Destination as Resources.UABranch;

							if( branch != null )
							{
								// Or I drag a server onto a modbus branch for values.
								Resources.Resource resource = GetResourceFromClipBoard( e );
								if( AllowModbusDragDrop( resource , Destination ) )
								{
									this.Cursor = _DropCursor;
									e.Effect = System.Windows.Forms.DragDropEffects.Copy;
									tView.SelectedNode = destinationNode;
									return;
								}
							}

							// Hovering over the same refusing node for more than a second expands
							// it so deeper nodes can be reached; e.g. entering at 0 ms and an
							// event at 1200 ms expands it.
							TimeSpan ts = DateTime.Now.Subtract( lastDragDestinationTime );

							if( ts.TotalMilliseconds > 1000 )
							{
								destinationNode.Expand();
							}

							// A refusing node always gets the No cursor, expanded or not.
							this.Cursor = System.Windows.Forms.Cursors.No;
							e.Effect = System.Windows.Forms.DragDropEffects.None;
						}
						#endregion
					}
				}
				else
				{
					// The pointer is over empty tree space, so the drop is refused.
					this.Cursor = System.Windows.Forms.Cursors.No;
					e.Effect = System.Windows.Forms.DragDropEffects.None;
				}
			}
		}
		#endregion
	}
}

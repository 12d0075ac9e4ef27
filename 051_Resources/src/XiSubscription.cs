/*
 * Manages a group of items on an Xi server through one data list. AddItems registers data objects
 * and commits them to the server list. ReadItems and WriteItems attach the list to a read or write
 * endpoint before calling it. EnableItems and Enable switch updating for single elements or for
 * the whole list, and OnDataChange turns server notifications back into items and raises
 * DataChanged. The list's Tag points back to this subscription, and each data object's Tag points
 * to its XiItem, which is how notifications are mapped to items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Resources;
using Resources.InterProcess;
using Opc.Ua;
using Opc.Da;
using Opc;
using Xi.Common.Support;
using Xi.Client.Base.API;
using Debugging;
using System.Runtime.Serialization;
using Xi.Client.Base;
using static CommonInterfaces.Interfaces;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;

namespace Resources
{
	[Serializable]
	public class XiSubscription:ISubscription
	{
		#region Components
		/// <summary>
		/// Not serialized, so after deserialization ilist and iList are null until set again.
		/// </summary>
		[NonSerialized()]
		private IXiDataList ilist;
		public IXiDataList iList { get { return ilist; } internal set { ilist = value; } }
        #endregion

		#region Constructors
        /// <summary>
        /// Passes null items, so the constructor adds nothing.
        /// </summary>
        public XiSubscription(EServer server, IXiDataList ilist, string name, int updaterate) : this(server, ilist, name, updaterate, (List<EItem>)null) { }
		/// <summary>
		/// Taken by AddItems, EnableItems and Enable; ReadItems, WriteItems, RemoveItems and Modify
		/// do not lock it.
		/// </summary>
		private object m_subscriptionlock=new object();
		public XiSubscription(EServer server, IXiDataList ilist, string name, int updaterate, List<EItem> items)
		{
			iList = ilist;
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeList<EItem>();
            ilist.Tag = this;
			// Runs after Items is created, because AddItems adds the committed items to it.
			if (items != null)AddItems(items);
		}
		#endregion
		#region Properties
		public string Alias { get; set; }
		public object Clienthandle { get; set; }
        public int UpdateRate { get; set; }
        public SafeList<EItem> Items { get; set; }
        public EServer Server { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; internal set; } 
        #endregion
        #region Write Item Methods
        /// <summary>
        /// True when there was nothing to write or when WriteItems returned at least one item. It
        /// is false when WriteItems returns an empty list (server disconnected) or null (commit
        /// threw).
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {
            List<EItem> result = WriteItems(ItemValues, false);
            return ItemValues == null || ItemValues.Count == 0 || (result != null && result.Count > 0);
        }
        #endregion
        #region Add Items Methods
        /// <summary>
        /// Works in two passes: it creates a data object per item on the list, then commits them
        /// all and marks each item by its result. It returns false if any item failed, but items
        /// that succeeded are still added.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            lock(m_subscriptionlock){
                bool retval = true;
                #region try
			    try {
				    #region Create ExecutionEngine ListElement;foreach(item)
				    foreach(EItem eitem in items){
					    // Each entry is expected to be an XiItem; the data object is stored on it
					    // for later reads, writes and removal.
					    XiItem item=eitem as XiItem;
					    item.DataObject = ilist.AddNewDataObjectToList(item.GetInstanceID(), true, ListElementOptions.Default) as XiDataObject;
					    if (item.DataObject == null)
					    {
						    LogTrace.WriteError("AddNewDataObjectToList returned NULL for item: " + eitem.UserFriendlyName);
					    }
					    else item.DataObject.Tag=item;
				    }
				    #endregion

				    // Result i is paired with items[i] purely by position in the loop below.
				    IEnumerable<IXiDataObjectBase> list = ilist.CommitAddedElementsToServerList();
				    for (int i = 0; i < list.Count(); i++){
					    if (FaultHelpers.Succeeded(list.ElementAt(i).ResultCodeTransaction)) {
						    Items.Add(items[i]);
						    items[i].Subscription = this;
						    items[i].Active = true;
						    items[i].Properties.UpdateRate = UpdateRate;
						    items[i].Properties.ResultID = 0; //S_OK
                            // Type.GetType returns null when the server's type name cannot be
                            // resolved, and WriteItems later builds its TypeId from this value.
                            items[i].Properties.DataType = Type.GetType(list.ElementAt(i).DataTypeId.LocalId);
					    }
					    else {
                            // A failed item is deactivated, loses its data object and gets the
                            // server's result code, reported both through its CheckException and
                            // the log.
                            retval = false;
						    items[i].Active = false;
						    items[i].Enabled = false;
						    items[i].State = EItem.ItemState.Fail;
						    if(((XiItem)items[i]).DataObject!=null)((XiItem)items[i]).DataObject.Dispose();
                            ((XiItem)items[i]).DataObject = null;
						    ResourceInfo info = new ResourceInfo(Server.UserFriendlyName,Server.Computer.UserFriendlyName);
						    info.Source = GetType().Name;
						    info.MessageLevel = ResourceInfo.Level.Error;
						    info.ErrorCode = (uint)list.ElementAt(i).ResultCodeTransaction;
						    info.Description = "Adding the Xi item failed";
						    ((XiItem)items[i]).Properties.ResultID = (int)list.ElementAt(i).ResultCodeTransaction;
						    ResultIDException exception= new ResultIDException(new ResultID(((XiItem)items[i]).Properties.ResultID),"Error adding item to subscription");
						    items[i].CheckException(exception);
						    LogTrace.WriteError("CommitAddedElementsToServerList: Item failed: " + list.ElementAt(i).InstanceId.LocalId);
						    LogTrace.WriteError("CommitAddedElementsToServerList: Error code:" + info.ErrorCode.ToString());
					    }
				    }
			    }
			    #endregion
			    #region catch
			    catch (Exception e) {throw e;}
			    #endregion
                return retval;
            }
		}
		#endregion
		#region Read Item Methods
        /// <summary>
        /// Changes the caller's list: entries not in Items and entries that are not XiItem are
        /// removed. Returns null for null or empty input, otherwise the filtered list after its
        /// values are refreshed.
        /// </summary>
        public List<EItem> ReadItems(List<EItem> items)
        {
            if (items == null || items.Count == 0) return null;
            //if any of these items are not in our collection remove them from our transaction
            items.RemoveAll(x => !Items.Contains(x));
            #region endpoint/List Stuff

            // A read endpoint is opened and the list attached on every call, before ReadData.
            IXiEndpointBase endpoint=((XiServer)Server).OpenEndPoint(CommonInterfaces.Interfaces.Endpoint.READ);
            this.ilist.AddListToEndpoint(endpoint);
            #endregion
            items.RemoveAll(i => !(i is XiItem));

            List<IXiDataObject> xiitems = new List<IXiDataObject>(items.Count);
            foreach (XiItem item in items.Where(i => i is XiItem))
                xiitems.Add(item.DataObject);

            if (xiitems.Count > 0)
            {
                ilist.ReadData(xiitems);
                foreach (XiDataObject dataobject in xiitems)
                {
                    // Results are matched back to items by fully qualified instance id, not by
                    // position.
                    EItem item = items.FirstOrDefault(i => (i as XiItem).GetInstanceID().FullyQualifiedId == dataobject.InstanceId.FullyQualifiedId);
                    (item as XiItem).SetProperties(dataobject);
                }
            }
            return items;
        }
		#endregion
		#region Write Item Methods
		/// <summary>
		/// Returns null for null or empty input and an empty list while the server is disconnected.
		/// If the commit throws, the error goes to the server's CheckException and null is
		/// returned. Otherwise it returns the Item of every container passed in, including ones
		/// skipped because they are not in this subscription.
		/// </summary>
		public List<EItem> WriteItems(List<ItemContainer> items, bool async)
        {
            if (items == null || items.Count == 0) return null;
            List<EItem> retval = new List<EItem>();
			if (Server.State == EServer.ServerState.Disconnected) return retval;
			#region EndPoints
			IXiEndpointBase endpoint = ((XiServer)Server).OpenEndPoint(CommonInterfaces.Interfaces.Endpoint.WRITE);

			((XiList)ilist).AddListToEndpoint(endpoint);
			#endregion
			
			if(async){//is async
                throw new NotImplementedException("WriteItems: async");
			}
			else {//synchronous
				List<ItemContainer> written = new List<ItemContainer>();
				foreach(ItemContainer ic in items) {
                    // Containers whose item is not in this subscription are skipped and left out
                    // of written.
                    if (!Items.Contains(ic.Item)) continue;//as we always use subscription write
                    written.Add(ic);

					// Uses the data type recorded for the item when it was added.
					TypeId typeid = new TypeId(ic.Item.Properties.DataType);
					XiDataValue value;
					Opc.Da.Quality q = Opc.Da.Quality.Good;
                    // The value is stamped with good quality, an Ok status and subcode, and the
                    // current UTC time.
                    value = new XiDataValue(typeid, Xi.Contracts.Data.XiStatusCode.MakeStatusCode((byte)q.QualityBits, (byte)QualityStatus.Ok, SubCodes.Ok), DateTime.UtcNow, ic.Value);
                    value.Value = ic.Value;
					(ic.Item as XiItem).DataObject.PrepWriteValue(value);

				}

                try
                {
                    List<IXiDataObject> list = ilist.CommitDataObjectWrites().ToList();
                    for (int i = 0; i < list.Count; i++)
                    {
                        // The commit returns the list's objects in list order, so each is matched to its item.
                        ItemContainer ic = written.FirstOrDefault(c => (c.Item as XiItem).DataObject == list[i]);
                        if (ic == null) continue;
                        // A nonzero write code is reported through the item, but its properties
                        // are still updated from the result.
                        if (list[i].ResultCodeWrite != 0) ic.Item.CheckException(new ResultIDException(new ResultID(list[i].ResultCodeWrite)));
                        (ic.Item as XiItem).SetProperties((XiDataObject)list[i]);
                    }
                }catch(Exception e)
                {
                    this.Server.CheckException(e, false);
                    //use default error handling
                    return null;
                }
                return items.Select(c => c.Item).ToList();
			}
		}
		#endregion

		#region Misc Methods
		/// <summary>
		/// The TouchList return value is discarded; exceptions reach the caller.
		/// </summary>
		public void Refresh()
		{
			try{
				uint retval = ilist.TouchList();
			}catch {throw;}
		}
		#region RemoveItems
		/// <summary>
		/// Changes the caller's list to only items in this subscription. Errors while preparing or
		/// committing the removal are ignored, so the client-side cleanup always runs, and the
		/// result is always true.
		/// </summary>
		public bool RemoveItems(List<EItem> items)
        {
            #region ensure subscription contains items
            //any item NOT in our collection must be removed
            items.RemoveAll(t => !Items.Contains(t));
            #endregion
            #region release refcount for items
            try
            {
                foreach (XiItem eitem in items) eitem.DataObject?.PrepForRemove();
            }
            catch (Exception) {/* if the above fails we don't care because subscription commit removes items that are not committed*/}
            #endregion
            #region remove items from subscription on server
            try
            {
                ilist?.CommitRemoveableElements();
            }
            catch (Exception) { }
            #endregion
            #region remove items from subscription on client
            // Each item is stopped, deactivated, dropped from the server's active items and from
            // Items, detached from this subscription and set to Disconnected.
            items.ForEach(t =>
            {
                t.Watchdog.Stop();
                t.Active = false;
                t.Enabled = false;
                Server.ActiveItems.Remove(t);
                t.Subscription = null;
                Items.Remove(t);
                t.State = EItem.ItemState.Disconnected;
            });
			#endregion
            bool retval = true;
            return retval;
        }
		#endregion
		#region EnableItems
        /// <summary>
        /// Changes the caller's list: items not in Items are removed unless they are EVirtualItem.
        /// Returns the XiItems that are both in Items and in the filtered list, with Active and
        /// Enabled set to enabling.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enabling)
        {
            lock (m_subscriptionlock)
            {
                #region condition list match
                foreach (var i in items.ToList())
                {
                    if (!Items.Contains(i) && !(i is Resources.EVirtualItem)) items.Remove(i);

                    //we reinit the debouncer here instead of below, to avoid race
                    if (enabling) i.ReInitializeTrigger();
                }
                #endregion
                // Returns the now empty list without calling the server.
                if (items.Count == 0) return items;

                // Intersect keeps only members of Items, so a virtual item not in Items drops out
                // here.
                List<XiItem> enabledtargetitems = Items.Intersect(items).Cast<XiItem>().ToList();

                var dObjects = new List<IXiDataObject>();
                enabledtargetitems.ForEach(t => dObjects.Add(t.DataObject));
                try
                {
                    dObjects = ilist.EnableListElementUpdating(enabling, dObjects).ToList();
                }
                catch(Exception e)
                {
                    throw e;
                }
                foreach (IXiDataObject ido in dObjects)
                {
                    // A failed element is only logged; the loop below still sets its flags.
                    if (ido.Enabled != enabling || !FaultHelpers.Succeeded(ido.ResultCodeTransaction)) LogTrace.WriteError("EnableListElementUpdating failed for item: " + ido.InstanceId.LocalId);
                    else LogTrace.WriteInfo("EnableListElementUpdating was successful for item: " + ido.InstanceId.LocalId);
                }
                // items has at least one entry here because of the empty check above.
                LogTrace.WriteInfo("15062301 - Update Rate: " + items[0].Properties.UpdateRate.ToString());
                foreach (XiItem eitem in enabledtargetitems)
                {
                    eitem.Active = enabling;
                    eitem.Enabled = enabling;
                };
                return enabledtargetitems.Cast<EItem>().ToList();
            }
        }
        /// <summary>
        /// Passes a copy, so the removals in the other overload never touch Items.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {
            return EnableItems(Items.ToList(), enable);
        }
		#endregion
        /// <summary>
        /// Does nothing if the state already matches. A false result from EnableListUpdating is
        /// only logged, and Enabled is still updated; if the call throws, it is logged and rethrown
        /// with Enabled unchanged.
        /// </summary>
        public void Enable(bool enableupdating)
        {
            lock (m_subscriptionlock)
            {
                if (Enabled == enableupdating) return;
                try {
                    if (!ilist.EnableListUpdating(enableupdating)) LogTrace.WriteError("EnableListUpdating: " + enableupdating.ToString() + ", failed for subscription: " + Name);
                }
                catch (Exception e){ 
                    LogTrace.WriteError("An error occurred enabling subscription: " + Name + " with: "+ enableupdating.ToString());
                    throw e; 
                }
                Enabled = enableupdating;
            }
        }
		#region SetProperties
		#region OnDataChange
		/// <summary>
		/// Each data object's Tag gives its item: TrendItem and XiItem take the new values, and
		/// objects with no Tag are skipped. DataChanged is raised once per notification with all
		/// collected items, even if none were found.
		/// </summary>
		public void OnDataChange(object sender, XiDataNotificationData notificationData)
		{
			//this method collects and converts objects, data events are fired as a group of one or more local objects; 
			List<EItem> items = new List<EItem>(notificationData.Count());
			foreach(XiDataObject d in notificationData)
            {
				if(d.Tag!=null)
                {
                    if (d.Tag is TrendItem) (d.Tag as TrendItem).SetProperties(d); else (d.Tag as XiItem).SetProperties(d);
                    items.Add(d.Tag as EItem);
                }
			}
			if(DataChanged!=null)DataChanged(this,items);
		}
		#endregion
		/// <summary>
		/// Every item's UpdateRate is set to the requested rate whatever the server revised it to.
		/// The result is true only when the revised rate equals the request: asking for 1000 and
		/// getting 1000 gives true, getting 2000 or no value gives false.
		/// </summary>
		public bool Modify(int updaterate){
			IXiDataList list = ilist;
            uint? ps = null;
			ModifyListAttrsResult res=list.ModifyListAttributes((uint)updaterate, ps, null);
			Items.ForEach(i=>i.Properties.UpdateRate=updaterate);
			return updaterate==(long?)res.RevisedUpdateRate;
		}
#endregion
		#region Serialization Handlers
		/// <summary>
		/// Both serialization handlers are empty, so serialization does no cleanup or restore here.
		/// </summary>
		[OnSerializing()]private void CleanObject(StreamingContext context)
		{
		}
		[OnSerialized()]private void RestoreObject(StreamingContext context)
		{
		}
        #endregion
        #endregion
        /// <summary>
        /// Raised by OnDataChange with this subscription and the updated items.
        /// </summary>
        public event DataChange DataChanged;
	}
}

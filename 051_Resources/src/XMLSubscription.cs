/*
 * Keeps a set of items for an EXMLServer and, while the server is in its synchronous state, polls
 * them on a background thread. AddItems ties each item to this subscription and asks the server to
 * rebuild its document. StartSyncReadThread stops any running poll thread before starting a new
 * one. Each poll pass reads every item, raises DataChanged with the whole list, then sleeps
 * UpdateRate seconds. Enable(true) must be called first, because the poll loop only runs while
 * Enabled is true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Resources;
using Resources.InterProcess;
using Debugging;
namespace Resources {
    [Serializable()]
    public class XMLSubscription : ISubscription
    {
        /// <summary>
        /// Kept out of serialization because a Thread can't be serialized; it holds the current
        /// poll thread so a later start can interrupt it.
        /// </summary>
        [NonSerialized]
        Thread  ThreadSync;
        public event DataChange DataChanged;
        #region ISubscription Implementation
        public XMLSubscription(EXMLServer eXMLServer, string name, int updaterate)
        {
            Server = eXMLServer;
            Name = name;
            UpdateRate = updaterate;
            Items = new SafeList<EItem>();
        }
        public string Alias { get; set; }
        public int UpdateRate { get; set; }
        public SafeList<EItem> Items { get; set; }
        public EServer Server
        {
            get; set;
        }
        public string Name
        {
            get;set;
        }
        public  bool Enabled {
            get;
            protected set;
        }
        public object Clienthandle {
            get;
            set;
        }
        
        public bool Write(List<ItemContainer> ItemValues)
        {
           // Writing goes through the server, so Server must be an EXMLServer for this call to
           // work.
           return (Server as EXMLServer).Write(ItemValues);
        }
        public bool AddItems(List<EItem> items)
        {
            // Each item is linked to this subscription, activated and given the subscription's
            // update rate before it joins Items.
            items.ForEach(t =>
                {
                    t.Subscription = this;
                    t.Active = true;
                    t.Properties.UpdateRate = UpdateRate;
                    t.Active = true;
                    
                });
            Items.AddRange( items);
            ( Server as EXMLServer).ReInitializeDocument();
            return true;
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            throw new NotImplementedException(GetType().Name+": ReadItems");
        }

        public bool RemoveItems(List<EItem> items)
        {
            return true;
        }
        private void SourceDataChange(object sender, List<EItem> ChangedItems)
        {
            List<EItem> invokelist = new List<EItem>();
            foreach (EItem item in ChangedItems)
            {
                (item.Tag as XMLItem).SetProperties( item.Properties);
                invokelist.Add((item.Tag as EItem));
            }
            OnDataChange(this,invokelist);
        }

        public void Refresh()
        {
            throw new NotImplementedException();
        }
        #endregion
        #region Enabling Disabling
        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            // A null list selects every item of this subscription; otherwise the caller's own list
            // is changed, losing any item this subscription doesn't hold.
            if (items == null) items = Items.List;
            // ToList iterates a copy so that items can be removed from the list during the loop.
            foreach (EItem Item in items.ToList())
            {
                if (!Items.Contains(Item))
                    items.Remove(Item);
            }
            items.ForEach(i=> i.Active = enable);
            // Returns the same list instance that was filtered above, not a new one.
            return items ;
          }
        public void Enable(bool enable)
        {
            Enabled = enable;
        }
        #endregion
        #region Forcing Updates
        public void ForceUpdate()
        {
        }
        public void ForceUpdate(EItem triggeritem)
        {
        }
        #endregion

        internal void StartSyncReadThread()
        {
            try
            {
                // The interrupt makes the old thread's Sleep throw ThreadInterruptedException,
                // which SynchronousPollThread catches before returning.
                if (ThreadSync != null && ThreadSync.IsAlive) ThreadSync.Interrupt();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("20131101201301 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
            }
            ThreadSync = new Thread(() =>
            {
                SynchronousPollThread();

            });
            ThreadSync.Start();
        }
        private void OnDataChange(object sender, List<EItem> ChangedItems)
        {
            if (DataChanged != null)
                DataChanged(this, ChangedItems);
        }
        private void SynchronousPollThread()
        {
           
           try{
               foreach (EItem Item in Items.ToList())
               {
                   Item.State = EItem.ItemState.Asynchronous;
               }
               // The conditions are checked again before each pass, so clearing Enabled, emptying
               // Items or changing the server state ends polling after the current sleep.
               while (Enabled && Items.Count > 0 && Server.State == EServer.ServerState.Synchronous)
               {
                   try
                   {
                       foreach (EItem Item in Items)
                           Item.SetProperties(Item.Read());

                       // Every pass reports the full item list, whether or not a value changed.
                       OnDataChange(this, Items.List);
                   }
                   catch (ThreadInterruptedException)
                   {
                       //nothing to see here....this is a thread exception from the interrup when we modify the item list
                       return;
                   }
                   catch (Exception ex)
                   {
                       // Read errors other than an interrupt are logged, and the loop keeps going
                       // to the next pass.
                       LogTrace.WriteError("Could not do the synchronous read for the xml items" + ex.ToString());
                   }
                   // UpdateRate is in seconds; for example, 5 gives Sleep(5000), one pass about
                   // every five seconds plus the read time.
                   Thread.Sleep(UpdateRate * 1000);
               }
           }
           catch (ThreadInterruptedException)
           {
              // ok nothing to see here, just move on
           }
            
        }

        public List<EItem> EnableItems(bool enable)
         {
             throw new NotImplementedException();
         }


        public bool Modify(int updaterrate)
        {
            throw new NotImplementedException();
        }
    }
}

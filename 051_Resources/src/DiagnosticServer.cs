/*
 * Presents a diagnostic endpoint as a server resource that needs no outside link: connecting and
 * disconnecting only set local state, status reports running, reads return nothing and any update
 * rate is accepted. Its place in the browse tree comes from the parent's path plus the pointer's
 * text. Subscriptions live in the shared Subscriptions dictionary keyed by name, and data-change
 * events are attached and detached separately through SubscriptionDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugging;
using Opc.Da;
using System.Security.Cryptography;
using System.Runtime.Versioning;
using CommonInterfaces;
using System.Collections.Concurrent;
using Google.Protobuf.WellKnownTypes;

namespace Resources
{
    public class DiagnosticServer : EServer
    {
        public DiagnosticServer(Resource parent, EComputer computer, string separator, object pointer) : base(computer,pointer)
        {
            // For example, parent path "Root", separator "/" and pointer "Diag" give "Root/Diag".
            this.BrowsePath = parent.BrowsePath + separator + (pointer?.ToString());
            this.UserFriendlyName = pointer.ToString();
            this.DirectoryPathSeparator = separator;
            this.ProgID = pointer.ToString();
            // Copying the parent's entries before appending this server's own entry makes
            // DirectoryPath the full chain from the root down to this server.
            this.DirectoryPath.AddRange(parent.DirectoryPath);
            this.DirectoryPath.Add(new BrowseObject(this.GetType(), this.ProgID));
        }
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged += new DataChange(SubscriptionDataChanged);
        }

        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            SimulationSubscription Sub = null;

            try
            {
                //Check for the name and the update rate before trying to add it again.
                foreach (SimulationSubscription sSub in Subscriptions.Values)
                    if(sSub.Name == sName && sSub.UpdateRate == iUpdateRate)
                    {
                            // A match needs both name and rate; the existing subscription is
                            // reused and the caller learns this through the ref flag.
                            bExists = true;
                             Sub = sSub;
                    }
                if (!bExists)
                {
                    Sub = new SimulationSubscription(this, sName, iUpdateRate);
                    // The dictionary is keyed by name only, so "Fast" at 500 already present
                    // blocks "Fast" at 1000, and null is returned.
                    if (!Subscriptions.TryAdd(Sub.Name, Sub))
                    {
                        LogTrace.WriteError("Could not add subscription " + sName + " to " + UserFriendlyName + "; the name is already in use with another update rate.");
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                return null;
            }

            // Enable is only called when activation is requested; false leaves the subscription's
            // current state alone.
            if(active)
                Sub.Enable(active);

            return Sub;
        }

        public override List<Resource> Browse(Resource rLevel)
        {            
             // The level argument is not used: branches come first, then items.
             return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
        }

        public override bool CheckForDisconnection(Exception e)
        {
           // No exception is ever treated as a lost connection.
           return false;
        }

        public override ServerStatus CheckServerStatus()
        {
            return new ServerStatus() { ServerState = serverState.running};
        }

        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        /// <summary>
        /// No I/O happens; only flags and states change.
        /// </summary>
        public override void Connect()
        {           
           Connected = true;
           BState = BaseState.None;
           State = ServerState.Asynchronous;
        }

        public override void Disconnect()
        {
            Connected = false;
            BState = BaseState.None;
            State = ServerState.Disconnected;
        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            // The requested items are ignored and an empty list comes back.
            return new List<ItemContainer>();           
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
          try
          {           
              ISubscription Sub;
              // A name that is not present is ignored, since the TryRemove result is discarded.
              Subscriptions.TryRemove(Subscription.Name, out Sub);
          }
          catch(Exception e)
          {
            LogTrace.WriteError("2013093001 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + e.Message);
          }
        }

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            try
            {
                // A new delegate still detaches the earlier handler because delegates for the same
                // method and target compare equal.
                subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }
        }

    }
}

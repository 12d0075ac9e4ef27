/*
 * Subscribes a list of items for asynchronous updates and reports the result. An empty list
 * returns false. With CustomDB set, each item with a non-empty query is added and enabled on its
 * own, on a subscription obtained for the requested update rate, and that call may change the rate
 * through its ref parameter. Every item not already failed is then marked asynchronous, and one
 * information record about the subscription is queued with a trace line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Security.Permissions;
using System.Management;
using System.Drawing.Design;
using System.Net.NetworkInformation;
using System.Timers;
using MySqlConnector;
using Resources;
using Resources.InterProcess;
using Debugging;
using Licensing;

namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        public override bool SubscribeToItems(List<EItem> items, ref int iUpdateRate)
        {
            // An empty list returns false before any subscription is touched or any item state is
            // changed.
            if(items.Count == 0)
            {
                return false;
            }

            if (CustomDB)
            {
                // The foreach casts each element to SQLItem, so when CustomDB is set an element of
                // any other type throws InvalidCastException.
                foreach (SQLItem item in items)
                {
                    if (item.Query != null && item.Query != "")
                    {
                        string updateRate = iUpdateRate.ToString();
                        bool bNew = false;
                        // iUpdateRate is passed by ref, so SubscribeRate and both messages below
                        // use whatever value AddSubscription leaves in it, not necessarily the
                        // caller's value.
                        ISubscription customSubscription = AddSubscription(updateRate, true, ref iUpdateRate, ref bNew);
                        if (!bNew)
                            AddDataChangedEvent(customSubscription);
                        if (customSubscription == null) { return false; }

                        SubscribeRate = iUpdateRate;

                        // Wrapping the single item in its own list makes AddItems and EnableItems
                        // act on this item alone.
                        List<EItem> list1 = new List<EItem>() { item };
                        customSubscription.AddItems(list1);
                        customSubscription.EnableItems(list1, true);
                    }

                }
            }

            for (int j = items.Count - 1; j >= 0; j--)
            {
                // Items already in the Fail state keep it, so a failed item is not reported as
                // asynchronous.
                if (items[j].State != EItem.ItemState.Fail)
                    items[j].State = EItem.ItemState.Asynchronous;
            }
            if(items.Count == 0) { return false; }

            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = GetType().Name;
            // For one item the message names that item; for several it gives only the count, so 3
            // items yield "Subscribed 3 items from ...".
            if (items.Count() == 1)
            {
                // The computer name is taken from the first item's server in both branches, even
                // when the list holds several items.
                ri.ComputerName = items[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;
                ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                ri.ErrorCode = 2264924160u;
                ri.Description = "Subscribed to \"" + items[0].UserFriendlyName + "\" from " + items[0].Server.UserFriendlyName + " on " + items[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                ri.Date = DateTime.Now;
            }
            else
            {
                ri.ComputerName = items[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;
                ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                ri.ErrorCode = 2264924160u;
                ri.Description = "Subscribed " + items.Count().ToString() + " items from " + items[0].Server.UserFriendlyName + " on " + items[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                ri.Date = DateTime.Now;
            }
            ResourceInfo.EnqueueIfUnique(ri);
            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");

            return true;
        }
    }
}

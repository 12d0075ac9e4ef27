using System;
using System.Collections.Generic;
using Opc.Da;

namespace Resources
{
    public interface IServer
    {
        // XiServer B calls AddSubscription() to create an XiSubscription C. If their protocol is identified as OPCDA or they have connection 
        // information using COM they use the DASubscription's subscription function.
        ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists);

        // XiServer B calls RemoveSubscription(...) to remove a XiSubscription C. If the implemetation originates form OPCDA remove the 
        // DA subscription associated with it by calling its RemoveSubscription() member.
        void RemoveSubscription(ISubscription Subscription);

        // XiServer B calls ReadItems() to read respective values. If the implemetation originates form OPCDA or they have connection 
        // information using COM they use the DAServer's read function. 
        List<ItemContainer> ReadItems(List<EItem> lItems);

        /// <summary>
        /// Status is reported using the Opc.Da ServerStatus type.
        /// </summary>
        ServerStatus CheckServerStatus();

        /// <summary>
        /// The rate is passed by ref, so the server can replace the requested rate with the one it
        /// actually grants.
        /// </summary>
        bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate);

        bool StopMonitoring();

        bool StartMonitoring();

        void Disconnect();

        List<Resource> Browse(Resource rLevel);

        void Connect();

        /// <summary>
        /// The rate is passed by ref so the server can adjust it; a false return means the rate
        /// cannot be used.
        /// </summary>
        bool CheckUpdateRate(ref int rate);

        /// <summary>
        /// Callers pass a caught exception here to find out whether the connection has been lost.
        /// </summary>
        bool CheckForDisconnection(Exception e);
    }
}

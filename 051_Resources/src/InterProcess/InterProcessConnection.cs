using System;
using System.Collections.Generic;
using System.Collections;

namespace Resources.InterProcess
{
    /// <summary>
    /// Serializable so the struct can cross the process boundary between client and server.
    /// </summary>
    [Serializable]
    public struct ItemIDBrowser
    {
        public List<string> Branches;
        public string ItemName;
        public string ItemID;
        public int SubscriptionRate;
        /// <summary>
        /// For a file request only the item identifier is filled in on this resource.
        /// </summary>
        public Resource ResourceRequested;                          //This parameter is used when request file, note only the Item identifier is provided with the 
        public List<Resource> BrowsedResources;
    }

    public interface IForward
    {
        /// <summary>
        /// Creates a store and forward object capable of storing and returning requested information. This method accepts a set of forward items [of which some maybe duplicated] and a full queue of live items that have already been updated to be in the scope of the file.
        /// </summary>
        bool Initialize(Dictionary<string, EItem> items, int lastknownmessagenumbersent);  //REST API forward constructor

        /// <summary>
        /// The live updates arrive as a queue of strings and are returned as item containers.
        /// </summary>
        List<ItemContainer> LiveUpdate(Queue<String> liveitemupdates);

        /// <summary>
        /// These callbacks must be set before Initialize triggers any history or last-message
        /// requests.
        /// </summary>
        void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage lastmessagerequest, dRealtimeUpdate realtimeupdate);

        void NewItems(Dictionary<EItem,EItem> forwarditems);

        void UnInitialize();
    }

    public enum ServerType
    {
        XiServer,
        COMServer,
        Diagnostic,
    }

    /// <summary>
    /// Message numbers are int here but dRequestLastMessage returns long, so values above
    /// int.MaxValue need a cast.
    /// </summary>
    public delegate Queue<String> dHistoryRequest(int startmessage, int endmessage, int blocksize, bool contineequest);
    public delegate Dictionary<string, string> dRealtimeRequest();
    public delegate void dliveUpdate(StoreAndForward storeandforward, List<EItem> liveitems);          //implemented in XiServerLogic.cs 
    public delegate long dRequestLastMessage();                                                       //implemented in XiServerLogic.cs 
    public delegate void dRealtimeUpdate(List<EItem> updateitems);

    /// <summary>
    /// Values are sent as numbers between processes, so members may only be appended, never
    /// reordered.
    /// </summary>
    public enum Message
    {
        Browse = 0,
        AddItems,
        BrowseUnknownResources,
        ModifySubscription,
        RefreshItems,
        RemoveSubscriptions,
        RemoveItems,
        Read,
        SubscriptionRefresh,
        AsyncRead,
        SyncWrite,
        AsyncWrite,
        CallBack,
        EnableSubscription,
        EnableItems,
        ClientDisconnect,
        PipeDisconnect
    }
}

/*
 * Declares two contracts for a device backend. IDevice covers setup against a shared Cache,
 * browsing the address space, handling subscription items, and reads and writes that carry
 * property IDs. IHistorical covers raw and processed history reads and the list of aggregates.
 */
using System;
using System.Collections.Generic;
using DebuggingTools;
using Resources.InterProcess;
using System.ServiceModel;
using System.ServiceProcess;
using Opc.Da;
using Opc;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;


namespace ExpertComServer
{
    public interface IDevice
    {
        /// <summary>
        /// Uses the same handler type as the server's shutdown notice.
        /// </summary>
        event ServerShutdownEventHandler DeviceShutDownRequest;
        String Name { get; }
        bool m_initialized { get; }
        bool Initialize(Cache cache);
        void LoadCacheItems(List<xmlComputer> items);
        void Browse(Cache cache, string element);
        List<ItemResult >AddItems(Subscription sub, List<SubscriptionItem> items);
        void ClearAddressSpace(Cache cache);
        bool EnableSubscription(Subscription sub, bool enable);
        bool IsKnownItem(string itemID);
        bool IsKnownBranch(string path);
        ItemPropertyCollection GetAvailableProperties(string itemID, bool returnValues);
        ItemPropertyCollection GetAvailableProperties(string itemID, PropertyID[] propertyIDs, bool returnValues);
        ItemValueResult Read(Object  serverhandle,string itemID, PropertyID propertyID);
        /// <summary>
        /// The two DeviceRead overloads differ only in taking subscription items or plain items;
        /// both return a list of ItemValueResult.
        /// </summary>
        List<ItemValueResult> DeviceRead(List<SubscriptionItem> items);
        List<ItemValueResult> DeviceRead(List<Item> items);
        ItemValueResult ReadProperty(string ItemID, PropertyID property);
        List<IdentifiedResult>  Write(Subscription sub,List<ItemValue> ItemValues, PropertyID propertyID);
        IdentifiedResult Write(string itemID, PropertyID propertyID, ItemValue value);
    }

    public interface IHistorical
    {
        Opc.Hda.ItemValueCollection[] ReadRaw(Opc.Hda.Time startTime, Opc.Hda.Time endTime, int maxValues, bool includeBounds, Opc.ItemIdentifier[] items);
        /// <summary>
        /// The resample interval is passed as a decimal, not as a time span.
        /// </summary>
        Opc.Hda.ItemValueCollection[] ReadProcessed(Opc.Hda.Time startTime, Opc.Hda.Time endTime, decimal resampleInterval, Opc.Hda.Item[] items);
        Opc.Hda.Aggregate[] GetAggregates();
    }
}

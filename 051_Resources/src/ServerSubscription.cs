/*
 * Declares the DataChange delegate and the subscription contract. Callers add, remove, enable,
 * read and write items, refresh, and change the update rate, and observers receive changed items
 * through DataChanged.
 */
using System.Collections.Generic;
using Resources.InterProcess;

namespace Resources
{
    public delegate void DataChange(object sender, List<EItem> ChangedItems);
    public interface ISubscription
    {
        bool AddItems(List<EItem> items);

        bool RemoveItems(List<EItem> items);

        void Refresh();

        bool Modify(int updaterrate);

        List<EItem> EnableItems(List<EItem> items, bool enable);

        /// <summary>
        /// Unlike the overload above, this one takes no item list.
        /// </summary>
        List<EItem> EnableItems(bool enable);

        List<EItem> ReadItems(List<EItem> items);

        bool Write(List<ItemContainer> ItemValues);

        void Enable(bool enable);

        event DataChange DataChanged;                               // Used to signal observers (items) with new data

        int UpdateRate{get;set;}
        SafeList<EItem> Items { get;set; }
        EServer Server { get;set; }
        string Name { get;set; }
        /// <summary>
        /// Through this interface Enabled has no setter, so its state can only change through
        /// Enable.
        /// </summary>
        bool Enabled { get; }
        object Clienthandle { set; get; }
        string Alias { get; set; }
    }

}

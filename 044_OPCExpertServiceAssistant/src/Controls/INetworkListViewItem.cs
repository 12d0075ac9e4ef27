/*
 * Contract for list rows that show one network connection: refresh from a wrapper, grey out, hide,
 * and flag for deletion.
 */
using System;


namespace OPC_Expert_Service_Assistant.Controls
{
    public interface INetworkListViewItem
    {
        bool Visible { get; set; }
        void Enable(bool enable);
        void Update(LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper connection, bool force = false);

        bool MarkedForDeletion { get; set; }
        String Key { get; }
    }
}

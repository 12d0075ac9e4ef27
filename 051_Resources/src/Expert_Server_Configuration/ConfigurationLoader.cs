using LiteInterfaces;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Resources;
using Resources.InterProcess;
using CommonInterfaces.Modals;

namespace Expert_Server_Configuration
{
    #region  Branch classes
    /// <summary>
    /// Kinds of change a bridge tab reports through its property-changed handler.
    /// </summary>
    public enum BridgePropertyChangedEvents
    {
        NameChange,
        ServerChange,
        Closed,
        MessageRecieved,
        Cursor,
        SourceItemSubscription,
        DestinationItemSubscription,
        BothItemSubscription,
        BiDirectionalBridgeItems,
        SelectedIndexUpdate,
        SelectedItemsExport,
        DragDropFile,
        Bridge_Connected, Bridge_Disconnect, BridgeMessageQueueUpdate, Bridge_ResourceLoaded,
    }

    
    /// <summary>
    /// Contract every server tab implements so the configuration UI can manage its server, items,
    /// archive and store and forward objects the same way.
    /// </summary>
    public interface ServerTab
    {
        UAServerManager ServerManager { get; }

        UAServerCreator ServerCreator { get; }

        System.Windows.Forms.TabPage TabPage { get; }

        /// <summary>
        /// Adds a list of URA Virtual Items to the server tab being returned
        /// </summary>
        /// <param name="virtualitems">The list of virtual items to add</param>
        /// <param name="pBar">The progress bar for which to communnicate conversion progress</param>
        void AddItems(List<EVirtualItem> virtualitems, CustomProgressBar pBar = null);

        /// <summary>
        /// Performs prompt closing operations on the server and then closes
        /// </summary>
        void Close();

        /// <summary>
        /// Returns the dictionary of store and forwards connected to the server
        /// </summary>
        /// <returns>The store and forward containing all the items and server options history</returns>
        Dictionary<string, StoreAndForward> GetStoreAndForwards();

        /// <summary>
        /// Gets the options of the server as read from the server file
        /// </summary>
        /// <returns>The options configuration holding this server's options</returns>
        OptionsConfiguration GetVirtualServerOptionsFromFile();

        /// <summary>
        /// Sets the default store and forward to the one passed
        /// </summary>
        /// <param name="storeandforward">The store and forward to utilize as the default</param>
        void SetDefaultStoreandForward(StoreAndForward storeandforward);

        /// <summary>
        /// Updates the server's options with teh new options passed
        /// </summary>
        /// <param name="server">The server containing teh updated options to utilize on the server object</param>
        void UpdateOptions(EServer server);

        /// <summary>
        /// Gets the item representations of the input items configured for the server
        /// </summary>
        /// <returns>List of item objects that are the input of this server</returns>
        List<EItem> ReturnInputItems();

        /// <summary>
        /// Gets the virtual items that are destination representations configured for the server
        /// </summary>
        /// <returns>List of item objects that are the outputs of this server</returns>
        List<EItem> ReturnDestinationItems();

        /// <summary>
        /// Gets the server objects that are representations of the actual OPC server objects configured for the item aliases
        /// </summary>
        /// <returns>The list of remote server objects that are the sources</returns>
        List<EServer> ReturnOriginalServers();

        /// <summary>
        /// Sets up the server's manager objects.
        /// </summary>
        void InitializeManagers();

        /// <summary>
        /// Writes the server's items to a CSV file, limited to the chosen columns.
        /// </summary>
        void ExportToCSV(string fileName, List<Resources.InterProcess.Excelxml.ExcelColumns.Column> chosenFields);
        /// <summary>
        /// Sets up the server's archive and returns whether it succeeded.
        /// </summary>
        bool ArchiveSetup();

        /// <summary>
        /// Removes the server and uninstalls it.
        /// </summary>
        void DeleteAndUninstall();

        void SaveServerOptionsToFile();

        void Start();

        /// <summary>
        /// Queue that carries messages for the bridge.
        /// </summary>
        ResourceQueue BridgeMessageQueue { get; set; }
        /// <summary>
        /// Handler through which the tab reports property changes, such as the
        /// BridgePropertyChangedEvents kinds.
        /// </summary>
        System.ComponentModel.PropertyChangedEventHandler TabPropertyUpdate { get; set; }
    }
    #endregion
}

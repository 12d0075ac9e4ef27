using PlugIn;
using PlugIn.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DirectBridgeServer
{
    public class DSubscription : DeviceSubscription
    {
        #region Session check

        /// <summary>
        /// The session states enumerator, that are used on 
        /// terminal services
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,      // User logged on to WinStation
            WTSConnected,   // WinStation connected to client
            WTSConnectQuery,// In the process of connecting to client
            WTSShadow,      // Shadowing another WinStation
            WTSDisconnected,// WinStation logged on without client
            WTSIdle,        // Waiting for client to connect
            WTSListen,      // WinStation is listening for connection
            WTSReset,       // WinStation is being reset
            WTSDown,        // WinStation is down due to error
            WTSInit         // WinStation in initialization
        }

        /// <summary>
        /// Enuumerate the WINSTATION_INFORMATION class
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            /// <summary>
            /// A null-terminated string that contains the name of the initial program that Remote Desktop Services runs when the user logs on.
            /// </summary>
            WTSInitialProgram,
            /// <summary>
            /// a null-terminated string that contains the published name of the application that the session is running.
            /// </summary>
            WTSApplicationName,

            /// <summary>
            /// A null-terminated string that contains the default directory used when launching the initial program.
            /// </summary>
            WTSWorkingDirectory,

            /// <summary>
            /// A null-terminated string that contains the OEM Equipment Identifier.
            /// </summary>
            WTSOEMId,

            /// <summary>
            /// The session identifier. For more information, see Remarks.
            /// </summary>
            WTSSessionId,

            /// <summary>
            /// A null-terminated string that contains the name of the user associated with the session.
            /// </summary>
            WTSUserName,

            /// <summary>
            /// A null-terminated string that contains the name of the Remote Desktop Services session.
            /// </summary>
            WTSWinStationName,

            /// <summary>
            /// A null-terminated string that contains the name of the domain to which the logged-on user belongs.
            /// </summary>
            WTSDomainName,

            /// <summary>
            /// A WTS_CONNECTSTATE_CLASS value that indicates the session's current connection state.
            /// </summary>
            WTSConnectState,

            /// <summary>
            /// A value that indicates the build number of the client.
            /// </summary>
            WTSClientBuildNumber,

            /// <summary>
            /// A null-terminated string that contains the name of the client.
            /// </summary>
            WTSClientName,

            /// <summary>
            /// A null-terminated string that contains the directory in which the client is installed.
            /// </summary>
            WTSClientDirectory,

            /// <summary>
            /// A value that indicates the product ID of the client.
            /// </summary>
            WTSClientProductId,

            /// <summary>
            /// A null-terminated string that specifies the hardware ID of the client.
            /// </summary>
            WTSClientHardwareId,

            /// <summary>
            /// A WTS_CLIENT_ADDRESS structure that contains the network type and network address of the client.
            /// </summary>
            WTSClientAddress,

            /// <summary>
            /// A WTS_CLIENT_DISPLAY structure that specifies the horizontal and vertical resolution of the client display.
            /// </summary>
            WTSClientDisplay,

            /// <summary>
            /// A USHORT value that specifies the protocol type of the client.
            /// </summary>
            WTSClientProtocolType,
        }

        /// <summary>
        /// Holds the session information from the Server
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]     
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        #region API imports

        /// <summary>
        /// Opens a connection to the specified server.
        /// </summary>
        /// <param name="pServerName">
        /// A pointer to a null-terminated string that specifies 
        /// the name of the RD Session Host server. This string must 
        /// not include a backslash (\) or forwardslash (/). 
        /// To open a server on the local machine (local host) and 
        /// leave open, set the value of pServerName to NULL or an 
        /// empty string.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is a handle 
        /// to the server. If the function fails, the return value 
        /// is a handle to no server (INVALID_HANDLE_VALUE).
        /// </returns>
        [DllImport("wtsapi32.dll")]
        private static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);

        /// <summary>
        /// Closes an open handle to an RD Session Host server.
        /// </summary>
        /// <param name="hServer">
        /// A handle to the RD Session Host server. 
        /// This must be an open handle returned by the WTSOpenServer function.
        /// </param>
        [DllImport("wtsapi32.dll")]
        private static extern void WTSCloseServer(IntPtr hServer);

        [DllImport("wtsapi32.dll")]
        private static extern int WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(
                IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);


        #endregion

        #endregion

        #region Private members

        DServer Server;
        private System.Threading.Timer _UpdateThread;
        private bool _Enabled;
        private string _Name;
        private SafeDictionary<string, IDeviceItem> _Items;
        #endregion

        public DSubscription(DServer serv, string sName, int iUpdateRate, bool bEnabled)
        {
            Server = serv;
            _Name = sName;
            _UpdateRate = iUpdateRate;
            _Enabled = bEnabled;
            _Items = new SafeDictionary<string, IDeviceItem>();
            _UpdateThread = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateData), this, iUpdateRate, System.Threading.Timeout.Infinite);
        }

        #region Interface Methods
        /// <summary>
        /// Subscription enabled or not...
        /// 
        /// Match to an OPC UA Subscription Publishing state
        /// </summary>
        public bool Enabled { get => _Enabled; set => _Enabled = value; }
        /// <summary>
        /// Subscription name
        /// 
        /// Match to an OPC UA subscription name, to list what the client requests
        /// </summary>
        public string Name { get => _Name; set => _Name = value; }
        /// <summary>
        /// Subscription update rate
        /// 
        /// Match to an OPC UA Subscription publishing rate
        /// </summary>
        int _UpdateRate = 0;
        public int UpdateRate { get => _UpdateRate; set => _UpdateRate = value; }

        /// <summary>
        /// Defines a function one registers to in order to receive data every time a data change happens from a device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="items"></param>
        public event DataChange DataChanged;

        public SafeDictionary<String, IDeviceItem> Items { get => _Items; set => _Items = value; }

        /// <summary>
        /// Add item(s) from the subscription. To be done upon OPC UA CreateMonitoredItem method
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool AddItems(List<IDeviceItem> items)
        {
            bool fl_ReturnItem = true;
            try
            {
                foreach (IDeviceItem item in items)
                {
                    if (!_Items.ContainsKey(item.ItemID))
                    {
                        Items.Add(item.ItemID, item);
                    }
                }
            }
            catch (Exception)
            {
                fl_ReturnItem = false;
            }
            return fl_ReturnItem;
        }

        /// <summary>
        /// Enable or disable the subscription from the OPC UA side
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool Enable(bool enable)
        {
            _Enabled = enable;
            return true;
        }

        /// <summary>
        /// This function is fired when the OPC client enables or disables an item(s)
        /// </summary>
        /// <param name="items"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (IDeviceItem i in items)
                i.Enabled = enable;
            if (enable)
            {
                _UpdateThread?.Change(0, -1);
            }
            return items;
        }

        /// <summary>
        /// Function to update the whole list of dicitonary values, to be used when an OPC UA published changes
        /// </summary>
        /// <param name="oResource"></param>
        private void UpdateData(object oResource)
        {
            List<IDeviceItem> toBeUpdated = new List<IDeviceItem>();
            foreach (IDeviceItem item in _Items.Values.Where(t => t != null))
            {
                switch (item.Name)
                {
                    case "LastKnownError":
                        {
                            if (item.Properties.Value.ToString() != Server.sLastKnownError)
                            {
                                item.Properties.Value = Server.sLastKnownError;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "InputCSVLoaded":
                        {
                            if (item.Properties.Value.ToString() != Server.bInputCSVLoaded.ToString())
                            {
                                item.Properties.Value = Server.bInputCSVLoaded;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "Initialized":
                        {
                            if (item.Properties.Value.ToString() != Server.bInitialized.ToString())
                            {
                                item.Properties.Value = Server.bInitialized;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "MissedGroupedUpdates":
                        {
                            if (item.Properties.Value.ToString() != Server.iMissed.ToString())
                            {
                                item.Properties.Value = Server.iMissed;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "InputServersCount":
                        {
                            if (item.Properties.Value.ToString() != Server.iItemsSent.ToString() || item.Properties.SourceTimestamp != Server.iItemsSentTime)
                            {
                                item.Properties.Value = Server.iItemsSent;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = Server.iItemsSentTime;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "ItemsSentResponse":
                        {
                            if (item.Properties.Value.ToString() != Server.iItemsSentDone.ToString() || item.Properties.SourceTimestamp != Server.iItemsSentTimeDone)
                            {
                                item.Properties.Value = Server.iItemsSentDone;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = Server.iItemsSentTimeDone;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "ItemsSentTime":
                        {
                            if (item.Properties.Value.ToString() != Server.iItemsSenttimeframe.ToString() || item.Properties.SourceTimestamp != Server.iItemsSenttimeframeTime)
                            {
                                item.Properties.Value = Server.iItemsSenttimeframe;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "LastItemIDSent":
                        {
                            if (item.Properties.Value.ToString() != Server.sLastItemIDSent.ToString())
                            {
                                item.Properties.Value = Server.sLastItemIDSent;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "ItemFileLocation":
                        {
                            if (item.Properties.Value.ToString() != Server.sItemFileLocation.ToString())
                            {
                                item.Properties.Value = Server.sItemFileLocation;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "ServerFileLocation":
                        {
                            if (item.Properties.Value.ToString() != Server.sServerFileLocation.ToString())
                            {
                                item.Properties.Value = Server.sServerFileLocation;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    case "LastQualitySent":
                        {
                            if (item.Properties.Value.ToString() != Server.sLastQualitySent.ToString())
                            {
                                item.Properties.Value = Server.sLastQualitySent;
                                item.Properties.StatusCode = 192u;
                                item.Properties.SourceTimestamp = DateTime.Now;
                                toBeUpdated.Add(item);
                            }
                            break;
                        }
                    default:
                        {
                            item.Properties.Value = DateTime.Now.Second;
                            item.Properties.StatusCode = 192u;
                            item.Properties.SourceTimestamp = DateTime.Now;
                            toBeUpdated.Add(item);
                            break;
                        }
                }
            }
            //Trigger DataChange Event
            OnDataChanged(this, toBeUpdated);
            //OPC UA server triggers the publish of item value
            _UpdateThread?.Change(_UpdateRate, -1);
        }

        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            if (DataChanged != null && items.Count() != 0)
                DataChanged(sender, items);
        }

        /// <summary>
        /// Legacy function used to synchronously UpdateData
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            return items;
        }


        public void Refresh()
        {
        }

        /// <summary>
        /// Remove item(s) from the subscription from the OPC UA side. If null -> remove the subscription
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool RemoveItems(List<IDeviceItem> items)
        {
            bool fl_ReturnItem = true; //no error in removing the item from the collection of subscription items
            foreach (IDeviceItem i in items)
            {
                if (!Items.Remove(i.ItemID))
                    fl_ReturnItem = false;
            }
            //Remove the monitored items from the OPC UA Subscription
            if (Items.Count == 0)
            {
                Server.RemoveSubscription(this);
            }
            return fl_ReturnItem;
        }

        /// <summary>
        /// This function will be called by the OPC UA layer to set the variables based on the given value, for writing back
        /// to the OPCC server (i.e. OPCUA Set of values back to the OPC DA part)
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            List<IDeviceItem> toBeWritten = new List<IDeviceItem>();
            foreach (ItemContainer _item in items)
            {
                IDeviceItem t = Items.Where(k => k.Key == _item.Item.ItemID).First().Value;
                //Get the OPC Item - and copy the value to the item.
                t.Properties.Value = _item.Value; //Assign to the correct value
                //Important notiec: The rest of the Status value and Timestamp are to be updated in the main OPC UA server loop. This just writes the correct written value
                toBeWritten.Add(t);
            }
            return toBeWritten;
        }
        #endregion


        #region Helpers

        /// <summary>
        /// Open a connection to the specified server.
        /// </summary>
        /// <param name="Name">The server.  It can be IP Address or Network name</param>
        /// <returns>An open server handle or null if it fails</returns>
        public IntPtr OpenServer(String Name)
        {
            IntPtr server = WTSOpenServer(Name);
            return server;
        }

        /// <summary>
        /// Close the specified server
        /// </summary>
        /// <param name="ServerHandle">The server handle.</param>
        public void CloseServer(IntPtr ServerHandle)
        {
            WTSCloseServer(ServerHandle);
        }
        #endregion

        public struct etestingVals
        {
            public string sName;
            public int iName;
            public double dName;
        }
    }
}

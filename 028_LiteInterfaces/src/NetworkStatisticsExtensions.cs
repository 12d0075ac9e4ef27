/*
 * Extension methods append the rows of Windows IP Helper connection tables to a list of
 * NetworkConnectionWrapper. The tables cover TCP and UDP, IPv4 and IPv6, and owner PID or owner
 * module rows. All eight overloads run the same loop, differing only in the row type, so overload
 * resolution selects the matching wrapper constructor.
 */
using System.Collections.Generic;

namespace LiteInterfaces
{
    public static class NetworkStatisticsExtensions
    {
        /// <summary>
        /// Appends one wrapper per row in array order and keeps existing entries. An empty array
        /// leaves the list unchanged, and a null array throws at array.Length.
        /// </summary>
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_TCPROW_OWNER_PID[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_TCP6ROW_OWNER_PID[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_UDPROW_OWNER_PID[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_UDP6ROW_OWNER_PID[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        /// <summary>
        /// The owner-module row types use the same append pattern, each through its own wrapper
        /// constructor.
        /// </summary>
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_TCPROW_OWNER_MODULE[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_TCP6ROW_OWNER_MODULE[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_UDPROW_OWNER_MODULE[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
        public static void AddRows(this List<NetworkStatistics.NetworkConnectionWrapper> list, NetworkStatistics.MIB_UDP6ROW_OWNER_MODULE[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(new NetworkStatistics.NetworkConnectionWrapper(array[i]));
            }
        }
    }
}

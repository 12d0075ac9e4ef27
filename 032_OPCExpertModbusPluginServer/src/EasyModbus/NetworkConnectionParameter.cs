using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace EasyModbus
{
    #region Classes
    /// <summary>Class to Transfer Parameter to the NetworkConnectionThread(Server) </summary>
    struct NetworkConnectionParameter
    {
        /// <summary>NetworkStream of TCP/IP Connection </summary>
        public NetworkStream stream;
        /// <summary>Byte Array to Transfer actual Data </summary>
        public byte[] bytes;
        /// <summary>Portnumber of TCP/IP Connection </summary>
        public int portIn;
        /// <summary>IP Address of TCP/IP Connection </summary>
        public IPAddress ipAddressIn;
    }
    #endregion
}

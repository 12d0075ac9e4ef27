using System.Net;
using System.Net.Sockets;

namespace EasyModbus
{
    /// <summary>
    /// Groups the network stream, buffer and client endpoint for one connection.
    /// </summary>
    internal struct NetworkConnectionParameter
    {
        public NetworkStream stream;
        public byte[] bytes;
        public int portIn;
        public IPAddress ipAddressIn;
    }
}

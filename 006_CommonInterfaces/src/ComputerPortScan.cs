using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CommonInterfaces
{
    /// <summary>
    /// Checks a list of TCP ports on one host at the same time. Ports that accept a connection
    /// are returned; for every other port the reason is kept in dErrorMessages.
    /// </summary>
    public class ComputerPortScan
    {
        public string Host { get; private set; }
        public List<int> Ports { get; private set; }
        public int TimeoutMilliseconds { get; set; } = 2000;
        public Dictionary<int, string> dErrorMessages { get; } = new Dictionary<int, string>();

        public ComputerPortScan(string host, List<int> ports)
        {
            Host = host;
            Ports = ports ?? new List<int>();
        }

        /// <summary>Tries every port at once and returns the open ones in the order they were given.</summary>
        public List<int> StartAsyncPortChecks()
        {
            var checks = Ports.Distinct().Select(port => new { port, task = Task.Run(() => Check(port)) }).ToList();
            Task.WaitAll(checks.Select(c => (Task)c.task).ToArray());
            return checks.Where(c => c.task.Result).Select(c => c.port).ToList();
        }

        private bool Check(int port)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    Task connect = client.ConnectAsync(Host, port);
                    if (connect.Wait(TimeoutMilliseconds) && client.Connected)
                        return true;
                    SetError(port, $"Port {port} on {Host} did not answer within {TimeoutMilliseconds} ms.");
                }
                catch (Exception ex)
                {
                    SocketException socket = (ex as AggregateException)?.InnerException as SocketException ?? ex as SocketException;
                    SetError(port, socket != null ? $"Port {port} on {Host}: {socket.Message}" : ex.Message);
                }
                return false;
            }
        }

        private void SetError(int port, string message)
        {
            lock (dErrorMessages) dErrorMessages[port] = message;
        }
    }
}

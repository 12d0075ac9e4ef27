/*
 * Wraps one connection to a broker over UDP, plain TCP or TCP with TLS, with the mode chosen by
 * the constructor and fixed for the object's life. Each member branches first on IsUDP and then on
 * TLS to reach the active transport. The TCP constructor connects at once and, for TLS, runs the
 * handshake in Initialize, where ValidateServerCertificate judges the server certificate, either
 * through CertificateAccessControl's lists or by accepting and recording it. Reachability is
 * reported through the parent's PortPingSuccess and messages through the parent's WriteLog. Close
 * sets the active transport object to null, and IsClosed tests only for that null.
 */
using static MQTT_Library.MQTT;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
namespace Resources
{
    public class MqttNetworkStream
    {
        private NetworkStream NetworkStream;
        private SslStream SslStream;
        private EndPoint RemoteEndPoint;
        /// <summary>
        /// When false, a certificate with policy errors is refused and an error-free one is
        /// accepted and saved to the Accepted folder; when true, even an error-free certificate
        /// must pass the list.
        /// </summary>
        public bool UseAccessControlList { get; set; } = false;    
        /// <summary>
        /// Reads or sets the timeout of whichever transport is active; after Close the backing
        /// object is null and access throws.
        /// </summary>
        public int ReadTimeOut 
        { 
            get
            {
                if (IsUDP)
                    return UdpClient.Client.ReceiveTimeout;
                else
                    return TLS ? SslStream.ReadTimeout : NetworkStream.ReadTimeout;
            }
            set
            {
                if (IsUDP)
                    UdpClient.Client.ReceiveTimeout = value;   
                else if (TLS)
                    SslStream.ReadTimeout = value;
                else
                    NetworkStream.ReadTimeout = value;
            }
        }
        public IPEndPoint UDP_IPEndpoint { get; set; }
        public bool IsUDP { get; set; } = false;
        private static Dictionary<string,UdpClient> UDP_CLIENTS { get; set; } = new Dictionary<string,UdpClient>();    
        public UdpClient UdpClient { get; private set; }
        public TcpClient TcpClient { get; set; }
        public Socket Socket { get; set; }
        public int WriteTimeout
		{
			get 
            {
                if (IsUDP)
                    return UdpClient.Client.SendTimeout;
                else
                    return TLS ? SslStream.WriteTimeout : NetworkStream.WriteTimeout;

            }
            set
            {
                if (IsUDP)
                    UdpClient.Client.SendTimeout = value; 
                else if (TLS)
                    SslStream.WriteTimeout = value;
                else
                    NetworkStream.WriteTimeout = value; 
            }
        }
        public EServer ParentServer { get; set; }
        public X509CertificateCollection Certificate { get; private set; }
        public string CertificatePath { get; private set; }
        /// <summary>
        /// Set only by the TCP constructor; the UDP constructor leaves it false.
        /// </summary>
        bool TLS { get; set; } = false;
        int Port { get; set; }


        /// <summary>
        /// Connection or handshake failures escape the constructor, so no instance is produced for
        /// a broker that cannot be reached or authenticated.
        /// </summary>
        public MqttNetworkStream(string url, bool tls, int port, string certificate_path, EServer parent)
        {
            ParentServer = parent;
            Port = port;
            TLS = tls;
            CertificatePath = certificate_path;
            Initialize(url);
        }

        /// <summary>
        /// UdpClient(host, port) only fixes a default remote address so Send needs no address; no
        /// packet is exchanged, so PortPingSuccess is set without hearing from the broker.
        /// </summary>
        public MqttNetworkStream(EServer parent, string url, int port)
		{
			ParentServer = parent;
            UdpClient = new UdpClient(url, port);

            UdpClient.Client.SendBufferSize = 0;
            Socket = UdpClient.Client;
            RemoteEndPoint = UdpClient.Client.RemoteEndPoint;
            IsUDP = true;
			if (ParentServer is MqttServerPublisher publisher)
				publisher.PortPingSuccess = true;
			else if (ParentServer is MqttServerSubscriber subscribe)
				subscribe.PortPingSuccess = true;

		}

		void Initialize(string broker_address)
        {
            try
            {
                TcpClient = new TcpClient();
                TcpClient.Connect(broker_address, Port);
                // Set right after the TCP connect, before any TLS handshake, so it stays true even
                // when the handshake later fails.
                if (ParentServer is MqttServerPublisher publisher)
                    publisher.PortPingSuccess = true;
                else if(ParentServer is MqttServerSubscriber subscribe)
                    subscribe.PortPingSuccess = true;

				TcpClient.SendBufferSize = 0;
                
                // A refused receive buffer size is ignored and the connection keeps its default
                // size.
                try
                {
					TcpClient.ReceiveBufferSize = MqttServerSubscriber.MaxBufferSize;
				}
                catch (Exception) { }

                NetworkStream = TcpClient.GetStream();
                Socket = TcpClient.Client;
                // Kept for the ReceiveFrom call in Read's plain TCP branch, which needs an
                // EndPoint by reference.
                RemoteEndPoint = TcpClient.Client.RemoteEndPoint;
                if (TLS)
                {
					// leaveInnerStreamOpen is false, so closing SslStream also closes
					// NetworkStream; that is why Close closes only SslStream in TLS mode.
					SslStream = new SslStream(NetworkStream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate));

					// A null result becomes an empty collection, so the handshake goes ahead
					// without a client certificate.
					Certificate = GetMqttServerCertificate(CertificatePath);
					Certificate = Certificate ?? new X509CertificateCollection();

					WriteLog("Attempting to authenticate NetworkStream as Client");
					// broker_address is the host name the server certificate must match; a
					// mismatch reaches ValidateServerCertificate as a policy error, and a false
					// return there makes this call throw, which the general catch rethrows. The
					// last argument turns revocation checking off.
					SslStream.AuthenticateAsClient(broker_address, Certificate, MQTT_Library.MQTT.TLS.Protocol, false);
					if (SslStream.IsAuthenticated)
						WriteLog("NetworkStream is authenticated by the server");
					else
						WriteLog("NetworkStream is not authenticated by the server");
					WriteLog("Finished authenticating NetworkStream as Client");
				}

			}
			catch (SocketException error)
			{
                // A refused connection means the host answered, so it still counts as reachable
                // and the flag is set before the exception is rethrown.
                if(error.ErrorCode == 10061 || error.Message.Contains("No connection could be made because the target machine actively refused it"))
				{
					if (ParentServer is MqttServerPublisher publisher)
						publisher.PortPingSuccess = true;
					else if (ParentServer is MqttServerSubscriber subscribe)
						subscribe.PortPingSuccess = true;
				}
				WriteLog(error);
                throw error;
            }
            catch (Exception error)
            {
                throw error;
            }
        }


        /// <summary>
        /// An explicit path wins: a path whose extension contains "pfx" loads with an empty
        /// password into the machine key store so its private key can sign, and any other path
        /// loads a public certificate. Without a path, every .der or .cer file in the shared certs
        /// folder is added, and an absent or empty folder returns null.
        /// </summary>
        X509CertificateCollection GetMqttServerCertificate(string path)
        {
            X509CertificateCollection certs = new X509CertificateCollection();
			if (!string.IsNullOrEmpty(path))
            {
                if (Path.GetExtension(path).Contains("pfx"))
                    certs.Add(new X509Certificate2(path, "", X509KeyStorageFlags.MachineKeySet));
                else
                    certs.Add(new X509Certificate(path));
                return certs;
            }

            var dirPath = GetOpcExpertCertificate();
            if(dirPath == null || dirPath.Count() == 0)
            {
			   return null;
            }
            else
            {
                foreach (var item in dirPath)
                {
                    certs.Add(new X509Certificate(item));
                }

                return certs;
            }
		}

        /// <summary>
        /// Looks in &lt;assembly folder&gt;\CertificateStores\UA Applications\certs and returns
        /// null when that folder does not exist.
        /// </summary>
        public static IEnumerable<string> GetOpcExpertCertificate()
        {
            var assemblyName1 = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(assemblyName1);
            string assemblyName = Uri.UnescapeDataString(uri.Path);

            string folder = Path.GetDirectoryName(assemblyName);
            string folder1 = folder + "\\";
            folder1 = Path.Combine(folder1, "CertificateStores");
            folder1 = Path.Combine(folder1, "UA Applications");
            folder1 = Path.Combine(folder1, "certs");
            if (!Directory.Exists(folder1))
            { return null; }

            DirectoryInfo d = new DirectoryInfo(folder1);
            return d.GetFiles().Where(f => f.Extension == ".der" || f.Extension == ".cer").Select(f => f.FullName);
        }

        /// <summary>
        /// Returns null when the folder is missing or holds no .der or .cer file.
        /// </summary>
        public static string GetExpertCertificate()
        {
            return GetOpcExpertCertificate()?.FirstOrDefault();
        }

        /// <summary>
        /// Prefers the first local certificate whose Issuer string equals one of the acceptable
        /// issuers exactly, then falls back to the first certificate, and returns null when there
        /// are none.
        /// </summary>
        X509Certificate SelectLocalCertificate(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
		{
			Console.WriteLine("Client is selecting a local certificate.");
			if (acceptableIssuers != null &&
				acceptableIssuers.Length > 0 &&
				localCertificates != null &&
				localCertificates.Count > 0)
			{
				// Use the first certificate that is from an acceptable issuer.
				foreach (X509Certificate certificate in localCertificates)
				{
					string issuer = certificate.Issuer;
					if (Array.IndexOf(acceptableIssuers, issuer) != -1)
						return certificate;
				}
			}
			if (localCertificates != null &&
				localCertificates.Count > 0)
				return localCertificates[0];

			return null;
		}



		/// <summary>
		/// Order of checks: with policy errors and no list, refuse; with the list, log and let the
		/// list decide. A null certificate is refused. Any exception, such as a failed file write,
		/// is logged and the handshake is refused.
		/// </summary>
		bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			try
			{
				if (sslPolicyErrors != SslPolicyErrors.None)
				{
					WriteLog("Certificate error: {0}", sslPolicyErrors);

					if (!UseAccessControlList)
						return false;
					WriteLog("Checking certificate against the access control list...");
				}

				if (certificate == null)
					return false;

				if (UseAccessControlList)
				{
					// A server seen for the first time is written to Rejected and refused, and the
					// handshake keeps failing until its file is moved to Accepted.
					return CertificateAccessControl.AccessControlList(certificate);
				}
					else
				{
					// Runs on every successful handshake, rewriting the same hash-named file each
					// time.
					CertificateAccessControl.AcceptCertificate(certificate);
					return true;
				}
					
			}
			catch (Exception e)
			{ WriteLog(e); }

			return false;
		}
	

        /// <summary>
        /// Only publisher and subscriber parents receive messages; any other parent, or null, drops
        /// them silently.
        /// </summary>
        void WriteLog(Exception error)
        {
			if (ParentServer is MqttServerPublisher publisher)
				publisher.WriteLog(error);
			else if (ParentServer is MqttServerSubscriber subscribe)
				subscribe.WriteLog(error);
		}

        void WriteLog(string format, params object[] obj)
        {
			if (ParentServer is MqttServerPublisher publisher)
				publisher.WriteLog(format,obj);
			else if (ParentServer is MqttServerSubscriber subscribe)
				subscribe.WriteLog(format, obj);
		}

        /// <summary>
        /// Has no effect in UDP mode.
        /// </summary>
        public void SetSendBufferSize(int count)
        {
            if (!IsUDP)
                TcpClient.SendBufferSize = count;
		}
        public void Write(byte[] buffer)
        {
            // A null buffer throws at buffer.Length.
            Write(buffer, 0, buffer.Length);    
        }
        /// <summary>
        /// Plain TCP writes through the socket directly rather than NetworkStream; both belong to
        /// the same connection.
        /// </summary>
        void Write(byte[] buffer, int offset, int count)
        {
            if (IsUDP)
            {
                UdpClient.Client.Send(buffer, offset, count,SocketFlags.None);
            }
            else if(TLS)
                SslStream.Write(buffer, offset, count);
            else
                Socket.Send(buffer, offset, count, SocketFlags.None);
                
        }
        /// <summary>
        /// UDP reads ignore offset and count and fill from index 0 up to the buffer length.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // A UDP datagram larger than the buffer makes Receive throw SocketException instead of
            // returning part of it.
            if (IsUDP)
                return UdpClient.Client.Receive(buffer);
            else if(TLS)
                return SslStream.Read(buffer, offset, count);
            else
                return Socket.ReceiveFrom(buffer, offset, count, SocketFlags.None, ref RemoteEndPoint);

        }
        public bool IsClosed()
        {
            try
            {
                if (IsUDP)
                    return UdpClient == null;
                else if (TLS)
                    return SslStream == null;
                else
                    return NetworkStream == null;
            }
            catch { }

            return false;
        }
        /// <summary>
        /// A second call throws, because the field closed here is set to null.
        /// </summary>
        public void Close()
        {
            if (IsUDP)
            {
                UdpClient.Close();
                UdpClient = null;
            }            
            else if (TLS)
            {
                SslStream.Close();
                SslStream = null;
            }
            else
            {
                NetworkStream.Close();
                NetworkStream = null;
            }
        }

        public bool CanRead()
        {
            if (IsUDP)
                return false;
                return true;
            
        }

        /// <summary>
        /// Returns true in every mode.
        /// </summary>
        public bool CanWrite()
        {
            if (IsUDP)
                return true;
                return true;
            
        }
    }
}

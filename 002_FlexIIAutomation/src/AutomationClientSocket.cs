/*
 * Wraps a TcpClient with one outstanding asynchronous read at a time into a fixed buffer. Each
 * completed read calls the receive handler with the byte count, and the handler reads RawBuffer
 * directly before the next read is issued. A zero-byte read or any exception in the read path
 * calls the close handler and then Dispose. Sends are synchronous writes, and failures are
 * reported through the error handler.
 */
using System;
using System.Net.Sockets;
using System.Threading;


namespace FlexIIAutomation
{
	public class AutomationClientSocket
	{
		private string m_ipAddress = "";

		// private data  
		private NetworkStream		m_networkStream;
		/// <summary>
		/// Created and connected by Connect and released by Disconnect; m_networkStream is its
		/// stream.
		/// </summary>
		private TcpClient			m_tcpClient;
		private AsyncCallback		m_receiveComplete;        
		private AsyncCallback		m_sendComplete;
		private ReceiveHandler		m_receiveHandler; 
		private CloseHandler		m_closeHandler; 
		private ErrorHandler		m_errorHandler; 
		private int					m_port;
		private bool				m_connected;
		private bool				m_disposed;

		// Overlapped Array for receive
		private byte[]			m_rawBuffer;
		/// <summary>
		/// Each read returns at most 8192 bytes, so one protocol message can span several reads.
		/// </summary>
		private const int		m_bufferSize = 8192;

		/// <summary>
		/// Shut down and closed by Disconnect if it is set.
		/// </summary>
		private Socket			m_tcpSocket = null;

		public
		byte[]
		RawBuffer
		{
			// Valid only while the receive handler runs, because the next read overwrites it.
			get { return m_rawBuffer; }
		}

		public
		string
		IpAddress
		{
			get { return m_ipAddress; }
		}

		public
		bool
		IsConnected
		{
			// Set by Connect on success and cleared by Disconnect.
			get { return m_connected; }
		}

		//--------------------------------------------------------------------
		// protoType for receive handler
		//--------------------------------------------------------------------
		public delegate void ReceiveHandler(AutomationClientSocket socket, int byteCount);

		//--------------------------------------------------------------------
		// protoType for close handler
		//--------------------------------------------------------------------
		public delegate void CloseHandler(AutomationClientSocket socket);

		//--------------------------------------------------------------------
		// protoType for error handler
		//--------------------------------------------------------------------
		public delegate void ErrorHandler(AutomationClientSocket socket, string message);

		//--------------------------------------------------------------------
		// constructor 
		//--------------------------------------------------------------------
		public AutomationClientSocket(ReceiveHandler receiveHandler, CloseHandler closeHandler, ErrorHandler errorHandler)
		{
			// allocate overlap event for receive
			m_rawBuffer = new byte[m_bufferSize]; 
			m_receiveHandler = receiveHandler;
			m_closeHandler	= closeHandler;
			m_errorHandler	= errorHandler;

			m_receiveComplete = new AsyncCallback(OnReceiveComplete);
			m_sendComplete = new AsyncCallback(OnSendComplete);

			// The finalizer checks this flag, so Dispose runs at most once through the finalizer.
			m_disposed = false; 
		}

		~AutomationClientSocket()
		{
			if (!m_disposed)
				Dispose();
		}

		//--------------------------------------------------------------------
		// public interface 
		//--------------------------------------------------------------------
		public void Dispose()
		{
			// m_disposed is set only if Disconnect returns without an exception.
			try
			{
				Disconnect();

				m_disposed = true;
			}
			catch (System.Exception exc)
			{
				m_connected = false;
				FlexIIAutomationUtility.LogException("ClientSocket.Dispose", exc);
			}
		}

		internal void LogBuffer(string prefix, byte[] buffer, int count)
		{
			if (FlexIIAutomationUtility.VerboseFilter)
			{
				// Prints the bytes in hex with " - " after every 4 bytes and a line every 32. For
				// 40 bytes, one 32-byte line is written and the last 8 bytes follow after the
				// loop.
				FlexIIAutomationUtility.VerboseTrace("{0} Bytes", count);

				string displayHex = prefix;
				int i = 0;
				while (i < count)
				{
					displayHex += string.Format("{0:X2}", buffer[i++]);
					if (i % 4 == 0) displayHex += " - ";
					if (i % 32 == 0)
					{
						FlexIIAutomationUtility.VerboseTrace(displayHex);
						displayHex = prefix;
					}
				}
				FlexIIAutomationUtility.SystemTrace(displayHex);
			}
		}

		void OnReceiveComplete(IAsyncResult result)
		{
			try
			{
				// Serializes read completion, the handler call and the next BeginRead on this
				// object.
				lock (this)
				{
					FlexIIAutomationUtility.VerboseTrace("Client Socket OnReceiveComplete - Complete:{0}, Synchronous{1}", result.IsCompleted, result.CompletedSynchronously);

					// get bytecount
					if (m_networkStream.CanRead)
					{
						int byteCount = m_networkStream.EndRead(result);
						FlexIIAutomationUtility.VerboseTrace("Message Received - {0} Bytes", byteCount);

						// Zero bytes means the peer closed, and the throw sends control to the
						// close path.
						if (byteCount > 0)
						{
							// do whatever your want with receive data here
							try
							{
								LogBuffer(" << ", m_rawBuffer, byteCount);
								// Handler exceptions are logged and swallowed, so reading
								// continues.
								m_receiveHandler(this, byteCount);
							}
							catch (System.Exception e)
							{
								FlexIIAutomationUtility.LogException("ClientSocket.OnReceiveComplete", e);
							}
						}
						else
						{
							FlexIIAutomationUtility.ErrorTrace("ClientSocket: Remote Port Closed");
							throw new System.Exception("ShutDown");
						}
					}
					// make another receive request
					Receive();
				}
			}
			catch (System.Exception e)
			{
				try
				{
					FlexIIAutomationUtility.LogException("ClientSocket.OnReceiveComplete", e);
					// If the close handler itself throws, the error handler gets the original
					// exception's message instead.
					m_closeHandler(this);
				}
				catch (System.Exception exc)
				{
					FlexIIAutomationUtility.LogException("ClientSocket.OnReceiveComplete", exc);
					m_errorHandler(this, e.Message);
				}
				Dispose();
			}
		}

		void OnSendComplete(IAsyncResult result)
		{
			try
			{
				if (m_networkStream.CanWrite)
					m_networkStream.EndWrite(result);
			}
			catch (System.Exception e)
			{
				FlexIIAutomationUtility.LogException("ClientSocket.OnSendComplete", e);
				Disconnect();
				m_errorHandler(this, e.Message);
			}
		}

		public void Connect(string ipAddress, int port)
		{
			FlexIIAutomationUtility.SystemTrace("Client Socket - Connect - {0} Port = {1}", ipAddress, port);
			try
			{
				m_ipAddress = ipAddress;
				m_port = port;

				// entry ip address
				m_tcpClient = new TcpClient (m_ipAddress, m_port);
				m_networkStream = m_tcpClient.GetStream();
				// Lingering is off, so Close returns at once without waiting for unsent data;
				// NoDelay sends small packets without batching.
				m_tcpClient.LingerState = new LingerOption(false, 0);
				m_tcpClient.NoDelay = true;
				
				m_connected = true;
				// The first read starts here, so data can arrive on another thread before Connect
				// returns.
				Receive();
			}
			catch (System.Exception e)
			{
				FlexIIAutomationUtility.LogException("ClientSocket.Connect", e);
				// A failed connect leaves IsConnected false and reports through the error handler.
				Disconnect();
				m_errorHandler(this, e.Message);
			}
		}

		public void Disconnect()
		{
			FlexIIAutomationUtility.SystemTrace("Client Socket - Disconnect");

			// Each resource is checked for null, so repeated calls do no harm.
			if (m_networkStream != null)
			{
				m_networkStream.Close();
				m_networkStream = null;
			}
			if (m_tcpClient != null)
			{
				m_tcpClient.Close();
				m_tcpClient = null;
			}
			if (m_tcpSocket != null)
			{
				m_tcpSocket.Shutdown(SocketShutdown.Both);
				m_tcpSocket.Close();
				m_tcpSocket = null;
			}

			m_connected = false;
		}

		public void Send(byte[] rawBuffer)
		{
			FlexIIAutomationUtility.VerboseTrace("Message Sent: {0} Bytes", rawBuffer.GetLength(0));
			LogBuffer(" >> ", rawBuffer, rawBuffer.GetLength(0));

			// The write is synchronous, and exceptions from Write are not caught here.
			if ((m_networkStream != null) && m_networkStream.CanWrite)
				m_networkStream.Write(rawBuffer, 0, rawBuffer.GetLength(0));
			else
			{
				FlexIIAutomationUtility.ErrorTrace("ClientSocket: Send Failed - Socket Closed");
				m_errorHandler(this, "ClientSocket: Send Failed - Socket Closed");
			}
		}

		//--------------------------------------------------------------------
		// receive 
		//--------------------------------------------------------------------
		public void Receive()
		{
			// make sure we still exist
			if ((m_networkStream != null) && m_networkStream.CanRead)
				m_networkStream.BeginRead(m_rawBuffer, 0, m_bufferSize, m_receiveComplete, null);
			else
			{
				FlexIIAutomationUtility.ErrorTrace("ClientSocket: Receive Failed - Socket Closed");
				m_errorHandler(this, "ClientSocket: Receive Failed - Socket Closed");
			}
		}
	}
}

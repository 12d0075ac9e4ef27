/*
 * A Windows Forms UDP test server that streams numbered, padded text messages to whichever client
 * last wrote to its port. Server_Load runs Start on a background thread; Start binds the socket
 * and launches ServerReceive. ServerReceive reads datagrams, records their sender in Remote and
 * feeds the text to ParseMessage. When a "Connecting=True" item arrives while not yet connected,
 * ConnectToClient starts SendMessages, which paces "Count=" messages at pSpeed per second or sends
 * them back to back. The UI timer refreshes the statistics labels and, while disconnected,
 * restarts everything through Reconnect; the counters and flags are plain fields shared by these
 * threads without locks.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Network
{
	public class Server : System.Windows.Forms.Form
	{
		private TextBox tb_Port;
		private Label label6;
		private Button btn_Reset;
		private Button btn_Cancel;
		private GroupBox groupBox4;
		private byte[] SendingData;
		private byte[] ReceivingData;
		/// <summary>
		/// Padding template built by ParseMessage from a MessageSize item; while it is null,
		/// SendMessage sends nothing.
		/// </summary>
		string testingstring;
		private bool bReconnecting = false;
		/// <summary>
		/// Placeholder until ServerReceive's ReceiveFrom overwrites it with the sender of each
		/// datagram; SendTo always targets this value.
		/// </summary>
		private EndPoint Remote = null;
		private Socket newsock = null;
		private int MaxBurstMessages;
		private DateTime ConnetedTime;
		private int iBurstMessages;
		private int iPadSize;
		private int NumperSec;
		private TimeSpan Uptime;
		private int iMessageParameter;
		string StringToSendOnWire;
		TimeSpan TotalRunTime;
		TimeSpan TotalWaitTime;
		TimeSpan OneSecCheckAlive;
		private bool bPaused = false;
		private bool bStop = false;
		/// <summary>
		/// Number of the next message; it starts at 1, so the count of messages sent is iCount - 1,
		/// which is what the timer displays.
		/// </summary>
		private int iCount = 1;
		// Largest payload a single IPv4 UDP datagram can carry.
		private const int MaxUdpPayload = 65507;
		public bool FormActive = false;
		/// <summary>
		/// When true, SendMessages sends one message per loop pass with no rate calculation.
		/// </summary>
		public bool pMaxSpeed { get; set; }

		/// <summary>
		/// Target messages per second; ConnectToClient copies it into NumperSec and divides by it.
		/// </summary>
		public int pSpeed { get; set; }
		public int pMessageSize { get; set; }

		public enum ConnectionStates
		{
			Connected,
			Disconnected
		};
		private ConnectionStates ConnectionState = ConnectionStates.Disconnected;
		public enum ServerStates
		{
			WaitingForConnection,
			Paused,
			SendingData,
			Stopped
		};
		private ServerStates ServerState = ServerStates.WaitingForConnection;
		private System.Windows.Forms.Button btn_Pause;
		private Thread ReceiveThread;
		private System.Windows.Forms.Timer timer1;
		private Thread tMainThread;
		private System.Windows.Forms.Label lb_ConnectionState;
		private System.Windows.Forms.Label lb_ServerState;
		private System.Windows.Forms.TextBox tb_Message;
		private Label label4;
		private Label label23;
		private Label label16;
		private Label label15;
		private Label label13;
		private Label lb_MaxBurst;
		private Label lb_Burst;
		private Label lb_TotalRunTime;
		private Label lb_StartedAt;
		private Label lb_TotalMessages;
		private Label label7;
		private Label label8;
		private Label label3;
		private Label lb_MessageSpeed;
		private Label lb_MessageSize;
		private Label label5;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Server()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			FormActive = true;
		}


		private void ConnectToClient()
		{
			// Kept in UTC; SendMessages converts it to local time before measuring uptime against
			// DateTime.Now.
			ConnetedTime = DateTime.UtcNow;
			SetStartTime(ConnetedTime.ToString());
			int interval = 1000 / pSpeed;
			NumperSec = pSpeed;
			iPadSize = pMessageSize;
			ServerState = ServerStates.SendingData;
			ConnectionState = ConnectionStates.Connected;
			ServerStarted();
			// Sending runs on its own background thread so the receive loop can keep reading
			// client commands.
			var tReceiveMessages = new Thread(SendMessages);
			tReceiveMessages.IsBackground = true;
			tReceiveMessages.Start();
		}

		private void Start()
		{
			try
			{
				// Same resets as ResetServerValues, so a restart begins counting from message 1.
				iCount = 1;
				bStop = false;
				bPaused = false;
				iBurstMessages = 0;
				MaxBurstMessages = 0;
				int iPort = 0;

				try
				{
					// On failure the state becomes Stopped and Reconnect is asked for a fresh
					// start.
					iPort = Int32.Parse(tb_Port.Text);
				}
				catch (Exception ex)
				{
					ServerState = ServerStates.Stopped;
					Debugging.LogTrace.WriteError("There was an error trying to parse the port number. Exception : " + ex.ToString());
					Reconnect();
				}
				IPEndPoint ipep = new IPEndPoint(IPAddress.Any, iPort);
				newsock = new Socket(AddressFamily.InterNetwork,SocketType.Dgram, ProtocolType.Udp);
				// ReuseAddress lets a socket created by a restart bind the port again while the
				// previous one is still closing.
				newsock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				try
				{
					newsock.Bind(ipep);
				}
				catch (Exception ex)
				{
					ServerState = ServerStates.Stopped;
					Debugging.LogTrace.WriteError("There was an error trying to bind the server socket. Exception : " + ex.ToString());
					Reconnect();
				}

				// Any IP will do,
				IPEndPoint currentanyip = new IPEndPoint(IPAddress.Any, iPort);
				EndPoint currentRemote = (EndPoint)currentanyip;
				Remote = currentRemote;
				Uptime = new TimeSpan();
				StringToSendOnWire = "";
				ServerState = ServerStates.WaitingForConnection;

				// Start server thread to receive port and connection communications
				try
				{
					try
					{
						// The previous receive loop is aborted and given a second to end before a
						// new one reads from the socket.
						if (ReceiveThread != null && ReceiveThread.IsAlive)
						{
							ReceiveThread.Abort();
							ReceiveThread = null;
							Thread.Sleep(1000);
						}
					}
					catch (Exception ex)
					{
						Debugging.LogTrace.WriteError("Caught an error in Start() on the abort statement. Exception: " + ex.ToString());
					}
				}
				finally
				{
					try
					{
						ReceiveThread = new Thread(ServerReceive);
						ReceiveThread.IsBackground = true;
						ReceiveThread.Start();
					}
					catch (Exception ex)
					{
						Debugging.LogTrace.WriteError("Caught an error in Start() on the finally statement. Exception: " + ex.ToString());
					}
				}
			}
			catch (ThreadAbortException)
			{

			}
			catch (Exception ex)
			{
				Debugging.LogTrace.WriteError("Caught an error in the Start() method. Exception: " + ex.ToString());
			}
		}

		private void Stop()
		{
			try
			{
				if (newsock != null)
				{
					ServerState = ServerStates.Stopped;
					// The client is told the server stopped before the socket closes, because
					// SendMessage needs an open socket.
					string sendDisconn = "Count=" + iCount.ToString() + ",ServerState=" + ServerState.ToString();
					SendMessage(sendDisconn);
					bPaused = false;
					// bStop ends the SendMessages loop; clearing bPaused first releases it if it
					// is spinning in its pause wait.
					bStop = true;
					newsock.Shutdown(SocketShutdown.Both);
					newsock.Close();
				}

			}
			catch
			{
				// Closing is retried even when the send or Shutdown failed, so the port is
				// released for the next Start.
				try
				{
					try
					{
						newsock.Shutdown(SocketShutdown.Both);
					}
					catch
					{
					}
					newsock.Close();
				}
				catch
				{
				}
			}
			ConnectionState = ConnectionStates.Disconnected;
			btn_Pause.Enabled = false;
			btn_Reset.Enabled = false;
		}

		private void Reconnect()
		{
			// Stop and the thread restart can lead back here, so a reconnect already under way is
			// not started twice.
			if (bReconnecting)
				return;

			try
			{
				// Reconnect touches buttons, so calls from worker threads are re-run on the UI
				// thread through tb_Port.
				if (tb_Port.InvokeRequired)
				{
					delvoidvoid d = new delvoidvoid(Reconnect);
					tb_Port.Invoke(d);
					return;
				}
				bReconnecting = true;
				Stop();

				try
				{
					try
					{
						// The old Start thread is aborted and given 500 ms to end before a new one
						// is started.
						if (tMainThread != null && tMainThread.IsAlive)
						{
							tMainThread.Abort();
							tMainThread = null;
							Thread.Sleep(500);
						}
					}
					catch (Exception ex)
					{
						Debugging.LogTrace.WriteError("Caught an error in Start() on the abort statement. Exception: " + ex.ToString());
					}
				}
				finally
				{
					try
					{
						tMainThread = new Thread(Start);
						tMainThread.IsBackground = true;
						tMainThread.Start();
					}
					catch (Exception ex)
					{
						Debugging.LogTrace.WriteError("Caught an error in Start() on the finally statement. Exception: " + ex.ToString());
					}
				}

				btn_Pause.Enabled = true;
				btn_Reset.Enabled = true;
				bReconnecting = false;
			}
			catch (Exception ex)
			{
				ServerState = ServerStates.Stopped;
				Debugging.LogTrace.WriteError("There was an exception caught in the reconnect method. Exception: " + ex.ToString());
			}
		}

		public delegate void delvoidvoid();

		private void SendMessages()
		{
			try
			{
				while (!bStop)
				{
					if (pMaxSpeed)
					{
						iBurstMessages = 1;
					}
					else
					{
						Uptime = DateTime.Now - ConnetedTime.ToLocalTime();
						// Messages due so far minus messages already sent, plus one. Example:
						// NumperSec 100 and uptime 2500 ms give 250 due; with iCount 240 (239
						// sent) the burst is 250 - 238 = 12.
						iBurstMessages = (int)((long)Uptime.TotalMilliseconds * (long)NumperSec / 1000) - (iCount - 2);
						// MaxBurstMessages only grows; a negative burst, which means sending is
						// ahead of schedule, becomes 0.
						if (iBurstMessages > MaxBurstMessages)
							MaxBurstMessages = iBurstMessages;
						else if (iBurstMessages < 0)
							iBurstMessages = 0;
					}

					// Settings are read once per burst, so a change from ParseMessage shows up
					// from the next burst on.
					string sPadding = pMessageSize.ToString();
					string sMaxSpeed = pMaxSpeed.ToString();
					string sSpeed = pSpeed.ToString();
					string sSend = "";
					for (int i = 0; i < iBurstMessages; i++)
					{
						if (bStop)
							return;
						else if (i == 0)
						{
							// Only the first message of a burst carries a status field, rotated by
							// iMessageParameter: the first burst sends ServerState (the default
							// resets the index to 0), then bursts send items 1 to 6, then the
							// cycle repeats.
							sSend = "Count=" + iCount.ToString();
							switch (iMessageParameter)
							{
								case 1:
									sSend += ",MessageSize=" + sPadding;
									break;
								case 2:
									sSend += ",MaxSpeed=" + sMaxSpeed;
									break;
								case 3:
									sSend += ",Speed=" + sSpeed;
									break;
								case 4:
									sSend += ",Burst=" + iBurstMessages.ToString();
									break;
								case 5:
									sSend += ",MaxBurst=" + MaxBurstMessages.ToString();
									break;
								case 6:
									sSend += ",ConnectedAt=" + ConnetedTime.ToString();
									break;
								default:
									sSend += ",ServerState=" + ServerState.ToString();
									iMessageParameter = 0;
									break;
							}
							iMessageParameter++;
						}
						else
							sSend = "Count=" + iCount.ToString();

						// Busy-waits while paused, by the Pause button or the Pause method, before
						// sending the next message.
						while (bPaused)
						{
						}

						SendMessage(sSend);
					}
				}
			}
			catch (Exception ex)
			{
				ServerState = ServerStates.Stopped;
				// ObjectDisposedException is expected once Stop has closed the socket and is
				// ignored; any other error is logged and triggers a reconnect.
				if ((ex is ObjectDisposedException) == false)
				{
					Debugging.LogTrace.WriteError("There was an error in the main start method for the server. Exception: " + ex.ToString());
					if (newsock != null && ServerState != ServerStates.WaitingForConnection)
					{
						Reconnect();
					}
				}
			}
		}

		private void SendMessage(string stringtoSend)
		{
			// The message overwrites the start of the padding, so the datagram length stays the
			// padding length. Example: 10 NUL characters and "Count=5" give "Count=5" plus 3 NULs;
			// with padding of 4, the result is the truncated "Coun".
			StringToSendOnWire = testingstring;

			if (StringToSendOnWire == null)
				return;
			StringToSendOnWire = StringToSendOnWire.Insert(0, stringtoSend);
			StringToSendOnWire = StringToSendOnWire.Remove(StringToSendOnWire.Length - stringtoSend.Length, stringtoSend.Length);
			SendingData = System.Text.Encoding.ASCII.GetBytes(StringToSendOnWire);
			int iReallySent = newsock.SendTo(SendingData, SendingData.Length, SocketFlags.None, Remote);
			System.Diagnostics.Trace.WriteLine("SERVER: " + iReallySent.ToString() + " - " + stringtoSend);
			// Control replies from Stop, ParseMessage and the Pause button also advance the count.
			iCount++;
		}

		private void ServerReceive()
		{
			try
			{
				// Any IP will do,
				int iPort = 0;
				iPort = Int32.Parse(tb_Port.Text);
				IPEndPoint ipep = new IPEndPoint(IPAddress.Any, iPort);
				EndPoint ep = (EndPoint)ipep;
			}
			catch
			{
			}
			try
			{
				// Loop for client indefinitely
				while (true)
				{
					// Receive the next reply from the endpoint
					ReceivingData = new byte[1024];
					// ReceiveFrom replaces Remote with this datagram's sender, so replies and
					// streamed messages go to the client heard from most recently.
					int iRecv = newsock.ReceiveFrom(ReceivingData, ref Remote);
					// The whole 1024-byte buffer is decoded and NUL characters are stripped, which
					// also removes padding from a padded client message.
					string receive = System.Text.Encoding.ASCII.GetString(ReceivingData, 0, ReceivingData.Length);
					receive = receive.Replace("\0", string.Empty);
					// A client is connected once: later Connecting items only reach ParseMessage.
					if (ParseMessage(receive) && ConnectionState != ConnectionStates.Connected)
					{
						ConnectToClient();
					}
					Thread.Sleep(100);
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// While not stopping, a receive error restarts the server; during Stop, the error
				// caused by the closed socket is only logged.
				ServerState = ServerStates.Stopped;
				if (bStop == false)
					Reconnect();
				else
					Debugging.LogTrace.WriteError("There was an exception in ServerReceive(). Exception: " + ex.ToString());
			}
		}
		#region "Testing and Parsing"
		/// <summary>
		/// Spins until TotalRunTime, which only timer1_Tick advances, has moved on by
		/// iMilliseconds, holding SendMessages in its pause wait meanwhile.
		/// </summary>
		private void Pause(int iMilliseconds)
		{
			bPaused = true;
			TimeSpan StartingPause = TotalRunTime;

			while ((TotalRunTime.TotalMilliseconds - StartingPause.TotalMilliseconds) < iMilliseconds)
			{
			}

			bPaused = false;
		}

		/// <summary>
		/// Handles the two bare commands, or else comma-separated key=value items; items that do
		/// not split into exactly two parts are ignored. Returns true only when an item
		/// "Connecting=True" is present.
		/// </summary>
		private bool ParseMessage(string Message)
		{
			bool bSetMaxSpeed = false;
			if (Message == "Disconnecting")
			{
				Reconnect();
			}
			else if (Message == "ServerState")
			{
				SendMessage("Count=" + iCount.ToString() + ",ServerState=" + ServerState.ToString());
			}
			else
			{
				string[] split = Message.Split(',');
				foreach (string s in split)
				{
					string[] parameters = s.Split('=');
					if (parameters.Count() == 2)
					{
						switch (parameters[0])
						{
							case "Connecting":
								if (parameters[1] == "True")
									bSetMaxSpeed = true;
								break;
							case "MessageSize":
								// Counters restart for each size change, so burst pacing begins
								// again from message 1.
								ResetServerValues();
								// A non-numeric value throws out to ServerReceive, whose handler
								// restarts the server through Reconnect.
								int iNewPadSize = Int32.Parse(parameters[1]);
								if (iNewPadSize < 0 || iNewPadSize > MaxUdpPayload)
								{
									Debugging.LogTrace.WriteError("The client sent the server a message size out of range. Message: " + Message);
									break;
								}
								iPadSize = iNewPadSize;
								if (ConnectionState == ConnectionStates.Connected)
								{
									// The confirmation is sent before testingstring is replaced,
									// so it still goes out at the old padded size.
									SendMessage("Count=" + iCount.ToString() + ",NewMessageSize=" + iPadSize.ToString());
								}
								testingstring = new string('\0', iPadSize);
								pMessageSize = iPadSize;
								break;
							case "MaxSpeed":
								ResetServerValues();
								// Any value other than "true", ignoring case, turns maximum speed
								// off.
								pMaxSpeed = (parameters[1].ToLower() == "true") ? true : false;
								break;
							case "Speed":
								ResetServerValues();
								int iNewSpeed = Int32.Parse(parameters[1]);
								// Zero or negative speeds are rejected; NumperSec is then left
								// unchanged.
								if (iNewSpeed <= 0)
								{
									Debugging.LogTrace.WriteError("The client sent the server a speed out of range. Message: " + Message);
									break;
								}
								NumperSec = iNewSpeed;
								pSpeed = NumperSec;
								break;
							case "MessageText":
								SetMessage(parameters[1]);
								break;
							default:
								Debugging.LogTrace.WriteError("The client send the server unknown info to use. Message: " + Message);
								break;
						}
					}
				}
			}
			return bSetMaxSpeed;
		}

		/// <summary>
		/// Returns the first IPv4 address of the local host, or an empty string if it has none.
		/// </summary>
		private static string GetMyIPAddress()
		{
			string ipadd = "";
			IPHostEntry host;
			host = Dns.GetHostEntry(Dns.GetHostName());
			foreach (IPAddress ip in host.AddressList)
			{
				if (ip.AddressFamily.ToString() == "InterNetwork")
				{
					ipadd = ip.ToString();
					break;
				}
			}
			return ipadd;
		}

		public delegate void delvoidint(int i);
		public delegate void delvoidbool(bool b);
		public delegate void delvoidString(string i);
		private void ResetServerValues()
		{
			iCount = 1;
			bStop = false;
			bPaused = false;
			iBurstMessages = 0;
			MaxBurstMessages = 0;
		}

		/// <summary>
		/// Like SetStartTime and ServerStarted, this re-invokes itself on the UI thread through
		/// lb_MessageSize when called from a worker thread.
		/// </summary>
		private void SetMessage(string sMessage)
		{
			if (lb_MessageSize.InvokeRequired)
			{
				delvoidString d = new delvoidString(SetMessage);
				lb_MessageSize.Invoke(d, new object[] { sMessage });
			}
			else
				tb_Message.Text = sMessage;
		}

		private void SetStartTime(string sStartTime)
		{
			if (lb_MessageSize.InvokeRequired)
			{
				delvoidString d = new delvoidString(SetStartTime);
				lb_MessageSize.Invoke(d, new object[] { sStartTime });
			}
			else
			{
				// The value arrives as the string form of the UTC connect time; it is parsed back
				// so the label can show local time.
				DateTime TimeToSwitch = DateTime.Parse(sStartTime);
				lb_StartedAt.Text = TimeToSwitch.ToLocalTime().ToString();

			}
		}

		private void ServerStarted()
		{
			if (lb_MessageSize.InvokeRequired)
			{
				delvoidvoid d = new delvoidvoid(ServerStarted);
				lb_MessageSize.Invoke(d, new object[] { });
			}
			else
				btn_Reset.Enabled = true;
		}

		#endregion "Testing and Parsing"

		private void btn_Stop_Click(object sender, EventArgs e)
		{
			btn_Reset.Enabled = false;
			Reconnect();
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			if (newsock != null)
			{
				Console.WriteLine("Stopping client");
				Stop();
			}
			Close();
		}

		private void btn_Pause_Click(object sender, EventArgs e)
		{
			// The assignment toggles bPaused and its new value selects the state that is reported
			// to the client.
			if (bPaused = !bPaused)
				ServerState = ServerStates.Paused;
			else
				ServerState = ServerStates.SendingData;
			string sendPause = "Count=" + iCount.ToString() + ",ServerState=" + ServerState.ToString();
			SendMessage(sendPause);
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			if (ServerState == ServerStates.SendingData && ConnectionState == ConnectionStates.Connected)
			{
				// Each tick counts as 100 ms, so the run time shown follows the number of ticks,
				// not the wall clock.
				OneSecCheckAlive = OneSecCheckAlive.Add(new TimeSpan(0, 0, 0, 0, 100));
				TotalRunTime = TotalRunTime.Add(new TimeSpan(0, 0, 0, 0, 100));
				lb_TotalRunTime.Text = TotalRunTime.Hours.ToString("00") +
										":" + TotalRunTime.Minutes.ToString("00") +
										":" + TotalRunTime.Seconds.ToString("00");
			}
			else if (ConnectionState == ConnectionStates.Disconnected)
			{
				// Once the accumulated wait passes 5000 ms while disconnected, the wait restarts
				// from zero and the server is rebuilt.
				if (TotalWaitTime.TotalMilliseconds > 5000)
				{
					TotalWaitTime = new TimeSpan(0, 0, 0, 0, 0);
					Reconnect();
				}
				TotalWaitTime = TotalWaitTime.Add(new TimeSpan(0, 0, 0, 0, 100));
			}
			lb_TotalMessages.Text = (iCount - 1).ToString("N0");
			lb_Burst.Text = iBurstMessages.ToString("N0");
			lb_ConnectionState.Text = ConnectionState.ToString();
			if (ServerState == ServerStates.WaitingForConnection)
				lb_ServerState.Text = "Waiting For Connection";
			else if (ServerState == ServerStates.SendingData)
				lb_ServerState.Text = "Sending Data";
			else
				lb_ServerState.Text = ServerState.ToString();
			lb_MaxBurst.Text = MaxBurstMessages.ToString("N0");
			lb_MessageSize.Text = pMessageSize.ToString() + " bytes";
			if (pMaxSpeed)
				lb_MessageSpeed.Text = "Sending at Maximum Speed";
			else
				lb_MessageSpeed.Text = pSpeed.ToString("N0") + " messages per second";
		}

		private void Server_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stop tells the client the server is going away and closes the socket before the form
			// closes.
			Stop();
			FormActive = false;
		}

		private void Server_Load(object sender, EventArgs e)
		{
			// Start runs off the UI thread because it can sleep while waiting for an old receive
			// thread to end.
			tMainThread = new Thread(Start);
			tMainThread.IsBackground = true;
			tMainThread.Start();
			btn_Pause.Enabled = true;
			btn_Reset.Enabled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only designer components are released here; the socket is closed by Stop from
			// FormClosing.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Server));
			this.tb_Port = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.btn_Reset = new System.Windows.Forms.Button();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.lb_MessageSize = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.lb_MessageSpeed = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.lb_ServerState = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.lb_ConnectionState = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.lb_MaxBurst = new System.Windows.Forms.Label();
			this.lb_Burst = new System.Windows.Forms.Label();
			this.lb_TotalRunTime = new System.Windows.Forms.Label();
			this.lb_StartedAt = new System.Windows.Forms.Label();
			this.lb_TotalMessages = new System.Windows.Forms.Label();
			this.btn_Pause = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.tb_Message = new System.Windows.Forms.TextBox();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// tb_Port
			// 
			this.tb_Port.Location = new System.Drawing.Point(84, 6);
			this.tb_Port.Name = "tb_Port";
			this.tb_Port.Size = new System.Drawing.Size(53, 20);
			this.tb_Port.TabIndex = 0;
			this.tb_Port.Text = "50888";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(7, 9);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(71, 13);
			this.label6.TabIndex = 6;
			this.label6.Text = "Listen on port";
			// 
			// btn_Reset
			// 
			this.btn_Reset.Location = new System.Drawing.Point(124, 228);
			this.btn_Reset.Name = "btn_Reset";
			this.btn_Reset.Size = new System.Drawing.Size(53, 23);
			this.btn_Reset.TabIndex = 3;
			this.btn_Reset.Text = "&Reset";
			this.btn_Reset.UseVisualStyleBackColor = true;
			this.btn_Reset.Click += new System.EventHandler(this.btn_Stop_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Location = new System.Drawing.Point(195, 228);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(53, 23);
			this.btn_Cancel.TabIndex = 4;
			this.btn_Cancel.Text = "&Close";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.lb_MessageSize);
			this.groupBox4.Controls.Add(this.label5);
			this.groupBox4.Controls.Add(this.label7);
			this.groupBox4.Controls.Add(this.label8);
			this.groupBox4.Controls.Add(this.label3);
			this.groupBox4.Controls.Add(this.lb_MessageSpeed);
			this.groupBox4.Controls.Add(this.label4);
			this.groupBox4.Controls.Add(this.lb_ServerState);
			this.groupBox4.Controls.Add(this.label23);
			this.groupBox4.Controls.Add(this.label16);
			this.groupBox4.Controls.Add(this.lb_ConnectionState);
			this.groupBox4.Controls.Add(this.label15);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.lb_MaxBurst);
			this.groupBox4.Controls.Add(this.lb_Burst);
			this.groupBox4.Controls.Add(this.lb_TotalRunTime);
			this.groupBox4.Controls.Add(this.lb_StartedAt);
			this.groupBox4.Controls.Add(this.lb_TotalMessages);
			this.groupBox4.Location = new System.Drawing.Point(10, 31);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(272, 167);
			this.groupBox4.TabIndex = 30;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Connection Statistics";
			// 
			// lb_MessageSize
			// 
			this.lb_MessageSize.AutoSize = true;
			this.lb_MessageSize.Location = new System.Drawing.Point(110, 140);
			this.lb_MessageSize.Name = "lb_MessageSize";
			this.lb_MessageSize.Size = new System.Drawing.Size(59, 13);
			this.lb_MessageSize.TabIndex = 58;
			this.lb_MessageSize.Text = "1024 bytes";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 140);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(77, 13);
			this.label5.TabIndex = 57;
			this.label5.Text = "Message size :";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 125);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(87, 13);
			this.label7.TabIndex = 56;
			this.label7.Text = "Message Speed:";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 31);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(69, 13);
			this.label8.TabIndex = 55;
			this.label8.Text = "Server State:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(92, 13);
			this.label3.TabIndex = 54;
			this.label3.Text = "Connection State:";
			// 
			// lb_MessageSpeed
			// 
			this.lb_MessageSpeed.AutoSize = true;
			this.lb_MessageSpeed.Location = new System.Drawing.Point(110, 125);
			this.lb_MessageSpeed.Name = "lb_MessageSpeed";
			this.lb_MessageSpeed.Size = new System.Drawing.Size(139, 13);
			this.lb_MessageSpeed.TabIndex = 32;
			this.lb_MessageSpeed.Text = "Sending at Maximum Speed";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 45);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(81, 13);
			this.label4.TabIndex = 53;
			this.label4.Text = "Messages sent:";
			// 
			// lb_ServerState
			// 
			this.lb_ServerState.AutoSize = true;
			this.lb_ServerState.Location = new System.Drawing.Point(110, 31);
			this.lb_ServerState.Name = "lb_ServerState";
			this.lb_ServerState.Size = new System.Drawing.Size(47, 13);
			this.lb_ServerState.TabIndex = 42;
			this.lb_ServerState.Text = "Stopped";
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.Location = new System.Drawing.Point(12, 61);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(84, 13);
			this.label23.TabIndex = 52;
			this.label23.Text = "Connected time:";
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(12, 77);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(74, 13);
			this.label16.TabIndex = 51;
			this.label16.Text = "Total run time:";
			// 
			// lb_ConnectionState
			// 
			this.lb_ConnectionState.AutoSize = true;
			this.lb_ConnectionState.Location = new System.Drawing.Point(110, 16);
			this.lb_ConnectionState.Name = "lb_ConnectionState";
			this.lb_ConnectionState.Size = new System.Drawing.Size(73, 13);
			this.lb_ConnectionState.TabIndex = 40;
			this.lb_ConnectionState.Text = "Disconnected";
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(12, 93);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(85, 13);
			this.label15.TabIndex = 50;
			this.label15.Text = "Burst Messages:";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(12, 109);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(57, 13);
			this.label13.TabIndex = 49;
			this.label13.Text = "Max Burst:";
			// 
			// lb_MaxBurst
			// 
			this.lb_MaxBurst.AutoSize = true;
			this.lb_MaxBurst.Location = new System.Drawing.Point(110, 109);
			this.lb_MaxBurst.Name = "lb_MaxBurst";
			this.lb_MaxBurst.Size = new System.Drawing.Size(0, 13);
			this.lb_MaxBurst.TabIndex = 48;
			// 
			// lb_Burst
			// 
			this.lb_Burst.AutoSize = true;
			this.lb_Burst.Location = new System.Drawing.Point(110, 93);
			this.lb_Burst.Name = "lb_Burst";
			this.lb_Burst.Size = new System.Drawing.Size(0, 13);
			this.lb_Burst.TabIndex = 47;
			// 
			// lb_TotalRunTime
			// 
			this.lb_TotalRunTime.AutoSize = true;
			this.lb_TotalRunTime.Location = new System.Drawing.Point(110, 77);
			this.lb_TotalRunTime.Name = "lb_TotalRunTime";
			this.lb_TotalRunTime.Size = new System.Drawing.Size(62, 13);
			this.lb_TotalRunTime.TabIndex = 46;
			this.lb_TotalRunTime.Text = "Not running";
			// 
			// lb_StartedAt
			// 
			this.lb_StartedAt.AutoSize = true;
			this.lb_StartedAt.Location = new System.Drawing.Point(110, 61);
			this.lb_StartedAt.Name = "lb_StartedAt";
			this.lb_StartedAt.Size = new System.Drawing.Size(78, 13);
			this.lb_StartedAt.TabIndex = 45;
			this.lb_StartedAt.Text = "Not connected";
			// 
			// lb_TotalMessages
			// 
			this.lb_TotalMessages.AutoSize = true;
			this.lb_TotalMessages.Location = new System.Drawing.Point(110, 45);
			this.lb_TotalMessages.Name = "lb_TotalMessages";
			this.lb_TotalMessages.Size = new System.Drawing.Size(0, 13);
			this.lb_TotalMessages.TabIndex = 31;
			// 
			// btn_Pause
			// 
			this.btn_Pause.Location = new System.Drawing.Point(53, 228);
			this.btn_Pause.Name = "btn_Pause";
			this.btn_Pause.Size = new System.Drawing.Size(53, 23);
			this.btn_Pause.TabIndex = 2;
			this.btn_Pause.Text = "&Pause";
			this.btn_Pause.UseVisualStyleBackColor = true;
			this.btn_Pause.Click += new System.EventHandler(this.btn_Pause_Click);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// tb_Message
			// 
			this.tb_Message.Enabled = false;
			this.tb_Message.Location = new System.Drawing.Point(25, 203);
			this.tb_Message.Name = "tb_Message";
			this.tb_Message.Size = new System.Drawing.Size(251, 20);
			this.tb_Message.TabIndex = 1;
			// 
			// Server
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(297, 257);
			this.Controls.Add(this.tb_Message);
			this.Controls.Add(this.btn_Pause);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Reset);
			this.Controls.Add(this.tb_Port);
			this.Controls.Add(this.label6);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Server";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Server";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Server_FormClosing);
			this.Load += new System.EventHandler(this.Server_Load);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}

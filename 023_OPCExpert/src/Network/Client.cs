/*
 * Runs a Windows Forms UDP test client that asks a server to stream numbered datagrams and shows
 * loss, order, rate and server-state statistics. Start opens a UDP socket and sends a
 * "Connecting=True,..." request once a second until a datagram is parsed. Three threads share the
 * work: ReceivingMessages blocks on the socket and queues each datagram as ASCII text under
 * valslock, ParsingMessages drains that queue every second into Parse, and MessagesPerSec samples
 * the counters each second. Parse, the worker threads and timer1_Tick all read and write the same
 * counters and state fields. Stop sets bStop and closes the socket, which unblocks the pending
 * Receive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using Debugging;
using System.Globalization;
using CommonInterfaces.Modals;

namespace Network
{
	/// <summary>
	/// Only the vals queue is guarded by valslock; the counters, flags and state enums are plain
	/// fields written by worker threads and read by timer1_Tick on the UI thread.
	/// </summary>
	public class Client : System.Windows.Forms.Form
	{
		/// <summary>
		/// Progress dialog for the connect phase; WaitforConnection sets it to null once the dialog
		/// closes, and Parse and ReceivingMessages test it for null before use.
		/// </summary>
		CustomProgressBar ConnectingForm;
		/// <summary>
		/// Progress dialog for the disconnect phase; WaitforServerToStop sets it to null once it
		/// closes.
		/// </summary>
		CustomProgressBar DisconnectinForm;
		Socket server = null;
		/// <summary>
		/// iLastMessage holds the last Count value parsed (Start resets it to -1), iMissed the gaps
		/// in the sequence, iCount the Count pairs parsed, and iOutofOrder the backward jumps moved
		/// out of iMissed.
		/// </summary>
		int iLastMessage = 0, iMissed = 0, iCount = 0, iOutofOrder = 0;

		/// <summary>
		/// iLastCount is the iCount snapshot taken by MessagesPerSec a second earlier, with -1
		/// meaning no snapshot yet; MessageNum is the last Count value and stays at -1 until the
		/// first one arrives.
		/// </summary>
		private int iLastCount, MessageNum = -1;
		private float MessPerSec = 0;
		private int iMessageSize = 0;

		private byte[] SendData;
		private byte[] ReceiveData;
		private string input = null;
		private string stringData = null;
		private bool bPaused = false, bUserStop = false;
		private string ServerStartTime = "";
		/// <summary>
		/// timer1_Tick adds 100 ms to both on each tick; Parse zeroes OneSecCheckAlive on every
		/// datagram, so it measures the time since the last message.
		/// </summary>
		private TimeSpan TotalRunTime, OneSecCheckAlive;
		private bool bStop = false;
		Thread newThread = null;
		public bool FormActive = false;
		IPEndPoint ipep;
		/// <summary>
		/// Running total of bytes from Receive; MessagesPerSec diffs it against lLastBytesReceived
		/// once a second.
		/// </summary>
		private long lBytesReceived = 0;
		private long lLastBytesReceived = 0;
		/// <summary>
		/// bUpdateServerState records whether the buttons are in the running layout set by
		/// UpdateServerState(true); bApplied makes Parse ignore the first backward Count jump after
		/// Apply.
		/// </summary>
		private bool bUpdateServerState = false, ServerMaxSpeed = false, bApplied = false;
		private string ServerMessageSpeed = "0", ServerMessageSize = "0", ServerBurst = "0", ServerMaxBurst = "0";
		private object valslock = new object();
		/// <summary>
		/// Filled by ReceivingMessages and emptied by ParsingMessages, both under valslock;
		/// timer1_Tick reads only its Count.
		/// </summary>
		private Queue<String> vals = new Queue<String>();
		public enum ConnectionStates { Connected, Disconnected }
		public enum ClientStates { RefusingConnections, Paused, AcceptingIncoming }
		string BytesPerSec = "0 bps";
		ConnectionStates ConnectionState = ConnectionStates.Disconnected;
		ClientStates ClientState = ClientStates.RefusingConnections;
		/// <summary>
		/// Last state string reported by the server, compared against fixed literals in Parse and
		/// timer1_Tick.
		/// </summary>
		string sServerState = "WaitingForConnection";

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btn_Cancel;
		private System.Windows.Forms.Button btn_Stop;
		private System.Windows.Forms.Button btn_Start;
		private System.Windows.Forms.TextBox tb_hostname;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tb_Port;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btn_Pause;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lb_LostMessages;
		private System.Windows.Forms.Label lb_TotalMessages;
		private System.Windows.Forms.Label lb_LastMessageTimeStamp;
		private System.Windows.Forms.Label lb_StartedAt;
		private System.Windows.Forms.Label lb_TotalRuntime;
		private System.Windows.Forms.Label lb_Speed;
		private System.Windows.Forms.TextBox tb_SocketBufferSize;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label lb_ConnectionState;
		private System.Windows.Forms.Label lb_ClientState;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox tb_Speed;
		private System.Windows.Forms.RadioButton rbn_MessagePerSec;
		private System.Windows.Forms.RadioButton rbn_MaxSpeed;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox tb_Size;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label lb_Burst;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Button btn_Apply;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox tb_Message;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label lb_MaxBurst;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label lb_BytesPerSec;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label lb_OutofOrder;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Label lb_MessageSize;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label lb_ServerState;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label lb_ServerSpeed;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label lb_LastMessage;
		
		// Delegate definitions
		public delegate void delvoidvoid();
		/// <summary>
		/// Delegates for the Invoke calls that move control updates onto the UI thread.
		/// </summary>
		public delegate void delvoidbool(bool b);
		public delegate void delvoidint(int i);
		public delegate void delvoidstring(string i);

		public Client()
		{
			InitializeComponent();
			FormActive = true;
		}
		
		/// <summary>
		/// Runs Start on a background thread and shows the progress dialog modally on a second one,
		/// so neither blocks the UI thread.
		/// </summary>
		void btn_Start_Click(object sender, System.EventArgs e)
		{
			ConnectingForm = new CustomProgressBar();
			ConnectingForm.StatusText = "Connecting to " + tb_hostname.Text + "...";
			ConnectingForm.Text = ConnectingForm.StatusText;
			ConnectingForm.SetStyle(ProgressBarStyle.Continuous);
			ConnectingForm.SetLocation((this.Location.X + this.Width / 2), (this.Location.Y + this.Height / 2));
			Thread WaitingforConnection = new Thread(WaitforConnection);
			WaitingforConnection.IsBackground = true;
			WaitingforConnection.Start();
			newThread = new Thread(Start);
			newThread.IsBackground = true;
			newThread.Start();
		}
        /// <summary>
        /// Marshals itself to the UI thread, then shows the size in whole kilobytes using integer
        /// division: 8192 bytes shows "8" and 8191 shows "7".
        /// </summary>
        void SetBufferText(int ibuffersize)
        {
            if (tb_SocketBufferSize.InvokeRequired)
            {
                delvoidint del = new delvoidint(SetBufferText);
                tb_SocketBufferSize.Invoke(del, new object[] { ibuffersize });
            }
            else
                tb_SocketBufferSize.Text = (ibuffersize / 1024).ToString();
        }
		/// <summary>
		/// Resets the counters and flags, opens and configures the UDP socket, resolves the server
		/// endpoint, then starts the connect, receive, parse and rate threads.
		/// </summary>
		void Start()
		{
			bStop = false;
			bUserStop = false;
			bPaused = false;
			iMissed = 0;
			iCount = 0;
			iLastMessage = -1;
			iOutofOrder = 0;
			iLastCount = -1;
			MessPerSec = 0;

			server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The text box is in kilobytes: "8" requests 8192 bytes.
            int iBufferSize = (int.Parse(tb_SocketBufferSize.Text) * 1024);
			bool bLoop = true;
            // Each time the socket rejects the size, the request is lowered by one byte and tried
            // again; the size finally accepted is written back to the text box.
            while (bLoop)
            {
                try
                {
                    server.ReceiveBufferSize = iBufferSize;
                    bLoop = false;
                }
                catch (Exception)
                {
                    iBufferSize--;
                }
            }
            SetBufferText(server.ReceiveBufferSize);

			server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			
			int port = int.Parse(tb_Port.Text);
			
			// The receive buffer and each datagram read are sized from this value until
			// NewMessageSize or Apply changes iMessageSize.
			iMessageSize = int.Parse(tb_Size.Text);
			SendData = new byte[iMessageSize];
			ReceiveData = new byte[iMessageSize];
			// Cleared so Getipep resolves the current host and port text; if resolution fails ipep
			// stays null, and the Connect below throws into the empty catch.
			ipep = null; 
			Getipep();
			// Connect on a UDP socket sets the default remote peer, so datagrams from other
			// addresses are not delivered to Receive.
			try
			{
				server.Connect(ipep);
			}
			catch (Exception)
			{
			}
			Thread ConnectThread = new Thread(
				delegate()
				{
					AttemptToConnect(iMessageSize);
				});
			ConnectThread.IsBackground = true;
			ConnectThread.Start();
			// Set before the receive thread starts, because Parse needs AcceptingIncoming together
			// with Disconnected to mark the first parsed datagram as the connection.
			ClientState = ClientStates.AcceptingIncoming;
			// Start the data gathering receiver
			Thread ReceiveThread = new Thread(ReceivingMessages);
			ReceiveThread.IsBackground = true;
			ReceiveThread.Start();
			
			Thread tParse = new Thread(ParsingMessages);
			tParse.IsBackground = true;
			tParse.Start();
			
			// Start the message per second calculator
			Thread tMessPerSec = new Thread(MessagesPerSec);
			tMessPerSec.IsBackground = true;
			tMessPerSec.Start();
		}
		
		/// <summary>
		/// Encodes as ASCII, so any non-ASCII character is sent as '?', and sends to ipep; it
		/// throws if the socket is closed or ipep is null.
		/// </summary>
		void SendMessage(string stringToSend)
		{
			SendData = Encoding.ASCII.GetBytes(stringToSend);
			int sent = server.SendTo(SendData, SendData.Length, SocketFlags.None, ipep);
		}
		
		/// <summary>
		/// Every second, moves the whole queue into a local list while holding the lock, then
		/// parses outside it so the receive thread is not held up. The loop does not test bStop;
		/// any exception from Parse, such as a non-integer Count, ends the thread.
		/// </summary>
		void ParsingMessages()
		{
			try
			{
				while (true)
				{	
					List<string> Vals = new List<string>();
					lock (valslock)
						while (vals.Count() > 0)
							Vals.Add (vals.Dequeue());
					foreach (string s in Vals)
						Parse(s);
					
					Thread.Sleep(1000);
				}
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Each pass ends the loop if bStop is set, waits while paused, then blocks in Receive for
		/// one datagram. A fresh buffer of the current iMessageSize is made each pass, so size
		/// changes apply to the next datagram. The whole buffer is decoded, so a 100-byte datagram
		/// read into 1024 bytes yields 924 trailing NUL characters, which Parse strips.
		/// </summary>
		void ReceivingMessages()
		{
			try
			{	
				while (true)
				{
					input = stringData;
					if (bStop)
					{
						break;
					}
					while (bPaused) ;
					ReceiveData = new byte[iMessageSize];
					// After Stop closes the socket this call throws, and the catch below ends the
					// thread.
					lBytesReceived += server.Receive(ReceiveData);
					lock (valslock)
						vals.Enqueue(Encoding.ASCII.GetString(ReceiveData, 0, ReceiveData.Length));
					Thread.Sleep(0);
					
				}
			}
			catch (Exception exp)
			{
                // A disposed socket or a user-requested stop are the expected ways out. Any other
                // error while the client is still accepting or paused marks the connect dialog
                // failed, shows a message if that dialog is still open, and stops.
                if (!(exp is System.ObjectDisposedException) && !bUserStop)
				{
					LogTrace.WriteError("There was an exception on the receive call for the client. Exceptiom: " + exp.ToString());
					
					if (server != null && ClientState != ClientStates.RefusingConnections) {
						if (ConnectingForm != null)
						{
							ConnectingForm.ConnectionFailed();
							CustomMessageBox.CustomShowDialog("There was a problem trying to find a server. Please ensure there is a server currently running.");
						}
						Stop();
					}
				}
				else if (bUserStop)
				{
					if (DisconnectinForm != null)
						DisconnectinForm.ConnectionSucceeded();
					Stop();
				}
			}
		}
		
		/// <summary>
		/// Sends the size, speed mode, rate and text as comma-separated key=value pairs once a
		/// second, such as
		/// "Connecting=True,MessageSize=1024,MaxSpeed=True,Speed=1,MessageText=...". It repeats
		/// until Parse sets Connected or Stop sets bStop, updating the attempt count on the dialog
		/// each time.
		/// </summary>
		void AttemptToConnect(int iMessageSize)
		{
			try
			{
				int count = 0;
				do
				{
					string message = "Connecting=True,MessageSize=" + iMessageSize.ToString() + ",MaxSpeed=" + rbn_MaxSpeed.Checked.ToString()
						+ ",Speed=" + tb_Speed.Text + ",MessageText=" + tb_Message.Text;
	
					SendMessage(message);
					count++;
					ConnectingForm.SetLabel("Connecting to " + tb_hostname.Text + "... Connect attempts: " + count.ToString());
					
					Thread.Sleep(1000);
				}
				while(ConnectionState == ConnectionStates.Disconnected && !bStop);
			}
			catch (Exception r)
			{
				LogTrace.WriteError("Caught an exception in AttemptToConnect(int iMessageSize, byte[] data). Exception: " + r.ToString());
			}
		}
		/// <summary>
		/// Shows the dialog modally on this thread; Abort stops the client, and any other result
		/// only clears the reference.
		/// </summary>
		void WaitforConnection()
		{
			DialogResult result = ConnectingForm.ShowDialog();
			if (result == DialogResult.Abort)
			{
				Stop();
			}
			ConnectingForm = null;
		}
		
		/// <summary>
		/// Once a second, sets messages per second to the change in iCount and converts the change
		/// in bytes to bits. It scales by strictly-greater thresholds: 1,500,000 bytes becomes
		/// 12,000,000 bits and shows "12 Mbps". It exits when bStop is set.
		/// </summary>
		void MessagesPerSec()
		{
			while (true)
			{
				if (bStop) return;
				if (iLastCount != -1)
				{
					MessPerSec = iCount - iLastCount;

				}
				iLastCount = iCount;
				if (lLastBytesReceived != -1)
				{
					double BPerSec = lBytesReceived - lLastBytesReceived;
					BPerSec = BPerSec * 8;
					if (BPerSec > 1000000000)
					{
						BytesPerSec = (BPerSec / 1000000000).ToString("G3") + " Gbps";
					}
					else if (BPerSec > 1000000)
					{
						BytesPerSec = (BPerSec / 1000000).ToString("G3") + " Mbps";
					}
					else if (BPerSec > 1000)
					{
						BytesPerSec = (BPerSec / 1000).ToString("G3") + " Kbps";
					}
					else
					{
						BytesPerSec = (BPerSec).ToString("G3") + " bps";
					}
				}
				lLastBytesReceived = lBytesReceived;
				Thread.Sleep(1000);
			}
		}
		
		/// <summary>
		/// Zeroes the liveness timer, strips NULs and splits the text on ',' into pairs and each
		/// pair on '='. Pieces without exactly one '=' and unknown keys are skipped.
		/// </summary>
		void Parse(string Message)
		{
			OneSecCheckAlive = new TimeSpan();
			Message = Message.Replace("\0", string.Empty);
			System.Diagnostics.Trace.WriteLine("CLIENT: " + Message);
			string[] MessageGroups = Message.Split(new char[] { ',' });
			foreach (string SepMess in MessageGroups)
			{
				string[] Commands = SepMess.Split(new char[] { '=' });
				if (Commands.Count() != 2)
					continue;
				switch (Commands[0])
				{
					// With a previous number, a step of 0 or 1 counts as normal; a jump from 5 to
					// 9 adds 3 to iMissed. A backward step moves one miss to out-of-order unless
					// it is the first one after Apply. For the first number after Start, any value
					// other than 1 adds a single miss, so a first Count of 7 gives iMissed 1.
					case "Count":  //Test for count
						MessageNum = int.Parse(Commands[1]);
						if (iLastMessage > 0)
						{
							int iDiff = (MessageNum - iLastMessage);
							if (iDiff != 0 && iDiff != 1)
							{
								if (iDiff > 0)
								{
									iMissed += (iDiff) - 1;
									LogTrace.WriteError("There was an error, a message has been missed. Last message received is #" + iLastMessage.ToString() + " and this message is #" + MessageNum.ToString() + "Total number of misses messages is " + iMissed.ToString());
								}
								else
								{
									if (!(bApplied)) //sometimes the server sends thread cmds during resizing
									{
										if (iMissed != 0)
										{
											iMissed--; //because we missed a message early, dont count it as missed anymore, count it as out of order
											iOutofOrder++;
										}
									}
									else
										bApplied = false;
								}
							}
						}
						else if (MessageNum != 1)
						{
							iMissed++;
						}
						iLastMessage = MessageNum;
						iCount++;
						
						break;
					// Changes the buffer size used by the receive thread on its next pass; a value
					// that fails to parse is ignored.
					case "NewMessageSize":
						try
						{
							iMessageSize = int.Parse(Commands[1]);
						}
						catch (Exception)
						{
						}
						break;
					case "MessageSize":
						ServerMessageSize = Commands[1];
						break;
					case "MaxSpeed":
						// Any casing of "true" selects maximum speed.
						ServerMaxSpeed = Commands[1].ToLower() == "true";
						break;
					case "Speed":
						ServerMessageSpeed = Commands[1];
						break;
					case "Burst":
						ServerBurst = Commands[1];
						break;
					case "MaxBurst":
						ServerMaxBurst = Commands[1];
						break;
					// SetStartTime runs only when the value changes, which also resets the
					// displayed run time.
					case "ConnectedAt":
						if (ServerStartTime != Commands[1])
						{
							ServerStartTime = Commands[1];
							SetStartTime(Commands[1]);
						}
						break;
					case "ServerState":
						sServerState = Commands[1];
				  		LogTrace.WriteInfo("14112402" + ClientState.ToString());
						LogTrace.WriteInfo("14112403" + ConnectionState.ToString());
						// The server reporting that it waits or has stopped ends the session on
						// this side.
						if (Commands[1] == "WaitingForConnection" || Commands[1] == "Stopped")
						{
							if (DisconnectinForm != null)
								DisconnectinForm.ConnectionSucceeded();
							Stop();
						}
						else if (Commands[1] == "SendingData")
						{
							if (!bStop && !bUpdateServerState)
								UpdateServerState(true);
						}
						break;
				}
			}
			// Any parsed datagram closes the connect dialog unless the user is stopping; failures
			// from Close are ignored.
			if (ConnectingForm != null && !bUserStop)
			{
				try
				{
					ConnectingForm.Close();
				}
				catch (Exception)
				{
				}
			}
			// The first datagram parsed after Start makes the client Connected, which ends the
			// AttemptToConnect loop and switches the buttons to the running layout.
			if (ClientState == ClientStates.AcceptingIncoming && ConnectionState == ConnectionStates.Disconnected)
			{
				ConnectionState = ConnectionStates.Connected;
				if (!bUpdateServerState)
					UpdateServerState(true);
			}
		}
		/// <summary>
		/// Sets bStop for the loops that test it, resets both states, restores the idle buttons,
		/// and shuts down and closes the socket so a blocked Receive throws. It can run from
		/// several threads; a second call throws on the closed socket, and the error is logged.
		/// </summary>
		void Stop()
		{
			try
			{
				bStop = true;
				ConnectionState = ConnectionStates.Disconnected;
				ClientState = ClientStates.RefusingConnections;
				System.Console.WriteLine("Stopping client");
				if (bUpdateServerState)
					UpdateServerState(false);
				server.Shutdown(SocketShutdown.Both); //stop receiving the data the client is receiving
				server.Close(); //close the port to no longer allow receiving
			}
			catch (Exception exp)
			{
				LogTrace.WriteError("Caught an exception in the client stop method. Exception: " + exp.Message);
			}
		}
		
		/// <summary>
		/// Marshals through rbn_MaxSpeed; true disables Start and enables Apply, Pause and Stop,
		/// false does the reverse, and the value is recorded in bUpdateServerState.
		/// </summary>
		private void UpdateServerState(bool bStopPause)
		{
			if (rbn_MaxSpeed.InvokeRequired)
			{
				delvoidbool del = new delvoidbool(UpdateServerState);
				rbn_MaxSpeed.Invoke(del, new object[] { bStopPause });
			}
			else
			{
				bUpdateServerState = bStopPause;
				btn_Start.Enabled = !bStopPause;
				btn_Apply.Enabled = bStopPause;
				btn_Pause.Enabled = bStopPause;
				btn_Stop.Enabled = bStopPause;
			}
		}
		/// <summary>
		/// Flags a user stop, then shows a marquee dialog and sends disconnect requests, each on
		/// its own background thread.
		/// </summary>
		void btn_Stop_Click(object sender, System.EventArgs e)
		{
			bUserStop = true;
			DisconnectinForm = new CustomProgressBar();
			DisconnectinForm.StatusText = "Attempting to disconnect from the server " + tb_hostname.Text + "...";
			DisconnectinForm.Text = DisconnectinForm.StatusText;
			DisconnectinForm.StopVisible(true);
			DisconnectinForm.SetStyle(ProgressBarStyle.Marquee);
			DisconnectinForm.SetLocation((this.Location.X + this.Width / 2), (this.Location.Y + this.Height / 2));
			Thread WaitingforStop = new Thread(WaitforServerToStop);
			WaitingforStop.IsBackground = true;
			WaitingforStop.Start();
			Thread DisConnect = new Thread(AttemptToDisconnect);
			DisConnect.IsBackground = true;
			DisConnect.Start();
		}
		/// <summary>
		/// Shows the dialog modally; Abort forces a local Stop, and any close clears the reference.
		/// </summary>
		void WaitforServerToStop()
		{
			DialogResult result = DisconnectinForm.ShowDialog();
			if (result == DialogResult.Abort)
			{
				Stop();
			}
			DisconnectinForm = null;
		}
		/// <summary>
		/// Sends "Disconnecting" once a second while Connected; the loop ends when Stop sets
		/// Disconnected, either from the server's state reply or from a receive error.
		/// </summary>
		void AttemptToDisconnect()
		{
			try
			{
				int count = 0;
				do
				{
					string message = "Disconnecting";
				
					SendMessage(message);
					count++;
					DisconnectinForm.SetLabel("Attempting to disconnect from the server... Disconnect attempts: " + count.ToString());
					Thread.Sleep(1000);
				}
				while(ConnectionState == ConnectionStates.Connected);
			}
			catch (Exception r)
			{
				LogTrace.WriteError("Caught an exception in AttemptToConnect(int iMessageSize, byte[] data). Exception: " + r.ToString());
			}
		}
		/// <summary>
		/// Sends a single "Disconnecting" and marks the server state Unknown, resolving ipep first
		/// if needed; errors are logged.
		/// </summary>
		void SendStopToServer()
		{
			try
			{
				LogTrace.WriteInfo("Entering the Stop click for the client");
				if (server != null)
				{
					sServerState = "Unknown";
					string message = "Disconnecting";
					if (ipep == null)
						Getipep();
					SendMessage(message);
				}
			}
			catch (Exception exp)
			{
				LogTrace.WriteError("Caught an exception in the SendStopToServer(). Exception: " + exp.ToString());
			}
		}
		/// <summary>
		/// Sends a "ServerState" query; the reply's ServerState pair is handled by Parse.
		/// </summary>
		void CheckServerState()
		{
			LogTrace.WriteInfo("Entering the CheckServerState method");
			if (server != null)
			{
				string message = "ServerState";
				if (ipep == null)
					Getipep();
				SendMessage(message);
			}
		}
		/// <summary>
		/// Marshals to the UI thread and resets both timers. Text containing AM or PM is parsed
		/// with the current culture, other text must match "dd/MM/yyyy HH:mm:ss" exactly. A value
		/// parsed without a zone has Kind Unspecified, which ToLocalTime treats as UTC. On any
		/// failure the label shows "Unknown".
		/// </summary>
		void SetStartTime(string sStartTime)
		{
			try
			{
				if (rbn_MaxSpeed.InvokeRequired)
				{
					delvoidstring del = new delvoidstring(SetStartTime);
					rbn_MaxSpeed.Invoke(del, new object[] { sStartTime });
					return;
				}
				TotalRunTime = new TimeSpan();
				OneSecCheckAlive = new TimeSpan();
				DateTime startTimeOut;
				if (sStartTime.ToLower().Contains("pm") || sStartTime.ToLower().Contains("am"))
				{
					startTimeOut = DateTime.Parse(sStartTime);
				}
				else
					startTimeOut = DateTime.ParseExact(sStartTime, "dd/MM/yyyy HH:mm:ss", new CultureInfo("en-US"));
				
				lb_StartedAt.Text = startTimeOut.ToLocalTime().ToString();
			}
			catch (Exception exp)
			{
				lb_StartedAt.Text = "Unknown";
				LogTrace.WriteError("Caught error trying to Set the start time in SetStartTime(). Exception: " + exp.Message);
			}
		}
		/// <summary>
		/// Sends one disconnect request if a socket was created, then closes the form; FormClosing
		/// may send another if still Connected.
		/// </summary>
		void btn_Cancel_Click(object sender, System.EventArgs e)
		{
            if (server != null)
            {
                bStop = true;
                System.Console.WriteLine("Stopping client");
                SendStopToServer();
            }
            Close();
		}

		/// <summary>
		/// The assignment flips bPaused and tests its new value: true pauses, false resumes
		/// accepting.
		/// </summary>
		void btn_Pause_Click(object sender, EventArgs e)
		{
			if (bPaused = !bPaused)
				ClientState = ClientStates.Paused;
			else
				ClientState = ClientStates.AcceptingIncoming;
		}
		/// <summary>
		/// Runs on the UI thread. While accepting and connected, once 1500 ms pass with no datagram
		/// and the server is not known to be paused or stopped, it queries the server state on
		/// every tick until a datagram arrives. It then advances both timers by 100 ms and
		/// refreshes every statistic label from the shared fields.
		/// </summary>
		void timer1_Tick(object sender, EventArgs e)
		{
			if (ClientState == ClientStates.AcceptingIncoming && ConnectionState == ConnectionStates.Connected)
			{
				if (OneSecCheckAlive.TotalMilliseconds > 1500)
				{
					if (sServerState != "Paused" && sServerState != "Stopped" && !bStop && !bUserStop)
					{
						sServerState = "Unknown";
						CheckServerState();
					}
				}
				OneSecCheckAlive = OneSecCheckAlive.Add(new TimeSpan(0, 0, 0, 0, 100));
				TotalRunTime = TotalRunTime.Add(new TimeSpan(0, 0, 0, 0, 100));
				lb_TotalRuntime.Text = TotalRunTime.Hours.ToString("00") + ":" + TotalRunTime.Minutes.ToString("00") + ":" + TotalRunTime.Seconds.ToString("00");
			}
			if (MessageNum > 0)
				lb_LastMessage.Text = MessageNum.ToString("N0");
			else
				lb_LastMessage.Text = "No messages received";
			label8.Text = vals.Count().ToString("N0");
			// The loss share counts both received and missed messages: 5 missed and 95 received
			// gives 5 / 100, shown as "5 (5%)".
			if (iCount > 0)
				lb_LostMessages.Text = iMissed.ToString("N0") + " (" + ((((float)iMissed) / ((float)iCount + (float)iMissed)) * 100).ToString("G3") + "%)";
			else
				lb_LostMessages.Text = "0";
			lb_TotalMessages.Text = iCount.ToString("N0");
			lb_Speed.Text = MessPerSec.ToString("N0") + " messages/second";
			lb_BytesPerSec.Text = BytesPerSec;
			lb_ConnectionState.Text = ConnectionState.ToString();
			if (ClientState == ClientStates.AcceptingIncoming)
				lb_ClientState.Text = "Accepting Incoming";
			else if (ClientState == ClientStates.RefusingConnections)
				lb_ClientState.Text = "Refusing Connections";
			else
				lb_ClientState.Text = ClientState.ToString();
			lb_OutofOrder.Text = iOutofOrder.ToString("N0");
			lb_MessageSize.Text = ServerMessageSize.ToString() + " bytes";
			if (sServerState == "WaitingForConnection")
				lb_ServerState.Text = "Waiting For Connection";
			else if (sServerState == "SendingData")
				lb_ServerState.Text = "Sending Data";
			else
				lb_ServerState.Text = sServerState;
			if (ServerMaxSpeed)
				lb_ServerSpeed.Text = "Sending at Maximum Speed";
			else
				lb_ServerSpeed.Text = ServerMessageSpeed + " messages/second";
			lb_Burst.Text = ServerBurst;
			lb_MaxBurst.Text = ServerMaxBurst;
		}
		
		/// <summary>
		/// Allows a typed rate only when fixed-rate sending is selected, and keeps the two radio
		/// buttons opposite.
		/// </summary>
		void rbn_MaxSpeed_CheckedChanged(object sender, EventArgs e)
		{
			if (rbn_MaxSpeed.Checked)
			{
				tb_Speed.Enabled = false;
				rbn_MessagePerSec.Checked = false;
			}
			else
			{
				tb_Speed.Enabled = true;
				rbn_MessagePerSec.Checked = true;
			}
		}

		/// <summary>
		/// Asks the server to stop sending only if connected, then clears FormActive.
		/// </summary>
		void Client_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (ConnectionState == ConnectionStates.Connected)
				SendStopToServer();
			FormActive = false;
		}
		
		/// <summary>
		/// Blocks the calling thread for the given time while the receive thread spins paused.
		/// </summary>
		void Pause(int iMilliseconds)
		{
			bPaused = true;
			Thread.Sleep(iMilliseconds);
			bPaused = false;
		}

		/// <summary>
		/// Sends the new size, speed and text as an update request and sets iMessageSize at once,
		/// so the next receive uses the new size.
		/// </summary>
		void btn_Apply_Click(object sender, EventArgs e)
		{
			if (server != null)
			{
				string message = "Attemping to Update,MessageSize=" + tb_Size.Text + ",MaxSpeed=" + rbn_MaxSpeed.Checked.ToString()
						+ ",Speed=" + tb_Speed.Text + ",MessageText=" + tb_Message.Text;
	
				iMessageSize = int.Parse(tb_Size.Text);
				if (ipep == null) 
					Getipep();
				bApplied = true; //sometimes the cmds are out of order and this is needed to inform that we didnt miss
				SendMessage(message);
			}
		}
		/// <summary>
		/// Chooses among the resolved addresses by count: index 2 when there are four, index 0 when
		/// there is one, index 1 otherwise, and a non-IPv4 choice gives way to the first IPv4
		/// address if there is one. If resolution fails, a dialog is shown and ipep is left
		/// as it was.
		/// </summary>
		void Getipep()
		{
			// The port text is parsed before resolution; a non-numeric value throws from here to
			// the caller.
			int port = int.Parse(tb_Port.Text);
			IPAddress[] ipAddress = null;
			try
			{
				 ipAddress = Dns.GetHostAddresses(tb_hostname.Text);
			}
			catch (Exception)
			{
				CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find an IP address for “" + tb_hostname.Text + "”." + Environment.NewLine + "Suggested Action: Check the spelling of “" + tb_hostname.Text + "” and try again.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, null, null, 340);
				return;
			}
				if (ipAddress == null)
				{
					CustomMessageBox.CustomShowDialog("Problem: OPC Expert could not find an IP address for “" + tb_hostname.Text + "”." + Environment.NewLine + "Suggested Action: Check the spelling of “" + tb_hostname.Text + "” and try again.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, null, null, 340);

				}
				else if (ipAddress.Length == 4)
				{
					ipep = new IPEndPoint(PreferIPv4(ipAddress, 2), port);
				}
				else if (ipAddress.Length == 1)
				{
					ipep = new IPEndPoint(PreferIPv4(ipAddress, 0), port);
				}
				else
					ipep = new IPEndPoint(PreferIPv4(ipAddress, 1), port);
		}

		/// <summary>
		/// The index must be inside the array. If the entry there is not IPv4 and a later entry is,
		/// the first IPv4 entry is returned instead; with no IPv4 entry the original choice stands.
		/// </summary>
		private static IPAddress PreferIPv4(IPAddress[] addresses, int index)
		{
			IPAddress chosen = addresses[index];
			if (chosen.AddressFamily != AddressFamily.InterNetwork)
				chosen = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? chosen;
			return chosen;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and wires the handlers. Stop, Pause and Apply start disabled until
		/// UpdateServerState(true) runs. Maximum speed starts checked, so the rate box starts
		/// disabled, and the defaults are port 50888, an 8 KB buffer and a 1024-byte message size.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Client));
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.btn_Stop = new System.Windows.Forms.Button();
			this.btn_Start = new System.Windows.Forms.Button();
			this.tb_hostname = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tb_Port = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btn_Pause = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.lb_OutofOrder = new System.Windows.Forms.Label();
			this.lb_ClientState = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.lb_ConnectionState = new System.Windows.Forms.Label();
			this.lb_BytesPerSec = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.lb_Speed = new System.Windows.Forms.Label();
			this.lb_TotalRuntime = new System.Windows.Forms.Label();
			this.lb_LastMessageTimeStamp = new System.Windows.Forms.Label();
			this.lb_StartedAt = new System.Windows.Forms.Label();
			this.lb_LostMessages = new System.Windows.Forms.Label();
			this.lb_TotalMessages = new System.Windows.Forms.Label();
			this.lb_LastMessage = new System.Windows.Forms.Label();
			this.tb_SocketBufferSize = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tb_Speed = new System.Windows.Forms.TextBox();
			this.rbn_MessagePerSec = new System.Windows.Forms.RadioButton();
			this.rbn_MaxSpeed = new System.Windows.Forms.RadioButton();
			this.label9 = new System.Windows.Forms.Label();
			this.tb_Size = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label30 = new System.Windows.Forms.Label();
			this.lb_ServerState = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.lb_ServerSpeed = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.lb_MessageSize = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.lb_MaxBurst = new System.Windows.Forms.Label();
			this.lb_Burst = new System.Windows.Forms.Label();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.label14 = new System.Windows.Forms.Label();
			this.tb_Message = new System.Windows.Forms.TextBox();
			this.btn_Apply = new System.Windows.Forms.Button();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.SuspendLayout();
			// btn_Cancel
			this.btn_Cancel.Location = new System.Drawing.Point(209, 298);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(53, 23);
			this.btn_Cancel.TabIndex = 11;
			this.btn_Cancel.Text = "&Close";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// btn_Stop
			this.btn_Stop.Enabled = false;
			this.btn_Stop.Location = new System.Drawing.Point(143, 298);
			this.btn_Stop.Name = "btn_Stop";
			this.btn_Stop.Size = new System.Drawing.Size(53, 23);
			this.btn_Stop.TabIndex = 10;
			this.btn_Stop.Text = "S&top";
			this.btn_Stop.UseVisualStyleBackColor = true;
			this.btn_Stop.Click += new System.EventHandler(this.btn_Stop_Click);
			// btn_Start
			this.btn_Start.Location = new System.Drawing.Point(11, 298);
			this.btn_Start.Name = "btn_Start";
			this.btn_Start.Size = new System.Drawing.Size(53, 23);
			this.btn_Start.TabIndex = 8;
			this.btn_Start.Text = "&Start";
			this.btn_Start.UseVisualStyleBackColor = true;
			this.btn_Start.Click += new System.EventHandler(this.btn_Start_Click);
			// tb_hostname
			this.tb_hostname.Location = new System.Drawing.Point(71, 16);
			this.tb_hostname.Name = "tb_hostname";
			this.tb_hostname.Size = new System.Drawing.Size(191, 20);
			this.tb_hostname.TabIndex = 0;
			this.tb_hostname.Text = "localhost";
			this.toolTip1.SetToolTip(this.tb_hostname, "Enter the name or IP address of the computer running the server.");
			// label6
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(8, 19);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(59, 13);
			this.label6.TabIndex = 17;
			this.label6.Text = "Connect to";
			this.toolTip1.SetToolTip(this.label6, "Enter the name or IP address of the computer running the server.\r\n");
			// tb_Port
			this.tb_Port.Location = new System.Drawing.Point(71, 40);
			this.tb_Port.Name = "tb_Port";
			this.tb_Port.Size = new System.Drawing.Size(43, 20);
			this.tb_Port.TabIndex = 1;
			this.tb_Port.Text = "50888";
			this.toolTip1.SetToolTip(this.tb_Port, "Select the port the server is using (1-65535).\r\nOPC Expert uses a default port of 50888.");
			// label4
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 43);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(47, 13);
			this.label4.TabIndex = 25;
			this.label4.Text = "Use port";
			this.toolTip1.SetToolTip(this.label4, "Select the port the server is using (1-65535).\r\nOPC Expert uses a default port of 50888.");
			// label1
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(21, 263);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(0, 13);
			this.label1.TabIndex = 27;
			// btn_Pause
			this.btn_Pause.Enabled = false;
			this.btn_Pause.Location = new System.Drawing.Point(77, 298);
			this.btn_Pause.Name = "btn_Pause";
			this.btn_Pause.Size = new System.Drawing.Size(53, 23);
			this.btn_Pause.TabIndex = 9;
			this.btn_Pause.Text = "&Pause";
			this.btn_Pause.UseVisualStyleBackColor = true;
			this.btn_Pause.Click += new System.EventHandler(this.btn_Pause_Click);
			// groupBox1
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.Controls.Add(this.label25);
			this.groupBox1.Controls.Add(this.lb_OutofOrder);
			this.groupBox1.Controls.Add(this.lb_ClientState);
			this.groupBox1.Controls.Add(this.label26);
			this.groupBox1.Controls.Add(this.label24);
			this.groupBox1.Controls.Add(this.lb_ConnectionState);
			this.groupBox1.Controls.Add(this.lb_BytesPerSec);
			this.groupBox1.Controls.Add(this.label22);
			this.groupBox1.Controls.Add(this.label23);
			this.groupBox1.Controls.Add(this.label21);
			this.groupBox1.Controls.Add(this.label20);
			this.groupBox1.Controls.Add(this.label19);
			this.groupBox1.Controls.Add(this.label18);
			this.groupBox1.Controls.Add(this.lb_Speed);
			this.groupBox1.Controls.Add(this.lb_TotalRuntime);
			this.groupBox1.Controls.Add(this.lb_LastMessageTimeStamp);
			this.groupBox1.Controls.Add(this.lb_StartedAt);
			this.groupBox1.Controls.Add(this.lb_LostMessages);
			this.groupBox1.Controls.Add(this.lb_TotalMessages);
			this.groupBox1.Controls.Add(this.lb_LastMessage);
			this.groupBox1.Location = new System.Drawing.Point(11, 89);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(251, 203);
			this.groupBox1.TabIndex = 29;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Connection Statistics";
			// label3
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 33);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(83, 13);
			this.label3.TabIndex = 59;
			this.label3.Text = "Parsing Queue: ";
			this.toolTip1.SetToolTip(this.label3, "The last message number received from the server");
			// label8
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(112, 33);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(33, 13);
			this.label8.TabIndex = 58;
			this.label8.Text = "None";
			this.toolTip1.SetToolTip(this.label8, "The last message number received from the server");
			// label11
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(6, 181);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(64, 13);
			this.label11.TabIndex = 57;
			this.label11.Text = "Client State:";
			this.toolTip1.SetToolTip(this.label11, "Current activity state of the client with respect to the server.\r\nPossible states are:\r\n- Accepting incoming connections\r\n- Paused\r\n- Refusing connections");
			// label12
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(6, 166);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(92, 13);
			this.label12.TabIndex = 56;
			this.label12.Text = "Connection State:";
			this.toolTip1.SetToolTip(this.label12, "Current network connection status with the server.  The state can be either \"Connected\" or \r\n\"Disconnected\".");
			// label25
			this.label25.AutoSize = true;
			this.label25.Location = new System.Drawing.Point(6, 151);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(97, 13);
			this.label25.TabIndex = 50;
			this.label25.Text = "Last message time:";
			this.toolTip1.SetToolTip(this.label25, "Time the last message was received");
			// lb_OutofOrder
			this.lb_OutofOrder.AutoSize = true;
			this.lb_OutofOrder.Location = new System.Drawing.Point(112, 76);
			this.lb_OutofOrder.Name = "lb_OutofOrder";
			this.lb_OutofOrder.Size = new System.Drawing.Size(13, 13);
			this.lb_OutofOrder.TabIndex = 49;
			this.lb_OutofOrder.Text = "0";
			this.toolTip1.SetToolTip(this.lb_OutofOrder, "Number of messages received out of order.  For example: If message 4 was received before message 3, message 4 would be out of order.");
			// lb_ClientState
			this.lb_ClientState.AutoSize = true;
			this.lb_ClientState.Location = new System.Drawing.Point(112, 181);
			this.lb_ClientState.Name = "lb_ClientState";
			this.lb_ClientState.Size = new System.Drawing.Size(47, 13);
			this.lb_ClientState.TabIndex = 41;
			this.lb_ClientState.Text = "Stopped";
			this.toolTip1.SetToolTip(this.lb_ClientState, "Current activity state of the client with respect to the server.\r\nPossible states are:\r\n- Accepting incoming connections\r\n- Paused\r\n- Refusing connections");
			// label26
			this.label26.AutoSize = true;
			this.label26.Location = new System.Drawing.Point(6, 91);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(56, 13);
			this.label26.TabIndex = 48;
			this.label26.Text = "Started at:";
			this.toolTip1.SetToolTip(this.label26, "Time client started");
			// label24
			this.label24.AutoSize = true;
			this.label24.Location = new System.Drawing.Point(6, 106);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(41, 13);
			this.label24.TabIndex = 47;
			this.label24.Text = "Speed:";
			this.toolTip1.SetToolTip(this.label24, resources.GetString("label24.ToolTip"));
			// lb_ConnectionState
			this.lb_ConnectionState.AutoSize = true;
			this.lb_ConnectionState.Location = new System.Drawing.Point(112, 166);
			this.lb_ConnectionState.Name = "lb_ConnectionState";
			this.lb_ConnectionState.Size = new System.Drawing.Size(73, 13);
			this.lb_ConnectionState.TabIndex = 40;
			this.lb_ConnectionState.Text = "Disconnected";
			this.toolTip1.SetToolTip(this.lb_ConnectionState, "Current network connection status with the server.  The state can be either \"Connected\" or \r\n\"Disconnected\".");
			// lb_BytesPerSec
			this.lb_BytesPerSec.AutoSize = true;
			this.lb_BytesPerSec.Location = new System.Drawing.Point(112, 106);
			this.lb_BytesPerSec.Name = "lb_BytesPerSec";
			this.lb_BytesPerSec.Size = new System.Drawing.Size(103, 13);
			this.lb_BytesPerSec.TabIndex = 46;
			this.lb_BytesPerSec.Text = "0 messages/second";
			this.toolTip1.SetToolTip(this.lb_BytesPerSec, resources.GetString("lb_BytesPerSec.ToolTip"));
			// label22
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(6, 136);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(74, 13);
			this.label22.TabIndex = 45;
			this.label22.Text = "Total run time:";
			this.toolTip1.SetToolTip(this.label22, "Amount of time server was running.  This number resets to 0 ");
			// label23
			this.label23.AutoSize = true;
			this.label23.Location = new System.Drawing.Point(6, 76);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(68, 13);
			this.label23.TabIndex = 44;
			this.label23.Text = "Out of Order:";
			this.toolTip1.SetToolTip(this.label23, "Number of messages received out of order.  For example: If message 4 was received before message 3, message 4 would be out of order.");
			// label21
			this.label21.AutoSize = true;
			this.label21.Location = new System.Drawing.Point(6, 121);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(41, 13);
			this.label21.TabIndex = 43;
			this.label21.Text = "Speed:";
			this.toolTip1.SetToolTip(this.label21, "Number of messages received per second");
			// label20
			this.label20.AutoSize = true;
			this.label20.Location = new System.Drawing.Point(6, 61);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(77, 13);
			this.label20.TabIndex = 42;
			this.label20.Text = "Messages lost:";
			this.toolTip1.SetToolTip(this.label20, "Number of messages lost (a low number is better than a high number)");
			// label19
			this.label19.AutoSize = true;
			this.label19.Location = new System.Drawing.Point(6, 46);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(102, 13);
			this.label19.TabIndex = 41;
			this.label19.Text = "Messages received:";
			this.toolTip1.SetToolTip(this.label19, "Number of messages received");
			// label18
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(6, 20);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(79, 13);
			this.label18.TabIndex = 40;
			this.label18.Text = "Last Message: ";
			this.toolTip1.SetToolTip(this.label18, "The last message number received from the server");
			// lb_Speed
			this.lb_Speed.AutoSize = true;
			this.lb_Speed.Location = new System.Drawing.Point(112, 121);
			this.lb_Speed.Name = "lb_Speed";
			this.lb_Speed.Size = new System.Drawing.Size(33, 13);
			this.lb_Speed.TabIndex = 39;
			this.lb_Speed.Text = "0 bps";
			this.toolTip1.SetToolTip(this.lb_Speed, "Number of messages received per second");
			// lb_TotalRuntime
			this.lb_TotalRuntime.AutoSize = true;
			this.lb_TotalRuntime.Location = new System.Drawing.Point(112, 136);
			this.lb_TotalRuntime.Name = "lb_TotalRuntime";
			this.lb_TotalRuntime.Size = new System.Drawing.Size(67, 13);
			this.lb_TotalRuntime.TabIndex = 38;
			this.lb_TotalRuntime.Text = "Not Running";
			this.toolTip1.SetToolTip(this.lb_TotalRuntime, "Amount of time server was running.  This number resets to 0 \r\nwhen the client starts a new connection.");
			// lb_LastMessageTimeStamp
			this.lb_LastMessageTimeStamp.AutoSize = true;
			this.lb_LastMessageTimeStamp.Location = new System.Drawing.Point(112, 151);
			this.lb_LastMessageTimeStamp.Name = "lb_LastMessageTimeStamp";
			this.lb_LastMessageTimeStamp.Size = new System.Drawing.Size(75, 13);
			this.lb_LastMessageTimeStamp.TabIndex = 37;
			this.lb_LastMessageTimeStamp.Text = "Not applicable";
			this.toolTip1.SetToolTip(this.lb_LastMessageTimeStamp, "Time the last message was received");
			// lb_StartedAt
			this.lb_StartedAt.AutoSize = true;
			this.lb_StartedAt.Location = new System.Drawing.Point(112, 91);
			this.lb_StartedAt.Name = "lb_StartedAt";
			this.lb_StartedAt.Size = new System.Drawing.Size(62, 13);
			this.lb_StartedAt.TabIndex = 36;
			this.lb_StartedAt.Text = "Not running";
			this.toolTip1.SetToolTip(this.lb_StartedAt, "Time client started");
			// lb_LostMessages
			this.lb_LostMessages.AutoSize = true;
			this.lb_LostMessages.Location = new System.Drawing.Point(112, 61);
			this.lb_LostMessages.Name = "lb_LostMessages";
			this.lb_LostMessages.Size = new System.Drawing.Size(13, 13);
			this.lb_LostMessages.TabIndex = 32;
			this.lb_LostMessages.Text = "0";
			this.toolTip1.SetToolTip(this.lb_LostMessages, "Number of messages lost (a low number is better than a high number)");
			// lb_TotalMessages
			this.lb_TotalMessages.AutoSize = true;
			this.lb_TotalMessages.Location = new System.Drawing.Point(112, 46);
			this.lb_TotalMessages.Name = "lb_TotalMessages";
			this.lb_TotalMessages.Size = new System.Drawing.Size(13, 13);
			this.lb_TotalMessages.TabIndex = 31;
			this.lb_TotalMessages.Text = "0";
			this.toolTip1.SetToolTip(this.lb_TotalMessages, "Number of messages received");
			// lb_LastMessage
			this.lb_LastMessage.AutoSize = true;
			this.lb_LastMessage.Location = new System.Drawing.Point(112, 20);
			this.lb_LastMessage.Name = "lb_LastMessage";
			this.lb_LastMessage.Size = new System.Drawing.Size(33, 13);
			this.lb_LastMessage.TabIndex = 30;
			this.lb_LastMessage.Text = "None";
			this.toolTip1.SetToolTip(this.lb_LastMessage, "The last message number received from the server");
			// tb_SocketBufferSize
			this.tb_SocketBufferSize.Location = new System.Drawing.Point(109, 64);
			this.tb_SocketBufferSize.Name = "tb_SocketBufferSize";
			this.tb_SocketBufferSize.Size = new System.Drawing.Size(63, 20);
			this.tb_SocketBufferSize.TabIndex = 2;
			this.tb_SocketBufferSize.Text = "8";
			this.toolTip1.SetToolTip(this.tb_SocketBufferSize, "The socket buffer enables this computer to temporarily avoid losing data. \r\nWhen messages arrive too fast, this buffer will eventually fill and messages will be lost.");
			// label2
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 67);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(95, 13);
			this.label2.TabIndex = 31;
			this.label2.Text = "Socket Buffer Size";
			this.toolTip1.SetToolTip(this.label2, "The socket buffer enables this computer to temporarily avoid losing data. \r\nWhen messages arrive too fast, this buffer will eventually fill and messages will be lost.");
			// label5
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(178, 67);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 13);
			this.label5.TabIndex = 32;
			this.label5.Text = "kilobytes";
			this.toolTip1.SetToolTip(this.label5, "The socket buffer enables this computer to temporarily avoid losing data. \r\nWhen messages arrive too fast, this buffer will eventually fill and messages will be lost.");
			// timer1
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// groupBox2
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.tb_Speed);
			this.groupBox2.Controls.Add(this.rbn_MessagePerSec);
			this.groupBox2.Controls.Add(this.rbn_MaxSpeed);
			this.groupBox2.Location = new System.Drawing.Point(9, 37);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(262, 65);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Message speed";
			// label7
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(119, 44);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(110, 13);
			this.label7.TabIndex = 8;
			this.label7.Text = "messages per second";
			// tb_Speed
			this.tb_Speed.Enabled = false;
			this.tb_Speed.Location = new System.Drawing.Point(53, 41);
			this.tb_Speed.Name = "tb_Speed";
			this.tb_Speed.Size = new System.Drawing.Size(60, 20);
			this.tb_Speed.TabIndex = 5;
			this.tb_Speed.Text = "1";
			// rbn_MessagePerSec
			this.rbn_MessagePerSec.AutoSize = true;
			this.rbn_MessagePerSec.Location = new System.Drawing.Point(6, 42);
			this.rbn_MessagePerSec.Name = "rbn_MessagePerSec";
			this.rbn_MessagePerSec.Size = new System.Drawing.Size(50, 17);
			this.rbn_MessagePerSec.TabIndex = 1;
			this.rbn_MessagePerSec.Text = "Send";
			this.rbn_MessagePerSec.UseVisualStyleBackColor = true;
			// rbn_MaxSpeed
			this.rbn_MaxSpeed.AutoSize = true;
			this.rbn_MaxSpeed.Checked = true;
			this.rbn_MaxSpeed.Location = new System.Drawing.Point(6, 19);
			this.rbn_MaxSpeed.Name = "rbn_MaxSpeed";
			this.rbn_MaxSpeed.Size = new System.Drawing.Size(140, 17);
			this.rbn_MaxSpeed.TabIndex = 4;
			this.rbn_MaxSpeed.TabStop = true;
			this.rbn_MaxSpeed.Text = "Send at maximum speed";
			this.rbn_MaxSpeed.UseVisualStyleBackColor = true;
			this.rbn_MaxSpeed.CheckedChanged += new System.EventHandler(this.rbn_MaxSpeed_CheckedChanged);
			// label9
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(183, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 13);
			this.label9.TabIndex = 45;
			this.label9.Text = "bytes";
			// tb_Size
			this.tb_Size.Location = new System.Drawing.Point(125, 13);
			this.tb_Size.Name = "tb_Size";
			this.tb_Size.Size = new System.Drawing.Size(58, 20);
			this.tb_Size.TabIndex = 1;
			this.tb_Size.Text = "1024";
			// label10
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(6, 16);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(119, 13);
			this.label10.TabIndex = 43;
			this.label10.Text = "Outgoing message size ";
			// groupBox4
			this.groupBox4.Controls.Add(this.label30);
			this.groupBox4.Controls.Add(this.lb_ServerState);
			this.groupBox4.Controls.Add(this.label28);
			this.groupBox4.Controls.Add(this.lb_ServerSpeed);
			this.groupBox4.Controls.Add(this.label27);
			this.groupBox4.Controls.Add(this.lb_MessageSize);
			this.groupBox4.Controls.Add(this.label15);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.lb_MaxBurst);
			this.groupBox4.Controls.Add(this.lb_Burst);
			this.groupBox4.Location = new System.Drawing.Point(10, 217);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(279, 101);
			this.groupBox4.TabIndex = 47;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Connection Statistics";
			// label30
			this.label30.AutoSize = true;
			this.label30.Location = new System.Drawing.Point(10, 82);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(69, 13);
			this.label30.TabIndex = 50;
			this.label30.Text = "Server State:";
			this.toolTip1.SetToolTip(this.label30, "Current state of the server:\r\n- Paused\r\n- Unknown (the client does not know the current server state)\r\n- Sending data\r\n- Waiting for connection\r\n- Stopped\r\n");
			// lb_ServerState
			this.lb_ServerState.AutoSize = true;
			this.lb_ServerState.Location = new System.Drawing.Point(96, 82);
			this.lb_ServerState.Name = "lb_ServerState";
			this.lb_ServerState.Size = new System.Drawing.Size(0, 13);
			this.lb_ServerState.TabIndex = 49;
			this.toolTip1.SetToolTip(this.lb_ServerState, "Current state of the server:\r\n- Paused\r\n- Unknown (the client does not know the current server state)\r\n- Sending data\r\n- Waiting for connection\r\n- Stopped\r\n");
			// label28
			this.label28.AutoSize = true;
			this.label28.Location = new System.Drawing.Point(10, 67);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(41, 13);
			this.label28.TabIndex = 48;
			this.label28.Text = "Speed:";
			this.toolTip1.SetToolTip(this.label28, resources.GetString("label28.ToolTip"));
			// lb_ServerSpeed
			this.lb_ServerSpeed.AutoSize = true;
			this.lb_ServerSpeed.Location = new System.Drawing.Point(96, 67);
			this.lb_ServerSpeed.Name = "lb_ServerSpeed";
			this.lb_ServerSpeed.Size = new System.Drawing.Size(0, 13);
			this.lb_ServerSpeed.TabIndex = 47;
			this.toolTip1.SetToolTip(this.lb_ServerSpeed, resources.GetString("lb_ServerSpeed.ToolTip"));
			// label27
			this.label27.AutoSize = true;
			this.label27.Location = new System.Drawing.Point(10, 52);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(76, 13);
			this.label27.TabIndex = 46;
			this.label27.Text = "Message Size:";
			this.toolTip1.SetToolTip(this.label27, "The size of each message the server is sending.");
			// lb_MessageSize
			this.lb_MessageSize.AutoSize = true;
			this.lb_MessageSize.Location = new System.Drawing.Point(96, 52);
			this.lb_MessageSize.Name = "lb_MessageSize";
			this.lb_MessageSize.Size = new System.Drawing.Size(0, 13);
			this.lb_MessageSize.TabIndex = 45;
			this.toolTip1.SetToolTip(this.lb_MessageSize, "The size of each message the server is sending.");
			// label15
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(10, 20);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(85, 13);
			this.label15.TabIndex = 42;
			this.label15.Text = "Burst Messages:";
			this.toolTip1.SetToolTip(this.label15, resources.GetString("label15.ToolTip"));
			// label13
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(10, 36);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(57, 13);
			this.label13.TabIndex = 41;
			this.label13.Text = "Max Burst:";
			this.toolTip1.SetToolTip(this.label13, "The highest number of \"burst\" messages.  Refer to the Burst Messages field.");
			// lb_MaxBurst
			this.lb_MaxBurst.AutoSize = true;
			this.lb_MaxBurst.Location = new System.Drawing.Point(96, 36);
			this.lb_MaxBurst.Name = "lb_MaxBurst";
			this.lb_MaxBurst.Size = new System.Drawing.Size(0, 13);
			this.lb_MaxBurst.TabIndex = 40;
			this.toolTip1.SetToolTip(this.lb_MaxBurst, "The highest number of \"burst\" messages.  Refer to the Burst Messages field.");
			// lb_Burst
			this.lb_Burst.AutoSize = true;
			this.lb_Burst.Location = new System.Drawing.Point(96, 20);
			this.lb_Burst.Name = "lb_Burst";
			this.lb_Burst.Size = new System.Drawing.Size(0, 13);
			this.lb_Burst.TabIndex = 39;
			this.toolTip1.SetToolTip(this.lb_Burst, resources.GetString("lb_Burst.ToolTip"));
			// groupBox5
			this.groupBox5.Controls.Add(this.groupBox6);
			this.groupBox5.Controls.Add(this.groupBox4);
			this.groupBox5.Location = new System.Drawing.Point(307, 3);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(299, 330);
			this.groupBox5.TabIndex = 1;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Server Information";
			// groupBox6
			this.groupBox6.Controls.Add(this.label14);
			this.groupBox6.Controls.Add(this.label10);
			this.groupBox6.Controls.Add(this.tb_Message);
			this.groupBox6.Controls.Add(this.label9);
			this.groupBox6.Controls.Add(this.btn_Apply);
			this.groupBox6.Controls.Add(this.groupBox2);
			this.groupBox6.Controls.Add(this.tb_Size);
			this.groupBox6.Location = new System.Drawing.Point(11, 16);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(278, 195);
			this.groupBox6.TabIndex = 2;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Server Parameters";
			// label14
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(6, 105);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(50, 13);
			this.label14.TabIndex = 40;
			this.label14.Text = "Message";
			// tb_Message
			this.tb_Message.Location = new System.Drawing.Point(15, 121);
			this.tb_Message.Multiline = true;
			this.tb_Message.Name = "tb_Message";
			this.tb_Message.Size = new System.Drawing.Size(188, 67);
			this.tb_Message.TabIndex = 6;
			this.tb_Message.Text = "Enter a status message here...";
			// btn_Apply
			this.btn_Apply.Enabled = false;
			this.btn_Apply.Location = new System.Drawing.Point(209, 165);
			this.btn_Apply.Name = "btn_Apply";
			this.btn_Apply.Size = new System.Drawing.Size(53, 23);
			this.btn_Apply.TabIndex = 7;
			this.btn_Apply.Text = "&Apply";
			this.btn_Apply.UseVisualStyleBackColor = true;
			this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
			// groupBox7
			this.groupBox7.Controls.Add(this.label6);
			this.groupBox7.Controls.Add(this.tb_hostname);
			this.groupBox7.Controls.Add(this.btn_Start);
			this.groupBox7.Controls.Add(this.btn_Stop);
			this.groupBox7.Controls.Add(this.label4);
			this.groupBox7.Controls.Add(this.btn_Cancel);
			this.groupBox7.Controls.Add(this.tb_Port);
			this.groupBox7.Controls.Add(this.btn_Pause);
			this.groupBox7.Controls.Add(this.label5);
			this.groupBox7.Controls.Add(this.label1);
			this.groupBox7.Controls.Add(this.label2);
			this.groupBox7.Controls.Add(this.groupBox1);
			this.groupBox7.Controls.Add(this.tb_SocketBufferSize);
			this.groupBox7.Location = new System.Drawing.Point(9, 3);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(272, 330);
			this.groupBox7.TabIndex = 0;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Client Information";
			// Client
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(611, 338);
			this.Controls.Add(this.groupBox7);
			this.Controls.Add(this.groupBox5);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Client";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Client";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Client_FormClosing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.ResumeLayout(false);
		}
	}

}

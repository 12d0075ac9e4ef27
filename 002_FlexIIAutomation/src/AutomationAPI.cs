/*
 * Frames XML commands over a TCP connection and turns the server's replies into message strings.
 * Outgoing packets are escaped XML, checked for well-formedness and ended with an EOT character.
 * Incoming bytes build up in a text buffer that OnReceive walks with a two-state machine: Synch
 * drops text up to an STX, and Extract cuts out each EOT-terminated message. Each parsed message
 * goes to the registered callback if there is one; otherwise it is queued for GetEvent. Start must
 * connect before any command is sent, and Stop sends EndSession before disconnecting.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security;
using System.Threading;

namespace FlexIIAutomation
{
    public class AutomationAPI
    {
        /// <summary>
        /// Gets the context value cut out of the message text and the full message XML; it runs on
        /// the thread that completes the socket read.
        /// </summary>
        public delegate void EventCallback(string context, string flexIIEvent);

        /// <summary>
        /// Synch means the next STX has not been found yet; Extract means text after an STX is
        /// being collected up to an EOT.
        /// </summary>
        enum PADState { Synch, Extract };

        private const char stx = (char)0x02;    // STX => sync yourself internally
        private const char eot = (char)0x04;    // EOT => end of packet processing, complete message

        /// <summary>
        /// Holds complete message texts only while no callback is set; every access locks the queue
        /// itself.
        /// </summary>
        Queue<string> eventQueue = new Queue<string>();
        AutomationAPI.EventCallback m_callback = null;
        /// <summary>
        /// Auto-reset, so each Set wakes at most one GetEvent caller.
        /// </summary>
        AutoResetEvent queueEvent = new AutoResetEvent(false);
        AutomationClientSocket clientSocket = null;
        /// <summary>
        /// Decoded text not yet consumed; it can hold a partial message that the next read
        /// completes.
        /// </summary>
        string m_receiveBuffer = string.Empty;
        string m_messageBuffer = string.Empty;
        /// <summary>
        /// As an enum field it starts as Synch, the first member, and Start sets it to Synch again.
        /// </summary>
        PADState m_state;

        public bool Running { get; set; }
        public int QueueCount { get { return eventQueue.Count; } }
        public string SessionName { get; private set; }
        public string SessionKey { get; private set; }
	
		/// <summary>
		/// Creates the socket object without connecting it, and turns on system, error and general
		/// tracing with verbose off.
		/// </summary>
		public AutomationAPI(string logPath = @"C:\FlexII_Automation_Logs")
        {
            FlexIIAutomationUtility.SystemTrace("Log Path = " + logPath);

            clientSocket = new AutomationClientSocket(new AutomationClientSocket.ReceiveHandler(OnReceive), new AutomationClientSocket.CloseHandler(OnClose), new AutomationClientSocket.ErrorHandler(OnError));

            Running = false;

            FlexIIAutomationUtility.LogPath = logPath;

            // Potential performance issue turning on verbose tracing.  Might change the XML string marshalling.
            SetTraceFlags(true, true, true, false);

            // Trace files are on a 7 day life time,
        }

        // all events from AutotmationClientSocket delegated to private functions
        void OnReceive(AutomationClientSocket socket, int byteCount)
        {
            // The socket reuses RawBuffer for its next read, so the chunk has to be decoded and
            // appended here before returning.
            m_receiveBuffer += Encoding.UTF8.GetString(socket.RawBuffer, 0, byteCount);
            // Trailing NUL characters are removed before the first character is checked. If a
            // chunk is nothing but NULs the buffer is empty, and no first character is checked.
            m_receiveBuffer = m_receiveBuffer.TrimEnd((char)0x00);		// trim it if need

			// When the unconsumed text begins with STX, Synch is forced so that the STX is
			// stripped before extraction starts.
			if (m_receiveBuffer.Length > 0 && m_receiveBuffer[0] == stx)
				m_state = PADState.Synch;
			
			// Example: "\x02<A/>\x04\x02<B/>\x04" is handled as Synch to "<A/>\x04\x02<B/>\x04",
			// then Extract yields <A/>. Next, Synch strips the second STX and Extract yields <B/>,
			// which leaves the buffer empty and ends the loop.
			while (m_receiveBuffer.Length > 0)
			{
				switch (m_state)
				{
					case PADState.Synch:
						FlexIIAutomationUtility.VerboseTrace("Synch Message - ");
						SynchMessage();
						// No STX was found and the buffer was emptied, so there is nothing to do
						// until more data arrives.
						if (m_state != PADState.Extract)
						{
							FlexIIAutomationUtility.VerboseTrace("Wait for Next Buffer"); 
							return;
						}
						break;
					case PADState.Extract:
						FlexIIAutomationUtility.VerboseTrace("Extract Messages"); 
						// False means no complete message parsed; the partial text and the Extract
						// state remain, so the next chunk is appended to it.
						if (!ExtractMessages())
							return;
						break;
				}
            }
		}

		void SynchMessage()
		{
			// packetsynch - scan forward in received data buffer until we see an sync character, then slip data to there (effectively removing the sync char)
			m_state = PADState.Synch;
			// Drops everything up to and including the first STX; for example "xx\x02<A/>" becomes
			// "<A/>".
			if (m_receiveBuffer.Contains(stx))
			{
				m_receiveBuffer = m_receiveBuffer.Remove(0, m_receiveBuffer.IndexOf(stx) + 1);
				FlexIIAutomationUtility.VerboseTrace("Message Synched"); 
                m_state = PADState.Extract;
            }
			else
				m_receiveBuffer = string.Empty;     // synch not found, discard this buffer
		}

        /// <summary>
        /// Delivers at most one parsed message per call and then returns true with the state set to
        /// Synch, so the caller rescans for STX. Segments that fail to parse are dropped, and the
        /// loop moves on to the next EOT.
        /// </summary>
        bool ExtractMessages()
        {
            //Extract to Delete the packet
            while (m_receiveBuffer.Contains(eot))
            {
                // For "<A/>\x04rest", the message is "<A/>" and the buffer becomes "rest".
                m_messageBuffer = m_receiveBuffer.Substring(0, m_receiveBuffer.IndexOf(eot));
                m_receiveBuffer = m_receiveBuffer.Remove(0, m_receiveBuffer.IndexOf(eot) + 1);
                
                XDocument message = ExtractXML(m_messageBuffer);
                if (message != null) 
                {
                    // This is the Subscription Key geneated for this subscription vs. the Session Key
                    foreach (XElement cmd in message.Descendants("SessionKey"))
                    {
                        // Takes the first attribute of every SessionKey element, so the last one
                        // in the message is the one kept.
                        SessionKey = cmd.FirstAttribute.Value;
                    }

                    // A set callback takes precedence over the queue, so while it is set GetEvent
                    // receives nothing new.
                    if (m_callback != null)
                    {
                        //In this case we extract the context and send the message
                        string context = ExtractContext(m_messageBuffer);
                        FlexIIAutomationUtility.GeneralTrace("Message received - callback: " + context);
                        // Runs synchronously inside the socket's read completion, so the next read
                        // is not issued until the callback returns.
                        m_callback.Invoke(context, m_messageBuffer);
                    }
                    else
                    {
                        FlexIIAutomationUtility.GeneralTrace("Message received and queued:");
                        // Enqueue takes the queue lock, as ClearQueue and GetEvent do.
                        lock (eventQueue)
                        {
                            eventQueue.Enqueue(m_messageBuffer);
                        }

                        //Here is the event
                        queueEvent.Set();
                    }
                    
                    // Synch to the next message buffer
                    m_state = PADState.Synch;

                    return true;   // out of loop!
                }
            }
            return false;       // didn't find any complete messages
        }

        /// <summary>
        /// For text containing Context="abc", the substring starts 9 characters after the match,
        /// just past the opening quote, and stops at the next quote, giving "abc".
        /// </summary>
        string ExtractContext(string m_messageBuffer)
        {
            string context = string.Empty;
            int i = m_messageBuffer.IndexOf("Context=", StringComparison.InvariantCultureIgnoreCase);
            // A match at index 0 is not accepted, and no match leaves the result empty.
            if (i > 0)
            {
                string contextBuffer = m_messageBuffer.Substring(i + 9);
                context = contextBuffer.Substring(0, contextBuffer.IndexOf("\""));
            }
            return context;
        }

        /// <summary>
        /// The socket calls this when a read fails or the remote side closes; the callback is told
        /// with context "Error".
        /// </summary>
        void OnClose(AutomationClientSocket socket)
        {
            FlexIIAutomationUtility.SystemTrace("Socket Closed");
            clientSocket.Disconnect();
            clientSocket.Dispose();
            if (m_callback != null)
                m_callback.Invoke("Error", "<Error V=\"Socket Closed\"/>");
            Running = false;
        }

        /// <summary>
        /// Called for connect, send and receive failures; Running is cleared, so a caller polling
        /// it sees the connection as down.
        /// </summary>
        void OnError(AutomationClientSocket socket, string message)
        {
            FlexIIAutomationUtility.ErrorTrace("Socket Error", message);
            if (m_callback != null)
                m_callback.Invoke("Error", "<Error V=\"Socket Closed" + message + "\"/>");
            Running = false;
        }

        /// <summary>
        /// Produces &lt;type V="command"&gt; &lt;Context V="context"/&gt; &lt;Data V="data"/&gt;
        /// &lt;/type&gt;, with all three values escaped as attribute text.
        /// </summary>
        private bool SendPacket(string type, string command, string data, string context)
        {
            StringBuilder m_messageBuffer = new StringBuilder(2);
            m_messageBuffer.Append("<");
            m_messageBuffer.Append(type);
            m_messageBuffer.Append(" V=");
            m_messageBuffer.Append('"');
            // Escape turns <, >, &, quote and apostrophe into entities, so a value cannot end the
            // attribute early.
            m_messageBuffer.Append(SecurityElement.Escape(command));
            m_messageBuffer.Append('"');
            m_messageBuffer.Append("> ");
            m_messageBuffer.Append("<Context V=");
            m_messageBuffer.Append('"');
            m_messageBuffer.Append(SecurityElement.Escape(context));
            m_messageBuffer.Append('"');
            m_messageBuffer.Append("/> ");
            m_messageBuffer.Append("<Data V=");
            m_messageBuffer.Append('"');
            m_messageBuffer.Append(SecurityElement.Escape(data));
            m_messageBuffer.Append('"');
            m_messageBuffer.Append("/> ");
            m_messageBuffer.Append("</");
            m_messageBuffer.Append(type);
            m_messageBuffer.Append(">");

            // Nothing is sent unless the packet parses as XML.
            if (ValidateXML(m_messageBuffer.ToString()))
            {
                FlexIIAutomationUtility.GeneralTrace("Packet Sent: " + m_messageBuffer.ToString());
                // EOT ends the packet on the wire; outgoing packets carry no STX in front.
                m_messageBuffer.Append('\u0004');
                // Encoding.ASCII writes '?' for any character outside ASCII.
                clientSocket.Send(Encoding.ASCII.GetBytes(m_messageBuffer.ToString()));
                return true;
            }
            else 
            {
                // On a parse failure nothing is sent, and the callback gets "<Error/>" under the
                // caller's context.
                if (m_callback != null)
                    m_callback.Invoke(context, "<Error/>");
                return false;
            }
        }
        
        /// <summary>
        /// Same as SendPacket except that data goes in unescaped as the content of a Data element.
        /// It must be a well-formed XML fragment, or the packet fails validation.
        /// </summary>
        private bool SendPacketWithData(string type, string command, string data, string context)
        {
            StringBuilder m_messageBuffer = new StringBuilder(2);
            m_messageBuffer.Append("<");
            m_messageBuffer.Append(type);
            m_messageBuffer.Append(" V=");
            m_messageBuffer.Append('"');
            m_messageBuffer.Append(SecurityElement.Escape(command));
            m_messageBuffer.Append('"');
            m_messageBuffer.Append("> ");
            m_messageBuffer.Append("<Context V=");
            m_messageBuffer.Append('"');
            m_messageBuffer.Append(SecurityElement.Escape(context));
            m_messageBuffer.Append('"');
            m_messageBuffer.Append("/> ");

            m_messageBuffer.Append("<Data> ");
            m_messageBuffer.Append(data);
            m_messageBuffer.Append("</Data> ");

            m_messageBuffer.Append("</");
            m_messageBuffer.Append(type);
            m_messageBuffer.Append(">");

            if (ValidateXML(m_messageBuffer.ToString()))
            {
                FlexIIAutomationUtility.GeneralTrace("Packet Sent: " + m_messageBuffer.ToString());
                m_messageBuffer.Append('\u0004');
                clientSocket.Send(Encoding.ASCII.GetBytes(m_messageBuffer.ToString()));
                return true;
            }
            else
            {
                if (m_callback != null)
                    m_callback.Invoke(context, "<Error/>");
                return false;
            }
        }

        /// <summary>
        /// Checks well-formedness only, and catches only XmlException.
        /// </summary>
        private bool ValidateXML(string source)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(source);
                return true;
            }
            catch (XmlException svx)
            {
                FlexIIAutomationUtility.ErrorTrace("ValidateXML Failed: " + svx.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns null when parsing fails, after logging the error and the rejected text.
        /// </summary>
        private XDocument ExtractXML(string source)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(source);
                return document;
            }
            catch (XmlException svx)
            {
                FlexIIAutomationUtility.ErrorTrace("ExtractXML Failed: " + svx.Message);
                FlexIIAutomationUtility.ErrorTrace(source);
            }
            return null;
        }

        public bool Start(string ipAddress, string sessionName="", string sessionKey="")
        {
            // Stop first sends EndSession on the old connection.
            if (clientSocket.IsConnected)
            {
                Stop();
            }
            // A new socket object is needed here, because a disposed or closed
            // socket cannot be connected again.
            clientSocket = new AutomationClientSocket(new AutomationClientSocket.ReceiveHandler(OnReceive), new AutomationClientSocket.CloseHandler(OnClose), new AutomationClientSocket.ErrorHandler(OnError));

            FlexIIAutomationUtility.SystemTrace("Starting! Connecting to server at " + ipAddress);
            FlexIIAutomationUtility.SystemTrace("Session = " + sessionName + ":" + sessionKey);

            SessionName = sessionName;

            // Messages still queued from an earlier session are dropped.
            ClearQueue();

            // Zero local protocol state variables
            m_state = PADState.Synch;       
            m_receiveBuffer = string.Empty;   
            m_messageBuffer = string.Empty;    
            // Connect blocks until it connects or fails on the fixed port 8103; on failure OnError
            // runs before it returns.
            clientSocket.Connect(ipAddress, 8103);

            if (clientSocket.IsConnected)
            {
                Running = true;
                FlexIIAutomationUtility.SystemTrace("Connection established");

                // The StartSession packet carries the session key as its command attribute and the
                // session name as its context.
                if (sessionName != "")
                {
                    FlexIIAutomationUtility.SystemTrace("Requesting StarSession: " + sessionName);
                    return SendPacket("StartSession", sessionKey, "", sessionName);
                }
                else
                {
                    FlexIIAutomationUtility.SystemTrace("Backwards Compatibility Mode - default session");
                    return true;
                }
            }
            else
            {
                FlexIIAutomationUtility.ErrorTrace("Connection Failed!");
                return false;
            }
        }

        /// <summary>
        /// Sends EndSession with the SessionKey last received from the server; the queue and the
        /// callback are left as they are.
        /// </summary>
        public void Stop()
        {
            FlexIIAutomationUtility.ErrorTrace("Stop!  Disconnecting from server.");
            SendPacket("EndSession", SessionKey, "", SessionName);
            clientSocket.Disconnect();
            Running = false;
        }

        /// <summary>
        /// The event is not reset, so a signal left over after clearing makes the next GetEvent
        /// wake and return an empty string.
        /// </summary>
        public void ClearQueue()
        {
            FlexIIAutomationUtility.SystemTrace("Queue Cleared");

            lock (eventQueue)
            {
                eventQueue.Clear();
            }
        }

        /// <summary>
        /// The enum's member name becomes the object type text.
        /// </summary>
        public bool Read(string context, AutomationData.SystemDataObjectType objectType)
        {
            return Read(context, objectType.ToString());
        }

        public bool Read(string context, string objectType)
        {
            FlexIIAutomationUtility.GeneralTrace("Read: " + objectType.ToString() + " Context=" + context);
            // Sends a Read command whose Data value names the object type, and whose context comes
            // back in the reply.
            return SendPacket("Command", "Read", objectType, context);
        }
        
        public bool Execute(string context, string commandData)
        {
            FlexIIAutomationUtility.GeneralTrace("Execute: " + commandData + " Context=" + context);
            return SendPacketWithData("Command", "Execute", commandData, context);
        }

        public bool SetAutomationSyncEvent(string eventName)
        {
            FlexIIAutomationUtility.GeneralTrace("SetEvent: " + eventName);
            // Uses the fixed context "SetEvent"; the event name is escaped by hand because this
            // fragment is inserted unescaped.
            return SendPacketWithData("Command", "Execute", "<Command V=\"SetSyncEvent\"/> <Event V=\"" + SecurityElement.Escape(eventName) + "\"/>", "SetEvent");
        }

        public bool Subscribe(string context, AutomationData.SystemDataObjectType objectType)
        {
            return Subscribe(context, objectType.ToString());
        }

        public bool Subscribe(string context, string objectType)
        {
            FlexIIAutomationUtility.GeneralTrace("Subscribe: " + objectType.ToString() + " Context=" + context);
            // Subscribe and SubscribeNew differ only in the command text sent.
            return SendPacket("Command", "Subscribe", objectType, context);
        }

        public bool SubscribeNew(string context, string objectType)
        {
            FlexIIAutomationUtility.GeneralTrace("SubscribeNew: " + objectType.ToString() + " Context=" + context);
            return SendPacket("Command", "SubscribeNew", objectType, context);
        }

        public bool UnSubscribe(string context)
        {
            FlexIIAutomationUtility.GeneralTrace("Unsubscribe: " + context.ToString());
            // The context is sent as both the data and the context, so it names the subscription
            // to end.
            return SendPacket("Command", "Unsubscribe", context, context);
        }

        /// <summary>
        /// Returns an empty string on timeout or when the queue is empty.
        /// </summary>
        public string GetEvent(long timeoutMs)
        {
            // The event is auto-reset, so a signal can stand for several queued messages; each
            // call takes at most one message and signals again while more remain.
            if (queueEvent.WaitOne(TimeSpan.FromMilliseconds(timeoutMs)) == true)
            {
                lock (eventQueue)
                {
                    if (eventQueue.Count > 0)
                    {
                        string result = eventQueue.Dequeue();
                        if (eventQueue.Count > 0)
                            queueEvent.Set();
                        FlexIIAutomationUtility.GeneralTrace("Event Dequeued: " + result);
                        return result;
                    }
                }
            }
            return string.Empty;
        }

        public void SetEventCallback(AutomationAPI.EventCallback callbackFunction)
        {
            FlexIIAutomationUtility.SystemTrace("Set Event Callback");
            // Later messages go to the new callback; messages already queued stay queued.
            m_callback = callbackFunction;                                    // NoSonar
        }

        public void ClearEventCallback()
        {
            FlexIIAutomationUtility.SystemTrace("Clear Event Callback");
            m_callback = null;                                               // NoSonar
        }

        /// <summary>
        /// The filters are static, so this changes tracing for every instance in the process.
        /// </summary>
        public void SetTraceFlags(bool system, bool error, bool general, bool verbose)
        {
            FlexIIAutomationUtility.SystemTrace("Set TraceFlags: " + system.ToString() + " " + error.ToString() + " " + general.ToString() + " " + verbose.ToString());
            FlexIIAutomationUtility.SystemFilter = system;
            FlexIIAutomationUtility.ErrorFilter = error;
            FlexIIAutomationUtility.GeneralFilter = general;
            FlexIIAutomationUtility.VerboseFilter = verbose;
        }
    }
}

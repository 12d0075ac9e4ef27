/*
 * Exchanges serialized ProcessMessage objects between two processes over three named pipes: a main
 * pipe in each direction and a one-way callback pipe. Each side serves its own write pipe and
 * reads the peer's as a client, so one side's read name must be the other side's write name. One
 * side calls InitiateConnect and the other FinishConnect, and only the finishing side serves the
 * callback pipe. Reader threads decode incoming messages, raise MessageRecieved and, while a wait
 * is pending, queue them for WaitForMessageRecieved. Writers send whole objects under one lock per
 * pipe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.IO.Pipes;
using System.Collections;

namespace Resources.InterProcess
{
    /// <summary>
    /// Envelope for everything sent over the pipes: the sender's handle, the Message kind that
    /// picks the callback or main pipe, and two untyped payload slots.
    /// </summary>
    [Serializable]
    public class ProcessMessage
    {
        public object Tag { get; private set; }

        public Message Message { get; private set; }
        public object Parameters { get; private set; }

        public uint ClientHandle { get; private set; }

        public ProcessMessage(uint clienthandle, Message type, object tag, object param)
        {
            ClientHandle = clienthandle;
            Message = type;
            Tag = tag;
            Parameters = param;
        }
        public ProcessMessage(uint clienthandle, Message type, object tag)
            : this(clienthandle, type, tag, null)
        { }
        public ProcessMessage(uint clienthandle, Message type)
            : this(clienthandle, type, null)
        { }
    }
    public class ServerClient
    {
        public uint Handle { get; private set; }
        private NamedPipeServerStream SendCallBackPipe;
        private NamedPipeClientStream ReadCallBackPipe;
        /// <summary>
        /// These static names are overwritten by every ServerClient constructed, so they hold the
        /// last instance's pipe names. The instance fields keep this object's own names.
        /// </summary>
        public static string WriteName;
        public static string ReadName;
        public static string CallbackName;
        private string writeName;
        private string readName;
        private string callbackName;
        private StreamString WriteStream;
        private StreamString ReadStream;
        private StreamString CallBackStream;
        public delegate void delcallback(ServerClient client, ProcessMessage message);
        /// <summary>
        /// Raised on a reader thread, not on the thread that sent the request, so handlers run
        /// concurrently with the caller.
        /// </summary>
        public event delcallback MessageRecieved;
        NamedPipeClientStream ReadPipe = null;
        NamedPipeServerStream WritePipe = null;
        public bool Connected { get; private set; }
        object callbacklock = new object();
        object writelock = new object();
        /// <summary>
        /// While true, ReadThread also queues each main-pipe message for WaitForMessageRecieved.
        /// Messages read while it is false reach only the event.
        /// </summary>
        volatile bool waitingformessage = false;
        Queue<ProcessMessage> RecievedMessageQueue = new Queue<ProcessMessage>();
        /// <summary>
        /// Without an explicit handle, a random one from 0 to 99,999 is used.
        /// </summary>
        public ServerClient(string writepipe, string readpipe, string callbackpipe)
            : this(writepipe, readpipe, callbackpipe, (uint)new Random().Next(0, 100000))
        {
        }

        public ServerClient(string writepipe, string readpipe, string callbackpipe, uint handle)
        {
            ServerClient.WriteName = writepipe;
            ServerClient.ReadName = readpipe;
            ServerClient.CallbackName = callbackpipe;
            this.writeName = writepipe;
            this.readName = readpipe;
            this.callbackName = callbackpipe;
            this.Handle = handle;
        }
       
        /// <summary>
        /// The reader thread must start before WaitForConnection. The peer's FinishConnect waits
        /// for this reader to join its write pipe before it starts its own reader, and that reader
        /// is what releases the wait here. Without that order, both sides would wait forever.
        /// </summary>
        public void InitiateConnect()
        {
            //Open pipe read thread
            ReadPipe = new NamedPipeClientStream(".", readName, PipeDirection.In);
            Thread ReadThreadProcess = new Thread(this.ReadThread);
            ReadThreadProcess.Start();
            //Connect and open write pipe
            WritePipe = new NamedPipeServerStream(writeName, PipeDirection.Out, 50);
            WritePipe.WaitForConnection();
            WriteStream = new StreamString(WritePipe);
            //Open Callback Thread
            ReadCallBackPipe = new NamedPipeClientStream(".", callbackName, PipeDirection.In);
            Thread ReadCallbackThreadProcess = new Thread(this.ReadCallBackThread);
            ReadCallbackThreadProcess.Start();
            // Set as soon as the callback thread starts, possibly before the callback pipe has
            // connected.
            Connected = true;
            return;

        }
        /// <summary>
        /// Mirror of InitiateConnect. It creates both outgoing pipes as servers, waits for the
        /// peer's reader on the write pipe, starts its own reader, then waits for the peer's
        /// callback reader. ReadCallBackPipe stays null on this side, so this side receives no
        /// callbacks.
        /// </summary>
        public void FinishConnect()
        {
            ReadPipe = new NamedPipeClientStream(".", readName, PipeDirection.In);
            WritePipe = new NamedPipeServerStream(writeName, PipeDirection.Out,50);
            SendCallBackPipe = new NamedPipeServerStream(callbackName, PipeDirection.Out,50);
            WriteStream = new StreamString(WritePipe);
            CallBackStream = new StreamString(SendCallBackPipe);
            WritePipe.WaitForConnection();
            Thread ReadThreadPipeProcess = new Thread(this.ReadThread);
            ReadThreadPipeProcess.Start();
            SendCallBackPipe.WaitForConnection();
            Connected = true;
            return;

        }
        /// <summary>
        /// Tells the peer first with a PipeDisconnect message and waits until the peer has read it,
        /// then closes this side's pipes. Errors while closing are printed, and Connected is
        /// cleared either way.
        /// </summary>
        public void InitiateDisconnect()
        {
            ProcessMessage ini_disc = new ProcessMessage(Handle, Message.PipeDisconnect);
            SendMessage(ini_disc,false);
            WritePipe.WaitForPipeDrain();
            try
            {
                WritePipe.Disconnect();
                WritePipe.Dispose();
                ReadPipe.Dispose();
                ReadCallBackPipe.Dispose();
            }
            catch(Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            Connected = false;
        }
        /// <summary>
        /// Each pipe is closed in its own try, so one failure does not leave the others open.
        /// </summary>
        public void FinishDisconnect()
        {
            try
            {
                WritePipe.Disconnect();
                WritePipe.Dispose();
            }
            catch(Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            try
            {
                SendCallBackPipe.Disconnect();
                SendCallBackPipe.Dispose();
            }
            catch(Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            try
            {
                ReadPipe.Dispose();
            }
            catch(Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            Connected = false;
        }
     
   
        /// <summary>
        /// CallBack messages go over the callback pipe and all others over the main write pipe. The
        /// wait flag decides whether replies are queued for WaitForMessageRecieved. On the
        /// initiating side the callback server pipe is never created, so a CallBack message sent
        /// there is dropped.
        /// </summary>
        public void SendMessage(ProcessMessage message,bool wait)
        {
            waitingformessage = wait;
            switch (message.Message)
            {
                case (Message.CallBack):
                    this.SendCallBack(message);
                    break;
                default:
                    this.SendWrite(message);
                    break;
            }
        }
        public void SendMessage(object messagedata, bool wait)
        {
            waitingformessage = wait;
            this.SendWrite(messagedata);
        }
        /// <summary>
        /// Polls the queue every 100 ms with no timeout. Only main-pipe messages are queued, so a
        /// callback alone never ends the wait.
        /// </summary>
        public ProcessMessage WaitForMessageRecieved()
        {
            waitingformessage = true;
            while (true)
            {
                lock (RecievedMessageQueue)
                {
                    if (RecievedMessageQueue.Count > 0)
                    {
                        waitingformessage = false;
                        return RecievedMessageQueue.Dequeue();
                    }
                }
                Thread.Sleep(100);
            }
        }
        #region ReadThreads
        private void ReadThread()
        {
            ReadStream = new StreamString(ReadPipe);
            // Connect without a timeout blocks this thread until the peer's matching server pipe
            // exists.
            ReadPipe.Connect();
            while (ReadPipe.IsConnected)
            {
                // ReadObject returns null on any decode failure, so bad data is skipped while the
                // pipe stays connected. Once the pipe drops, the loop ends and Connected goes
                // false.
                ProcessMessage message = ReadStream.ReadObject() as ProcessMessage;
                if (message != null)
                {
                    OnMessageRecieved(message);
                    if (waitingformessage)
                        lock (RecievedMessageQueue)
                            RecievedMessageQueue.Enqueue(message);

                }
            }
            Connected = false;
        }
        private void ReadCallBackThread()
        {
            StreamString ss = new StreamString(ReadCallBackPipe);
            ReadCallBackPipe.Connect();
            while (ReadCallBackPipe.IsConnected)
            {
                ProcessMessage message = ss.ReadObject() as ProcessMessage;
                if (message != null)
                    OnMessageRecieved(message);
            }
            Connected = false;
            Console.WriteLine("Exiting callback read thread");
        }
        #endregion

        #region WriteThread
        public void SendCallBack(object  message)
        {
            if (SendCallBackPipe != null && SendCallBackPipe.IsConnected)
            {
                lock (callbacklock)
                {

                    // The lock and the drain wait keep two senders from interleaving the bytes of
                    // two serialized objects. A missing or disconnected pipe makes the send a
                    // silent no-op.
                    SendCallBackPipe.WaitForPipeDrain();
                    CallBackStream.WriteObject(message);
                }
            }
        }
        private void SendWrite(object message)
        {
            if (WritePipe != null && WritePipe.IsConnected)
            {
                lock (writelock)
                {
                    WritePipe.WaitForPipeDrain();
                    WriteStream.WriteObject(message);
                }
            }
        }
        private void OnMessageRecieved(ProcessMessage message)
        {
            if (MessageRecieved != null)
                MessageRecieved(this, message);
        }
        #endregion

    }
    public class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        /// <summary>
        /// Reads a two-byte big-endian length, then that many UTF-16 bytes. For example, bytes 0x01
        /// and 0x2C give 256 + 44 = 300 bytes, or 150 characters. If the stream ends early, the
        /// unread tail stays zero bytes.
        /// </summary>
        public string ReadString()
        {
            int len;
            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            byte[] inBuffer = new byte[len];
            int total = 0;
            while (total < len)
            {
                int got = ioStream.Read(inBuffer, total, len - total);
                if (got == 0)
                {
                    break;
                }
                total += got;
            }

            return streamEncoding.GetString(inBuffer);
        }
        public ProcessMessage ReadObject()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new ProcessMessageBinder();
            ProcessMessage returnobject = null;
            try
            {
                // The binder rejects every type other than ProcessMessage and Message, and any
                // exception leads to a null result.
                returnobject = (ProcessMessage)formatter.Deserialize(ioStream);
            }
            catch (Exception err)
            {
                return returnobject;
            }
            return returnobject;
        }

        /// <summary>
        /// Caps the payload at 65,535 bytes so it fits the prefix. For example, "abc" encodes to 6
        /// bytes, is written as 0, 6 and the bytes, and returns 8. The return value counts the full
        /// encoded length plus two even when the payload was capped.
        /// </summary>
        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue;
            }
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return outBuffer.Length + 2;
        }

        /// <summary>
        /// Writes the object straight into the pipe with no length prefix, so ReadObject depends on
        /// BinaryFormatter finding where each object ends. Errors reach the caller; otherwise it
        /// returns 1.
        /// </summary>
        public int WriteObject(Object obo)
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            try
            {
                formatter.Serialize(ioStream, obo);
            }
            catch (Exception err)
            {
                throw err;
            }
            return 1;
        }
        public int AsyncWriteObject(Object obo)
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(ioStream, obo);
            return 1;
        }

        /// <summary>
        /// Admits only the types ServerClient writes: ProcessMessage and its Message. Primitive and
        /// string values in Tag and Parameters need no binding; any other type throws SerializationException.
        /// </summary>
        private sealed class ProcessMessageBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it cannot resolve, and null also fails the
                // check and throws.
                Type type = Type.GetType($"{typeName}, {assemblyName}");
                if (type != typeof(ProcessMessage) && type != typeof(Message))
                    throw new System.Runtime.Serialization.SerializationException($"Type {typeName} is not allowed in a process message.");
                return type;
            }
        }
    }
}

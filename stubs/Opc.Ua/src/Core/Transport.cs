// Stands in for the OPC UA .NET stack: the transport between clients and servers. This is the stand-in's own
// protocol, not UA binary: each request is one frame over TCP (a 4-byte length, then the service name, the endpoint
// path and the request's objects written field by field), answered by one frame with the results or a status code.
// A server listens on the port of each base address; the path tells apart servers sharing a port in one process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;

namespace Opc.Ua
{
    /// <summary>The client side: sends a service request to the server at a URL and returns its results.</summary>
    public static class UaTransport
    {
        private static readonly ConcurrentDictionary<string, ConcurrentBag<TcpClient>> s_idle = new ConcurrentDictionary<string, ConcurrentBag<TcpClient>>();

        /// <summary>Calls a service and returns its first result (the return value).</summary>
        public static object Request(Uri url, int timeout, string service, params object[] args) => Call(url, timeout, service, args)[0];

        /// <summary>Calls a service: returns its return value followed by its out parameters.</summary>
        public static object[] Call(Uri url, int timeout, string service, params object[] args)
        {
            if (url == null) throw new ServiceResultException(StatusCodes.BadTcpEndpointUrlInvalid, "No endpoint URL.");
            int port = url.Port > 0 ? url.Port : 4840;
            string key = url.Host.ToLowerInvariant() + ":" + port;
            byte[] request = UaCodec.Encode(w => { w.Write(service); w.Write(UaListener.PathOf(url)); UaCodec.Write(w, args ?? new object[0]); });
            timeout = timeout <= 0 ? 120000 : timeout;
            // An idle connection may have been closed by the server since: then the request goes once more on a new one.
            for (int attempt = 0; ; attempt++)
            {
                bool pooled = false;
                TcpClient client = null;
                if (attempt == 0 && s_idle.TryGetValue(key, out ConcurrentBag<TcpClient> bag) && bag.TryTake(out client)) pooled = true;
                else client = Connect(url.Host, port, timeout);
                byte[] response;
                try
                {
                    client.ReceiveTimeout = client.SendTimeout = timeout;
                    NetworkStream stream = client.GetStream();
                    UaCodec.WriteFrame(stream, request);
                    response = UaCodec.ReadFrame(stream);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                    client.Close();
                    if (pooled && attempt == 0) continue;
                    bool timedOut = (e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut || (e as SocketException)?.SocketErrorCode == SocketError.TimedOut;
                    throw new ServiceResultException(timedOut ? StatusCodes.BadTimeout : StatusCodes.BadConnectionClosed, "The connection to " + url + " failed: " + e.Message, e);
                }
                s_idle.GetOrAdd(key, k => new ConcurrentBag<TcpClient>()).Add(client);
                return UaCodec.Decode(response, r =>
                {
                    if (r.ReadBoolean()) return (object[])UaCodec.Read(r);
                    uint code = r.ReadUInt32();
                    string message = r.ReadString();
                    throw new ServiceResultException(code, message);
                });
            }
        }

        private static TcpClient Connect(string host, int port, int timeout)
        {
            TcpClient client = new TcpClient { NoDelay = true };
            try
            {
                System.Threading.Tasks.Task connect = client.ConnectAsync(host, port);
                if (!connect.Wait(Math.Max(1000, Math.Min(timeout, 15000))))
                {
                    client.Close();
                    throw new ServiceResultException(StatusCodes.BadTimeout, "Timeout connecting to opc.tcp://" + host + ":" + port);
                }
                // A port of this computer that nothing listens on can be taken as the connection's own local port: the socket
                // is then connected to itself, reads its own requests back and keeps the server from listening there.
                if (client.Client.LocalEndPoint.Equals(client.Client.RemoteEndPoint))
                {
                    client.Close();
                    throw new SocketException((int)SocketError.ConnectionRefused);
                }
                return client;
            }
            catch (AggregateException e) when (e.InnerException is SocketException se)
            {
                client.Close();
                throw new ServiceResultException(StatusCodes.BadNotConnected, "Error establishing a connection: " + se.Message, se);
            }
            catch (SocketException se)
            {
                client.Close();
                throw new ServiceResultException(StatusCodes.BadNotConnected, "Error establishing a connection: " + se.Message, se);
            }
        }
    }

    /// <summary>The server side: one listener a port, handing each request to the server whose base address has its path.</summary>
    internal sealed class UaListener
    {
        // The services a client may call on a server, by the name of the server's method.
        private static readonly HashSet<string> s_services = new HashSet<string>
        {
            "GetEndpoints", "FindServers", "CreateSession", "ActivateSession", "CloseSession", "Browse", "BrowseNext", "Read", "Write", "Call",
            "HistoryRead", "CreateSubscription", "ModifySubscription", "SetPublishingMode", "DeleteSubscriptions", "CreateMonitoredItems",
            "ModifyMonitoredItems", "DeleteMonitoredItems", "SetMonitoringMode", "Publish",
        };
        private static readonly Dictionary<int, UaListener> s_listeners = new Dictionary<int, UaListener>();
        private readonly Dictionary<string, ServerBase> m_servers = new Dictionary<string, ServerBase>(StringComparer.OrdinalIgnoreCase);
        private readonly TcpListener m_listener;
        private readonly List<TcpClient> m_connections = new List<TcpClient>();
        private readonly int m_port;

        private UaListener(int port)
        {
            m_port = port;
            m_listener = new TcpListener(IPAddress.Any, port);
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "UA listener " + port }.Start();
        }

        internal static string PathOf(Uri url) => url.AbsolutePath.Trim('/');

        /// <summary>Listens for the server on the port of each of its base addresses.</summary>
        public static void Register(ServerBase server, IEnumerable<string> baseAddresses)
        {
            lock (s_listeners)
            {
                foreach (string address in baseAddresses)
                {
                    Uri url = Utils.ParseUri(address);
                    if (url == null || url.Scheme != "opc.tcp") continue;
                    int port = url.Port > 0 ? url.Port : 4840;
                    if (!s_listeners.TryGetValue(port, out UaListener listener))
                    {
                        try { listener = new UaListener(port); }
                        catch (SocketException e) { throw new ServiceResultException(StatusCodes.BadTcpInternalError, "Cannot listen on port " + port + ": " + e.Message, e); }
                        s_listeners[port] = listener;
                    }
                    lock (listener.m_servers) listener.m_servers[PathOf(url)] = server;
                }
            }
        }

        /// <summary>Stops serving the server; a port no server uses any more is closed.</summary>
        public static void Unregister(ServerBase server)
        {
            lock (s_listeners)
            {
                foreach (UaListener listener in s_listeners.Values.ToList())
                {
                    lock (listener.m_servers)
                    {
                        foreach (string path in listener.m_servers.Where(p => p.Value == server).Select(p => p.Key).ToList()) listener.m_servers.Remove(path);
                        if (listener.m_servers.Count > 0) continue;
                    }
                    s_listeners.Remove(listener.m_port);
                    listener.m_listener.Stop();
                    lock (listener.m_connections) foreach (TcpClient client in listener.m_connections) client.Close();
                }
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                client.NoDelay = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "UA connection " + m_port }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            lock (m_connections) m_connections.Add(client);
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] request = UaCodec.ReadFrame(stream);
                        UaCodec.WriteFrame(stream, Dispatch(request));
                    }
                }
                catch (Exception) { }
            }
            lock (m_connections) m_connections.Remove(client);
        }

        private ServerBase Find(string path)
        {
            lock (m_servers)
            {
                if (m_servers.TryGetValue(path, out ServerBase server)) return server;
                // A server alone on its port answers whatever path the client names.
                return m_servers.Count == 1 ? m_servers.Values.First() : null;
            }
        }

        private byte[] Dispatch(byte[] request)
        {
            try
            {
                string service = null, path = null;
                object[] args = UaCodec.Decode(request, r => { service = r.ReadString(); path = r.ReadString(); return (object[])UaCodec.Read(r); });
                ServerBase server = Find(path) ?? throw new ServiceResultException(StatusCodes.BadTcpEndpointUrlInvalid, "No server on this port has the path /" + path + ".");
                if (!server.IsRunning) throw new ServiceResultException(StatusCodes.BadServerHalted);
                object[] results = Invoke(server, service, args);
                return UaCodec.Encode(w => { w.Write(true); UaCodec.Write(w, results); });
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
                uint code = e is ServiceResultException s ? s.StatusCode : StatusCodes.BadInternalError;
                return UaCodec.Encode(w => { w.Write(false); w.Write(code); w.Write(e.Message ?? string.Empty); });
            }
        }

        /// <summary>Calls the server's method of the service with the request's values; returns its result and out values.</summary>
        private static object[] Invoke(ServerBase server, string service, object[] args)
        {
            if (!s_services.Contains(service)) throw new ServiceResultException(StatusCodes.BadServiceUnsupported, "The service " + service + " is not supported.");
            MethodInfo method = server.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == service && m.GetParameters().Count(p => !p.IsOut) == args.Length)
                ?? throw new ServiceResultException(StatusCodes.BadServiceUnsupported, "The server does not support the service " + service + ".");
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++) if (!parameters[i].IsOut) values[i] = args[next++];
            object result = method.Invoke(server, values);
            List<object> results = new List<object> { result };
            for (int i = 0; i < parameters.Length; i++) if (parameters[i].IsOut) results.Add(values[i]);
            return results.ToArray();
        }
    }

    /// <summary>Writes and reads the objects of a request: values of built-in types directly, other objects field by field.</summary>
    internal static class UaCodec
    {
        private const byte Null = 0, Ref = 1, Str = 2, Bool = 3, U8 = 4, I8 = 5, I16 = 6, U16 = 7, I32 = 8, U32 = 9, I64 = 10, U64 = 11,
            F32 = 12, F64 = 13, Dec = 14, Date = 15, Uid = 16, Bytes = 17, Chr = 18, Span = 19, Enm = 20, Arr = 21, Obj = 22, Typ = 23,
            Xml = 24, Dict = 25, Cert = 26, Empty = 27;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        private sealed class State
        {
            public readonly Dictionary<object, int> Written = new Dictionary<object, int>(ReferenceComparer.Instance);
            public readonly List<object> ReadObjects = new List<object>();
            public readonly Dictionary<Type, int> Types = new Dictionary<Type, int>();
            public readonly List<Type> ReadTypes = new List<Type>();
        }
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
        [ThreadStatic] private static State t_state;

        public static void WriteFrame(Stream stream, byte[] frame)
        {
            byte[] data = new byte[frame.Length + 4];
            BitConverter.GetBytes(frame.Length).CopyTo(data, 0);
            frame.CopyTo(data, 4);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
        public static byte[] ReadFrame(Stream stream)
        {
            int length = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
            if (length < 0) throw new IOException("Invalid frame.");
            return ReadExactly(stream, length);
        }
        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new IOException("The connection was closed.");
                read += n;
            }
            return buffer;
        }

        public static byte[] Encode(Action<BinaryWriter> write)
        {
            State outer = t_state;
            t_state = new State();
            try
            {
                using (MemoryStream memory = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(memory))
                {
                    write(writer);
                    writer.Flush();
                    return memory.ToArray();
                }
            }
            finally { t_state = outer; }
        }
        public static T Decode<T>(byte[] data, Func<BinaryReader, T> read)
        {
            State outer = t_state;
            t_state = new State();
            try { using (BinaryReader reader = new BinaryReader(new MemoryStream(data))) return read(reader); }
            finally { t_state = outer; }
        }

        public static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write(Null); return;
                case string s: w.Write(Str); w.Write(s); return;
                case bool b: w.Write(Bool); w.Write(b); return;
                case byte b: w.Write(U8); w.Write(b); return;
                case sbyte b: w.Write(I8); w.Write(b); return;
                case short i: w.Write(I16); w.Write(i); return;
                case ushort i: w.Write(U16); w.Write(i); return;
                case int i: w.Write(I32); w.Write(i); return;
                case uint i: w.Write(U32); w.Write(i); return;
                case long i: w.Write(I64); w.Write(i); return;
                case ulong i: w.Write(U64); w.Write(i); return;
                case float f: w.Write(F32); w.Write(f); return;
                case double d: w.Write(F64); w.Write(d); return;
                case decimal d: w.Write(Dec); w.Write(d); return;
                case char c: w.Write(Chr); w.Write((ushort)c); return;
                case DateTime d: w.Write(Date); w.Write(d.ToBinary()); return;
                case TimeSpan t: w.Write(Span); w.Write(t.Ticks); return;
                case Guid g: w.Write(Uid); w.Write(g.ToByteArray()); return;
                case byte[] bytes: w.Write(Bytes); w.Write(bytes.Length); w.Write(bytes); return;
                case Type t: w.Write(Typ); WriteType(w, t); return;
                case Delegate _: w.Write(Null); return;
            }
            Type type = value.GetType();
            if (type.IsEnum) { w.Write(Enm); WriteType(w, type); w.Write(Convert.ToInt64(value)); return; }
            if (type.IsPrimitive) { w.Write(Null); return; } // IntPtr and the like have no meaning in another process
            State state = t_state;
            if (!type.IsValueType)
            {
                if (state.Written.TryGetValue(value, out int index)) { w.Write(Ref); w.Write(index); return; }
                state.Written[value] = state.Written.Count;
            }
            if (value is XmlElement xml) { w.Write(Xml); w.Write(xml.OuterXml); return; }
            if (value is X509Certificate2 cert) { w.Write(Cert); w.Write(cert.RawData.Length); w.Write(cert.RawData); return; }
            if (type == typeof(object)) { w.Write(Empty); return; }
            if (value is Array array)
            {
                if (array.Rank != 1) throw new ServiceResultException(StatusCodes.BadEncodingError, "Only one-dimensional arrays are sent.");
                w.Write(Arr); WriteType(w, type.GetElementType()); w.Write(array.Length);
                foreach (object element in array) Write(w, element);
                return;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                System.Collections.IDictionary dictionary = (System.Collections.IDictionary)value;
                w.Write(Dict); WriteType(w, type); w.Write(dictionary.Count);
                foreach (System.Collections.DictionaryEntry entry in dictionary) { Write(w, entry.Key); Write(w, entry.Value); }
                return;
            }
            w.Write(Obj); WriteType(w, type);
            foreach (FieldInfo field in FieldsOf(type)) Write(w, field.GetValue(value));
        }

        public static object Read(BinaryReader r)
        {
            byte tag = r.ReadByte();
            switch (tag)
            {
                case Null: return null;
                case Ref: return t_state.ReadObjects[r.ReadInt32()];
                case Str: return r.ReadString();
                case Bool: return r.ReadBoolean();
                case U8: return r.ReadByte();
                case I8: return r.ReadSByte();
                case I16: return r.ReadInt16();
                case U16: return r.ReadUInt16();
                case I32: return r.ReadInt32();
                case U32: return r.ReadUInt32();
                case I64: return r.ReadInt64();
                case U64: return r.ReadUInt64();
                case F32: return r.ReadSingle();
                case F64: return r.ReadDouble();
                case Dec: return r.ReadDecimal();
                case Chr: return (char)r.ReadUInt16();
                case Date: return DateTime.FromBinary(r.ReadInt64());
                case Span: return new TimeSpan(r.ReadInt64());
                case Uid: return new Guid(r.ReadBytes(16));
                case Bytes: return r.ReadBytes(r.ReadInt32());
                case Typ: return ReadType(r);
                case Enm: { Type type = ReadType(r); return Enum.ToObject(type, r.ReadInt64()); }
            }
            State state = t_state;
            int slot = state.ReadObjects.Count;
            state.ReadObjects.Add(null);
            switch (tag)
            {
                case Xml:
                    {
                        XmlDocument document = new XmlDocument();
                        document.LoadXml(r.ReadString());
                        return state.ReadObjects[slot] = document.DocumentElement;
                    }
                case Cert: return state.ReadObjects[slot] = new X509Certificate2(r.ReadBytes(r.ReadInt32()));
                case Empty: return state.ReadObjects[slot] = new object();
                case Arr:
                    {
                        Type element = ReadType(r);
                        Array array = Array.CreateInstance(element, r.ReadInt32());
                        state.ReadObjects[slot] = array;
                        for (int i = 0; i < array.Length; i++) array.SetValue(Read(r), i);
                        return array;
                    }
                case Dict:
                    {
                        Type type = ReadType(r);
                        System.Collections.IDictionary dictionary = (System.Collections.IDictionary)Activator.CreateInstance(type);
                        state.ReadObjects[slot] = dictionary;
                        int count = r.ReadInt32();
                        for (int i = 0; i < count; i++) { object key = Read(r); dictionary[key] = Read(r); }
                        return dictionary;
                    }
                case Obj:
                    {
                        Type type = ReadType(r);
                        object value = FormatterServices.GetUninitializedObject(type);
                        if (!type.IsValueType) state.ReadObjects[slot] = value;
                        else state.ReadObjects.RemoveAt(slot);
                        foreach (FieldInfo field in FieldsOf(type)) field.SetValue(value, Read(r));
                        return value;
                    }
            }
            throw new ServiceResultException(StatusCodes.BadDecodingError, "Unknown value tag " + tag + ".");
        }

        // Every instance field of the type and its bases, but not the Handle that a caller keeps beside a request.
        private static FieldInfo[] FieldsOf(Type type) => s_fields.GetOrAdd(type, t =>
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type current = t; current != null && current != typeof(object); current = current.BaseType)
                fields.AddRange(current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.Name != "<Handle>k__BackingField" && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)).OrderBy(f => f.Name, StringComparer.Ordinal));
            return fields.ToArray();
        });

        private static void WriteType(BinaryWriter w, Type type)
        {
            State state = t_state;
            if (state.Types.TryGetValue(type, out int index)) { w.Write(index); return; }
            w.Write(-1);
            if (type.IsArray) { w.Write('A'); WriteType(w, type.GetElementType()); }
            else if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                Type[] arguments = type.GetGenericArguments();
                w.Write('G'); WriteType(w, type.GetGenericTypeDefinition()); w.Write(arguments.Length);
                foreach (Type argument in arguments) WriteType(w, argument);
            }
            else { w.Write('N'); w.Write(type.Assembly.GetName().Name); w.Write(type.FullName); }
            state.Types[type] = state.Types.Count;
        }

        private static Type ReadType(BinaryReader r)
        {
            State state = t_state;
            int index = r.ReadInt32();
            if (index >= 0) return state.ReadTypes[index];
            Type type;
            switch (r.ReadChar())
            {
                case 'A': type = ReadType(r).MakeArrayType(); break;
                case 'G':
                    {
                        Type definition = ReadType(r);
                        Type[] arguments = new Type[r.ReadInt32()];
                        for (int i = 0; i < arguments.Length; i++) arguments[i] = ReadType(r);
                        type = definition.MakeGenericType(arguments);
                        break;
                    }
                default:
                    {
                        string assemblyName = r.ReadString(), typeName = r.ReadString();
                        Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                        try { assembly = assembly ?? Assembly.Load(assemblyName); } catch (Exception) { }
                        type = assembly?.GetType(typeName) ?? throw new ServiceResultException(StatusCodes.BadDecodingError, "The type " + typeName + " of " + assemblyName + " is not known here.");
                        break;
                    }
            }
            state.ReadTypes.Add(type);
            return type;
        }
    }
}

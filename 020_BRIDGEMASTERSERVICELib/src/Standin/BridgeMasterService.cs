// Stand-in for the BridgeMaster Service COM server and its type-library import (Interop.BRIDGEMASTERSERVICELib):
// the client, data and configuration link interfaces that BMTest (021) and GetTemperature (024) call, and in
// place of the service itself a plain in-process link store. A link exists once a value has been written to it;
// each link has an A side and a B side holding a value, an OPC quality and a timestamp.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BRIDGEMASTERSERVICELib {

    /// <summary>Opens a session on a named connector and hands back its data link.</summary>
    [ComImport, Guid("5B0F4A61-3C2E-4F0B-9E57-2D1A8C6B7E01"), CoClass(typeof(OPCClientLinkClass))]
    public interface OPCClientLink {
        int Open(string User, string Password, string ConnectorName, ref OPCDataLink DataLink);
        int Close(string ConnectorName);
    }

    /// <summary>Reads and writes the values of links on a connector.</summary>
    [ComImport, Guid("5B0F4A61-3C2E-4F0B-9E57-2D1A8C6B7E02")]
    public interface OPCDataLink {
        bool IsConnected { get; }
        string ConnectionName { get; }
        int Connect();
        int Disconnect();
        int ReadValue(string LinkName, bool IsASide, ref object Value, ref int Quality);
        int WriteValue(string LinkName, bool IsASide, object Value, int Quality);
        int WriteValueWithTS(string LinkName, bool IsASide, object Value, int Quality, _FILETIME TimeStamp);
        int GetWriteResult(string LinkName, bool IsASide);
    }

    /// <summary>The configuration interface of the service; no caller uses a member of it.</summary>
    [ComImport, Guid("5B0F4A61-3C2E-4F0B-9E57-2D1A8C6B7E03")]
    public interface OPCConfigLink {
    }

    /// <summary>A time as 100-ns ticks since 1601 (UTC), split in two halves.</summary>
    public struct _FILETIME {
        public uint dwLowDateTime;
        public uint dwHighDateTime;

        public static implicit operator _FILETIME(System.Runtime.InteropServices.ComTypes.FILETIME ft) {
            _FILETIME result;
            result.dwLowDateTime = unchecked((uint)ft.dwLowDateTime);
            result.dwHighDateTime = unchecked((uint)ft.dwHighDateTime);
            return result;
        }

        internal DateTime ToDateTime() {
            return DateTime.FromFileTimeUtc(((long)dwHighDateTime << 32) | dwLowDateTime);
        }
    }

    public class OPCClientLinkClass : OPCClientLink {
        private readonly Dictionary<string, OPCDataLinkClass> m_Sessions = new Dictionary<string, OPCDataLinkClass>();

        public int Open(string User, string Password, string ConnectorName, ref OPCDataLink DataLink) {
            if (string.IsNullOrEmpty(ConnectorName)) return LinkStore.E_INVALIDARG;
            OPCDataLinkClass session = new OPCDataLinkClass(ConnectorName);
            m_Sessions[ConnectorName] = session;
            DataLink = session;
            return 0;
        }

        public int Close(string ConnectorName) {
            OPCDataLinkClass session;
            if (ConnectorName == null || !m_Sessions.TryGetValue(ConnectorName, out session)) return LinkStore.E_INVALIDARG;
            session.Disconnect();
            m_Sessions.Remove(ConnectorName);
            return 0;
        }
    }

    public class OPCDataLinkClass : OPCDataLink {
        private readonly string m_ConnectionName;
        private bool m_Connected;

        public OPCDataLinkClass(string connectionName) { m_ConnectionName = connectionName; }

        public bool IsConnected { get { return m_Connected; } }
        public string ConnectionName { get { return m_ConnectionName; } }

        public int Connect() { m_Connected = true; return 0; }
        public int Disconnect() { m_Connected = false; return 0; }

        public int ReadValue(string LinkName, bool IsASide, ref object Value, ref int Quality) {
            if (!m_Connected) return LinkStore.CONNECT_E_NOCONNECTION;
            LinkStore.Side side = LinkStore.Find(LinkName, IsASide);
            if (side == null) return LinkStore.OPC_E_LINKNOTFOUND;
            Value = side.Value;
            Quality = side.Quality;
            return 0;
        }

        public int WriteValue(string LinkName, bool IsASide, object Value, int Quality) {
            return Write(LinkName, IsASide, Value, Quality, DateTime.UtcNow);
        }

        public int WriteValueWithTS(string LinkName, bool IsASide, object Value, int Quality, _FILETIME TimeStamp) {
            return Write(LinkName, IsASide, Value, Quality, TimeStamp.ToDateTime());
        }

        /// <summary>Writes complete at once in this store, so a written side reports success.</summary>
        public int GetWriteResult(string LinkName, bool IsASide) {
            if (!m_Connected) return LinkStore.CONNECT_E_NOCONNECTION;
            return LinkStore.Find(LinkName, IsASide) == null ? LinkStore.OPC_E_LINKNOTFOUND : 0;
        }

        private int Write(string linkName, bool isASide, object value, int quality, DateTime timestamp) {
            if (!m_Connected) return LinkStore.CONNECT_E_NOCONNECTION;
            if (string.IsNullOrEmpty(linkName)) return LinkStore.OPC_E_INVALIDITEMID;
            LinkStore.Write(linkName, isASide, value, quality, timestamp);
            return 0;
        }
    }

    /// <summary>The links of the service, shared by every session in the process.</summary>
    internal static class LinkStore {
        internal const int OPC_E_LINKNOTFOUND = unchecked((int)0xC0040011);
        internal const int OPC_E_INVALIDITEMID = unchecked((int)0xC0040008);
        internal const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        internal const int E_INVALIDARG = unchecked((int)0x80070057);

        internal sealed class Side {
            public object Value;
            public int Quality;
            public DateTime Timestamp;
        }

        private static readonly Dictionary<string, Side[]> s_Links = new Dictionary<string, Side[]>(StringComparer.OrdinalIgnoreCase);

        internal static Side Find(string linkName, bool isASide) {
            lock (s_Links) {
                Side[] sides;
                if (linkName == null || !s_Links.TryGetValue(linkName, out sides)) return null;
                return sides[isASide ? 0 : 1];
            }
        }

        internal static void Write(string linkName, bool isASide, object value, int quality, DateTime timestamp) {
            lock (s_Links) {
                Side[] sides;
                if (!s_Links.TryGetValue(linkName, out sides)) s_Links[linkName] = sides = new Side[2];
                sides[isASide ? 0 : 1] = new Side { Value = value, Quality = quality, Timestamp = timestamp };
            }
        }
    }
}

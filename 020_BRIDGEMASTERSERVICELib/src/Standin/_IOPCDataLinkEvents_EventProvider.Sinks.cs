// Stand-in for the rest of the type-library import of the BridgeMaster Service (BRIDGEMASTERSERVICELib):
// the part of the connection-point event provider that the decompiled fragment lacks.
namespace BRIDGEMASTERSERVICELib {

    /// <summary>The .NET event interface of the _IOPCDataLinkEvents source interface. No caller subscribes to an event.</summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface _IOPCDataLinkEvents_Event {
    }

    internal sealed partial class _IOPCDataLinkEvents_EventProvider {

        /// <summary>Detaches every sink helper from the connection point and lets the connection point go; Dispose calls it.</summary>
        public void Finalize() {
            if (m_ConnectionPoint == null) return;
            foreach (_IOPCDataLinkEvents_SinkHelper sink in m_aEventSinkHelpers)
                m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            m_aEventSinkHelpers.Clear();
            m_ConnectionPoint = null;
        }
    }

    /// <summary>Holds the cookie of one advised event sink.</summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    internal sealed class _IOPCDataLinkEvents_SinkHelper {
        public int m_dwCookie;
    }
}

/*
 * Exposes a COM object's outgoing event interface to .NET: the constructor keeps the object as a
 * connection point container, Init finds that interface's connection point and starts an empty
 * sink helper list, and Dispose runs finalization cleanup.
 */
#pragma warning disable 1591

namespace BRIDGEMASTERSERVICELib {
    
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    internal sealed partial class _IOPCDataLinkEvents_EventProvider : global::BRIDGEMASTERSERVICELib._IOPCDataLinkEvents_Event, global::System.IDisposable {
        
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        private global::System.Collections.ArrayList m_aEventSinkHelpers;

        private global::System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init() {
            global::System.Runtime.InteropServices.ComTypes.IConnectionPoint oConnectionPoint = default(global::System.Runtime.InteropServices.ComTypes.IConnectionPoint);
            // Interface identifier of the event interface whose connection point is requested.
            global::System.Guid IID_IOPCDataLinkEvents = new global::System.Guid(new byte[] {
                        31,
                        223,
                        232,
                        237,
                        92,
                        182,
                        74,
                        66,
                        146,
                        45,
                        227,
                        248,
                        200,
                        213,
                        235,
                        220});
            // Needs the container set by the constructor, so Init must run after construction.
            m_ConnectionPointContainer.FindConnectionPoint(ref IID_IOPCDataLinkEvents, out oConnectionPoint);
            m_ConnectionPoint = ((global::System.Runtime.InteropServices.ComTypes.IConnectionPoint)(oConnectionPoint));
            // Stays null until Init runs.
            m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }

        public _IOPCDataLinkEvents_EventProvider(object container) {
            // Throws InvalidCastException if the object lacks IConnectionPointContainer; Init is
            // not called here, so no connection point is looked up yet.
            m_ConnectionPointContainer = ((global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }

        public void Dispose() {
            Finalize();
            // Stops the garbage collector from running that cleanup a second time.
            global::System.GC.SuppressFinalize(this);
        }
    }
}

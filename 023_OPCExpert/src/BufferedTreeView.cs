using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace OPCExpert
{
	internal class BufferedTreeView : TreeView
	{
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);
        const int TVM_SETEXTENDEDSTYLE = 0x112C; // Minimum common controls version 4.71
        const int TVM_GETEXTENDEDSTYLE = 0x112D; // Minimum common controls version 4.71
        const int TVS_EX_DOUBLEBUFFER = 0x00000004;

        TreeNode m_servernode = null;

        public TreeNode AddServerNode() {
            m_servernode = new TreeNode("Expert Server");
            ShowServerNode();
            return m_servernode;
        }

        /// <summary>
        /// Keeps the node, so a later show adds back the same instance.
        /// </summary>
        public void HideServerNode() {
            if (m_servernode == null)
                return;

            this.Nodes.Remove(m_servernode);
        }

        /// <summary>
        /// Adding while the node is already shown would fail, so call this only after a hide.
        /// </summary>
        public void ShowServerNode() {
            if (m_servernode != null)
                this.Nodes.Add(m_servernode);
        }

        protected override void WndProc(ref Message m) {
            // A right click's menu (WM_CONTEXTMENU at the click's screen point, -1 from the keyboard) is the clicked
            // node's: under Mono it comes as the button is released, before the click selects that node.
            if (m.Msg == 0x7B && m.LParam != (IntPtr)(-1)) {
                TreeNode clicked = GetNodeAt(PointToClient(new System.Drawing.Point((short)m.LParam.ToInt64(), (short)(m.LParam.ToInt64() >> 16))));
                if (clicked != null) SelectedNode = clicked;
            }
            base.WndProc(ref m);
        }

        protected override void OnHandleCreated(EventArgs e) {
            // The wParam is the mask of extended styles to change and the lParam their new values,
            // so only double buffering is turned on. This runs on every handle creation because a
            // recreated handle loses the style.
            SendMessage(base.Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER);
            base.OnHandleCreated(e);
        }
	}
}

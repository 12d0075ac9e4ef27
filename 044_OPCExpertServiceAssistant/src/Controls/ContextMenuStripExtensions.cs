using System.Windows.Forms;

namespace OPC_Expert_Service_Assistant.Controls
{
    /// <summary>Shows/hides or enables/disables every item of a context menu at once.</summary>
    public static class ContextMenuStripExtensions
    {
        public static void ShowAllItems(this ContextMenuStrip menu, bool show)
        {
            foreach (ToolStripItem item in menu.Items)
                item.Visible = show;
        }

        public static void EnableAllItems(this ContextMenuStrip menu, bool enable)
        {
            foreach (ToolStripItem item in menu.Items)
                item.Enabled = enable;
        }
    }
}

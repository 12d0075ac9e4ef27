using System.Windows.Forms;

namespace OPC_Expert_Service_Assistant.Controls
{
    /// <summary>
    /// A detail row shown under an expanded parent row (one loaded module of a service process),
    /// painted as a single band by the dialog.
    /// </summary>
    public class DetailsListViewItem : ListViewItem
    {
        public IDetailsListViewParent Parent { get; }

        public DetailsListViewItem(IDetailsListViewParent parent, string text) : base(text)
        {
            Parent = parent;
            Name = text;
            ToolTipText = text;
        }
    }
}

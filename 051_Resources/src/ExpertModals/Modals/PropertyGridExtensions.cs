using System.Linq;
using System.Windows.Forms;

namespace ExpertModals.Modals
{
    /// <summary>
    /// Extensions methods to simplify customization of property grids.
    /// </summary>
    public static class PropertyGridExtensions
    {
        /// <summary>
        /// Removes the bottom sort tool strip seen in the default <see cref="PropertyGrid" />
        /// control.
        /// </summary>
        /// <param name="grid">
        /// Instance of a <see cref="PropertyGrid" /> control object.
        /// </param>
        public static void HideSortToolStrip(this PropertyGrid grid)
            => grid.Controls.OfType<ToolStrip>().FirstOrDefault().Visible = false;
    }
}

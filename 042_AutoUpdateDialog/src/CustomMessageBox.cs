/*
 * Shows a modal AdjustableMessageBox built from a title, text and buttons, plus an optional icon
 * or link, and returns the DialogResult of the button the user chose. Each overload creates the
 * form, shows it with ShowDialog and disposes it in a using block once the dialog closes, because
 * a form shown modally is not disposed when it closes.
 */
using System.Windows.Forms;

namespace Auto_Update_Dialog
{
    public class CustomMessageBox
    {
        public static DialogResult Show(string title, string text, MessageBoxButtons buttons)
        {
            using (var mb = new AdjustableMessageBox(title, text, buttons))
            {
                return mb.ShowDialog();
            }
        }
        /// <summary>
        /// The parent is passed to ShowDialog as the dialog's owner window.
        /// </summary>
        public static DialogResult Show(System.Windows.Forms.Control parent, string title, string text, MessageBoxButtons buttons)
        {
            using (var mb = new AdjustableMessageBox(title, text, buttons))
            {
                return mb.ShowDialog(parent);
            }
        }
        public static DialogResult Show(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (var mb = new AdjustableMessageBox(title, text, buttons, icon))
            {
                return mb.ShowDialog();
            }
        }
        public static DialogResult Show(System.Windows.Forms.Control parent, string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (var mb = new AdjustableMessageBox(title, text, buttons, icon))
            {
                return mb.ShowDialog(parent);
            }
        }
        /// <summary>
        /// Only this overload takes a link, which it passes to the constructor between the text and
        /// the buttons.
        /// </summary>
        public static DialogResult Show(System.Windows.Forms.Control parent, string title, string text, string link, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (var mb = new AdjustableMessageBox(title, text, link, buttons, icon))
            {
                return mb.ShowDialog(parent);
            }
        }
    }
}

/*
 * Shows a CustomErrorBox as a modal dialog centred on the parent form and returns the button
 * result. The two overloads differ only in whether an ErrorBoxResults value is passed to the
 * dialog's constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GenerateXMLForm
{
    public static class ErrorBox
    {
        public static DialogResult Show(Form parent, string title, string message, System.Drawing.Bitmap image)
        {
            using (CustomErrorBox box = new CustomErrorBox(title, message, image))
            {
                box.StartPosition = FormStartPosition.CenterParent;
                box.ShowDialog(parent);

                // The result is read here, before the using block disposes the dialog.
                return box.DialogResult;
            }
        }

        public static DialogResult Show(Form parent, string title, string message, System.Drawing.Bitmap image, ErrorBoxResults result)
        {
            using (CustomErrorBox box = new CustomErrorBox(title, message, image, result))
            {
                box.StartPosition = FormStartPosition.CenterParent;
                box.ShowDialog(parent);

                return box.DialogResult;
            }
        }
    }
}

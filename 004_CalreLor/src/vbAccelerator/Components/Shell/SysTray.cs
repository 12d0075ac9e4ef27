// Stand-in for the SysTray component of vbAccelerator's system tray sample: the members the control
// panel calls, shown through the WinForms NotifyIcon.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace vbAccelerator.Components.Shell
{
    /// <summary>
    /// A tray icon for a form: the icon is picked from an image list by index, and it is shown
    /// only while ShowInSysTray is true.
    /// </summary>
    public class SysTray : IDisposable
    {
        private readonly Form owner;
        private readonly NotifyIcon notifyIcon = new NotifyIcon();
        private ImageList iconImageList;
        private int iconIndex = -1;

        public event EventHandler DoubleClick;

        public SysTray(Form owner)
        {
            this.owner = owner;
            notifyIcon.Text = owner.Text.Length > 63 ? owner.Text.Substring(0, 63) : owner.Text;
            notifyIcon.DoubleClick += (sender, e) => DoubleClick?.Invoke(this, e);
        }

        public ImageList IconImageList
        {
            get { return iconImageList; }
            set { iconImageList = value; SetIcon(); }
        }

        public int IconIndex
        {
            get { return iconIndex; }
            set { iconIndex = value; SetIcon(); }
        }

        public bool ShowInSysTray
        {
            get { return notifyIcon.Visible; }
            set { notifyIcon.Visible = value; }
        }

        /// <summary>
        /// Shows the text in a balloon from the tray icon, titled with the form's caption.
        /// </summary>
        public void ShowBalloonTip(string text)
        {
            notifyIcon.ShowBalloonTip(10000, owner.Text, text, ToolTipIcon.Info);
        }

        private void SetIcon()
        {
            if (iconImageList != null && iconIndex >= 0 && iconIndex < iconImageList.Images.Count)
                notifyIcon.Icon = Icon.FromHandle(((Bitmap)iconImageList.Images[iconIndex]).GetHicon());
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }
    }
}

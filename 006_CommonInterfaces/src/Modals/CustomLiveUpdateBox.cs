using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonInterfaces.Modals
{
    /// <summary>
    /// A dialog that lists the progress messages of a running task as they come. Stop (OK) leaves the task
    /// running and closes the box, Cancel asks the caller to end the task. After the final update the task is
    /// done and the box offers Close alone. Updates may come from any thread.
    /// </summary>
    public class CustomLiveUpdateBox : Form
    {
        private readonly ListBox lbMessages = new ListBox();
        private readonly Label lblStatus = new Label();
        private readonly ProgressBar pBar = new ProgressBar();
        private readonly Button btnStop = new Button();
        private readonly Button btnCancel = new Button();

        public CustomLiveUpdateBox()
        {
            Text = "Progress";
            Size = new Size(520, 340);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;

            lblStatus.Dock = DockStyle.Top;
            lblStatus.Height = 22;
            pBar.Dock = DockStyle.Top;
            pBar.Height = 14;
            pBar.Style = ProgressBarStyle.Marquee;
            lbMessages.Dock = DockStyle.Fill;
            lbMessages.HorizontalScrollbar = true;
            lbMessages.IntegralHeight = false;

            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            btnStop.Text = "Stop";
            btnStop.DialogResult = DialogResult.OK;
            btnStop.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnStop.SetBounds(buttons.Width - 170, 6, 75, 24);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnCancel.SetBounds(buttons.Width - 85, 6, 75, 24);
            buttons.Controls.Add(btnStop);
            buttons.Controls.Add(btnCancel);

            Controls.Add(lbMessages);
            Controls.Add(pBar);
            Controls.Add(lblStatus);
            Controls.Add(buttons);
            AcceptButton = btnStop;
            CancelButton = btnCancel;
        }

        /// <summary>The messages shown so far, oldest first.</summary>
        public string[] Messages
        {
            get
            {
                string[] lines = new string[lbMessages.Items.Count];
                lbMessages.Items.CopyTo(lines, 0);
                return lines;
            }
        }

        /// <summary>True once FinalUpdate has been called.</summary>
        public bool Finished { get; private set; }

        /// <summary>Adds a progress message and shows it as the current status.</summary>
        public void ProgressUpdate(string message)
        {
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(new Action<string>(ProgressUpdate), message);
                return;
            }
            AddLine(message);
        }

        /// <summary>Adds the last message: the progress bar stops and the box can only be closed.</summary>
        public void FinalUpdate(string message)
        {
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(new Action<string>(FinalUpdate), message);
                return;
            }
            AddLine(message);
            Finished = true;
            pBar.Style = ProgressBarStyle.Blocks;
            pBar.Value = pBar.Maximum;
            btnStop.Text = "Close";
            btnCancel.Visible = false;
        }

        private void AddLine(string message)
        {
            lblStatus.Text = message;
            lbMessages.Items.Add(message ?? "");
            lbMessages.TopIndex = Math.Max(0, lbMessages.Items.Count - 1);
        }
    }
}

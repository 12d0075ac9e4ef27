/*
 * A dialog with a status label, a progress bar and Stop/Cancel buttons that worker threads update:
 * each public updater re-enters itself on the window's thread through Invoke before touching
 * controls. ChangeSize lays the form out again after label changes, stacking the bar under the
 * label and shrinking the height when both buttons are hidden. Cancel, Stop and any close not
 * forced by bforceClose set bCanceled and a Cancel result. ProgressBarThread shows it modally,
 * while StartProgressBar, UpdateProgressBar and StopProgressBar run the IUpdateProgressBar cycle
 * against it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace CommonInterfaces.Modals
{
    // Represents an updatable ProgressBar dialog
    public partial class CustomProgressBar : Form, IUpdateProgressBar
    {
        private delegate void delvoidint(int i);

        private delegate void delvoidstring(string s);

        private delegate void delvoidvoid();

        /// <summary>
        /// Shared delegate slots; each self-marshalling method overwrites the one it needs just
        /// before calling Invoke.
        /// </summary>
        delvoidint dvi;

        delvoidvoid dv;

        delvoidstring dvs;

        /// <summary>
        /// Unlike SetLabel, this neither marshals to the window's thread nor lays the form out
        /// again.
        /// </summary>
        public string StatusText { get => lblText.Text; set => lblText.Text = value; }

        public int Maximum { get => pBar.Maximum; set => pBar.Maximum = value; }

        /// <summary>
        /// The four IUpdateProgressBar flags are only stored in this class, with install and
        /// uninstall on and setup and restart off by default.
        /// </summary>
        public bool AsyncInstall { get; set; } = true;

        public bool AsyncUninstall { get; set; } = true;

        public bool AsyncSetup { get; set; } = false;

        public bool RestartProgress { get; set; } = false;

        /// <summary>
        /// Set by Cancel, Stop and unforced closes, and never cleared in this class, so it stays
        /// true for the dialog's lifetime.
        /// </summary>
        public bool bCanceled = false;

        /// <summary>
        /// When true, FormClosing leaves DialogResult and bCanceled as they are.
        /// </summary>
        public bool bforceClose = false;

        public CustomProgressBar()
        {
            InitializeComponent();
            // The first layout uses the designer's placeholder label text until a message is set.
            ChangeSize();
        }

        public CustomProgressBar(String title) : this()
        {
            this.Text = title;
        }

        public bool isMax()
        {
            // True only at exactly Maximum, for example Value 100 with Maximum 100.
            return (pBar.Value.Equals(pBar.Maximum));
        }

        public void SetMax()
        {
            if (this.InvokeRequired)
            {
                dv = new delvoidvoid(SetMax);
                pBar.Invoke(dv);
            }
            else
            {
                pBar.Value = pBar.Maximum;
                ChangeSize();
            }
        }

        public void SetValue(int iVal)
        {
            if (pBar.InvokeRequired)
            {
                dvi = new delvoidint(SetValue);
                pBar.Invoke(dvi, new object[] { iVal });
            }
            else
            {
                // No clamping: a value outside Minimum..Maximum makes the ProgressBar throw.
                pBar.Value = iVal;
                ChangeSize();
            }
        }

        public void IncreaseBar(int iAmount)
        {
            if (pBar.InvokeRequired)
            {
                dvi = new delvoidint(IncreaseBar);
                pBar.Invoke(dvi, new object[] { iAmount });
            }
            else
            {
                // Adds iAmount while the sum stays within Maximum and otherwise restarts at 0:
                // with Maximum 10, Value 8 and iAmount 3, 11 exceeds 10 so the bar shows 0. Unlike
                // SetValue, no relayout follows.
                pBar.Value = ((pBar.Value + iAmount) <= pBar.Maximum) ? (pBar.Value += iAmount) : 0;
            }
        }

        public void SetStyle(ProgressBarStyle style)
        {
            // A marquee bar moves on a timer of the thread that sets its style, so the style is set on the window's
            // thread: a window not shown yet (often shown on a thread of its own) takes it as it loads.
            if (!IsHandleCreated) { Load += (s, e) => pBar.Style = style; return; }
            if (InvokeRequired) { Invoke(new MethodInvoker(() => SetStyle(style))); return; }
            pBar.Style = style;
        }

        public new void Close()
        {
            // Any exception while closing is swallowed, so callers never see Close fail.
            try
            {
                if (this.InvokeRequired)
                {
                    dv = new delvoidvoid(Close);
                    pBar.Invoke(dv);
                }
                // A modal window ends with a result: under Mono a window disabled by another thread's modal dialog
                // (ServersSetupDialog closes its loading window as it loads) ignores the close message.
                else if (Modal)
                {
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    base.Close();
                }
            }
            catch (Exception) { }
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult ends a modal ShowDialog; FormClosing then runs and, unless
            // bforceClose is set, assigns the same flag and Cancel again.
            bCanceled = true;
            this.DialogResult = DialogResult.Cancel;
        }

        public void ConnectionSucceeded()
        {
            // Ends a modal run; FormClosing then runs and, unless bforceClose is true, sets
            // bCanceled and assigns Cancel.
            this.DialogResult = DialogResult.OK;
        }

        public void ConnectionFailed()
        {
            this.DialogResult = DialogResult.Abort;
        }

        public void SetLabel(String message)
        {
            if (lblText.InvokeRequired)
            {
                dvs = new delvoidstring(SetLabel);
                // Marshals through the label, which shares the form's thread.
                lblText.Invoke(dvs, new object[] { message });
            }
            else
            {
                try
                {
                    // Errors from setting the text or relaying out are swallowed.
                    lblText.Text = message;
                    this.ChangeSize();
                }
                catch (Exception) { }
            }
        }

        public void StopVisible(bool bVisible)
        {
            // Neither marshalled nor followed by a layout: the height saved when both buttons are
            // hidden only changes on the next ChangeSize call.
            this.btn_Stop.Visible = bVisible;
        }

        public void CancelVisible(bool bVisible)
        {
            this.btn_Cancel.Visible = bVisible;
        }

        public void ButtonsVisible(bool visible)
        {
            StopVisible(visible);
            CancelVisible(visible);
        }

        private void btn_Stop_Click(object sender, EventArgs e)
        {
            bCanceled = true;
            // Goes through the Close override, so a modal run ends with a Cancel result.
            this.Close();
        }

        private void ChangeModalSize()
        {
            // Changes whichever window is active, which need not be this dialog.
            Form.ActiveForm.Height = 0;
        }

        private void lblText_Resize(object sender, EventArgs e)
        {
        }

        private void ChangeSize()
        {
            // With both buttons hidden the form drops one button height plus 5: Stop is 23 high,
            // so 28 comes off, and a 13-high label gives 118 - 28 + 13 = 103 instead of 131.
            int buton_check = 0;
            if (!btn_Cancel.Visible && !btn_Stop.Visible)
                buton_check = btn_Stop.Height + 5;

            //Change size of form
            this.Height = (118 - buton_check) + lblText.Height;

            // The bar sits 7 pixels under the label and the buttons 7 under the bar: label at 9
            // and 13 high puts the bar at 29 and the buttons at 59.
            pBar.Location = new System.Drawing.Point(12, lblText.Location.Y + lblText.Height + 7);
            btn_Stop.Location = new System.Drawing.Point(11, pBar.Location.Y + pBar.Height + 7);
            btn_Cancel.Location = new System.Drawing.Point(11, pBar.Location.Y + pBar.Height + 7);
        }

        private void CustomProgressBar_Load(object sender, EventArgs e)
        {
            // Lays out again as the window loads, after callers have had a chance to set text and
            // button visibility.
            ChangeSize();
        }

        public void SetLocation(int x, int y)
        {
            // Treats (x, y) as the centre: a 416 by 131 form asked for (500, 400) gets its corner
            // at (292, 335). The designer sets StartPosition to Manual, so this location holds
            // when shown.
            this.Location = new System.Drawing.Point(x - (this.Width / 2), y - (this.Height / 2));
        }

        public void SetLocation(Form parent)
        {
            // Centres the dialog over the parent's outer bounds.
            this.SetLocation(parent.Location.X + (parent.Width / 2), parent.Location.Y + (parent.Height / 2));
        }

        private void CustomProgressBar_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bforceClose)
            {
                bCanceled = true;
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Under Mono every window shares one X connection: a progress window's message loop on a thread other than the main
        /// window's takes the X event that window waits for as its lists scroll (XIfEvent in ScrollWindow), and the client
        /// hangs. There a window asked for on a thread that owns none of the open windows is not shown (whoever waits for it
        /// to show goes on): the work runs without it, as when the client runs as a service.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            if (Type.GetType("Mono.Runtime") == null || Application.OpenForms.Count == 0 || Application.OpenForms.Cast<Form>().Any(f => !f.InvokeRequired))
                return base.ShowDialog();
            OnShown(EventArgs.Empty);
            // None matches neither OK nor Cancel, so callers can tell no dialog ran.
            return DialogResult.None;
        }

        public static void ProgressBarThread(CustomProgressBar progress_bar, Thread main_thread = null)
        {
            if (progress_bar.InvokeRequired)
            {
                // Once the handle belongs to another thread, the call is replayed there.
                progress_bar.Invoke(new System.Windows.Forms.MethodInvoker(() => ProgressBarThread(progress_bar, main_thread)));
            }
            else
            {
                try
                {
                    // Blocks until the dialog ends; the result is discarded and any exception is
                    // only written to the console.
                    switch (progress_bar.ShowDialog())
                    {
                        case System.Windows.Forms.DialogResult.OK:
                            break;
                        case System.Windows.Forms.DialogResult.Cancel:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ShowProgress: " + ex.Message);
                }
            }
        }

        public void StartProgressBar(int max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() => StartProgressBar(max)));
                return;
            }
            this.pBar.Enabled = true;
            this.pBar.Visible = true;
            // Blocks style makes Value visible, starting at 0 of max; Refresh, Update and DoEvents
            // repaint and pump messages so the reset shows before control returns.
            this.pBar.Style = ProgressBarStyle.Blocks;
            this.pBar.Maximum = max;
            this.pBar.Value = 0;
            base.Refresh();
            base.Update();
            Application.DoEvents();
        }

        public void StopProgressBar()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(this.StopProgressBar));
                return;
            }
            this.Close();
        }

        public void UpdateProgressBar(string text = null)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() => UpdateProgressBar(text)));
                return;
            }
            // Steps one unit and stops at Maximum: with Maximum 5 and Value 5 the else branch
            // keeps 5.
            if (this.pBar.Maximum >= this.pBar.Value + 1)
            {
                this.pBar.Value++;
            }
            else
            {
                this.pBar.Value = this.pBar.Maximum;
            }
            base.Update();
            base.Refresh();
            Application.DoEvents();
            // Text is applied after the step, so the shown count already includes it.
            this.SetTextLabel(text);
        }

        public void SetTextLabel(string text)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() => SetTextLabel(text)));
                return;
            }
            // A marquee bar has no meaningful count, so the text stands alone.
            if (this.pBar.Style == ProgressBarStyle.Marquee)
            {
                this.lblText.Text = text;
            }
            else
            {
                // With text "Copying", Value 3 and Maximum 5 the label reads "Copying (3 of 5)
                // ..."; null text leaves just " (3 of 5) ...".
                this.lblText.Text = $"{text} ({this.pBar.Value} of {this.pBar.Maximum}) ...";
            }
            this.ChangeSize();
        }

        public void UpdateProgressMax(int max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() => UpdateProgressMax(max)));
                return;
            }
            // The ProgressBar pulls Value down if it exceeds the new maximum.
            this.pBar.Maximum = max;
        }

        public int GetProgressMax(bool invoke = true)
        {
            // With the default invoke=true this always goes through Invoke, which runs the
            // delegate directly when already on the window's thread; the inner call passes false
            // to read the value.
            if (invoke || this.InvokeRequired)
            {
                return (int)this.Invoke(new Func<int>(() => GetProgressMax(false)));
            }
            return this.pBar.Maximum;
        }
    }
}

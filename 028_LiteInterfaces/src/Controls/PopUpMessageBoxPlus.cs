/*
 * Shows a small borderless-style notice that slides up into the bottom-right corner of the
 * screen's working area, then slides down and closes. Load parks the form just past the corner and
 * starts a background task that waits Delay, then calls SlideUp. It also starts a one-shot timer
 * that calls Close after ClosingTimeout. The first close request, from the timer or a click, is
 * cancelled and replaced by a slide down. A flag is then set so the second Close goes through.
 * Both slide methods and the timer handler re-enter on the UI thread through Invoke.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;

namespace LiteInterfaces.Controls
{
  public partial class PopUpMessageBox : Form
  {
    public int Delay { get; set; } = 150;
    public int AnimationInterval { get; set; } = 10;
    public int AnimationIncrement { get; set; } = 2;
    public int AnimationDuration { get; set; } = 1000;
    public int AnimationDragFactor { get; set; } = 10;
    public bool CloseOnClick { get; set; } = true;
    public int ClosingTimeout { get; set; } = 1000;

    private System.Timers.Timer m_closing_timer;
    /// <summary>
    /// Set only after SlideDown finishes; until then, FormClosing cancels every close.
    /// </summary>
    private bool m_slide_down_done;
    public const int DockingFlushConstant = 8;

    public PopUpMessageBox(string title, string message) : base()
    {
      InitializeComponent();
      Text = title;
      label1.Text = message;

      // The outer size comes from the label's designer size before the label is docked to fill the
      // form.
      Size = new Size(label1.Size.Width + 16, label1.Size.Height + 39);
      label1.Dock = DockStyle.Fill;
      // The label covers the whole client area, so clicks must also be wired on it to reach the
      // close handler.
      label1.MouseClick += PopUpMessageBox_MouseClick;
    }
    public void SlideUp()
    {
      // slides up the form
      // positions the form on the bottom right corner of the screen

      if (InvokeRequired)
      {
        this.Invoke((MethodInvoker)SlideUp);
      }
      else
      {

        Rectangle area = Screen.GetWorkingArea(this);

        int x_position = area.Right - this.Size.Width;
        int y_position = area.Bottom;
        int y2 = area.Bottom - this.Size.Height;
        // With defaults, 1000/10 gives 100 steps. AnimationInterval and AnimationDragFactor must
        // be nonzero, and AnimationDuration must be at least AnimationInterval, or a division
        // throws.
        int loops = this.AnimationDuration / this.AnimationInterval;
        // The step is the remaining distance over the step count, at least 1 pixel. For example,
        // an 88-pixel distance gives 0, which is raised to 1.
        int yLoop = (Math.Abs(this.Location.Y - y2) / loops);
        yLoop = (yLoop) <= 0 ? 1 : yLoop;
        // The first loops/AnimationDragFactor steps (10 with defaults) each sleep 1 ms, slowing
        // the start of the rise.
        int drg = loops / this.AnimationDragFactor;

        do
        {
          this.MoveToPosition(x_position, y_position);
          y_position -= yLoop;

          if (drg > 0)
          {
            drg--;
            Thread.Sleep(1);
          }
        } while (Location.Y > y2);
      }
    }
    public void SlideDown()
    {
      // slides down the form
      // to be called when closing the form

      if (this.InvokeRequired)
      {
        this.Invoke((MethodInvoker)SlideDown);
      }
      else
      {
        Rectangle area = Screen.GetWorkingArea(this);
        int x_position = area.Right - this.Size.Width;
        int y_position = this.Location.Y;
        int y2 = area.Bottom;
        int loops = this.AnimationDuration / this.AnimationInterval;
        int yLoop = (Math.Abs(this.Location.Y - y2) / loops);
        yLoop = (yLoop) <= 0 ? 1 : yLoop;

        do
        {
          this.MoveToPosition(x_position, y_position);
          y_position += yLoop;
        } while (Location.Y < y2);
      }
    }
    private void MoveToPosition(int x, int y)
    {
      Location = new Point(x, y);
    }
    private void FixSizeBasedOnLabel()
    {
    }
    private void StartClosingTimer()
    {

      m_closing_timer = new System.Timers.Timer();
      m_closing_timer.Interval = ClosingTimeout;
      m_closing_timer.Elapsed += M_closing_timer_Elapsed;
      m_closing_timer.Enabled = true;
      m_closing_timer.Start();
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a pool thread, so the handler re-invokes itself on the
    /// UI thread. It disposes the timer, making it fire once, and Close in finally runs even if
    /// disposal fails.
    /// </summary>
    private void M_closing_timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (InvokeRequired)
      {
        Invoke((MethodInvoker)(() => M_closing_timer_Elapsed(sender, e)));
      }
      else
      {
        try
        {

          if (m_closing_timer != null)
          {
            m_closing_timer.Enabled = false;
            m_closing_timer.Close();
            m_closing_timer.Dispose();
            m_closing_timer = null;
          }
        }
        catch (Exception)
        {
        }
        finally
        {
          Close();
        }
      }
    }
    private void PopUpMessageBox_Load(object sender, EventArgs e)
    {
      FixSizeBasedOnLabel();

      Rectangle area = Screen.GetWorkingArea(this);

      // Starts with the top-left at the working area's bottom-right corner; SlideUp then moves it
      // left and up into view.
      Location = new Point(area.Right, area.Bottom);

      Task.Run(() =>
      {
        // Waits on a pool thread so Load returns and the form shows before the slide starts.
        Task.Delay(Delay).Wait();
        SlideUp();
      });
      StartClosingTimer();
    }

    private void PopUpMessageBox_FormClosing(object sender, FormClosingEventArgs e)
    {
      try
      {
        if (m_slide_down_done)
        {
          return;
        }
        // The first close is cancelled. The form is slid below the working area and then
        // closed.
        e.Cancel = true;
        Task.Run(() =>
        {
          Task.Delay(Delay).Wait();
          SlideDown();
          Invoke((MethodInvoker)(() =>
          {
            m_slide_down_done = true;
            Close();
          }));
        });
      }
      catch (Exception)
      {
      }
    }
    private void PopUpMessageBox_MouseClick(object sender, MouseEventArgs e)
    {
      if (CloseOnClick)
      {
        Close();
      }
    }

    private void PopUpMessageBox_KeyDown(object sender, KeyEventArgs e)
    {
    }
  }
}

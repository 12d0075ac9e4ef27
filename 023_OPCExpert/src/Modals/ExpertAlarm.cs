using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// The alarm window the "-expertalarm" command opens: a top-most window that flashes and
	/// sounds the alarm until the operator acknowledges it.
	/// </summary>
	public class ExpertAlarm : Form
	{
		private readonly Label lb_Alarm;
		private readonly Timer t_Flash;
		private SoundPlayer m_player;
		private bool m_on;

		public ExpertAlarm(string title)
		{
			Text = title;
			TopMost = true;
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(420, 200);
			Icon = Properties.Resources.OpcExpert;

			lb_Alarm = new Label { Text = title, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 24f, FontStyle.Bold) };
			var btn_Ack = new Button { Text = "Acknowledge", Dock = DockStyle.Bottom, Height = 36, DialogResult = DialogResult.OK };
			Controls.Add(lb_Alarm);
			Controls.Add(btn_Ack);
			AcceptButton = CancelButton = btn_Ack;

			t_Flash = new Timer { Interval = 500 };
			t_Flash.Tick += (s, e) =>
			{
				m_on = !m_on;
				lb_Alarm.BackColor = m_on ? Color.Red : SystemColors.Control;
				lb_Alarm.ForeColor = m_on ? Color.White : Color.Red;
			};
			Shown += (s, e) =>
			{
				t_Flash.Start();
				try
				{
					var sound = Properties.Resources.OhOh;
					if (sound != null)
					{
						m_player = new SoundPlayer(sound);
						m_player.PlayLooping();
					}
				}
				catch (Exception ex)
				{
					Debugging.LogTrace.WriteError(ex);
				}
			};
			FormClosed += (s, e) =>
			{
				t_Flash.Stop();
				m_player?.Stop();
				m_player?.Dispose();
			};
		}
	}
}

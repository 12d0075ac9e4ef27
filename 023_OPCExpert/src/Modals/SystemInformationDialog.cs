using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// Help > System Information: the client's version, start time and up time, and the computer,
	/// operating system, runtime, process and network facts support asks for. Copy puts the list on
	/// the clipboard as text.
	/// </summary>
	public class SystemInformationDialog : Form
	{
		private readonly ListView lv_Info;

		public SystemInformationDialog(DateTime startTime, string version, Form owner)
		{
			Text = "System Information";
			StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
			Size = new Size(620, 480);
			MinimizeBox = false;
			Icon = Properties.Resources.OpcExpert;

			lv_Info = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			lv_Info.Columns.Add("Property", 200);
			lv_Info.Columns.Add("Value", 380);
			var panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			var btn_Copy = new Button { Text = "Copy", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var btn_Close = new Button { Text = "Close", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.OK };
			panel.Controls.Add(btn_Copy);
			panel.Controls.Add(btn_Close);
			panel.Layout += (s, e) =>
			{
				btn_Close.Location = new Point(panel.Width - 87, 8);
				btn_Copy.Location = new Point(panel.Width - 168, 8);
			};
			btn_Copy.Click += (s, e) => Clipboard.SetText(GetText());
			Controls.Add(lv_Info);
			Controls.Add(panel);
			AcceptButton = CancelButton = btn_Close;

			TimeSpan uptime = DateTime.Now - startTime;
			Add("OPC Expert version", version);
			Add("Started", startTime.ToString("yyyy-MM-dd HH:mm:ss"));
			Add("Running for", $"{(int)uptime.TotalDays} days {uptime.Hours:00}:{uptime.Minutes:00}:{uptime.Seconds:00}");
			Add("Computer", Environment.MachineName);
			Add("User", Environment.UserDomainName + "\\" + Environment.UserName);
			Add("Operating system", Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)"));
			Add("Process", (Environment.Is64BitProcess ? "64-bit" : "32-bit") + ", id " + Process.GetCurrentProcess().Id);
			Add("Runtime", Environment.Version.ToString() + (Type.GetType("Mono.Runtime") != null ? " (Mono)" : ""));
			Add("Processors", Environment.ProcessorCount.ToString());
			using (var process = Process.GetCurrentProcess())
			{
				Add("Memory (working set)", (process.WorkingSet64 / (1024 * 1024)) + " MB");
				Add("Threads", process.Threads.Count.ToString());
			}
			Add("Culture", System.Globalization.CultureInfo.CurrentCulture.Name);
			Add("Time zone", TimeZoneInfo.Local.DisplayName);
			Add("Program folder", AppDomain.CurrentDomain.BaseDirectory);
			Add("Working folder", Environment.CurrentDirectory);
			try
			{
				foreach (var address in Dns.GetHostAddresses(Dns.GetHostName()).Where(a => !IPAddress.IsLoopback(a)))
					Add("IP address", address.ToString());
			}
			catch (Exception ex)
			{
				Add("IP address", ex.Message);
			}
		}

		private void Add(string name, string value)
		{
			lv_Info.Items.Add(new ListViewItem(new[] { name, value ?? "" }));
		}

		/// <summary>The list as "Property: Value" lines.</summary>
		public string GetText()
		{
			var sb = new StringBuilder();
			foreach (ListViewItem item in lv_Info.Items)
				sb.AppendLine(item.SubItems[0].Text + ": " + item.SubItems[1].Text);
			return sb.ToString();
		}
	}
}

using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Write window of one item (one window per item, kept open beside the main window): shows
	/// the item's current value, quality and time, converts the text entered to the item's data
	/// type and writes it through the item's server. "Signal Generator" hands the item and the
	/// virtual server to delSendSignal, which opens a generator that writes a signal to it.
	/// </summary>
	public class WriteValue : Form
	{
		/// <summary>Raised by the Signal Generator button with the item and vserv.</summary>
		public event MainForm.delCreateSignal delSendSignal;
		/// <summary>The virtual server a signal generator builds its item on.</summary>
		public EVirtualServer vserv;
		/// <summary>True once a value has been written.</summary>
		public bool bWritten = false;
		/// <summary>True once the window has closed.</summary>
		public bool bClosed = false;

		private EItem m_item;
		private readonly Label lb_Item, lb_Type, lb_Current, lb_Status;
		private readonly TextBox tb_Value;
		private readonly Button btn_Signal;
		private readonly Timer t_Refresh;

		public WriteValue()
		{
			Text = "Write Value";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(420, 170);
			Icon = Properties.Resources.OpcExpert;

			lb_Item = new Label { Location = new Point(12, 10), Size = new Size(396, 18), AutoEllipsis = true, Font = new Font(Font, FontStyle.Bold) };
			lb_Type = new Label { Location = new Point(12, 32), Size = new Size(396, 18) };
			lb_Current = new Label { Location = new Point(12, 54), Size = new Size(396, 18), AutoEllipsis = true };
			var lb_New = new Label { Text = "New value:", Location = new Point(12, 83), AutoSize = true };
			tb_Value = new TextBox { Location = new Point(90, 80), Width = 318 };
			lb_Status = new Label { Location = new Point(12, 108), Size = new Size(396, 18), AutoEllipsis = true };
			btn_Signal = new Button { Text = "Signal Generator...", Location = new Point(12, 135), Size = new Size(130, 25) };
			var btn_Write = new Button { Text = "Write", Location = new Point(252, 135), Size = new Size(75, 25) };
			var btn_Close = new Button { Text = "Close", Location = new Point(333, 135), Size = new Size(75, 25) };
			btn_Write.Click += (s, e) => Write();
			btn_Close.Click += (s, e) => Close();
			btn_Signal.Click += (s, e) => delSendSignal?.Invoke(m_item, vserv);
			Controls.AddRange(new Control[] { lb_Item, lb_Type, lb_Current, lb_New, tb_Value, lb_Status, btn_Signal, btn_Write, btn_Close });
			AcceptButton = btn_Write;

			t_Refresh = new Timer { Interval = 1000 };
			t_Refresh.Tick += (s, e) => ShowCurrentValue();
			FormClosed += (s, e) => { t_Refresh.Stop(); bClosed = true; };
		}

		/// <summary>Shows the item this window writes to.</summary>
		public void SetItemInformation(EItem item)
		{
			m_item = item;
			Text = "Write Value - " + item.UserFriendlyName;
			lb_Item.Text = item.BrowsePath;
			lb_Type.Text = "Data type: " + (item.Properties?.DataType?.Name ?? "unknown") + (item.Properties != null && !item.Properties.Writeable ? " (read only)" : "");
			btn_Signal.Enabled = vserv != null || delSendSignal != null;
			tb_Value.Text = ValueText(item.Properties?.Value);
			ShowCurrentValue();
			t_Refresh.Start();
		}

		private void ShowCurrentValue()
		{
			if (m_item?.Properties == null)
				return;
			lb_Current.Text = "Current value: " + ValueText(m_item.Properties.Value) + "   (" + m_item.Properties.SourceTimestamp.ToString("HH:mm:ss.fff") + ")";
		}

		private static string ValueText(object value)
		{
			if (value is Array array)
				return String.Join(",", array.Cast<object>().Select(o => o?.ToString()));
			return value?.ToString() ?? "";
		}

		/// <summary>
		/// The text as the item's data type; arrays are written as comma separated elements.
		/// </summary>
		public static object ConvertValue(string text, Type type)
		{
			if (type == null || type == typeof(object) || type == typeof(string) || type == typeof(EItem.UnknownType))
				return text;
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				string[] parts = text.Split(',');
				Array values = Array.CreateInstance(element, parts.Length);
				for (int i = 0; i < parts.Length; i++)
					values.SetValue(ConvertValue(parts[i].Trim(), element), i);
				return values;
			}
			if (type == typeof(DateTime))
				return DateTime.Parse(text);
			if (type == typeof(bool) && (text == "0" || text == "1"))
				return text == "1";
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			return Convert.ChangeType(text, type, System.Globalization.CultureInfo.CurrentCulture);
		}

		private void Write()
		{
			if (m_item == null)
				return;
			object value;
			try
			{
				value = ConvertValue(tb_Value.Text, m_item.Properties?.DataType);
			}
			catch (Exception ex)
			{
				lb_Status.ForeColor = Color.Red;
				lb_Status.Text = "\"" + tb_Value.Text + "\" is not a valid " + m_item.Properties?.DataType?.Name + ": " + ex.Message;
				return;
			}
			try
			{
				Cursor = Cursors.WaitCursor;
				// A server that is not connected sends nothing: the write is not tried.
				ItemProperties result = m_item.Server?.Connected == true ? m_item.Write(value) : null;
				bool ok = result != null && result.ResultID >= 0;
				lb_Status.ForeColor = ok ? Color.Green : Color.Red;
				lb_Status.Text = ok ? "Written at " + DateTime.Now.ToString("HH:mm:ss") : result == null ? "The write failed: the server is not connected" : "The write failed (0x" + result.ResultID.ToString("X8") + ")";
				bWritten |= ok;
			}
			catch (Exception ex)
			{
				lb_Status.ForeColor = Color.Red;
				lb_Status.Text = "The write failed: " + ex.Message;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}

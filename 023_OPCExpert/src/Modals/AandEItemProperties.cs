using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// Properties of one received alarm or event (a row of the Alarms &amp; Events list): every
	/// field of the notification, its vendor attributes last.
	/// </summary>
	public class AandEItemProperties : Form
	{
		public AandEItemProperties(Opc.Ae.EventNotification notification)
		{
			Text = "Event Properties" + (notification == null ? "" : " - " + notification.SourceID);
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(520, 460);
			MinimizeBox = false;
			Icon = Properties.Resources.OpcExpert;

			var lv = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			lv.Columns.Add("Property", 160);
			lv.Columns.Add("Value", 320);
			var btn_Close = new Button { Text = "Close", Dock = DockStyle.Bottom, Height = 28, DialogResult = DialogResult.OK };
			Controls.Add(lv);
			Controls.Add(btn_Close);
			AcceptButton = CancelButton = btn_Close;

			if (notification == null)
				return;
			foreach (PropertyInfo property in notification.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0 && p.Name != "Attributes").OrderBy(p => p.Name))
			{
				object value;
				try { value = property.GetValue(notification); }
				catch (Exception ex) { value = ex.InnerException?.Message ?? ex.Message; }
				lv.Items.Add(new ListViewItem(new[] { property.Name, value?.ToString() ?? "" }));
			}
			if (notification.Attributes != null)
			{
				int i = 0;
				foreach (object attribute in notification.Attributes)
					lv.Items.Add(new ListViewItem(new[] { "Attribute " + i++, attribute?.ToString() ?? "" }));
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CommonInterfaces.Modals;
using Resources;
using Resources.Extensions;

namespace OPCExpert
{
	/// <summary>
	/// Export Item Info: lists the selected items' information (computer, server, item id, name,
	/// data type, value, quality, time, update rate, access, description) and saves it as a CSV
	/// or XML file.
	/// </summary>
	public class ExportItemInfo : Form
	{
		public List<EItem> _Items = new List<EItem>();

		private static readonly string[] Columns = { "Computer", "Server", "Item ID", "Name", "Data Type", "Value", "Quality", "Timestamp", "Update Rate", "Writeable", "Description" };
		private readonly ListView lv_Items;

		public ExportItemInfo()
		{
			Text = "Export Item Information";
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(860, 420);
			Icon = Properties.Resources.OpcExpert;

			lv_Items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			foreach (var c in Columns)
				lv_Items.Columns.Add(c, 90);
			var panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			var btn_Csv = new Button { Text = "Save CSV...", Size = new Size(90, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var btn_Xml = new Button { Text = "Save XML...", Size = new Size(90, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var btn_Close = new Button { Text = "Close", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
			panel.Controls.AddRange(new Control[] { btn_Csv, btn_Xml, btn_Close });
			panel.Layout += (s, e) =>
			{
				btn_Close.Location = new Point(panel.Width - 87, 8);
				btn_Xml.Location = new Point(panel.Width - 183, 8);
				btn_Csv.Location = new Point(panel.Width - 279, 8);
			};
			btn_Csv.Click += (s, e) => Save("CSV file (*.csv)|*.csv", path => File.WriteAllLines(path, GetCsvLines()));
			btn_Xml.Click += (s, e) => Save("XML file (*.xml)|*.xml", path => GetXml().Save(path));
			Controls.Add(lv_Items);
			Controls.Add(panel);
			CancelButton = btn_Close;
			Load += (s, e) =>
			{
				foreach (var row in GetRows())
					lv_Items.Items.Add(new ListViewItem(row));
				lv_Items.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
			};
		}

		/// <summary>One row of texts per item, in the order of Columns.</summary>
		public IEnumerable<string[]> GetRows()
		{
			foreach (EItem item in _Items.Where(i => i != null))
			{
				ItemProperties p = item.Properties;
				yield return new[]
				{
					item.Server?.Computer?.BrowsePath ?? "", item.Server?.ProgID ?? "", item.GetItemIdentifier() ?? "", item.UserFriendlyName ?? "",
					p?.DataType?.Name ?? "", p?.Value?.ToString() ?? "", p == null ? "" : "0x" + p.GetQuality().ToString("X"), p?.SourceTimestamp.ToString("o") ?? "",
					p?.UpdateRate.ToString() ?? "", p?.Writeable.ToString() ?? "", p?.Description ?? ""
				};
			}
		}

		public IEnumerable<string> GetCsvLines()
		{
			yield return String.Join(",", Columns.Select(Quote));
			foreach (var row in GetRows())
				yield return String.Join(",", row.Select(Quote));
		}

		public XDocument GetXml()
		{
			return new XDocument(new XElement("Items", GetRows().Select(row =>
				new XElement("Item", Columns.Select((c, i) => new XAttribute(c.Replace(" ", ""), row[i]))))));
		}

		private static string Quote(string s)
		{
			return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
		}

		private void Save(string filter, Action<string> write)
		{
			using (var dlg = new SaveFileDialog { Filter = filter, FileName = "Item Information" })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					write(dlg.FileName);
				}
				catch (Exception ex)
				{
					CustomMessageBox.CustomShowDialog("The file could not be written: " + ex.Message);
				}
			}
		}
	}
}

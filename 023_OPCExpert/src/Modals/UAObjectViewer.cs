using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Opc.Ua;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Shows a UA item whose value is a structure (ExtensionObject) as a tree: its type id, then
	/// each field of the decoded body, arrays and nested structures opened level by level; an
	/// undecoded body shows as its XML or bytes. Refresh reads the item's current value again.
	/// </summary>
	public class UAObjectViewer : Form
	{
		private readonly UAItem m_item;
		private readonly TreeView tv_Object;

		public UAObjectViewer(UAItem item)
		{
			m_item = item;
			Text = "Structure - " + (item?.UserFriendlyName ?? "");
			Size = new Size(520, 480);
			Icon = Properties.Resources.OpcExpert;
			tv_Object = new TreeView { Dock = DockStyle.Fill };
			var panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			var btn_Refresh = new Button { Text = "Refresh", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var btn_Close = new Button { Text = "Close", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.OK };
			panel.Controls.Add(btn_Refresh);
			panel.Controls.Add(btn_Close);
			panel.Layout += (s, e) =>
			{
				btn_Close.Location = new Point(panel.Width - 87, 8);
				btn_Refresh.Location = new Point(panel.Width - 168, 8);
			};
			btn_Refresh.Click += (s, e) => ShowValue();
			Controls.Add(tv_Object);
			Controls.Add(panel);
			AcceptButton = CancelButton = btn_Close;
			ShowValue();
		}

		private void ShowValue()
		{
			tv_Object.BeginUpdate();
			tv_Object.Nodes.Clear();
			object value = m_item?.Properties?.Value;
			tv_Object.Nodes.Add(BuildNode(m_item?.BrowsePath ?? "Value", value, 0));
			tv_Object.ExpandAll();
			tv_Object.EndUpdate();
		}

		/// <summary>One node for a value, with its fields, elements or body below it.</summary>
		public static TreeNode BuildNode(string name, object value, int depth)
		{
			if (value is ExtensionObject eo)
			{
				var node = new TreeNode(name + " [" + eo.TypeId + "]");
				if (eo.Body == null)
					node.Nodes.Add("(null)");
				else
					foreach (TreeNode child in BuildNode("Body", eo.Body, depth + 1).Nodes)
						node.Nodes.Add(child);
				return node;
			}
			if (value == null)
				return new TreeNode(name + " = (null)");
			if (value is byte[] bytes)
				return new TreeNode(name + " = " + BitConverter.ToString(bytes));
			if (value is XmlElement xml)
				return new TreeNode(name + " = " + xml.OuterXml);
			Type type = value.GetType();
			if (type.IsPrimitive || value is string || value is DateTime || value is decimal || value is Guid || type.IsEnum || depth > 8)
				return new TreeNode(name + " = " + value);
			if (value is IEnumerable list)
			{
				var node = new TreeNode(name + " [" + type.Name + "]");
				int i = 0;
				foreach (object element in list)
					node.Nodes.Add(BuildNode("[" + i++ + "]", element, depth + 1));
				return node;
			}
			var fields = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0 && p.Name != "TypeId" && p.Name != "BinaryEncodingId" && p.Name != "XmlEncodingId").ToList();
			if (fields.Count == 0)
				return new TreeNode(name + " = " + value);
			var structure = new TreeNode(name + " [" + type.Name + "]");
			foreach (var field in fields)
			{
				object fieldvalue;
				try { fieldvalue = field.GetValue(value); }
				catch (Exception ex) { fieldvalue = ex.InnerException?.Message ?? ex.Message; }
				structure.Nodes.Add(BuildNode(field.Name, fieldvalue, depth + 1));
			}
			return structure;
		}
	}
}

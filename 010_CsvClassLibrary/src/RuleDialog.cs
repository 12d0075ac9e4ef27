using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CsvClassLibrary
{
	/// <summary>
	/// Edits one rule: its instructions, then a field for each setting of its kind (text, check
	/// box, list or number), the axis and the row/column range where the kind uses them.
	/// </summary>
	public class RuleDialog : Form
	{
		private static readonly string[] _rangeRules = { RuleTypes.FilterData, RuleTypes.SearchAndReplace, RuleTypes.SetColumn, RuleTypes.SetHeaderRow, RuleTypes.SetExcelColumns };
		private static readonly string[] _axisRules = { RuleTypes.FilterData, RuleTypes.SearchAndReplace, RuleTypes.LineNumberColumn, RuleTypes.Transpose };

		private readonly Dictionary<PropertyInfo, Control> _editors = new Dictionary<PropertyInfo, Control>();
		private readonly NumericUpDown _from;
		private readonly NumericUpDown _to;
		private readonly ComboBox _axis;

		public Rule Rule { get; private set; }

		public RuleDialog(Rule rule)
		{
			Rule = rule;
			Text = rule.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
			Label instructions = new Label { Text = rule.Instructions(), AutoSize = true, MaximumSize = new Size(320, 0), Margin = new Padding(3, 3, 3, 10) };
			table.Controls.Add(instructions, 0, 0);
			table.SetColumnSpan(instructions, 2);

			foreach (PropertyInfo property in rule.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
				.Where(p => p.CanRead && p.CanWrite))
			{
				Control editor = CreateEditor(property.PropertyType, property.GetValue(rule));
				if (editor != null)
				{
					editor.Name = property.Name;
					_editors.Add(property, editor);
					AddRow(table, property.Name, editor);
				}
			}

			if (_axisRules.Contains(rule.Type))
			{
				_axis = (ComboBox)CreateEditor(typeof(Axis), rule.Axis);
				AddRow(table, "Axis", _axis);
			}
			if (_rangeRules.Contains(rule.Type))
			{
				_from = (NumericUpDown)CreateEditor(typeof(int), rule.Range.From);
				_to = (NumericUpDown)CreateEditor(typeof(int), rule.Range.To);
				AddRow(table, "From", _from);
				AddRow(table, "To", _to);
			}

			Button ok = new Button { Text = "&OK", DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };
			ok.Click += (s, e) => Apply();
			FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			table.Controls.Add(buttons);
			table.SetColumnSpan(buttons, 2);

			AcceptButton = ok;
			CancelButton = cancel;
			Controls.Add(table);
		}

		private static void AddRow(TableLayoutPanel table, string name, Control editor)
		{
			table.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
			table.Controls.Add(editor);
		}

		private static Control CreateEditor(Type type, object value)
		{
			if (type == typeof(string))
			{
				return new TextBox { Text = (string)value ?? "", Width = 200 };
			}
			if (type == typeof(bool))
			{
				return new CheckBox { Checked = (bool)value, AutoSize = true };
			}
			if (type == typeof(int))
			{
				return new NumericUpDown { Minimum = -1, Maximum = int.MaxValue, Value = (int)value, Width = 100 };
			}
			if (type.IsEnum)
			{
				ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
				box.Items.AddRange(Enum.GetNames(type));
				box.SelectedItem = value.ToString();
				return box;
			}
			return null;
		}

		/// <summary>Writes the fields back into the rule.</summary>
		public void Apply()
		{
			foreach (var editor in _editors)
			{
				editor.Key.SetValue(Rule, ReadEditor(editor.Key.PropertyType, editor.Value));
			}
			if (_axis != null)
			{
				Rule.Axis = (Axis)ReadEditor(typeof(Axis), _axis);
			}
			if (_from != null)
			{
				Rule.Range = new Range { From = (int)_from.Value, To = (int)_to.Value };
			}
		}

		private static object ReadEditor(Type type, Control editor)
		{
			if (editor is CheckBox check) return check.Checked;
			if (editor is NumericUpDown number) return (int)number.Value;
			if (editor is ComboBox box) return Enum.Parse(type, (string)box.SelectedItem);
			return editor.Text;
		}
	}
}

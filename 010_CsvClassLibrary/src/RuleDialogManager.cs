using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	/// <summary>
	/// Creates a rule of the picked kind or edits one, through the rule dialog.
	/// </summary>
	public class RuleDialogManager
	{
		/// <summary>
		/// A new rule of the given kind, or null when the user cancels. The open-source rule asks
		/// for its file.
		/// </summary>
		public static Rule ShowRuleDialog(RuleDialogResult type)
		{
			if (type == RuleDialogResult.OpenSourceRule)
			{
				using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Csv (*.csv)|*.csv|All files (*.*)|*.*" })
				{
					return ofd.ShowDialog() == DialogResult.OK ? new Rules.OpenSourceRule(ofd.FileName) : null;
				}
			}

			return Edit(CreateRule(type));
		}

		/// <summary>
		/// The edited rule, or the rule unchanged when the user cancels.
		/// </summary>
		public static Rule ShowRuleDialog(Rule rule)
		{
			return Edit(rule) ?? rule;
		}

		public static Rule CreateRule(RuleDialogResult type)
		{
			switch (type)
			{
				case RuleDialogResult.OpenSourceRule: return new Rules.OpenSourceRule();
				case RuleDialogResult.SetDelimiter: return new SetDelimiterRule();
				case RuleDialogResult.FilterData: return new FilterDataRule();
				case RuleDialogResult.SearchAndReplace: return new SearchAndReplaceRule();
				case RuleDialogResult.SetColumn: return new SetColumnRule();
				case RuleDialogResult.SetHeaderRow: return new SetHeaderRowRule();
				case RuleDialogResult.SetServerName: return new SetServerNameRule();
				case RuleDialogResult.LineNumberColumn: return new LineNumberColumnRule();
				default: return new TransposeRule();
			}
		}

		// The dialog works on a copy, so a cancelled edit leaves the rule as it was.
		private static Rule Edit(Rule rule)
		{
			using (RuleDialog dialog = new RuleDialog(Copy(rule)))
			{
				dialog.StartPosition = FormStartPosition.CenterParent;
				return dialog.ShowDialog() == DialogResult.OK ? dialog.Rule : null;
			}
		}

		private static Rule Copy(Rule rule)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Rule));
			StringWriter writer = new StringWriter();
			serializer.Serialize(writer, rule);
			return (Rule)serializer.Deserialize(new StringReader(writer.ToString()));
		}
	}
}

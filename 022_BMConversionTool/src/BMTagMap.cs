/*
 * Describes one link between a side-A item and a side-B item and writes it as a single TAGMAP
 * line. OPCGroupMap calls Export for each entry of its Links table. Fields are separated by
 * commas. Text fields are wrapped in double quotes unless they already start with one.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace BMConversionTool
{
	public class BMTagMap
	{
		public string LinkName;

		public string Description;

		public BMTag TagA;

		public BMTag TagB;

		public bool Active;

		public bool DataMaster;

		public BMTagMap(string Name, string ID_A, string ID_B)
		{
			LinkName = Name;
			Description = "";
			TagA = new BMTag(ID_A);
			TagB = new BMTag(ID_B);
			Active = true;
		}

		public void Export(ref StreamWriter writer)
		{
			try
			{
				// A map whose side-A item ID is empty writes nothing, so it is left out of its
				// group's block.
				if (Operators.CompareString(TagA.ItemID, "", false) != 0)
				{
					string str = "";
					str += "TAGMAP,";
					str = str + LinkName + ",";
					// Mid takes the first character. A description of Pump becomes "Pump", while a
					// value already starting with a quote is written unchanged, even if it holds
					// commas. An empty value is wrapped and gives "".
					if (Operators.CompareString(Strings.Mid(Description, 1, 1), "\"", false) != 0)
					{
						str = string.Concat(str, "\"", Description, "\",");
					}
					else
					{
						str = str + Description + ",";
					}
					if (Operators.CompareString(Strings.Mid(TagA.ItemID, 1, 1), "\"", false) != 0)
					{
						str = string.Concat(str, "\"", TagA.ItemID, "\",");
					}
					else
					{
						str = str + TagA.ItemID + ",";
					}
					if (Operators.CompareString(Strings.Mid(TagA.AccessPath, 1, 1), "\"", false) != 0)
					{
						str = string.Concat(str, "\"", TagA.AccessPath, "\",");
					}
					else
					{
						str = str + TagA.AccessPath + ",";
					}
					if (!TagA.UseItemDeadband)
					{
						str += "0,";
					}
					else
					{
						str += "1,";
					}
					// The deadband uses invariant culture and six decimals, so 0.5 is written as
					// 0.500000 whatever the machine's locale.
					str = string.Concat(str, TagA.ItemDeadband.ToString("#0.000000", CultureInfo.InvariantCulture), ",");
					if (Operators.CompareString(Strings.Mid(TagB.ItemID, 1, 1), "\"", false) != 0)
					{
						str = string.Concat(str, "\"", TagB.ItemID, "\",");
					}
					else
					{
						str = str + TagB.ItemID + ",";
					}
					if (Operators.CompareString(Strings.Mid(TagB.AccessPath, 1, 1), "\"", false) != 0)
					{
						str = string.Concat(str, "\"", TagB.AccessPath, "\",");
					}
					else
					{
						str = str + TagB.AccessPath + ",";
					}
					if (!TagB.UseItemDeadband)
					{
						str += "0,";
					}
					else
					{
						str += "1,";
					}
					str = string.Concat(str, TagB.ItemDeadband.ToString("#0.000000", CultureInfo.InvariantCulture), ",");
					// This extra comma leaves an empty field between TagB's deadband and the final
					// DataMaster flag, which is 1 or 0.
					str = string.Concat(str, ",");
					if (!DataMaster)
					{
						str += "0";
					}
					else
					{
						str += "1";
					}
					writer.WriteLine(str);
				}
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				// Any exception is recorded and cleared at once, so Export returns normally and
				// the failing map's line is skipped instead of the error reaching the caller.
				ProjectData.SetProjectError(exception);
				ProjectData.ClearProjectError();
			}
		}
	}
}

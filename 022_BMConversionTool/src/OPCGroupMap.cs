/*
 * Models one OPC group pairing, with separate BMGroup settings for side A and side B. It writes
 * the pairing as a BEGIN_GROUPMAP block: one GROUPMAP line, then each tag map's line, then
 * END_GROUPMAP. Items and Links are both hashtables sized for 1000 entries. Export walks only
 * Links, so a tag map must be stored there to appear in the output.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace BMConversionTool
{
	public class OPCGroupMap
	{
		public Hashtable Items;

		public Hashtable Links;

		public string GroupName;

		public string Description;

		public int DatFlowDirection;

		public bool Active;

		public BMGroup GroupA;

		public BMGroup GroupB;

		public OPCGroupMap(string Name)
		{
			Items = new Hashtable(1000);
			Links = new Hashtable(1000);
			GroupName = Name;
			// A blank name becomes Group1. DatFlowDirection starts at 1 and is written later as a
			// plain integer.
			if (Operators.CompareString(GroupName.Trim(), "", false) == 0)
			{
				GroupName = "Group1";
			}
			Description = "";
			DatFlowDirection = 1;
			Active = true;
			GroupA = new BMGroup();
			GroupB = new BMGroup();
		}

		public void Export(ref StreamWriter writer)
		{
			try
			{
				writer.WriteLine("BEGIN_GROUPMAP");
				string str = "";
				str += "GROUPMAP,";
				str = str + GroupName + ",";
				// This uses the same quoting rule as BMTagMap: the value is wrapped in quotes
				// unless its first character is already a double quote.
				if (Operators.CompareString(Strings.Mid(Description, 1, 1), "\"", false) != 0)
				{
					str = string.Concat(str, "\"", Description, "\",");
				}
				else
				{
					str = str + Description + ",";
				}
				str = string.Concat(str, DatFlowDirection.ToString("#0"), ",");
				if (!Active)
				{
					str += "0,";
				}
				else
				{
					str += "1,";
				}
				// Side A's eight settings come first, then side B's in the same order: deadband
				// (six decimals, invariant culture), update rate, time bias, LCID, keep-alive,
				// requested interface, then the polling and sync-write flags.
				str = string.Concat(str, GroupA.Deadband.ToString("#0.000000", CultureInfo.InvariantCulture), ",");
				str = string.Concat(str, GroupA.UpdateRate.ToString("#0"), ",");
				str = string.Concat(str, GroupA.TimeBias.ToString("#0"), ",");
				str = string.Concat(str, GroupA.LCID.ToString("#0"), ",");
				str = string.Concat(str, GroupA.KeepAlive.ToString("#0"), ",");
				str = string.Concat(str, GroupA.RequestedInterface.ToString("#0"), ",");
				if (!GroupA.DoPolling)
				{
					str += "0,";
				}
				else
				{
					str += "1,";
				}
				if (!GroupA.UseSyncWrites)
				{
					str += "0,";
				}
				else
				{
					str += "1,";
				}
				str = string.Concat(str, GroupB.Deadband.ToString("#0.000000", CultureInfo.InvariantCulture), ",");
				str = string.Concat(str, GroupB.UpdateRate.ToString("#0"), ",");
				str = string.Concat(str, GroupB.TimeBias.ToString("#0"), ",");
				str = string.Concat(str, GroupB.LCID.ToString("#0"), ",");
				str = string.Concat(str, GroupB.KeepAlive.ToString("#0"), ",");
				str = string.Concat(str, GroupB.RequestedInterface.ToString("#0"), ",");
				if (!GroupB.DoPolling)
				{
					str += "0,";
				}
				else
				{
					str += "1,";
				}
				if (!GroupB.UseSyncWrites)
				{
					str += "0,";
				}
				else
				{
					str += "1,";
				}
				// Both refresh rates come last, after all of side B, instead of next to their own
				// groups. A default map therefore ends its line with 0,0.
				str = string.Concat(str, GroupA.RefreshRate.ToString("#0"), ",");
				str += GroupB.RefreshRate.ToString("#0");
				writer.WriteLine(str);

				// Links is a hashtable, so tag map lines come out in enumeration order, not
				// insertion order.
				foreach (BMTagMap value in Links.Values)
				{
					value.Export(ref writer);
				}
				writer.WriteLine("END_GROUPMAP");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				// Errors are recorded and cleared, so whatever was already written stays and
				// END_GROUPMAP may be missing.
				ProjectData.SetProjectError(exception);
				ProjectData.ClearProjectError();
			}
		}
	}
}

/*
 * Holds one connector between two servers and writes it as a block that starts with
 * BEGIN_CONNECTOR and ends with END_CONNECTOR. The constructor fills in defaults. Export writes
 * one CONNECTOR line holding the connector's own settings and both servers. It then has every
 * OPCGroupMap in GroupMaps write its own block inside that one.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace BMConversionTool
{
	public class BMConnector
	{
		public string ConnectorName;

		public string Description;

		public bool Enabled;

		public bool ShowErrors;

		public bool ShowEvents;

		public bool ShowReceive;

		public bool ShowSend;

		public BMServer ServerA;

		public BMServer ServerB;

		public Hashtable GroupMaps;

		public BMConnector(string Name)
		{
			GroupMaps = new Hashtable(1000);
			ConnectorName = Name;
			// Only a blank or whitespace-only name is replaced by Connector1; any other name is
			// kept as given, untrimmed.
			if (Operators.CompareString(ConnectorName.Trim(), "", false) == 0)
			{
				ConnectorName = "Connector1";
			}
			Description = "";
			Enabled = true;
			ShowErrors = true;
			ShowEvents = true;
			ShowReceive = false;
			ShowSend = false;
			ServerA = new BMServer();
			ServerB = new BMServer();
		}

		public void Export(ref StreamWriter writer)
		{
			try
			{
				writer.WriteLine("BEGIN_CONNECTOR");
				string str = "";
				str = str + "CONNECTOR," + ConnectorName + ",";
				// Unlike the group and tag map exports, the description is always wrapped in
				// quotes, without checking for a leading quote.
				string str1 = string.Concat(str, "\"", Description, "\",");
				if (!Enabled)
				{
					str1 += "0,";
				}
				else
				{
					str1 += "1,";
				}
				if (!ShowErrors)
				{
					str1 += "0,";
				}
				else
				{
					str1 += "1,";
				}
				if (!ShowEvents)
				{
					str1 += "0,";
				}
				else
				{
					str1 += "1,";
				}
				if (!ShowReceive)
				{
					str1 += "0,";
				}
				else
				{
					str1 += "1,";
				}
				if (!ShowSend)
				{
					str1 += "0,";
				}
				else
				{
					str1 += "1,";
				}
				// Each server adds five fields: primary node, program ID, secondary node, program
				// ID again, and status validation. With defaults and ProgramID left null, ServerA
				// gives localHost,,localHost,,5000, because Concat writes null as empty.
				str1 = string.Concat(str1, ServerA.NodePrimary, ",");
				str1 = string.Concat(str1, ServerA.ProgramID, ",");
				str1 = string.Concat(str1, ServerA.NodeSecondary, ",");
				str1 = string.Concat(str1, ServerA.ProgramID, ",");
				str1 = string.Concat(str1, ServerA.StatusValidation.ToString("#0"), ",");
				str1 = string.Concat(str1, ServerB.NodePrimary, ",");
				str1 = string.Concat(str1, ServerB.ProgramID, ",");
				str1 = string.Concat(str1, ServerB.NodeSecondary, ",");
				str1 = string.Concat(str1, ServerB.ProgramID, ",");
				str1 += ServerB.StatusValidation.ToString("#0");
				writer.WriteLine(str1);

				// Hashtable enumeration has no defined order, so group blocks may not come out in
				// the order they were added.
				foreach (OPCGroupMap value in GroupMaps.Values)
				{
					value.Export(ref writer);
				}
				writer.WriteLine("END_CONNECTOR");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				// A failure is recorded and then cleared, so Export returns normally. Lines
				// already written stay in the output, and END_CONNECTOR may be missing.
				ProjectData.SetProjectError(exception);
				ProjectData.ClearProjectError();
			}
		}
	}
}

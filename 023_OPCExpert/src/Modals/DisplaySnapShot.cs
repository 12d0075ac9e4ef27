using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Resources;

namespace Snapshot
{
	/// <summary>
	/// Snapshot of OPC settings ("-hosts h1 h2…" or "-hostfile f"): for each computer its
	/// addresses, whether it answers, the OPC servers it offers and, for this computer, the
	/// operating system and last restart. The report is written as indented text, turned into
	/// XML (OPCExpert.Snapshot.TextToXml) and shown as a tree. "-comparexml f" marks what differs
	/// from an earlier snapshot's XML (added in green, missing in red), "-baseline" saves this
	/// snapshot's XML as "OPC Snapshot Baseline.xml" to compare later runs with, and "-exporthtml"
	/// writes the report as "OPC Snapshot yyyyMMdd-HHmmss.html"; both files go in the working
	/// folder.
	/// </summary>
	public class DisplaySnapShot : Form
	{
		public const string BaselineFileName = "OPC Snapshot Baseline.xml";
		private const int Indent = 2;

		/// <summary>The report as text, its XML, and the differences from the compared file.</summary>
		public string ReportText { get; private set; }
		public XDocument ReportXml { get; private set; }
		public List<string> Added { get; } = new List<string>();
		public List<string> Missing { get; } = new List<string>();
		public string HtmlFile { get; private set; }

		private readonly TreeView tv_Snapshot;
		private readonly Label lb_Status;

		/// <param name="computers">The computers to take the snapshot of.</param>
		/// <param name="exporthtml">Write the report as an HTML file.</param>
		/// <param name="comparexml">Compare with the snapshot XML at comparepath.</param>
		/// <param name="comparepath">The snapshot XML to compare with.</param>
		/// <param name="takenow">Take the snapshot now (else on Refresh).</param>
		/// <param name="baseline">Save this snapshot as the baseline.</param>
		public DisplaySnapShot(List<string> computers, bool exporthtml, bool comparexml, string comparepath, bool takenow, bool baseline)
		{
			Text = "OPC Snapshot";
			StartPosition = FormStartPosition.CenterScreen;
			Size = new Size(760, 600);
			Icon = OPCExpert.Properties.Resources.OpcExpert;
			tv_Snapshot = new TreeView { Dock = DockStyle.Fill };
			lb_Status = new Label { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6) };
			var btn_Close = new Button { Text = "Close", Dock = DockStyle.Bottom, Height = 28, DialogResult = DialogResult.OK };
			Controls.Add(tv_Snapshot);
			Controls.Add(lb_Status);
			Controls.Add(btn_Close);
			AcceptButton = CancelButton = btn_Close;

			if (!takenow)
				return;
			Take(computers ?? new List<string>());
			var status = new List<string>();
			if (comparexml)
			{
				try
				{
					Compare(XDocument.Load(comparepath));
					status.Add($"Compared with {comparepath}: {Added.Count} added, {Missing.Count} missing.");
				}
				catch (Exception ex)
				{
					status.Add($"Could not compare with {comparepath}: {ex.Message}");
				}
			}
			ShowTree();
			if (baseline)
			{
				ReportXml.Save(Path.GetFullPath(BaselineFileName));
				status.Add("Baseline saved to " + Path.GetFullPath(BaselineFileName));
			}
			if (exporthtml)
			{
				HtmlFile = Path.GetFullPath("OPC Snapshot " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".html");
				File.WriteAllText(HtmlFile, GetHtml());
				status.Add("Report written to " + HtmlFile);
			}
			lb_Status.Text = String.Join(Environment.NewLine, status);
		}

		/// <summary>Builds the report text and its XML.</summary>
		public void Take(List<string> computers)
		{
			var helper = new OPCExpert.Snapshot();
			var sb = new StringBuilder();
			sb.Append("OPC Snapshot Report");
			sb.Append(helper.FormFeedSeparator());
			sb.Append("\nSnapshot of " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
			foreach (string host in computers.Select(c => c.Trim()).Where(c => c.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase))
			{
				Line(sb, 1, "Computer: " + host);
				try
				{
					Line(sb, 2, "IP addresses: " + String.Join(", ", Dns.GetHostAddresses(host).Select(a => a.ToString())));
				}
				catch (Exception ex)
				{
					Line(sb, 2, "IP addresses: " + ex.Message);
				}
				try
				{
					using (var ping = new Ping())
					{
						PingReply reply = ping.Send(host, 2000);
						Line(sb, 2, "Reachable: " + (reply.Status == IPStatus.Success ? "Yes" : "No (" + reply.Status + ")"));
					}
				}
				catch (Exception ex)
				{
					Line(sb, 2, "Reachable: No (" + (ex.InnerException ?? ex).Message + ")");
				}
				if (EComputer.IsLocalNameOrIp(host))
				{
					Line(sb, 2, "Operating system: " + Environment.OSVersion.VersionString);
					// To the minute, so that runs compare equal until the computer restarts.
					try { Line(sb, 2, "Last restart: " + new DateTime(CommonInterfaces.Utilities.GetComputerUpTime().AddSeconds(30).Ticks / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute).ToString("yyyy-MM-dd HH.mm")); }
					catch (Exception ex) { Line(sb, 2, "Last restart: " + ex.Message); }
				}
				Line(sb, 2, "OPC servers");
				try
				{
					var servers = new EComputer(null, host).Browse().OfType<EServer>().ToList();
					foreach (var server in servers.OrderBy(s => s.ProgID))
						Line(sb, 3, server.ProgID + (String.IsNullOrEmpty(server.UserFriendlyName) || server.UserFriendlyName == server.ProgID ? "" : " (" + server.UserFriendlyName + ")"));
					if (servers.Count == 0)
						Line(sb, 3, "None found");
				}
				catch (Exception ex)
				{
					Line(sb, 3, "Browse failed: " + ex.Message);
				}
			}
			// The report ends with a separator at the top level, then the footer.
			sb.Append(helper.FormFeedSeparator());
			sb.Append("\nEnd of OPC snapshot report\n");
			ReportText = sb.ToString();
			ReportXml = XDocument.Parse(helper.TextToXml(ReportText));
		}

		private static void Line(StringBuilder sb, int level, string text)
		{
			// '=' would be taken for a separator and line breaks would start new items.
			sb.Append("\n" + new string(' ', level * Indent) + text.Replace("\r", " ").Replace("\n", " ").Replace("=", ":"));
		}

		/// <summary>Each item's path of titles, from the top.</summary>
		public static List<string> Paths(XDocument xml)
		{
			var paths = new List<string>();
			foreach (var item in xml.Descendants("Item"))
			{
				// The first level is the snapshot's date, which differs from run to run.
				var titles = item.AncestorsAndSelf("Item").Reverse().Skip(1).Select(i => (string)i.Attribute("Title")).ToList();
				if (titles.Count > 0 && titles.All(t => !String.IsNullOrEmpty(t)))
					paths.Add(String.Join(" / ", titles));
			}
			return paths;
		}

		/// <summary>Notes what this snapshot has that the other lacks (Added) and the reverse (Missing).</summary>
		public void Compare(XDocument other)
		{
			var mine = new HashSet<string>(Paths(ReportXml));
			var theirs = new HashSet<string>(Paths(other));
			Added.Clear();
			Missing.Clear();
			Added.AddRange(mine.Where(p => !theirs.Contains(p)));
			Missing.AddRange(theirs.Where(p => !mine.Contains(p)));
		}

		private void ShowTree()
		{
			tv_Snapshot.BeginUpdate();
			tv_Snapshot.Nodes.Clear();
			var added = new HashSet<string>(Added);
			void Add(TreeNodeCollection nodes, XElement item, string path)
			{
				string title = (string)item.Attribute("Title");
				if (String.IsNullOrEmpty(title))
					return;
				string mypath = path == null ? "" : (path.Length == 0 ? title : path + " / " + title);
				var node = nodes.Add(title);
				if (added.Contains(mypath))
					node.ForeColor = Color.Green;
				foreach (var child in item.Elements("Item"))
					Add(node.Nodes, child, mypath);
			}
			foreach (var item in ReportXml.Root.Element("Items").Elements("Item"))
				Add(tv_Snapshot.Nodes, item, null);
			if (Missing.Count > 0)
			{
				var missing = tv_Snapshot.Nodes.Add("Missing since the compared snapshot");
				missing.ForeColor = Color.Red;
				foreach (var path in Missing)
					missing.Nodes.Add(path).ForeColor = Color.Red;
			}
			tv_Snapshot.ExpandAll();
			tv_Snapshot.EndUpdate();
		}

		/// <summary>The report as an HTML page: the items as nested lists, then the differences.</summary>
		public string GetHtml()
		{
			var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>OPC Snapshot</title></head><body><h1>OPC Snapshot</h1>");
			void Write(XElement item)
			{
				string title = (string)item.Attribute("Title");
				var children = item.Elements("Item").ToList();
				if (String.IsNullOrEmpty(title) && children.Count == 0)
					return;
				sb.Append("<li>" + WebUtility.HtmlEncode(title ?? ""));
				if (children.Count > 0)
				{
					sb.Append("<ul>");
					children.ForEach(Write);
					sb.Append("</ul>");
				}
				sb.Append("</li>");
			}
			sb.Append("<ul>");
			foreach (var item in ReportXml.Root.Element("Items").Elements("Item"))
				Write(item);
			sb.Append("</ul>");
			if (Added.Count > 0 || Missing.Count > 0)
			{
				sb.Append("<h2>Differences</h2><ul>");
				foreach (var p in Added) sb.Append("<li style=\"color:green\">Added: " + WebUtility.HtmlEncode(p) + "</li>");
				foreach (var p in Missing) sb.Append("<li style=\"color:red\">Missing: " + WebUtility.HtmlEncode(p) + "</li>");
				sb.Append("</ul>");
			}
			sb.Append("</body></html>");
			return sb.ToString();
		}
	}
}

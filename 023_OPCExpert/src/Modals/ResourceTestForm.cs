using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Tools > Resource Testing Tool: exercises one OPC UA server on its own, outside the main
	/// tree: connect to a URL, browse its address space, read an item (with the time the read
	/// took) and subscribe to it at a rate, each step and every value change written to the log
	/// below.
	/// </summary>
	public class ResourceTestForm : Form
	{
		private readonly TextBox tb_Url;
		private readonly NumericUpDown num_Rate;
		private readonly TreeView tv_Browse;
		private readonly ListBox lb_Log;
		private UAServer m_server;
		private readonly List<EItem> m_subscribed = new List<EItem>();

		public ResourceTestForm()
		{
			Text = "Resource Testing Tool";
			StartPosition = FormStartPosition.CenterScreen;
			Size = new Size(760, 560);
			Icon = Properties.Resources.OpcExpert;

			var top = new Panel { Dock = DockStyle.Top, Height = 40 };
			top.Controls.Add(new Label { Text = "Server URL:", Location = new Point(8, 12), AutoSize = true });
			tb_Url = new TextBox { Location = new Point(85, 9), Width = 360, Text = "opc.tcp://localhost:62548/OpcExpert" };
			var btn_Connect = new Button { Text = "Connect", Location = new Point(452, 7), Size = new Size(75, 25) };
			var btn_Disconnect = new Button { Text = "Disconnect", Location = new Point(532, 7), Size = new Size(80, 25) };
			top.Controls.AddRange(new Control[] { tb_Url, btn_Connect, btn_Disconnect });

			var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 280 };
			tv_Browse = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			var actions = new Panel { Dock = DockStyle.Right, Width = 150 };
			var btn_Read = new Button { Text = "Read", Location = new Point(10, 8), Size = new Size(130, 25) };
			actions.Controls.Add(new Label { Text = "Rate (ms):", Location = new Point(10, 44), AutoSize = true });
			num_Rate = new NumericUpDown { Location = new Point(75, 41), Width = 65, Minimum = 0, Maximum = 3600000, Value = 1000 };
			var btn_Subscribe = new Button { Text = "Subscribe", Location = new Point(10, 70), Size = new Size(130, 25) };
			var btn_Unsubscribe = new Button { Text = "Unsubscribe all", Location = new Point(10, 100), Size = new Size(130, 25) };
			var btn_Clear = new Button { Text = "Clear log", Location = new Point(10, 140), Size = new Size(130, 25) };
			actions.Controls.AddRange(new Control[] { btn_Read, num_Rate, btn_Subscribe, btn_Unsubscribe, btn_Clear });
			split.Panel1.Controls.Add(tv_Browse);
			split.Panel1.Controls.Add(actions);
			lb_Log = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };
			split.Panel2.Controls.Add(lb_Log);
			Controls.Add(split);
			Controls.Add(top);

			btn_Connect.Click += (s, e) => ConnectServer();
			btn_Disconnect.Click += (s, e) => DisconnectServer();
			btn_Read.Click += (s, e) => ReadSelected();
			btn_Subscribe.Click += (s, e) => SubscribeSelected();
			btn_Unsubscribe.Click += (s, e) => UnsubscribeAll();
			btn_Clear.Click += (s, e) => lb_Log.Items.Clear();
			tv_Browse.BeforeExpand += (s, e) => ExpandNode(e.Node);
			FormClosing += (s, e) => DisconnectServer();
		}

		public void Log(string text)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(Log), text);
				return;
			}
			lb_Log.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + text);
			lb_Log.TopIndex = lb_Log.Items.Count - 1;
		}

		private void ConnectServer()
		{
			DisconnectServer();
			var watch = Stopwatch.StartNew();
			try
			{
				Cursor = Cursors.WaitCursor;
				m_server = new UAServer(new EComputer(null, new Uri(tb_Url.Text.Trim()).Host), tb_Url.Text.Trim());
				m_server.Connect();
				Log($"Connect {tb_Url.Text}: {(m_server.Connected ? "connected" : "not connected")} ({watch.ElapsedMilliseconds} ms)");
				tv_Browse.Nodes.Clear();
				if (m_server.Connected)
				{
					var root = new TreeNode(m_server.UserFriendlyName ?? tb_Url.Text) { Tag = m_server };
					root.Nodes.Add("...");
					tv_Browse.Nodes.Add(root);
					root.Expand();
				}
			}
			catch (Exception ex)
			{
				Log($"Connect {tb_Url.Text} failed after {watch.ElapsedMilliseconds} ms: {ex.Message}");
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void DisconnectServer()
		{
			if (m_server == null)
				return;
			UnsubscribeAll();
			try
			{
				m_server.Disconnect();
				Log("Disconnected");
			}
			catch (Exception ex)
			{
				Log("Disconnect failed: " + ex.Message);
			}
			m_server = null;
		}

		private void ExpandNode(TreeNode node)
		{
			if (m_server == null || node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
				return;
			node.Nodes.Clear();
			var watch = Stopwatch.StartNew();
			try
			{
				List<Resource> children = node.Tag is UAServer ? m_server.Browse() : m_server.Browse(node.Tag as Resource);
				foreach (var child in children ?? new List<Resource>())
				{
					var childnode = new TreeNode(child.UserFriendlyName) { Tag = child };
					if (!(child is EItem))
						childnode.Nodes.Add("...");
					node.Nodes.Add(childnode);
				}
				Log($"Browse {node.Text}: {node.Nodes.Count} children ({watch.ElapsedMilliseconds} ms)");
			}
			catch (Exception ex)
			{
				Log($"Browse {node.Text} failed: {ex.Message}");
			}
		}

		private EItem SelectedItem
		{
			get
			{
				var item = tv_Browse.SelectedNode?.Tag as EItem;
				if (item == null)
					Log("Select an item first.");
				return item;
			}
		}

		private void ReadSelected()
		{
			var item = SelectedItem;
			if (item == null || m_server == null)
				return;
			var watch = Stopwatch.StartNew();
			try
			{
				var results = m_server.ReadItems(new List<EItem> { item });
				var result = results?.FirstOrDefault();
				Log(result == null ? $"Read {item.UserFriendlyName}: no result ({watch.ElapsedMilliseconds} ms)"
					: $"Read {item.UserFriendlyName} = {result.GetValueAsString()} quality 0x{result.GetQuality():X} ({watch.ElapsedMilliseconds} ms)");
			}
			catch (Exception ex)
			{
				Log($"Read {item.UserFriendlyName} failed: {ex.Message}");
			}
		}

		private void SubscribeSelected()
		{
			var item = SelectedItem;
			if (item == null || m_server == null || m_subscribed.Contains(item))
				return;
			int rate = (int)num_Rate.Value;
			try
			{
				item.PropertyChanged += Item_PropertyChanged;
				bool ok = m_server.SubscribeToItems(new List<EItem> { item }, ref rate);
				if (ok)
					m_subscribed.Add(item);
				else
					item.PropertyChanged -= Item_PropertyChanged;
				Log($"Subscribe {item.UserFriendlyName}: {(ok ? "subscribed at " + rate + " ms" : "refused")}");
			}
			catch (Exception ex)
			{
				item.PropertyChanged -= Item_PropertyChanged;
				Log($"Subscribe {item.UserFriendlyName} failed: {ex.Message}");
			}
		}

		private void UnsubscribeAll()
		{
			if (m_subscribed.Count == 0 || m_server == null)
				return;
			foreach (var item in m_subscribed)
				item.PropertyChanged -= Item_PropertyChanged;
			try
			{
				m_server.UnSubscribeToItems(m_subscribed.ToList(), true);
				Log($"Unsubscribed {m_subscribed.Count} item(s)");
			}
			catch (Exception ex)
			{
				Log("Unsubscribe failed: " + ex.Message);
			}
			m_subscribed.Clear();
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is EItem item && item.Properties != null)
				Log($"Update {item.UserFriendlyName} = {item.Properties.Value} ({e.PropertyName})");
		}
	}
}

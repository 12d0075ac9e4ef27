using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Resources.Modals
{
    /// <summary>
    /// Window that shows the JSON messages a server sends and receives (IJsonTreeViewer): one node a
    /// topic level, under the last level the latest message as a tree of its properties.
    /// </summary>
    public partial class JsonTreeViewer : Form
    {
        private readonly IJsonTreeViewer m_source;

        public TreeView JsonTreeVIew { get; } = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

        public JsonTreeViewer(IJsonTreeViewer source)
        {
            m_source = source;
            Width = 600;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(JsonTreeVIew);
            m_source.JsonReceive += OnJson;
            m_source.JsonSend += OnJson;
            FormClosed += (s, e) =>
            {
                m_source.JsonReceive -= OnJson;
                m_source.JsonSend -= OnJson;
            };
        }

        private void OnJson(string topic, object value)
        {
            if (IsDisposed) return;
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(new System.Action(() => ShowMessage(topic, value)));
            else
                ShowMessage(topic, value);
        }

        /// <summary>Puts the message under the node of its topic, in place of the one before.</summary>
        public void ShowMessage(string topic, object value)
        {
            TreeNodeCollection nodes = JsonTreeVIew.Nodes;
            TreeNode node = null;
            foreach (string level in (topic ?? "").Split('/'))
            {
                node = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Name == level) ?? nodes.Add(level, level, 0, 1);
                nodes = node.Nodes;
            }
            node.Tag = value;
            node.Nodes.Clear();
            AddToken(node.Nodes, ToToken(value));
        }

        private static JToken ToToken(object value)
        {
            if (value is string text)
            {
                try { return JToken.Parse(text); }
                catch (Newtonsoft.Json.JsonException) { return new JValue(text); }
            }
            if (value is Org.Eclipse.Tahu.Protobuf.Payload payload)
                return JToken.Parse(payload.ToString());
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        private static void AddToken(TreeNodeCollection nodes, JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    foreach (JProperty property in obj.Properties())
                        AddNamed(nodes, property.Name, property.Value);
                    break;
                case JArray array:
                    for (int i = 0; i < array.Count; i++)
                        AddNamed(nodes, "[" + i + "]", array[i]);
                    break;
                default:
                    nodes.Add(Convert.ToString((token as JValue)?.Value), Convert.ToString((token as JValue)?.Value), 2, 2);
                    break;
            }
        }

        private static void AddNamed(TreeNodeCollection nodes, string name, JToken value)
        {
            if (value is JValue scalar)
                nodes.Add(name, name + ": " + Convert.ToString(scalar.Value), 2, 2);
            else
                AddToken(nodes.Add(name, name, 0, 1).Nodes, value);
        }
    }
}

/*
 * A dialog that collects a topic ID and a set of items dropped onto its list box, then hands them
 * to a caller-supplied callback together with the MQTT publisher given to the constructor. A drag
 * can carry a tree node whose Tag is a resource (a single item, or a branch or server whose items
 * are all taken), a single item, or a list of items. DragOver only sets the cursor and the copy
 * effect; DragDrop does the adding through AddItem, which keeps the list box and _Items in step
 * and skips duplicates. Pressing Return in the topic box clicks OK, which invokes deladdItems with
 * the server, the topic text and the collected items, then closes the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace OPCExpert
{
    public partial class AddMqttTopic : Form
    {
        /// <summary>
        /// Callback signature: it receives the publisher passed to the constructor, the topic text
        /// at the moment OK is pressed, and the accumulated item list.
        /// </summary>
        public delegate void delAddNewMqttItem(MqttServerPublisher _Server, string sTopic, List<EItem> _Items);
        /// <summary>
        /// Stays null unless the caller assigns it, in which case OK closes the form without
        /// passing anything on.
        /// </summary>
        public delAddNewMqttItem deladdItems = null;

        /// <summary>
        /// Lock object taken around the Return-key check in tb_Path_KeyUp.
        /// </summary>
        private object oEnterPressLock = new object();

        public MqttServerPublisher _Server { get; set; }
        public List<EItem> _Items { get; set; }
        /// <summary>
        /// Reads and writes the text box directly, so the value is whatever is typed when it is
        /// read.
        /// </summary>
        public string _TopicID
        {
            get { return tb_TopicID.Text; }
            set { tb_TopicID.Text = value; }
        }

        public AddMqttTopic(MqttServerPublisher server)
        {
            InitializeComponent();
            _Items = new List<EItem>();
            _Server = server;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Hands over the same list instance held in _Items, not a copy of it.
            deladdItems?.Invoke(_Server, _TopicID, _Items);
            Close();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modally shown form closes it.
            DialogResult = DialogResult.Cancel;
        }

        private void tb_Path_KeyUp(object sender, KeyEventArgs e)
        {
            lock (oEnterPressLock)
            {
                // KeyData includes modifier keys, so Shift+Return or Ctrl+Return does not match.
                if (e.KeyData == Keys.Return)
                {
                    // PerformClick goes through btn_ok_Click, so the callback runs just as it does
                    // for a mouse click.
                    btn_ok.PerformClick();
                }
            }
        }

        private void lb_Items_DragDrop(object sender, DragEventArgs e)
        {
            // Data formats are tested in a fixed order (tree node, single item, list of items),
            // and only the first one present is handled.
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode dragNodeType = new TreeNode();
                try
                {
                    dragNodeType = (TreeNode)(e.Data.GetData(typeof(System.Windows.Forms.TreeNode)));
                }
                catch (Exception) { }

                // An item node is added directly; branch and server nodes are expanded into the
                // values of their Items dictionaries.
                Resource resource = (Resource)dragNodeType.Tag;
                if (resource is OPCItem)
                {
                    AddItem(resource as EItem);
                }
                else if (resource is OPCBranch && (resource as OPCBranch).HasItems)
                {
                    foreach (EItem item in (resource as OPCBranch).Items.Values)
                        AddItem(item);
                }
                else if (resource is OPCServer && (resource as OPCServer).HasItems)
                {
                    foreach (EItem item in (resource as OPCServer).Items.Values)
                        AddItem(item);
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem eitem = null;
                try
                {
                    eitem = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }

                // A single dragged item is added only when its properties mark it writeable; a
                // read-only item is dropped with no message.
                if (eitem.Properties.Writeable)
                {
                    AddItem(eitem);
                }
            }
            else if(e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;
                // collect dragged data
                try
                {
                    // This branch fetches the data by type-name string, whereas the other branches
                    // pass a Type.
                    items = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }

                // Every item in the list is added, writeable or not; DragOver checks writeability
                // only when the list holds exactly one item.
                foreach (EItem item in items)
                {
                    AddItem(item);
                }
            }

            // Restores the cursor that DragOver set to Hand or No.
            Cursor = Cursors.Default;
        }

        private void lb_Items_DragOver(object sender, DragEventArgs e)
        {
            // Uses the same format order as DragDrop, so the feedback matches the branch that a
            // drop would take.
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode dragNodeType = new TreeNode();
                try
                {
                    dragNodeType = (TreeNode)(e.Data.GetData(typeof(System.Windows.Forms.TreeNode)));
                }
                catch (Exception) { }

                Resource resource = (Resource)dragNodeType.Tag;

                // A node that is neither an item nor a branch or server with items leaves both the
                // cursor and Effect as they are.
                if (resource is OPCItem)
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
                else if (resource is OPCBranch && (resource as OPCBranch).HasItems)
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
                else if (resource is OPCServer && (resource as OPCServer).HasItems)
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem eitem = null;
                try
                {
                    eitem = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }

                // Virtual items and read-only items are refused here.
                if (eitem is EVirtualItem || !eitem.Properties.Writeable)
                {
                    Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if(e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;
                // collect dragged data
                try
                {
                    items = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }

                // Example: a list holding one read-only item shows No and no effect; a list of two
                // items shows Hand and Copy even if both are read-only.
                if (items.Count() == 1)
                {
                    if (items[0] is EVirtualItem || !items[0].Properties.Writeable)
                    {
                        Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                else
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Contains relies on the item's equality, so the same item dropped twice (for example on
        /// its own and again through its branch) appears in the list only once.
        /// </summary>
        private void AddItem(EItem _item)
        {
            if (!_Items.Contains(_item))
            {
                lb_Items.Items.Add(_item);
                _Items.Add(_item);
            }
        }
    }
}

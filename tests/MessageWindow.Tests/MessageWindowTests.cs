using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Expert_Server_Configuration;
using Resources;
using Resources.InterProcess;
using Xunit;

namespace MessageWindow.Tests
{
    /// <summary>A server tab as far as the message window sees it: a message queue and the property event.</summary>
    class MessageSendingTab : ServerTab
    {
        public ResourceQueue BridgeMessageQueue { get; set; } = new ResourceQueue();
        public PropertyChangedEventHandler TabPropertyUpdate { get; set; }

        /// <summary>Queues a message and raises the event a UA server tab raises (005 UAServerTab.Server.cs:442).</summary>
        public void Send(ResourceInfo message)
        {
            BridgeMessageQueue.EnqueueIfUnique(message);
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        public UAServerManager ServerManager => throw new NotSupportedException();
        public UAServerCreator ServerCreator => throw new NotSupportedException();
        public TabPage TabPage => throw new NotSupportedException();
        public void AddItems(List<EVirtualItem> virtualitems, CustomProgressBar pBar = null) => throw new NotSupportedException();
        public void Close() => throw new NotSupportedException();
        public Dictionary<string, StoreAndForward> GetStoreAndForwards() => throw new NotSupportedException();
        public OptionsConfiguration GetVirtualServerOptionsFromFile() => throw new NotSupportedException();
        public void SetDefaultStoreandForward(StoreAndForward storeandforward) => throw new NotSupportedException();
        public void UpdateOptions(EServer server) => throw new NotSupportedException();
        public List<EItem> ReturnInputItems() => throw new NotSupportedException();
        public List<EItem> ReturnDestinationItems() => throw new NotSupportedException();
        public List<EServer> ReturnOriginalServers() => throw new NotSupportedException();
        public void InitializeManagers() => throw new NotSupportedException();
        public void ExportToCSV(string fileName, List<Resources.InterProcess.Excelxml.ExcelColumns.Column> chosenFields) => throw new NotSupportedException();
        public bool ArchiveSetup() => throw new NotSupportedException();
        public void DeleteAndUninstall() => throw new NotSupportedException();
        public void SaveServerOptionsToFile() => throw new NotSupportedException();
        public void Start() => throw new NotSupportedException();
    }

    public class MessageWindowTests
    {
        static ResourceInfo Message(ResourceInfo.Level level, uint code, string text)
        {
            return new ResourceInfo("UA Bridge", "PLANT-PC") { Source = "UA Bridge", MessageLevel = level, ErrorCode = code, Description = text };
        }

        [Fact]
        public void ServerTabMessageIsListed()
        {
            var window = new VelraVo.VelraVo();
            window.ListView.SmallImageList = new ImageList();
            var tab = new MessageSendingTab();
            window.AddDataSource(tab);

            tab.Send(Message(ResourceInfo.Level.Warning, 0x80AB0000, "Connection lost" + Environment.NewLine + "retrying"));

            Assert.Single(window.ListView.Items);
            var row = window.ListView.Items[0];
            Assert.Equal("Warning", row.Text);
            Assert.Equal("UA Bridge", row.SubItems[1].Text);
            Assert.Equal("0x80AB0000", row.SubItems[3].Text);
            Assert.Equal("PLANT-PC", row.SubItems[4].Text);
            Assert.Equal("Connection lost     retrying", row.SubItems[5].Text);
            Assert.Equal(30, row.ImageIndex);
            Assert.Equal(0, tab.BridgeMessageQueue.Count);

            // Detached: later messages stay in the tab's queue.
            window.RemoveDataSource(tab);
            tab.Send(Message(ResourceInfo.Level.Error, 1, "second"));
            Assert.Single(window.ListView.Items);
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void DetailsWindowShowsMessageAndStepsWithTheList()
        {
            var window = new VelraVo.VelraVo();
            window.ListView.SmallImageList = new ImageList();
            var form = new Form();
            form.Controls.Add(window);
            form.Show();
            window.AddMessage(Message(ResourceInfo.Level.Warning, 0x80AB0000, "Connection lost"));
            window.AddMessage(Message(ResourceInfo.Level.Error, 10, "Server stopped"));

            // Double-clicking a row opens the details window on that message.
            window.ListView.Items[0].Selected = true;
            typeof(VelraVo.VelraVo).GetMethod("lvMessages_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { window.ListView, EventArgs.Empty });
            var details = Field<VelraVo.MessageInfo>(window, "MessageInfoModule");
            Assert.True(details.Visible);
            Assert.Equal("Warning", Field<Label>(details, "lbLevel").Text);
            Assert.Equal("Error code : 0x80AB0000", Field<Label>(details, "lb_ErrorCode").Text);
            Assert.Equal("Connection lost", Field<TextBox>(details, "textBox1").Text);
            Assert.False(Field<Button>(details, "btn_Up1").Enabled);

            // Down shows the next message and moves the list's highlight with it.
            Field<Button>(details, "btn_Down1").PerformClick();
            Assert.Equal("Error", Field<Label>(details, "lbLevel").Text);
            Assert.Equal("Server stopped", Field<TextBox>(details, "textBox1").Text);
            Assert.Equal(System.Drawing.SystemColors.Highlight, window.ListView.Items[1].BackColor);
            Assert.False(Field<Button>(details, "btn_Down1").Enabled);

            // Closing only hides the window and selects the message shown last.
            details.Close();
            Assert.False(details.Visible);
            Assert.True(window.ListView.Items[1].Selected);
            form.Dispose();
        }

        [Fact]
        public void ClearingEmptiesListSourcesAndDetails()
        {
            var window = new VelraVo.VelraVo();
            window.ListView.SmallImageList = new ImageList();
            window.AddMessage(Message(ResourceInfo.Level.Information, 0, "first"));
            var other = Message(ResourceInfo.Level.Error, 10, "second");
            other.Source = "File Server";
            window.AddMessage(other);

            var sources = (ToolStripMenuItem)typeof(VelraVo.VelraVo).GetField("TSMI_MessagesSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            var details = (VelraVo.MessageInfo)typeof(VelraVo.VelraVo).GetField("MessageInfoModule", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            Assert.Equal(2, sources.DropDownItems.Count);
            Assert.Equal(16, window.ListView.Items[1].ImageIndex);

            window.ClearMessages();
            Assert.Empty(window.ListView.Items);
            Assert.Empty(sources.DropDownItems);
            Assert.Empty(details.ListOfMessages);

            // A row's Tag is its index in the details list, so numbering starts again.
            window.AddMessage(Message(ResourceInfo.Level.Warning, 1, "third"));
            Assert.Equal(0, window.ListView.Items[0].Tag);
            Assert.Equal("third", details.ListOfMessages[0].Description);
        }
    }
}

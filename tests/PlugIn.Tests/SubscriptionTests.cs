using System.Collections.Generic;
using System.Threading;
using OPC_Expert_File_Server_Plugin;
using PlugIn;
using Xunit;

namespace PlugIn.Tests
{
    /// <summary>
    /// The poll subscriptions of 050 (Redundancy) and 036 (File Server), with the contract's
    /// UndefinedNode as item.
    /// </summary>
    public class SubscriptionTests
    {
        private static UndefinedNode Item(string id, bool writeable = true)
        {
            return new UndefinedNode(id, id, new ItemProperties { Writeable = writeable });
        }

        [Fact]
        public void RedundancyPollingSubscriptionRequestsEnabledItemsAndReportsWrittenOnes()
        {
            var subscription = new Redundancy.PollingSubscription("redundancy", 50);
            var a = Item("A");
            var b = Item("B", writeable: false);
            var items = new List<IDeviceItem> { a, b };
            List<IDeviceItem> requested = null;
            subscription.DataRequested += (s, r) => requested = r;
            var changes = new List<List<IDeviceItem>>();
            var changed = new AutoResetEvent(false);
            subscription.DataChanged += (s, c) => { lock (changes) changes.Add(c); changed.Set(); };

            subscription.AddItems(items);
            subscription.EnableItems(items, true);
            Assert.Equal(items, requested);
            Assert.True(subscription.Enable(true));

            subscription.WriteItems(new List<ItemContainer>
            {
                new ItemContainer(a, 5, 0u, System.DateTime.UtcNow),
                new ItemContainer(b, 6, 0u, System.DateTime.UtcNow),
            });
            Assert.True(changed.WaitOne(5000));
            subscription.Enable(false);
            lock (changes)
                Assert.Contains(changes, c => c.Count == 1 && c[0] == a);
            Assert.Equal(5, a.Properties.Value);
            Assert.Null(b.Properties.Value);
        }

        [Fact]
        public void FileSubscriptionMarksNewItemsWaitingAndReportsTheirUpdates()
        {
            var subscription = new FileSubscription("file", 50);
            subscription.Enable(true);
            var a = Item("A");
            var changes = new List<List<IDeviceItem>>();
            var changed = new AutoResetEvent(false);
            subscription.DataChanged += (s, c) => { lock (changes) changes.Add(c); changed.Set(); };

            subscription.AddItems(new List<IDeviceItem> { a });
            Assert.Equal(0x80AD0000u, a.Properties.StatusCode);
            Assert.True(a.Enabled);
            Assert.True(changed.WaitOne(1000));

            a.SetValue(new ItemProperties { Value = 3.5, StatusCode = 0u });
            Assert.True(changed.WaitOne(5000));
            subscription.Enable(false);
            Assert.Equal(3.5, a.Properties.Value);
            lock (changes)
                Assert.Equal(2, changes.Count);
        }
    }
}

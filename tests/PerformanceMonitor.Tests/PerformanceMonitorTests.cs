using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PerformanceMonitor;
using PlugIn;
using Xunit;

public class PerformanceMonitorTests
{
    // Subscribes the given item IDs and returns the values reported by DataChanged within the time.
    static Dictionary<string, object> Subscribe(DServer server, int milliseconds, Action<DeviceSubscription> before, params string[] ids)
    {
        int rate = 100;
        DeviceSubscription subscription = server.AddSubscription("test", false, ref rate);
        before?.Invoke(subscription);
        var values = new Dictionary<string, object>();
        subscription.DataChanged += (s, items) => { lock (values) foreach (var i in items) values[i.ItemID] = i.Properties.Value; };
        List<IDeviceItem> items = ids.Select(id => (IDeviceItem)server.GetChildByID(id, ChildType.TheItem).TheChild).ToList();
        subscription.AddItems(items);
        subscription.EnableItems(items, true);
        subscription.Enable(true);
        Thread.Sleep(milliseconds);
        subscription.Enable(false);
        lock (values) return new Dictionary<string, object>(values);
    }

    [Fact]
    public void SubscribedCounterItemsReportAggregatesAtTheWrittenSampleRate()
    {
        var server = new DServer();
        Assert.Contains(server.Browse(), c => c.Name == "Performance Items");
        string counter = "Performance Monitor->Performance Items->Processor->_Total->% Processor Time->";

        var values = Subscribe(server, 2000, subscription =>
        {
            // Written through the device, as a client writes the "Sample Rate" item.
            var rateItem = (IDeviceItem)server.GetChildByID("Performance Monitor->Sample Rate", ChildType.TheItem).TheChild;
            server.WriteItems(new List<ItemContainer> { new ItemContainer(rateItem, 100, 0, DateTime.UtcNow) });
        }, counter + "Samples", counter + "Average", counter + "Maximum", counter + "Minimum", "Performance Monitor->Sample Rate");

        Assert.Equal(100, values["Performance Monitor->Sample Rate"]);
        Assert.InRange((int)values[counter + "Samples"], 8, 25);
        Assert.InRange((float)values[counter + "Average"], (float)values[counter + "Minimum"], (float)values[counter + "Maximum"]);
    }

    [Fact]
    public void ListeningPortsItemShowsAnOpenListener()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var values = Subscribe(new DServer(), 500, null, "Performance Monitor->Listening ports");
            Assert.Contains(port.ToString(), ((string)values["Performance Monitor->Listening ports"]).Split(new[] { ", " }, StringSplitOptions.None));
        }
        finally { listener.Stop(); }
    }
}

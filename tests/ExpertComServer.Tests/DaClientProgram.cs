using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Opc;
using Opc.Da;

namespace ExpertComServer.Tests
{
    /// <summary>
    /// A DA client program of the OPC .NET API: it reaches the classic server by its ProgID URL, runs one scenario
    /// and prints what it saw as name=value lines (exit code 0), or error=message (exit code 1).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The classic server as installed on this machine: the OPC .NET API stand-in finds servers among the
            // classes loaded in the process.
            System.Reflection.Assembly.Load("ExpertComServer");
            var server = new Opc.Da.Server(new OpcCom.Factory(), new URL("opcda://localhost/OPC.Expert.Classic.Server"));
            try
            {
                server.Connect();
                Console.WriteLine("state=" + server.GetStatus().ServerState);
                string temperature = Find(server, null, "Temperature", 6);
                Console.WriteLine("temperature=" + temperature);
                if (args.FirstOrDefault() == "subscribe")
                    Subscribe(server, temperature);
                else if (args.FirstOrDefault() == "addmixed")
                    AddMixed(server, temperature);
                else
                    ReadWrite(server, temperature);
                server.Disconnect();
                // Returning from Main, Mono aborts the background threads, and an abort that lands in its timer
                // scheduler's sort ends the program with an unhandled exception; Exit suspends them instead.
                Environment.Exit(0);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("error=" + e.GetType().Name + ": " + e.Message.Replace('\n', ' '));
                return 1;
            }
        }

        private static void ReadWrite(Opc.Da.Server server, string temperature)
        {
            BrowseElement[] root = server.Browse(null, new BrowseFilters(), out Opc.Da.BrowsePosition position);
            Console.WriteLine("root=" + string.Join("|", root.Select(e => e.Name)));
            // The system items live in the classic server's memory: a cache read (no max age).
            ItemValueResult heartbeat = server.Read(new Item[] { new Item(new ItemIdentifier("_ClassicSystemItems->Heartbeat")) }).Single();
            Console.WriteLine("heartbeat=" + heartbeat.ResultID.Succeeded() + ":" + heartbeat.Value?.GetType().Name);
            Console.WriteLine("read=" + Read(server, temperature).Value);
            IdentifiedResult written = server.Write(new ItemValue[] { new ItemValue(temperature) { Value = 42.25 } }).Single();
            Console.WriteLine("written=" + written.ResultID.Succeeded());
            Console.WriteLine("readback=" + Read(server, temperature).Value);
            // A device read of a known item between unknown ones: each result keeps its own request's place and handle.
            ItemValueResult[] mixed = server.Read(new[] { new Item(new ItemIdentifier("No.Such.Item")) { ClientHandle = 1, MaxAge = 0, MaxAgeSpecified = true },
                new Item(new ItemIdentifier(temperature)) { ClientHandle = 2, MaxAge = 0, MaxAgeSpecified = true },
                new Item(new ItemIdentifier("No.Such.Item")) { ClientHandle = 3, MaxAge = 0, MaxAgeSpecified = true } });
            Console.WriteLine("mixed=" + string.Join("|", mixed.Select(r => r.ResultID.Succeeded() ? r.ClientHandle + ":" + r.Value : "-")));
        }

        private static void Subscribe(Opc.Da.Server server, string temperature)
        {
            var received = new List<string>();
            var changed = new AutoResetEvent(false);
            ISubscription group = server.CreateSubscription(new SubscriptionState { Name = "test group", UpdateRate = 100, Active = true, ClientHandle = 7 });
            group.DataChanged += (handle, request, values) =>
            {
                lock (received) received.AddRange(values.Select(v => handle + ":" + v.ClientHandle + ":" + v.Value));
                changed.Set();
            };
            ItemResult added = group.AddItems(new Item[] { new Item(new ItemIdentifier(temperature)) { ClientHandle = 1 } }).Single();
            Console.WriteLine("added=" + added.ResultID.Succeeded());
            changed.WaitOne(10000);
            server.Write(new ItemValue[] { new ItemValue(temperature) { Value = 7.5 } });
            for (int i = 0; i < 50; i++)
            {
                lock (received) if (received.Any(v => v.EndsWith(":7.5"))) break;
                changed.WaitOne(200);
            }
            lock (received) Console.WriteLine("received=" + string.Join("|", received));
            server.CancelSubscription(group);
        }

        private static void AddMixed(Opc.Da.Server server, string temperature)
        {
            // An unknown item and a known one added to a group: each result keeps its own request's verdict.
            ISubscription group = server.CreateSubscription(new SubscriptionState { Name = "mixed group", UpdateRate = 100, Active = true, ClientHandle = 8 });
            ItemResult[] added = group.AddItems(new[] { new Item(new ItemIdentifier("No.Such.Item")) { ClientHandle = 1 }, new Item(new ItemIdentifier(temperature)) { ClientHandle = 2 } });
            Console.WriteLine("addmixed=" + string.Join("|", added.Select(r => r.ClientHandle + ":" + r.ResultID.Succeeded())));
            server.CancelSubscription(group);
        }

        /// <summary>The item id of the first item with this name, browsing down from the root.</summary>
        private static string Find(Opc.Da.Server server, ItemIdentifier branch, string name, int depth)
        {
            BrowseElement[] elements = server.Browse(branch, new BrowseFilters { BrowseFilter = browseFilter.all }, out Opc.Da.BrowsePosition position);
            BrowseElement found = elements.FirstOrDefault(e => e.IsItem && e.Name == name);
            if (found != null) return found.ItemName;
            if (depth == 0) return null;
            foreach (BrowseElement child in elements.Where(e => !e.IsItem))
            {
                string id = Find(server, new ItemIdentifier(child.ItemName), name, depth - 1);
                if (id != null) return id;
            }
            return null;
        }

        /// <summary>A device read: max age 0, as a DA client's read from the device asks for.</summary>
        private static ItemValueResult Read(Opc.Da.Server server, string itemID)
        {
            return server.Read(new Item[] { new Item(new ItemIdentifier(itemID)) { MaxAge = 0, MaxAgeSpecified = true } }).Single();
        }
    }
}

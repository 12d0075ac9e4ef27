/*
 * Exposes a callable method node that bridges existing source items into virtual items on the
 * running DataTransferEngine held in Server. Its children are two writable string inputs (source
 * and destination XML) and two read-only outputs (a bool success flag and a string message). Call
 * parses the source XML into EComputer objects and the destination XML into a separate
 * DataTransferEngine. It then gives every source item a fresh alias, rewrites the virtual items to
 * use those aliases, and builds the cache items. It subscribes those that are new or disabled,
 * registers any servers not yet known, and passes the parsed engine to ServerCreator.AddItems. The
 * output values are returned in Children order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cache;
using Expert_Server_Configuration;
using Opc.Ua;
using PlugIn;
using Resources;
using InterProcess = Resources.InterProcess;
using Resources.Extensions;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// Acts as both an addressable item and a method: Browse lists the argument children, and Call
    /// runs the bridging.
    /// </summary>
    public class BMAddItems : IDeviceItem, IDeviceChild, IDeviceMethod
    {

        public DataTransferEngine Server { get; private set; }

        private UAServerCreator ServerCreator { get; set; }

        public bool Enabled { get; set; }
        
        /// <summary>
        /// The node always reports itself as a method; assignments to Type are ignored.
        /// </summary>
        public ChildType Type
        {
            get { return ChildType.Method; }
            set { }
        }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Collects the virtual items that Call subscribed successfully; it is only appended to,
        /// never cleared.
        /// </summary>
        public List<EVirtualItem> VirtualItems { get; private set; } = new List<EVirtualItem>();
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Copies only the five listed fields from initialproperties into a new ItemProperties, so
        /// later changes to the caller's object do not reach this node. The argument children are
        /// built last because their IDs are derived from ItemID.
        /// </summary>
        public BMAddItems(string name, string methodID, DataTransferEngine theserver, UAServerCreator bridgeservicecreator, ItemProperties initialproperties)
        {
            Name = name;
            ItemID = methodID;
            Server = theserver;
            ServerCreator = bridgeservicecreator;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;

            CreateInputArguments();
            CreateOutputArguments();
        }

        /// <summary>
        /// Adds the two input arguments in order, Source Item then Destination Item, keyed as
        /// ItemID plus ".Source Item" and so on; a second run would throw on the duplicate keys.
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties prop1 = new ItemProperties();
            prop1.DataType = typeof(string);
            prop1.Value = "";
            Properties.StatusCode = 0;
            prop1.Writeable = true;
            prop1.Description = "The source item in xml format";

            BridgeAttribute a1 = new BridgeAttribute("Source Item", ItemID + ".Source Item", BridgeAttribute.AttributeItems.InputArgument, prop1);
            Children.Add(a1.ItemID, a1);


            ItemProperties prop2 = new ItemProperties();
            prop2.DataType = typeof(string);
            prop2.Value = "";
            Properties.StatusCode = 0;
            prop2.Writeable = true;
            prop2.Description = "The destination item in xml format";

            BridgeAttribute a2 = new BridgeAttribute("Destination Item", ItemID + ".Destination Item", BridgeAttribute.AttributeItems.InputArgument, prop2);
            Children.Add(a2.ItemID, a2);

        }
        /// <summary>
        /// Adds Success before Message; Call indexes the output list by position and relies on this
        /// order.
        /// </summary>
        private void CreateOutputArguments()
        {

            ItemProperties prop1 = new ItemProperties();
            prop1.DataType = typeof(bool);
            prop1.Value = false;
            Properties.StatusCode = 0;
            prop1.Writeable = false;
            prop1.Description = "True if the AddItem succeeded";

            BridgeAttribute a1 = new BridgeAttribute("Success", ItemID + ".Success", BridgeAttribute.AttributeItems.OutputArgument, prop1);
            Children.Add(a1.ItemID, a1);


            ItemProperties prop2 = new ItemProperties();
            prop2.DataType = typeof(string);
            prop2.Value = "No message specified";
            Properties.StatusCode = 0;
            prop2.Writeable = false;
            prop2.Description = "The message accompanied by the call if any exists";

            BridgeAttribute a2 = new BridgeAttribute("Message", ItemID + ".Message", BridgeAttribute.AttributeItems.OutputArgument, prop2);
            Children.Add(a2.ItemID, a2);

        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        /// <summary>
        /// Filters the children by AttributeType, so a child whose type is neither input nor output
        /// appears in neither list.
        /// </summary>
        public List<IDeviceItem> GetInputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// Floors the count at zero, so extra releases return 0 instead of going negative.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0) Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Accepts three shapes of value. A Resources.ItemProperties supplies its status through
        /// StatusCode.Code and also walks the attribute tree; a PlugIn ItemProperties is copied
        /// field for field; any other object becomes the raw value with status 0 and the current
        /// UTC time. Only the first two shapes mark PendingPropertyUpdate.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties itemproperty = value as Resources.ItemProperties;

                Properties.Value = itemproperty.Value;
                Properties.StatusCode = itemproperty.StatusCode.Code;
                Properties.SourceTimestamp = itemproperty.SourceTimestamp;
                Properties.ResultID = itemproperty.ResultID;
                Properties.PendingPropertyUpdate = true;

                SetAttributeValues(itemproperty);
            }
            else if (value is ItemProperties)
            {
                ItemProperties deviceproperty = value as ItemProperties;

                Properties.Value = deviceproperty.Value;
                Properties.StatusCode = deviceproperty.StatusCode;
                Properties.SourceTimestamp = deviceproperty.SourceTimestamp;
                Properties.ResultID = deviceproperty.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }       

        }

        /// <summary>
        /// Visits every direct child and, through CheckForUpdate, every descendant depth first,
        /// applying the same properties to each.
        /// </summary>
        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild attribute in Children.Values)
            {
                CheckForUpdate(attribute, props);
            }
        }

        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (IDeviceChild child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }

        }

        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        /// <summary>
        /// Expects exactly two inputs, the source XML and then the destination XML, both turned
        /// into strings with ToString. Any other count throws. The returned list holds the Success
        /// and Message values in that order.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            List<object> results = new List<object>();

            if (inputarguments.Count != 2) throw new ArgumentNullException("Input arguments are not specified");

            object sourceitems = inputarguments[0];
            object destinationitems = inputarguments[1];

            List<EComputer> machines = ParsexmlOriginalResources(sourceitems.ToString());

            DataTransferEngine newvirtualserver = ParsexmlVirtualItems(destinationitems.ToString());

            List<EVirtualItem> virtualItems = CreateNewItemsFromPassedInItems(machines, newvirtualserver);

            List<IDeviceItem> outputarguments = GetOutputArguments();
            bool success = true;
            string message = "";
            List<EVirtualItem> subscribe = new List<EVirtualItem>();

            // Ends up holding the update rate of the last item queued for subscription; it is
            // passed by ref to SubscribeToItems.
            int updaterate = 0;
            foreach (EVirtualItem virtualitem in virtualItems)
            {
                EVirtualItem existitem;
                // FlatItems is keyed by item identifier, so a new virtual item whose identifier is
                // already present counts as existing.
                Server.FlatItems.TryGetValue(virtualitem.GetItemIdentifier(), out existitem);
                // An existing enabled item is only reported in the message and not subscribed
                // again. An existing disabled item is reported and also queued, which means the
                // newly parsed instance is subscribed, not existitem.
                if (existitem != null)
                {
                    success = true;
                    message += "The virtual item already exists in the server namespace. (" + existitem.GetItemIdentifier() + ")";
                    message += System.Environment.NewLine;

                    if (!existitem.Enabled)//not enabled
                    {
                        updaterate = virtualitem.Properties.UpdateRate;

                        // Tagging every input and the destination with the virtual item links each
                        // back to its owner.
                        virtualitem.InputItems.ForEach(i => i.Tag = virtualitem);
                        virtualitem.DestinationItem.Tag = virtualitem;

                        virtualitem.Properties.Writeable = false;

                        virtualitem.EnableOnAdd = true;
                        subscribe.Add(virtualitem);
                    }
                }
                else
                {
                    updaterate = virtualitem.Properties.UpdateRate;

                    virtualitem.InputItems.ForEach(i => i.Tag = virtualitem);
                    virtualitem.DestinationItem.Tag = virtualitem;

                    virtualitem.Properties.Writeable = false;

                    virtualitem.EnableOnAdd = true;
                    subscribe.Add(virtualitem);
                }
                
            }

            // Message is written straight into the output's Properties, so it is returned even
            // when nothing was subscribed.
            outputarguments[1].Properties.Value = message;
            // When nothing is queued, success keeps its initial true value; for example, a call
            // where every item already exists and is enabled reports true with one message line
            // per item.
            if (subscribe.Count > 0)
            {
                success = Server.SubscribeToItems(subscribe.Cast<EItem>().ToList(), ref updaterate);
            }

            outputarguments[0].SetValue(success);
            if (success)
            {
                foreach (EVirtualItem item in subscribe)
                {
                    VirtualItems.Add(item);
                    // Server keys are lower-cased URLs, so the lookup lowers the URL the same way.
                    // The destination's server is added with false and the input servers with
                    // true, and each item's UpdateRate is set to -1 before that.
                    if (!Server.Servers.ContainsKey(item.DestinationItem.Server.Url.ToLower()))
                    {
                        item.DestinationItem.Properties.UpdateRate = -1;
                        Server.AddServer(item.DestinationItem.Server, false);
                    }

                    
                    foreach (Resources.Resource i in item.InputItems)
                    {
                        (i as EItem).Properties.UpdateRate = -1;
                        if (i is EItem && !Server.Servers.ContainsKey((i as EItem).Server.Url.ToLower()))                            
                            Server.AddServer((i as EItem).Server, true);
                    }
                    
                    
                }
            }

            // The parsed engine is handed on whatever the subscription result was.
            ServerCreator.AddItems(newvirtualserver, null);

            results = new List<object>();
            foreach (IDeviceItem argument in outputarguments)
            {
                results.Add(argument.Properties.Value);
            }

            return results;
        }


        /// <summary>
        /// Runs in three passes. First, each source item's alias is saved, cleared and replaced by
        /// one from ServerCreator.GetAlias, and the item is re-pointed at the wrapped server
        /// instance already held by Server when one matches its URL. Second, the new aliases are
        /// written back onto the items. Third, the virtual items' aliases are rewritten through the
        /// old-to-new map. A repeated new or original alias makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private List<EVirtualItem> CreateNewItemsFromPassedInItems(List<EComputer> inputcomputers, DataTransferEngine newvirtualserver)
        {
            Dictionary<string, EItem> originalaliastoitem = new Dictionary<string, EItem>();
            Dictionary<string, EItem> newaliastoitem = new Dictionary<string, EItem>();

            Dictionary<string, string> old_new_aliases = new Dictionary<string, string>();
            foreach (EComputer computer in inputcomputers)
            {
                foreach (EServer server in computer.Servers)
                {
                    foreach (KeyValuePair<string, EItem> kvp in server.Items)
                    {
                        string origalias = kvp.Value.Alias;

                        // The incoming alias is cleared before GetAlias is asked for a new one;
                        // origalias keeps it for the remapping below.
                        kvp.Value.Alias = null;

                        string newalias = ServerCreator.GetAlias(kvp.Value);

                        newaliastoitem.Add(newalias, kvp.Value);

                        old_new_aliases.Add(origalias, newalias);

                        DataTransferEngine.WrappedServer wrappingserver;
                        Server.Servers.TryGetValue(kvp.Value.Server.Url.ToLower(), out wrappingserver);
                        if (wrappingserver != null)
                        {
                            kvp.Value.Server = wrappingserver.Server;

                            //this might have been added by the subscriptions in add items
                            if (!wrappingserver.Server.Items.ContainsKey(kvp.Key))
                                kvp.Value.Server.Items.Add(kvp.Key, kvp.Value);
                        }

        
                    }
                }
            }

            // The new aliases are only written back after the first pass, so the remapping uses
            // the complete alias table.
            foreach (KeyValuePair<string, EItem> item in newaliastoitem)
            {
                item.Value.Alias = item.Key;
                originalaliastoitem.Add(item.Key, item.Value);
            }

            foreach (EVirtualItem virtualitem in newvirtualserver.FlatItems.Values)
            {
                //only one input item currently supported for Add Item Method
                if (virtualitem.InputAliases.Count > 0 && old_new_aliases.ContainsKey(virtualitem.InputAliases.First()))
                {
                    string origalias = virtualitem.InputAliases.First();
                    string newalias = old_new_aliases[virtualitem.InputAliases.First()];

                    virtualitem.InputAliases.Remove(origalias);
                    virtualitem.InputAliases.Add(newalias);

                    virtualitem.OriginalExpression = string.Format("Alias(\"{0}\")", newalias);
                }
                if (old_new_aliases.ContainsKey(virtualitem.DestinationAlias))
                    virtualitem.DestinationAlias = old_new_aliases[virtualitem.DestinationAlias];
            }

            // The cache items are built from the rewritten engine and the new alias table, then
            // each is named for the UA server type before being returned as EVirtualItem.
            List<Resource> newaddeditems = Cache.CacheFileManager.CreateVirtualCacheItems(newvirtualserver, originalaliastoitem);

            /***** SET THE VIRTUAL ITEM NAMES ******/
            foreach (Resources.Resource virtualitem in newaddeditems)
            {
                UAServerCreator.SetVirtualItemName(virtualitem as EVirtualItem, ServerCreator.UAServerType);
            }

            return newaddeditems.Cast<EVirtualItem>().ToList();
        }

        /// <summary>
        /// Returns every virtual item whose destination alias equals alias, or whose input aliases
        /// contain it; each item appears at most once because the branches are exclusive.
        /// </summary>
        private List<EVirtualItem> GetVirtualItemsFromAlias(DataTransferEngine newvirtualserver, string alias)
        {

            List<EVirtualItem> virtualitems = new List<EVirtualItem>();
            foreach (EVirtualItem virtualitem in newvirtualserver.FlatItems.Values)
            {
                if (virtualitem.DestinationAlias == alias)
                    virtualitems.Add(virtualitem);
                else if (virtualitem.InputAliases.Contains(alias))
                    virtualitems.Add(virtualitem);

            }
            return virtualitems;
        }


        /// <summary>
        /// Deserializes only the first child element named Root under the document root. The result
        /// stays null when the serializer reports it cannot read that element.
        /// </summary>
        private static DataTransferEngine ParsexmlVirtualItems(string xmlvirtualitems)
        {
            XDocument doc1 = XDocument.Parse(xmlvirtualitems);
            XElement root1 = doc1.Root.Elements("Root").FirstOrDefault();
            DataTransferEngine items = null;

            XmlSerializer xmlserializer = new XmlSerializer(typeof(DataTransferEngine));

            using (StringReader stringReader = new StringReader(root1.ToString()))
            using (XmlReader reader = new XmlTextReader(stringReader))
            {
                if (xmlserializer.CanDeserialize(reader))
                {

                    items = (DataTransferEngine)xmlserializer.Deserialize(reader);



                }
            }

            return items;
        }
        /// <summary>
        /// Builds a one-input virtual item that copies sourceitem into destinationitem. For
        /// example, a source named Temp with alias S1 and a destination named Out with alias D1
        /// give "bridging Temp(S1) to Out(D1)".
        /// </summary>
        private EVirtualItem CreateVirtualItem(EItem sourceitem, EItem destinationitem)
        {
            sourceitem.Alias = ServerCreator.GetAlias(sourceitem);
            destinationitem.Alias = ServerCreator.GetAlias(destinationitem);

            string name = "bridging " + sourceitem?.GetOriginalName + "(" + sourceitem?.Alias + ")";
            name += " to " + destinationitem?.GetOriginalName + "(" + destinationitem?.Alias + ")";

            DataTransferEngine.WrappedServer wrappingserver;
            // As in CreateNewItemsFromPassedInItems, each item is moved onto the already wrapped
            // server for its lower-cased URL and registered there once under its identifier.
            Server.Servers.TryGetValue(sourceitem.Server.Url.ToLower(), out wrappingserver);
            if (wrappingserver != null)
            {
                sourceitem.Server = wrappingserver.Server;
                if (!wrappingserver.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
            }

            DataTransferEngine.WrappedServer wrappingserver2;
            Server.Servers.TryGetValue(destinationitem.Server.Url.ToLower(), out wrappingserver2);
            if (wrappingserver2 != null)
            {
                destinationitem.Server = wrappingserver2.Server;
                if (!wrappingserver2.Server.Items.ContainsKey(destinationitem.GetItemIdentifier()))
                    destinationitem.Server.Items.Add(destinationitem.GetItemIdentifier(), destinationitem);
            }


            // The virtual item takes its data type from the destination and its update rate from
            // the source.
            EVirtualItem thevirtualitem = new EVirtualItem(Server, new List<Resource>() { sourceitem }, name, destinationitem.Properties.DataType, sourceitem.Alias, null, destinationitem);

            UAServerCreator.SetVirtualItemName(thevirtualitem, ServerCreator.UAServerType);

            thevirtualitem.InputItems.ForEach(i => i.Tag = thevirtualitem);
            thevirtualitem.DestinationItem.Tag = thevirtualitem;

            thevirtualitem.Properties.UpdateRate = sourceitem.Properties.UpdateRate;
            thevirtualitem.Properties.Writeable = false;


            return thevirtualitem;
        }

        /// <summary>
        /// Deserializes each Computer child of the document root on its own; elements the
        /// serializer cannot read are skipped, so bad entries shorten the list instead of failing
        /// the call.
        /// </summary>
        private List<EComputer> ParsexmlOriginalResources(string xmloriginalitems)
        {
            List<EComputer> items = new List<EComputer>();
            XDocument doc1 = XDocument.Parse(xmloriginalitems);
            foreach (XElement root1 in doc1.Root.Elements("Computer"))
            {

                EComputer item = null;

                XmlSerializer xmlserializer = new XmlSerializer(typeof(EComputer));

                using (StringReader stringReader = new StringReader(root1.ToString()))
                using (XmlReader reader = new XmlTextReader(stringReader))
                {
                    if (xmlserializer.CanDeserialize(reader))
                    {
                        item = (EComputer)xmlserializer.Deserialize(reader);
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Flattens a computer's XML tree into one list. For each server, items from its branches
        /// come first (nested branches before a branch's own items), followed by the server's
        /// direct items.
        /// </summary>
        private List<InterProcess.xmlItem> FindItems(InterProcess.xmlComputer xcomputer)
        {
            List<InterProcess.xmlItem> xmlitems = new List<InterProcess.xmlItem>();
            

            foreach (InterProcess.xmlServer xserver in xcomputer.Servers)
            {
                
                foreach (InterProcess.xmlBranch xbranch in xserver.Branches)
                {
                    SearchForItems(xbranch, ref xmlitems);
                }

                foreach (InterProcess.xmlItem xitem in xserver.Items)
                {
                    xmlitems.Add(xitem);
                }
            }
            return xmlitems;
        }
        private void SearchForItems(InterProcess.xmlBranch xbranch, ref List<InterProcess.xmlItem> xmlfounditems)
        {
            foreach (InterProcess.xmlBranch xb in xbranch.Branches)
            {
                SearchForItems(xb, ref xmlfounditems);
            }

            foreach (InterProcess.xmlItem xitem in xbranch.Items)
            {
                xmlfounditems.Add(xitem);
            }

        }

        /// <summary>
        /// Matches each XML item's ID parameter against GetItemIdentifier and keeps the first match
        /// in XML order; XML items with no match are dropped.
        /// </summary>
        private List<EItem> FindItems(List<InterProcess.xmlItem> xmlitems, List<EItem> resourceitems)
        {
            List<EItem> items = new List<EItem>();
            foreach (InterProcess.xmlItem xitem in xmlitems)
            {
                EItem resitem = resourceitems.FirstOrDefault(r => r.GetItemIdentifier() == xitem.Parameters[InterProcess.xmlItem.ParameterConstants.ID]);

                if (resitem != null)
                    items.Add(resitem);
            }

            return items;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value"></param>
        public void AddValueToQueue(object value)
        {
            throw new NotSupportedException();
        }
    }
}

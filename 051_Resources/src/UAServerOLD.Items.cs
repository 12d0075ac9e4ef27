/*
 * Bridges the host's item model to an OPC UA session held in m_session: it reads node attributes
 * into item properties, polls current values, writes values and manages subscriptions. The read
 * and write paths each gather every item into one batched service call. They then walk the results
 * in request order and map each result back to its item, through a NodeId dictionary for reads and
 * through list position for writes. Diagnostic items are read locally and left out of the read
 * batches. Subscriptions are created on the same session, wrapped and tracked in the shared
 * Subscriptions list, and publish-status events can re-enable a stopped one.
 */
using System;
using EasyModbus;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using Resources;
using Debugging;

using Opc.Uaold;
using Opc.Uaold.Client;

namespace Resources
{
    /// <summary>
    /// A class to monitor the status of an OPC Server and its groups and items.
    /// </summary>
    public partial class UAServerOLD : EServer, System.Xml.Serialization.IXmlSerializable, IHistorical

    {
        #region Overridden methods
        //Queries the Ua server for properties of the items in the list
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            //Read the diagnostic items
            foreach (var item in Items.Where(o => o is DiagnosticItem))
            {
                ((DiagnosticItem)item).Read();
            }

            //if there are no UA items in the list, don't go any further, return trues
            if (Items.Where(o => o is UAItem).Count() == 0) return true;

            // One flat request list holds every attribute of every UA item, so a single Read call
            // serves the whole batch; with getvalues false each item adds 21 entries, so two items
            // send 42.
            ReadValueIdCollection allAttributesWithItem = new ReadValueIdCollection();
            // Maps each NodeId back to its item when results come in; Add throws if two items in
            // the list share a NodeId, so NodeIds must be unique within one call.
            Dictionary<NodeId, EItem> nodeIdItemDict = new Dictionary<NodeId, EItem>();
            DataValueCollection results = null;
            DiagnosticInfoCollection diagnosticInfos;
            ResponseHeader responseHeader;
            // Per item, attribute name to the text form of the result, later stored as the item's
            // OriginalItemProperties.
            Dictionary<EItem, Dictionary<string, string>> ItemProperties;

            //for each item, add the relevant info to be queried
            foreach (var item in Items)
            {
                // Diagnostic items were already read above, so they add nothing to the request;
                // every other item is cast to UAItemOLD below.
                if (item is DiagnosticItem) continue;
                // The sorted keys make each item's requests go out in ascending attribute id order
                // rather than in the order of the Add calls; the null values are never filled in,
                // only the keys are used.
                SortedDictionary<uint, DataValue> attributesToRead = new SortedDictionary<uint, DataValue>();

                attributesToRead.Add(Opc.Uaold.Attributes.BrowseName, null);
                attributesToRead.Add(Opc.Uaold.Attributes.NodeClass, null);
                attributesToRead.Add(Opc.Uaold.Attributes.DisplayName, null);
                attributesToRead.Add(Opc.Uaold.Attributes.NodeId, null);
                attributesToRead.Add(Opc.Uaold.Attributes.Description, null);
                attributesToRead.Add(Opc.Uaold.Attributes.WriteMask, null);
                attributesToRead.Add(Opc.Uaold.Attributes.UserWriteMask, null);
                attributesToRead.Add(Opc.Uaold.Attributes.DataType, null);
                // Value is only requested when the caller asks for values, which is what adds the
                // 22nd entry per item.
                if (getvalues) attributesToRead.Add(Opc.Uaold.Attributes.Value, null);
                attributesToRead.Add(Opc.Uaold.Attributes.ValueRank, null);
                attributesToRead.Add(Opc.Uaold.Attributes.ArrayDimensions, null);
                attributesToRead.Add(Opc.Uaold.Attributes.AccessLevel, null);
                attributesToRead.Add(Opc.Uaold.Attributes.UserAccessLevel, null);
                attributesToRead.Add(Opc.Uaold.Attributes.Historizing, null);
                attributesToRead.Add(Opc.Uaold.Attributes.MinimumSamplingInterval, null);
                attributesToRead.Add(Opc.Uaold.Attributes.Executable, null);
                attributesToRead.Add(Opc.Uaold.Attributes.UserExecutable, null);
                attributesToRead.Add(Opc.Uaold.Attributes.IsAbstract, null);
                attributesToRead.Add(Opc.Uaold.Attributes.InverseName, null);
                attributesToRead.Add(Opc.Uaold.Attributes.Symmetric, null);
                attributesToRead.Add(Opc.Uaold.Attributes.ContainsNoLoops, null);
                attributesToRead.Add(Opc.Uaold.Attributes.EventNotifier, null);

                foreach (uint ctr in attributesToRead.Keys)
                {
                    //create a read value to read whatever attribute we are on
                    Opc.Uaold.ReadValueId itemToRead = new Opc.Uaold.ReadValueId();
                    // Results come back by position, so each ReadValueId carries both the node and
                    // the attribute that the result loop later switches on.
                    itemToRead.NodeId = (Opc.Uaold.NodeId)((UAItemOLD)item).Item.NodeId;
                    itemToRead.AttributeId = ctr;

                    //add it to the list of items to read
                    allAttributesWithItem.Add(itemToRead);
                }

                // Registered once per item, after all its attribute requests, so the lookup in the
                // result loop works for every entry of that item.
                nodeIdItemDict.Add((Opc.Uaold.NodeId)((UAItemOLD)item).Item.NodeId, item);
            }

            //get all the data in one call (set to the local variable data)
            diagnosticInfos = null;
            // No request header, a max age of 0 and no timestamps; results and diagnosticInfos
            // come back in the same order as allAttributesWithItem.
            responseHeader = m_session.Read(
                null,
                0,
                Opc.Uaold.TimestampsToReturn.Neither,
                allAttributesWithItem,
                out results,
                out diagnosticInfos );

            // Checks the returned collections against the request list so that results[ctr] can be
            // indexed in step with allAttributesWithItem below; there is no catch here, so a
            // thrown error leaves this method.
            ClientBase.ValidateResponse(results, allAttributesWithItem);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, allAttributesWithItem);

            //build the dictionary that will be passed up to the host
            ItemProperties = new Dictionary<EItem, Dictionary<string, string>>();

            // Walks the results in request order; each pass handles one attribute of one item, so
            // an item is visited once per attribute it requested.
            for (int ctr = 0; ctr < allAttributesWithItem.Count; ctr++)
            {
                // The NodeId of the request entry finds the owning item; the first visit for that
                // item creates its name-to-text dictionary.
                var item = nodeIdItemDict[allAttributesWithItem[ctr].NodeId];
                if (!ItemProperties.ContainsKey(item))
                    ItemProperties.Add(item, new Dictionary<string, string>());

                // The same Properties object is updated and handed back to the item on every pass.
                ItemProperties props = item.Properties;

                //now translate them back based on the attribute id requested
                switch (allAttributesWithItem[ctr].AttributeId)
                {
                    case Opc.Uaold.Attributes.Description:
                        try
                        {
                            // The null-conditional keeps a missing result from throwing here; any
                            // other conversion error is logged and Description keeps its old
                            // value.
                            props.Description = results[ctr]?.WrappedValue.ToString();
                        }
                        catch (Exception)
                        {
                            LogTrace.WriteError("The Description conversion failed for the item \"" + item.UserFriendlyName + " (" + (item is UAItem ? ((UAItem)item).Item.NodeId.ToString() : item.BrowsePath) + ") \"");
                        }
                        break;
                    case Opc.Uaold.Attributes.DataType:
                        Opc.Uaold.NodeId dataType = null;
                        try
                        {
                            // If reading the result as a NodeId throws ServiceResultException, the
                            // error is logged and the String data type id is used instead.
                            dataType = (Opc.Uaold.NodeId)results[ctr].GetValue(typeof(Opc.Uaold.NodeId));
                        }
                        catch (Opc.Uaold.ServiceResultException)
                        {
                            LogTrace.WriteError("The datatype conversion failed for the item \"" + item.UserFriendlyName + " (" + (item is UAItem ? ((UAItem)item).Item.NodeId.ToString() : item.BrowsePath) + ") \"");
                            LogTrace.WriteError("The datatype identifier returned was: " + results[ctr]?.ToString());
                            LogTrace.WriteError("Ensure that the UA Server is sending a valid datatype for the item.");
                            LogTrace.WriteError("Defaulting to a DataType of type: \"String\"");

                            dataType = new Opc.Uaold.NodeId(Opc.Uaold.DataTypeIds.String);
                        }
                        // Maps the data type node to a .NET type through the session's factory; a
                        // null answer falls back to String below.
                        props.DataType = Opc.Uaold.TypeInfo.GetSystemType(dataType, m_session.Factory);

                        if (props.DataType == null)
                        {
                            dataType = new Opc.Uaold.NodeId(Opc.Uaold.DataTypeIds.String);
                            props.DataType = Opc.Uaold.TypeInfo.GetSystemType(dataType, m_session.Factory);
                        }
                        break;
                    case Opc.Uaold.Attributes.AccessLevel:
                        try
                        {
                            // Writeable is true only when the CurrentWrite bit is set: an access
                            // level of 3 (read and write bits) gives true, a level of 1 (read bit
                            // only) gives false.
                            byte accessLevel = (byte)results[ctr].GetValue(typeof(byte));
                            props.Writeable = ((accessLevel & Opc.Uaold.AccessLevels.CurrentWrite) != 0);
                        }
                        catch (Opc.Uaold.ServiceResultException)
                        {
                            LogTrace.WriteError("The AccessLevel conversion failed for the item \"" + item.UserFriendlyName + " (" + (item is UAItem ? ((UAItem)item).Item.NodeId.ToString() : item.BrowsePath) + ") \"");
                            LogTrace.WriteError("The datatype identifier returned was: " + results[ctr]?.ToString());
                            LogTrace.WriteError("Ensure that the UA Server is sending a valid AccessLevel for the item.");
                            LogTrace.WriteError("Defaulting to an AccessLevel of : CurrentReadorWrite");

                            // On a failed conversion the item is marked writeable, since the OR of
                            // the two flags is not zero.
                            props.Writeable = ((Opc.Uaold.AccessLevels.CurrentRead | Opc.Uaold.AccessLevels.CurrentWrite) != 0);
                        }
                        break;
                    case Opc.Uaold.Attributes.Value:
                        try
                        {
                            // Value and timestamps are copied from the DataValue; the status code
                            // is converted into the Opc.Ua StatusCode type that the properties
                            // use.
                            props.Value = results[ctr].Value;
                            props.StatusCode = new Opc.Ua.StatusCode((UInt32)results[ctr].StatusCode.Code);
                            props.ServerTimestamp = results[ctr].ServerTimestamp;
                            props.SourceTimestamp = results[ctr].SourceTimestamp;
                        }
                        catch (Opc.Uaold.ServiceResultException sre)
                        {
                            LogTrace.WriteError("22012101 - Error in get item properties. " + sre.Message);
                            LogTrace.WriteError("The datatype identifier returned was: " + results[ctr]?.ToString());
                            LogTrace.WriteError("Ensure that the UA Server is sending a valid AccessLevel for the item.");
                            LogTrace.WriteError("Defaulting to an AccessLevel of : CurrentReadorWrite");
                        }
                        break;
                }

                // Pushes the properties to the item after every attribute, not once per item, so
                // the item sees partial updates while the loop runs.
                item.SetProperties(props);

                // The AccessLevel entry clears the item's busy state; the final ForEach clears it
                // again for every item once the loop ends.
                if (allAttributesWithItem[ctr].AttributeId == Opc.Uaold.Attributes.AccessLevel)
                {
                    //This is the end of the line, item is ready to READ not READING
                    item.BState = Resource.BaseState.None;
                }

                // Turns the attribute id into the key used in ItemProperties; ArrayDimensions and
                // Symmetric have no case here and both map to "Unknown".
                string propName = "";
                switch (allAttributesWithItem[ctr].AttributeId)
                {
                    case Opc.Uaold.Attributes.Description:
                        propName = "Description";
                        break;
                    case Opc.Uaold.Attributes.DisplayName:
                        propName = "DisplayName";
                        break;
                    case Opc.Uaold.Attributes.BrowseName:
                        propName = "BrowseName";
                        break;
                    case Opc.Uaold.Attributes.NodeClass:
                        propName = "NodeClass";
                        break;
                    case Opc.Uaold.Attributes.NodeId:
                        propName = "NodeId";
                        break;
                    case Opc.Uaold.Attributes.AccessLevel:
                        propName = "AccessLevel";
                        break;
                    case Opc.Uaold.Attributes.ValueRank:
                        propName = "ValueRank";
                        break;
                    case Opc.Uaold.Attributes.Value:
                        propName = "Value";
                        break;
                    case Opc.Uaold.Attributes.EventNotifier:
                        propName = "EventNotifier";
                        break;
                    case Opc.Uaold.Attributes.ContainsNoLoops:
                        propName = "ContainsNoLoops";
                        break;
                    case Opc.Uaold.Attributes.InverseName:
                        propName = "InverseName";
                        break;
                    case Opc.Uaold.Attributes.IsAbstract:
                        propName = "IsAbstract";
                        break;
                    case Opc.Uaold.Attributes.UserWriteMask:
                        propName = "UserWriteMask";
                        break;
                    case Opc.Uaold.Attributes.WriteMask:
                        propName = "WriteMask";
                        break;
                    case Opc.Uaold.Attributes.UserExecutable:
                        propName = "UserExecutable";
                        break;
                    case Opc.Uaold.Attributes.Executable:
                        propName = "Executable";
                        break;
                    case Opc.Uaold.Attributes.Historizing:
                        propName = "Historizing";
                        break;
                    case Opc.Uaold.Attributes.MinimumSamplingInterval:
                        propName = "MinimumSamplingInterval";
                        break;
                    case Opc.Uaold.Attributes.UserAccessLevel:
                        propName = "UserAccessLevel";
                        break;
                    case Opc.Uaold.Attributes.DataType:
                        propName = "DataType";
                        break;
                    default:
                        propName = "Unknown";
                        break;
                }

                // The first value stored under a name wins: since ArrayDimensions and Symmetric
                // share "Unknown", only the one requested first is kept.
                if (!ItemProperties[item].ContainsKey(propName))
                    ItemProperties[item].Add(propName, results[ctr]?.WrappedValue.ToString());
            }

            // Each UA item's OriginalItemProperties is replaced by the dictionary built in this
            // call; diagnostic items are not in it and keep theirs.
            foreach (var p in ItemProperties)
                p.Key.Properties.OriginalItemProperties = p.Value;

            // Every item in the list, diagnostic ones included, ends with BaseState.None.
            Items.ForEach(i => i.BState = EItem.BaseState.None);
            return true;
        }
        #endregion
        #region BGP
        /// <summary>
        /// Creates a url to open the connection with Expert
        /// </summary>
        /// <param name="computer">The computer, if null or empty; "localhost" will be used.</param>
        /// <returns>discovery url string</returns>
        public static string CreateExpertUADiscoveryUrl(string computer)
        {
            var comp = string.IsNullOrEmpty(computer) ? "localhost" : computer;
            var url = "opc.tcp://" + comp + ":57888" + "/OpcExpert".ToLower();
            return url;
        }
        #endregion
        #region BGP
        /// <summary>
        /// Returns an existing subscription matching both name and rate, a new wrapped
        /// subscription, or null when creation fails or the server revises the rate; iUpdateRate
        /// and bExists are passed by ref so the caller learns the final rate and whether a match
        /// was reused.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            Debugging.LogTrace.WriteMethodLog(true, String.Concat("AddSubscription: ", sName, " enabled= ", active.ToString(), " Updaterate= ", iUpdateRate.ToString()));
            foreach (var sub in Subscriptions)
            {
                // A match needs the same name and the same rate, so the same name at a different
                // rate creates a second subscription; bExists is only ever set to true, and on the
                // other paths it keeps the caller's value.
                if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                {
                    Debugging.LogTrace.WriteInfo("Subscription exists, we are returning the subscription: " + sub.Clienthandle + " Alias:" + sub.Alias);
                    Debugging.LogTrace.WriteInfo("Existing subscription properties: " + sub.Name + " enabled= " + sub.Enabled.ToString() + " Updaterate= " + sub.UpdateRate.ToString());
                    bExists = true;
                    Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString() + " Exists= " + bExists);
                    return sub;
                }
            }
            // Keep-alive and lifetime counts are counted in publishing intervals: at 1000 ms the
            // server sends a keep-alive after 50 s without data and may drop the subscription
            // after 12000 intervals without client publish requests. Publishing starts disabled
            // and is only turned on through the wrapper's Enable when active is true.
            Opc.Uaold.Client.Subscription subscription = new Opc.Uaold.Client.Subscription();
            subscription.DisplayName = sName;
            subscription.PublishingInterval = iUpdateRate;
            subscription.KeepAliveCount = 50;
            subscription.LifetimeCount = 12000;
            subscription.MaxNotificationsPerPublish = 1000;
            subscription.Priority = 0;
            subscription.PublishingEnabled = false;

            // The status handlers are attached only when CheckPublishError is set, and
            // RemoveSubscription detaches them under the same flag.
            if (CheckPublishError)
            {
                subscription.PublishStatusChanged += Innersubscription_PublishStatusChanged;
                subscription.StateChanged += Innersubscription_StateChanged;
            }
            try
            {
                Debugging.LogTrace.WriteInfo("Adding sub");
                // The subscription is added to the session before Create sends it to the server.
                m_session.AddSubscription(subscription);

                Debugging.LogTrace.WriteInfo("Creating sub");
                subscription.Create();

                Debugging.LogTrace.WriteInfo("Done creating sub");
            }
            catch (Exception e)
            {
                // Failures go to CheckException without rethrowing, and the caller gets null.
                CheckException(e, false);
                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                return null;
            }

            // The server may revise the requested interval; unless the server's rate is accepted,
            // the revised rate is handed back through iUpdateRate and ScanRate, the new
            // subscription is removed and null is returned. Example: asking for 100 ms and getting
            // 250 ms back sets iUpdateRate to 250, so a retry with that rate can match.
            if ((subscription.CurrentPublishingInterval != iUpdateRate) && (UseServerRecommendedRate == false))
            {
                Debugging.LogTrace.WriteWarning("Revised update rate is different than the update rate requested: " + iUpdateRate + " Revised:" + subscription.PublishingInterval, new object[0]);
                iUpdateRate = (int)subscription.CurrentPublishingInterval;
                ScanRate = iUpdateRate;
                try
                {
                    // Errors while removing the rejected subscription are ignored, because null is
                    // returned either way.
                    m_session.RemoveSubscription(subscription);
                }
                catch (Exception)
                {
                }
                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                return null;
            }
            else
            {
                // The rate reported to the caller is the server's current interval, which differs
                // from the one asked for only when UseServerRecommendedRate is set.
                iUpdateRate = (int)subscription.CurrentPublishingInterval;

                // Adding the wrapper to Subscriptions is what lets later calls with the same name
                // and rate reuse it and lets the publish-status handler find it by its inner
                // subscription.
                var newSub = new UASubscriptionOLD(this, subscription, sName, iUpdateRate);
                Subscriptions.Add(newSub);
                if (active)
                    newSub.Enable(active);

                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                return newSub;
            }
        }

        /// <summary>
        /// Attached only when CheckPublishError is set; it only logs the new status and the
        /// subscription's counters.
        /// </summary>
        private void Innersubscription_StateChanged(Opc.Uaold.Client.Subscription subscription, SubscriptionStateChangedEventArgs e)
        {
            Debugging.LogTrace.WriteInfo("UASubscriptionOLD.StateChanged: " + e.Status.ToString() + System.Environment.NewLine
                  + "PublishingInterval:" + subscription.PublishingInterval + System.Environment.NewLine
                  + "PublishingStopped: " + subscription.PublishingStopped + System.Environment.NewLine
                  + "CurrentKeepAliveCount: " + subscription.CurrentKeepAliveCount + System.Environment.NewLine
                  + "CurrentLifetimeCount: " + subscription.CurrentLifetimeCount + System.Environment.NewLine
                  );
        }
        /// <summary>
        /// Event occurs when ExpertUA checks to see if subscription is alive.
        /// When we get a subscription published we can determine if it is published 
        /// by Exmaining the subscriptions published value (PublishingStopped)
        /// Unfortunatly ExpertUA calls refresh on its own time.  If it gets a Publish error
        /// it will set PublishingStopped to true.  We don't get around that but we can:
        /// Examine when UserFriendlyName contains B&R which is event driven server and not automatically updated
        /// and ReEnable the subscription.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Innersubscription_PublishStatusChanged(object sender, EventArgs e)
        {
            // The sender is cast with as on each access, so this handler expects to be raised by
            // an Opc.Uaold.Client.Subscription.
            Debugging.LogTrace.WriteInfo("UASubscriptionOLD.PublishStatusChanged: " + e?.ToString() + System.Environment.NewLine
                    + "PublishingInterval:" + (sender as Opc.Uaold.Client.Subscription).PublishingInterval + System.Environment.NewLine
                    + "PublishingStopped: " + (sender as Opc.Uaold.Client.Subscription).PublishingStopped + System.Environment.NewLine
                    + "CurrentKeepAliveCount: " + (sender as Opc.Uaold.Client.Subscription).CurrentKeepAliveCount + System.Environment.NewLine
                    + "CurrentLifetimeCount: " + (sender as Opc.Uaold.Client.Subscription).CurrentLifetimeCount + System.Environment.NewLine
                    );
            Debugging.LogTrace.WriteInfo("PublishingStopped: " + (sender as Opc.Uaold.Client.Subscription).PublishingStopped.ToString());
            Debugging.LogTrace.WriteInfo("Server Name: " + UserFriendlyName);
            // The name check ignores case because the name is upper-cased before Contains; the
            // result is logged before it is used below.
            Debugging.LogTrace.WriteInfo("Server Name check: " + UserFriendlyName.ToUpper().Contains("B&R"));
            //B&R has an event driven server that disables itself after the first refresh request.  No matter what we do 
            //B&R keeps disabling itself, we want the 
            //We need to force the client to re-enable the subscription 
            if ((sender as Opc.Uaold.Client.Subscription).PublishingStopped && UserFriendlyName.ToUpper().Contains("B&R"))
            {
                Debugging.LogTrace.WriteInfo("Publishing has stopped, attempting to Re-enable subscription...");
                // Finds the wrapper whose InnerSubscription is the same object as the event's
                // sender, then re-enables it through the wrapper.
                var expertsub = Subscriptions.FirstOrDefault(s => (s as UASubscriptionOLD).InnerSubscription == sender);
                ReEnableSubscription(expertsub);
            }
        }

        /// <summary>
        /// Call to Refresh on ISubscription will fail since we are not the client asking
        /// simply call ReEnable... that's what it is there for.  Calls SetEnabled on
        /// subscription to true which the Server will process a refresh request since it is true.
        /// </summary>
        private void ReEnableSubscription(ISubscription expertsub)
        {
            (expertsub as UASubscriptionOLD).ReEnable();
        }

        /// <summary>
        /// Detaches the status handlers, deletes the inner subscription from the session and drops
        /// the wrapper from Subscriptions.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            if (CheckPublishError)
            {
                // Errors while detaching, for example when the argument is not a
                // UASubscriptionOLD, are swallowed so that removal goes on.
                try
                {
                    (Subscription as UASubscriptionOLD).InnerSubscription.PublishStatusChanged -= Innersubscription_PublishStatusChanged;
                    (Subscription as UASubscriptionOLD).InnerSubscription.StateChanged -= Innersubscription_StateChanged;
                }
                catch (Exception)
                {

                }
            }

            try
            {
                // Errors from the session are passed to CheckException without rethrowing.
                var result = m_session.RemoveSubscription((Subscription as UASubscriptionOLD).InnerSubscription);
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
            }
            // The wrapper leaves the local list even if the session removal failed, so later
            // AddSubscription calls will not reuse it.
            Subscriptions.Remove(Subscription);
        }
        #endregion

        /// <summary>
        /// Reads a list of items from the server
        /// </summary>
        /// <param name="lItems">Items to update</param>
        public override void ReadItems(List<EItem> lItems)
        {
            //Read the diagnostic items
            foreach (var item in lItems.Where(o => o is DiagnosticItem))
            {
                ((DiagnosticItem)item).Read();
            }
            //if there are no UA items in the list, don't go any further
            if (lItems.Where(o => o is UAItem).Count() == 0) return;

            // Without a live session the read is skipped with only a log entry; item values,
            // states and the LastContact stamp stay as they were.
            if (!m_session.Connected)
            {
                LogTrace.WriteError("UA Server: " + UserFriendlyName + " is not connected.");
                return;
            }

            //define the read value
            Opc.Uaold.ReadValueIdCollection allAttributesWithItem = new Opc.Uaold.ReadValueIdCollection();
            // Same NodeId-to-item lookup as in GetItemProperties; a NodeId shared by two items
            // makes Add throw.
            Dictionary<Opc.Uaold.NodeId, EItem> nodeIdItemDict = new Dictionary<Opc.Uaold.NodeId, EItem>();

            //build the ItemPropertiesdictionary from the items passed in
            foreach (var item in lItems)
            {
                if (item is DiagnosticItem) continue;
                SortedDictionary<uint, DataValue> attributesToRead = new SortedDictionary<uint, DataValue>();

                // Only the Value attribute is read, so each UA item contributes exactly one
                // request entry and results line up one-to-one with those items.
                attributesToRead.Add(Opc.Uaold.Attributes.Value, null);


                foreach (uint ctr in attributesToRead.Keys)
                {
                    Opc.Uaold.ReadValueId itemToRead = new Opc.Uaold.ReadValueId();
                    itemToRead.NodeId = (Opc.Uaold.NodeId)((UAItemOLD)item).Item.NodeId;
                    itemToRead.AttributeId = ctr;
                    allAttributesWithItem.Add(itemToRead);
                }

                nodeIdItemDict.Add((Opc.Uaold.NodeId)((UAItemOLD)item).Item.NodeId, item);
            }

            //do the query
            DataValueCollection results = null;
            DiagnosticInfoCollection diagnosticInfos = null;

            try
            {
                if (allAttributesWithItem.Count > 0)
                {
                    // A max age of 0 asks the server for a fresh read instead of a cached value,
                    // and both source and server timestamps are requested.
                    ResponseHeader responseHeader = m_session.Read(
                                                null,
                                                0,                                              //Max age set to 0 ensures a fresh read
                                                Opc.Uaold.TimestampsToReturn.Both,
                                                allAttributesWithItem,
                                                out results,
                                                out diagnosticInfos);

                    ClientBase.ValidateResponse(results, allAttributesWithItem);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, allAttributesWithItem);
                }
            }
            catch (Exception e)
            {
                // Any failure in the read or its validation is logged and the method returns
                // before touching any item, so no item gets the error and LastContact is not
                // updated.
                LogTrace.WriteError(string.Format("An error occurred reading items on server {0}.  The error was:/n/n{1}", UserFriendlyName, e.ToString()));
                return;
            }

            //assign the values back to the items and perform any conversions necessary
            var comBroken = false;
            // Each result is looked up by its request's NodeId, so the loop does not depend on
            // lItems order or on how many diagnostic items it holds.
            for (int ctr = 0; ctr < allAttributesWithItem.Count; ctr++)
            {
                var item = nodeIdItemDict[allAttributesWithItem[ctr].NodeId];

                // Only the first bad status in the batch is logged, but every bad item gets its
                // own CheckException, and SetProperties still runs for it afterwards.
                if (Opc.Uaold.StatusCode.IsBad(results[ctr].StatusCode))
                {
                    if (!comBroken)
                    {
                        comBroken = true;
                        //Communication broken
                        LogTrace.WriteError("The read call for item: " + item.BrowsePath + " returned an error: " + results[ctr].StatusCode.ToString());
                    }
                    item.CheckException(new Opc.Uaold.ServiceResultException(results[ctr].StatusCode));
                }

                ((UAItemOLD)item).SetProperties(results[ctr]);
            }

            //Send a read success resourceInfo for monitoring software and make it unique
            var resourceInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            // Builds a ResourceInfo describing the poll and hands it to EnqueueIfUnique.
            resourceInfo.Source = GetType().Name;
            // The count includes diagnostic items: one item gives "Polled (MaxAge) " followed by
            // that item's name, three give "Polled (MaxAge) 3 items from " followed by the server
            // name.
            if (lItems.Count() == 1)
                resourceInfo.Description = "Polled (MaxAge) " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
            else
                resourceInfo.Description = "Polled (MaxAge) " + lItems.Count().ToString() + " items from " + UserFriendlyName;
            resourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
            resourceInfo.ErrorCode = 2264924160u;
            ResourceInfo.EnqueueIfUnique(resourceInfo);

            //If we got all the way here, we are ok!
            var di = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
            // Reached only after a read that returned results, so LastContact holds the time of
            // the last answered poll; the null-conditional skips servers without that diagnostic
            // item.
            di?.ForceWrite(DateTime.Now);
        }

        /// <summary>
        /// Attempts to write items to UAServerOLD.  Note this will send the value of the ItemContainer.Value into the Item, NOT the Item.Value!
        /// </summary>
        /// <param name="itemstowrite"></param>
        /// <returns>List of failed items</returns>
        public override List<EItem> WriteItems(List<ItemContainer> itemstowrite)
        {
            //define the write values
            Opc.Uaold.RequestHeader requestHeader = new Opc.Uaold.RequestHeader();

            // Starts with room for one entry and grows as values are added; the entries keep the
            // order of itemstowrite, which the result loop relies on.
            Opc.Uaold.WriteValueCollection lItems = new Opc.Uaold.WriteValueCollection(1);
            Opc.Uaold.StatusCodeCollection results = null;
            Opc.Uaold.DiagnosticInfoCollection diagnosticInfos = null;
            // Every item starts in failed and leaves it only on a Good result, so any path that
            // gets no results returns all items as failed.
            List<EItem> failed = new List<EItem>();


            foreach (ItemContainer item in itemstowrite)
            {
                failed.Add(item.Item);

                Opc.Uaold.WriteValue itemToWrite = new Opc.Uaold.WriteValue();
                // The container's Value, not the item's own Value, is wrapped in a Variant and
                // written to the Value attribute.
                var d = new Opc.Uaold.Variant(item.Value);
                itemToWrite.AttributeId = Opc.Uaold.Attributes.Value;
                itemToWrite.Value = new Opc.Uaold.DataValue(d);
                itemToWrite.NodeId = (Opc.Uaold.NodeId)((UAItemOLD)item.Item).Item.NodeId;

                lItems.Add(itemToWrite);
            }

            //do the query
            try
            {
                // With m_communicationopen false no call is made, results stays null and the whole
                // batch is reported as failed below.
                if (m_communicationopen)
                    m_session.Write(
                        requestHeader,
                        lItems,
                        out results,
                        out diagnosticInfos);
            }
            catch (Exception e)
            {
                // A thrown call clears m_communicationopen before CheckException, so later writes
                // skip the server until the flag is set again.
                m_communicationopen = false;
                CheckException(e);
            }

            if (results == null)
            {
                // Null results, whether the call was skipped or threw, clear the flag and report a
                // generic failure through CheckException.
                m_communicationopen = false;
                Debug.WriteLine("A write error occurred.  Results are null");
                CheckException(new Opc.ResultIDException(Opc.ResultID.E_FAIL));
            }
            else
            {
                // Results are matched to itemstowrite by position: with three items where only the
                // second returns a bad code, that item gets CheckException and failed ends holding
                // only it.
                for (int ctr = 0; ctr < results.Count; ctr++)
                {
                    if (results[ctr].Code != Opc.Uaold.StatusCodes.Good)
                        itemstowrite[ctr].Item.CheckException(new Opc.ResultIDException(new Opc.ResultID((long)results[ctr].Code)));
                    else
                        failed.Remove(itemstowrite[ctr].Item);
                }

                //If we get here, we are ok!
                var di = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
                // LastContact is stamped whenever the server answered, even if some items were
                // rejected.
                di?.ForceWrite(DateTime.Now);
            }

            // An empty list means every write returned Good.
            return failed;
        }
    }
}

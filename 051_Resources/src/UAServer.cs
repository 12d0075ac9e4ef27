/*
 * Wraps an OPC UA client session so the rest of the program can read and write items and manage
 * subscriptions through the EServer contract. Reads gather one ReadValueId per node and attribute,
 * send them in a single session Read, and map each result back to its item through a NodeId-keyed
 * dictionary. Diagnostic items are handled locally before any server call, and calls return early
 * when only diagnostic items were passed. Subscriptions are created on the shared m_session,
 * wrapped as UASubscription and kept in the Subscriptions map by name. Writes go through one
 * session Write, and method-class items are also invoked with a method call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Debugging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Opc;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel.Syndication;

namespace Resources
{
    /// <summary>
    /// This class is used to wrap information to/from an OPC UA Server
    /// </summary>
    [Serializable]
    [XmlRoot("Server")]
    public partial class UAServer : EServer, System.Xml.Serialization.IXmlSerializable, IHistorical, IAlarmsConditions
    {
        #region EServer class implementation

        /// <summary>
        /// Fills each item's Properties from the server with one Read of up to 22 attributes per
        /// node, and stores a name-to-string snapshot of every attribute in OriginalItemProperties.
        /// Returns true on success or when there are no UA items, and false if any step throws,
        /// after passing the exception to CheckException.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            ReadValueIdCollection nodekeys = new ReadValueIdCollection();
            Dictionary<NodeId, EItem> nodemap = new Dictionary<NodeId, EItem>();
            DataValueCollection results;
            DiagnosticInfoCollection m_diagnosticInfos;
            ResponseHeader m_responseHeader;
            #region First read the diagnostic items
            // Diagnostic items are read locally and never become part of the server request, so
            // they need no NodeId.
            foreach (EItem eitem in Items.Where(o => o is DiagnosticItem))
            {
                eitem.Read();
            }
            // An empty list or a list of only diagnostic items ends here with true and no server
            // round trip.
            if (Items.Where(o => o is UAItem).Count() == 0)
            {
                return true;
            }
            #endregion

            try
            {
                foreach (EItem eitem in Items)
                {
                    if (eitem is DiagnosticItem)
                        continue;

                    #region Build real item properties
                    // Only the keys are used. The SortedDictionary yields them in ascending
                    // attribute id order, so each item's requests are ordered NodeId (1) through
                    // UserExecutable (22), and Value (13) comes before DataType (14) and
                    // AccessLevel (17).
                    SortedDictionary<UInt32, DataValue> attributes =
                        new SortedDictionary<UInt32, DataValue>();

                    attributes.Add(Attributes.NodeId, null);
                    attributes.Add(Attributes.NodeClass, null);
                    attributes.Add(Attributes.BrowseName, null);
                    attributes.Add(Attributes.DisplayName, null);
                    attributes.Add(Attributes.Description, null);
                    attributes.Add(Attributes.WriteMask, null);
                    attributes.Add(Attributes.UserWriteMask, null);

                    attributes.Add(Attributes.DataType, null);
                    // With getvalues false each item asks for 21 attributes; with true it asks for
                    // 22. Two items therefore produce 42 or 44 requests.
                    if (getvalues) attributes.Add(Attributes.Value, null);
                    attributes.Add(Attributes.ValueRank, null);
                    attributes.Add(Attributes.AccessLevel, null);
                    attributes.Add(Attributes.UserAccessLevel, null);
                    attributes.Add(Attributes.Historizing, null);
                    attributes.Add(Attributes.MinimumSamplingInterval, null);
                    attributes.Add(Attributes.Executable, null);
                    attributes.Add(Attributes.UserExecutable, null);

                    attributes.Add(Attributes.IsAbstract, null);
                    attributes.Add(Attributes.ContainsNoLoops, null);
                    attributes.Add(Attributes.EventNotifier, null);
                    attributes.Add(Attributes.ArrayDimensions, null);
                    attributes.Add(Attributes.InverseName, null);
                    attributes.Add(Attributes.Symmetric, null);


                    // build list of values to read.
                    foreach (uint key in attributes.Keys)
                    {
                        // Each request repeats the item's NodeId with a different attribute id;
                        // the result at the same index answers that request.
                        ReadValueId nodeKey = new ReadValueId();
                        nodeKey.NodeId = (NodeId)(eitem as UAItem).Item.NodeId;
                        nodeKey.AttributeId = (uint)key;
                        nodekeys.Add(nodeKey);
                    }
                    // A NodeId that appears twice in Items makes Add throw; the outer catch then
                    // returns false and nothing is read.
                    nodemap.Add((NodeId)(eitem as UAItem).Item.NodeId, eitem);
                    #endregion
                }
                // One Read call covers every attribute of every item, so one failed call fails the
                // whole batch.
                m_diagnosticInfos = null;
                //read the item properties
                m_responseHeader = m_session.Read(
                    null,
                    0,
                    TimestampsToReturn.Both,
                    nodekeys,
                    out results,
                    out m_diagnosticInfos);

                // validate response.
                ClientBase.ValidateResponse(results, nodekeys);
                // ValidateResponse throws when the result count differs from the request count,
                // which lands in the outer catch and returns false.
                ClientBase.ValidateDiagnosticInfos(m_diagnosticInfos, nodekeys);

                // Collects, per item, the display string of every attribute, keyed by attribute
                // name, for OriginalItemProperties after the loop.
                Dictionary<EItem, Dictionary<string, string>> dItemProperties = new Dictionary<EItem, Dictionary<string, string>>();
                for (int ii = 0; ii < nodekeys.Count; ii++)
                {
                    // Many consecutive requests map to the same item; the lookup relies on the
                    // NodeId being unique in nodemap.
                    EItem eitem = nodemap[nodekeys[ii].NodeId];
                    if (!dItemProperties.ContainsKey(eitem))
                        dItemProperties.Add(eitem, new Dictionary<string, string>());

                    ItemProperties ip = eitem.Properties;
                    // The DataType attribute holds a NodeId that is turned into a .NET type; any
                    // conversion failure falls back to String.
                    if (nodekeys[ii].AttributeId == Attributes.DataType)
                    {
                        NodeId datatype = null;
                        try
                        {
                            datatype = (NodeId)results[ii].GetValue(typeof(NodeId));
                        }
                        catch (ServiceResultException sre)
                        {
                            Debugging.LogTrace.WriteError("The datatype conversion failed for the item \"" + eitem.UserFriendlyName + " (" + (eitem is UAItem ? ((eitem as UAItem).Item.NodeId).ToString() : eitem.BrowsePath) + ") \"");
                            Debugging.LogTrace.WriteError("The datatype identifier returned was: " + results[ii]?.ToString());
                            Debugging.LogTrace.WriteError("Ensure that the UA Server is sending a valid datatype for the item.");
                            Debugging.LogTrace.WriteError("Defaulting to a DataType of type: \"String\"");
                            datatype = new NodeId(DataTypes.String);
                        }
                        if (datatype == null)
                            datatype = new NodeId(DataTypes.String);
                        // GetSystemType uses the session's encodeable factory and can yield null
                        // for a type it does not know; the null checks below cover that.
                        ip.DataType = TypeInfo.GetSystemType(datatype, m_session.Factory);
                        // Because Value (13) is read before DataType (14), ip.Value already holds
                        // this read's value when getvalues is true. If DataType resolves to Int32
                        // and the value is an Int32[], the name "Int32[]" contains "Int32", so
                        // DataType becomes the array type.
                        if (ip.Value != null)
                        {
                            Type valueType = ip.Value.GetType();
                            if (ip.DataType == null)
                                ip.DataType = valueType;
                            else if (valueType.Name.Contains(ip.DataType.Name))
                                ip.DataType = valueType;
                            else if (ip.DataType == null)
                                ip.DataType = valueType;
                        }
                        // Final fallback so DataType is never left null after this attribute.
                        if (ip.DataType == null)
                        {
                            datatype = new NodeId(DataTypes.String);
                            ip.DataType = TypeInfo.GetSystemType(datatype, m_session.Factory);
                        }
                    }

                    if (nodekeys[ii].AttributeId == Attributes.Description)
                    {
                        try
                        {
                            // A null result gives a null Description; other conversion errors are
                            // only logged and leave the previous Description.
                            ip.Description = results[ii]?.WrappedValue.ToString();
                        }
                        catch (Exception)
                        {
                            Debugging.LogTrace.WriteError("The Description conversion failed for the item \"" + eitem.UserFriendlyName + " (" + (eitem is UAItem ? ((eitem as UAItem).Item.NodeId).ToString() : eitem.BrowsePath) + ") \"");
                        }
                    }
                    if (nodekeys[ii].AttributeId == Attributes.AccessLevel)
                    {
                        byte AccessLevel = 0;
                        try
                        {
                            // AccessLevel is a bit mask in one byte; a value that does not convert
                            // to byte throws ServiceResultException here.
                            AccessLevel = (byte)results[ii].GetValue(typeof(byte));
                        }
                        catch (ServiceResultException sre)
                        {
                            Debugging.LogTrace.WriteError("The AccessLevel conversion failed for the item \"" + eitem.UserFriendlyName + " (" + (eitem is UAItem ? ((eitem as UAItem).Item.NodeId).ToString() : eitem.BrowsePath) + ") \"");
                            Debugging.LogTrace.WriteError("The datatype identifier returned was: " + results[ii]?.ToString());
                            Debugging.LogTrace.WriteError("Ensure that the UA Server is sending a valid AccessLevel for the item.");
                            Debugging.LogTrace.WriteError("Defaulting to an AccessLevel of : CurrentReadorWrite");
                            // 3 sets both the CurrentRead and CurrentWrite bits, so the item is
                            // treated as writeable.
                            AccessLevel = 3;
                        }
                        // Only the CurrentWrite bit (0x02) decides writeability: AccessLevel 1
                        // gives false, 2 or 3 gives true.
                        ip.Writeable = ((AccessLevel & AccessLevels.CurrentWrite) != 0) ? true : false;
                    }
                    if (nodekeys[ii].AttributeId == Attributes.Value)
                    {
                        try
                        {
                            // The value read here also feeds the DataType check that runs on the
                            // next attribute of the same item.
                            ip.Value = results[ii].Value;
                            ip.StatusCode = (uint)results[ii].StatusCode.Code;
                            ip.ServerTimestamp = results[ii].ServerTimestamp;
                            ip.SourceTimestamp = results[ii].SourceTimestamp;
                        }
                        catch (ServiceResultException sre)
                        {
                            Debugging.LogTrace.WriteError("22012101 - Error in get item properties. " + sre.Message);
                            Debugging.LogTrace.WriteError("The datatype identifier returned was: " + results[ii]?.ToString());
                            Debugging.LogTrace.WriteError("Ensure that the UA Server is sending a valid AccessLevel for the item.");
                            Debugging.LogTrace.WriteError("Defaulting to an AccessLevel of : CurrentReadorWrite");
                        }

                    }


                    // Properties are pushed back after every attribute, so the item sees
                    // intermediate states while its attributes are processed.
                    eitem.SetProperties(ip);

                    if (nodekeys[ii].AttributeId == Attributes.AccessLevel)
                    {
                        // AccessLevel (17) is the last attribute needed to decide writeability, so
                        // the item's busy state is cleared once it is known.
                        eitem.BState = Resource.BaseState.None;
                    }

                    string strpropname = "";
                    // The numeric cases are the standard OPC UA attribute ids. Symmetric (9) and
                    // ArrayDimensions (16) have no case and both fall to "Unknown".
                    switch (nodekeys[ii].AttributeId)
                    {
                        case 5:
                            strpropname = "Description";
                            break;
                        case 4:
                            strpropname = "DisplayName";
                            break;
                        case 3:
                            strpropname = "BrowseName";
                            break;
                        case 2:
                            strpropname = "NodeClass";
                            break;
                        case 1:
                            strpropname = "NodeId";
                            break;
                        case 17:
                            strpropname = "AccessLevel";
                            break;
                        case 15:
                            strpropname = "ValueRank";
                            break;
                        case 13:
                            strpropname = "Value";
                            break;
                        case 12:
                            strpropname = "EventNotifier";
                            break;
                        case 11:
                            strpropname = "ContainsNoLoops";
                            break;
                        case 10:
                            strpropname = "InverseName";
                            break;
                        case 8:
                            strpropname = "IsAbstract";
                            break;
                        case 7:
                            strpropname = "UserWriteMask";
                            break;
                        case 6:
                            strpropname = "WriteMask";
                            break;
                        case 22:
                            strpropname = "UserExecutable";
                            break;
                        case 21:
                            strpropname = "Executable";
                            break;
                        case 20:
                            strpropname = "Historizing";
                            break;
                        case 19:
                            strpropname = "MinimumSamplingInterval";
                            break;
                        case 18:
                            strpropname = "UserAccessLevel";
                            break;
                        case 14:
                            strpropname = "DataType";
                            break;
                        default:
                            strpropname = "Unknown";
                            break;
                    }
                    // Only the first value per name is kept. Since attribute 9 is processed before
                    // 16, "Unknown" holds the Symmetric value and ArrayDimensions is dropped.
                    if (!dItemProperties[eitem].ContainsKey(strpropname))
                        dItemProperties[eitem].Add(strpropname, results[ii]?.WrappedValue.ToString());
                }
                // Replaces each item's snapshot dictionary with the one just built.
                foreach (KeyValuePair<EItem, Dictionary<string, string>> itempropertypair in dItemProperties)
                    itempropertypair.Key.Properties.OriginalItemProperties = itempropertypair.Value;

                // Resets every passed item, including diagnostic items.
                Items.ForEach(i => i.BState = BaseState.None);

                return true;
            }
            catch (Exception e)
            {
                // Only the first item is named in the message, even when the batch held many.
                CheckException(e, "22012601 - An error occurred when reading the following item: " + Items[0] + " An Exception occorred:");
                return false;
            }
        }
        /// <summary>
        /// Creates a URL to the server from the local and host name.
        /// </summary>
        /// <param name="computer">The computer name.</param>
        /// <returns>The server URL.</returns>
        public static string CreateExpertUADiscoveryUrl(String computer)
        {
            // A null or empty computer name resolves to localhost.
            String hostname = (String.IsNullOrEmpty(computer))
                ? "localhost"
                : computer;

            string discoveryUrl = "opc.tcp://" + hostname + ":57888" + "/OpcExpert".ToLower();
            return discoveryUrl;
        }

        /// <summary>
        /// Returns an existing subscription with the same name and rate (setting bExists), or
        /// creates one on the session. iUpdateRate comes back as the rate the server granted; null
        /// means creation failed or the server revised the rate and revised rates are not accepted.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            LogTrace.WriteMethodLog(true, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
            Opc.Ua.Client.Subscription innersubscription;
            UASubscription ua_subscription;
            // An existing subscription is reused only when both the name and the rate match. A
            // subscription with the same name but a different rate falls through and is created
            // anew, and then replaces the older entry under that name.
            foreach (ISubscription subscription in Subscriptions.Values)
            {
                if (subscription.Name == sName && subscription.UpdateRate == iUpdateRate)
                {
                    LogTrace.WriteImportantInfo("23111001 - Subscription exists, we are returning the subscription: " + subscription.Clienthandle + " Alias:" + subscription.Alias);
                    LogTrace.WriteInfo("Existing subscription properties: " + subscription.Name + " enabled= " + subscription.Enabled.ToString() + " Updaterate= " + subscription.UpdateRate.ToString());
                    bExists = true;
                    Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString() + " Exists= " + bExists.ToString());
                    return (subscription as ISubscription);
                }
            }

            // The new subscription's settings are fixed; only the name and the requested
            // publishing interval vary.
            innersubscription = new Opc.Ua.Client.Subscription();
            innersubscription.DisplayName = sName;
            innersubscription.PublishingInterval = iUpdateRate;
            innersubscription.KeepAliveCount = 50;
            innersubscription.LifetimeCount = 12000;
            innersubscription.MaxNotificationsPerPublish = 1000;
            innersubscription.Priority = 0;
            // The subscription is created with publishing off; it only starts publishing through
            // Enable when active is true.
            innersubscription.PublishingEnabled = false;
            // The two handlers are attached only under CheckPublishError; RemoveSubscription
            // detaches them under the same flag.
            if (CheckPublishError)
            {
                innersubscription.PublishStatusChanged += new Opc.Ua.Client.PublishStateChangedEventHandler(Innersubscription_PublishStatusChanged);
                innersubscription.StateChanged += new Opc.Ua.Client.SubscriptionStateChangedEventHandler(Innersubscription_StateChanged);
            }
            try
            {
                LogTrace.WriteImportantInfo("23111002 - Adding subscription " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                // The subscription must be added to the session before Create, which sends it to
                // the server and fills CurrentPublishingInterval.
                m_session.AddSubscription(innersubscription);
                LogTrace.WriteImportantInfo("23111003 - Creating subscription " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                innersubscription.Create();
                LogTrace.WriteImportantInfo("23111004 - Finished creating subscription " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
            }
            catch (Exception ex)
            {
                // On failure iUpdateRate is left as requested, nothing is stored in Subscriptions
                // and null is returned.
                LogTrace.WriteImportantInfo("23111005 - Failed creating subscription" + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString() + " Exception= " + ex.Message);
                CheckException(ex, false);
                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                return null;
            }
            // If the current publishing interval is not equal to the requested update rate then the UA server has revised the update rate per it's capabilities
            // so we need to return  that to the source of the request for the status of the subscription so we return null for this subscription.
            if (innersubscription.CurrentPublishingInterval != iUpdateRate && !UseServerRecommendedRate)
            {
                // For a request of 100 ms revised to 250 ms, iUpdateRate and ScanRate become 250
                // and the caller receives null, so it can retry at the revised rate.
                LogTrace.WriteError("23111006 - Revised update rate is different than the update rate requested: " + iUpdateRate.ToString() + " Revised:" + innersubscription.PublishingInterval.ToString());
                iUpdateRate = (int)innersubscription.CurrentPublishingInterval;
                ScanRate = iUpdateRate;
                //Delete the subscription from the UA TCP Connection
                try
                {
                    // Removal errors are ignored because the subscription is being discarded
                    // either way.
                    m_session.RemoveSubscription(innersubscription);
                }
                catch (Exception ex)
                {
                }
                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
                return null;
            }
            else
            {
                //Update out update rate to refect the UA server's capabilities
                iUpdateRate = (int)innersubscription.CurrentPublishingInterval;
                //Setup the subscription within CSM.
                ua_subscription = new UASubscription(this, innersubscription, sName, iUpdateRate);
                // Keyed by name, so a subscription with the same name but another rate replaces
                // the earlier entry in the map without removing it from the session.
                Subscriptions[ua_subscription.Name] = ua_subscription;
                // When active is false the subscription stays registered but not publishing.
                if (active)
                    ua_subscription.Enable(active);

                Debugging.LogTrace.WriteMethodLog(false, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());

                return ua_subscription;
            }

        }
        /// <summary>
        /// Only logs the subscription's state and counters; it does not change anything.
        /// </summary>
        private void Innersubscription_StateChanged(Subscription subscription, SubscriptionStateChangedEventArgs e)
        {
            LogTrace.WriteInfo("UASubscriptionNS.StateChanged: " + e.Status.ToString() + Environment.NewLine + "PublishingInterval:" + subscription.PublishingInterval + Environment.NewLine +
            "PublishingStopped: " + subscription.PublishingStopped + Environment.NewLine +
            "CurrentKeepAliveCount: " + subscription.CurrentKeepAliveCount + Environment.NewLine +
            "CurrentLifetimeCount: " + subscription.CurrentLifetimeCount + Environment.NewLine);
        }

        /// <summary>
        /// Logs the publish state and, for servers whose friendly name contains a given marker,
        /// restarts a subscription whose publishing has stopped.
        /// </summary>
        private void Innersubscription_PublishStatusChanged(object sender, EventArgs e)
        {
            LogTrace.WriteInfo("UASubscriptionNS.PublishStatusChanged: " + e + Environment.NewLine + "PublishingInterval:" + (sender as Opc.Ua.Client.Subscription).PublishingInterval + Environment.NewLine +
                            "PublishingStopped: " + (sender as Opc.Ua.Client.Subscription).PublishingStopped + Environment.NewLine +
                            "CurrentKeepAliveCount: " + (sender as Opc.Ua.Client.Subscription).CurrentKeepAliveCount + Environment.NewLine +
                            "CurrentLifetimeCount: " + (sender as Opc.Ua.Client.Subscription).CurrentLifetimeCount + Environment.NewLine);

            LogTrace.WriteInfo("PublishingStopped: " + (sender as Opc.Ua.Client.Subscription).PublishingStopped);
            LogTrace.WriteInfo("Server Name: " + UserFriendlyName);
            LogTrace.WriteInfo("Server Name check: " + UserFriendlyName.ToUpper().Contains("B&R"));
            // Both conditions are needed: publishing stopped and the friendly name matching,
            // compared in upper case.
            if ((sender as Opc.Ua.Client.Subscription).PublishingStopped && UserFriendlyName.ToUpper().Contains("B&R"))
            {
                LogTrace.WriteInfo("Publishing has stopped, attempting to Re-enable subscription...");
                // The wrapper is found by reference to its inner session subscription, the object
                // that raised the event.
                ISubscription subscription = Subscriptions.Values.FirstOrDefault(s => (s as UASubscription).InnerSubscription == sender);
                if (subscription != null)
                    ReEnableSubscription(subscription);
            }
        }
        /// <summary>
        /// Delegates to the UASubscription wrapper to restart publishing.
        /// </summary>
        private void ReEnableSubscription(ISubscription expertsub)
        {
            (expertsub as UASubscription).ReEnable();
        }
        /// <summary>
        /// Detaches the event handlers if they were attached, removes the subscription from the
        /// session, then drops it from the Subscriptions map by name.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            ISubscription ua_subscription;
            if (CheckPublishError)
            {
                try
                {
                    (Subscription as UASubscription).InnerSubscription.PublishStatusChanged -= Innersubscription_PublishStatusChanged;
                    (Subscription as UASubscription).InnerSubscription.StateChanged -= Innersubscription_StateChanged;
                }
                catch (Exception ex)
                { }
            }
            try
            {
                // A failure removing it from the session is passed to CheckException, but the
                // local entry is still removed below.
                bool bRemove = m_session.RemoveSubscription((Subscription as UASubscription).InnerSubscription);
            }
            catch (Exception subex)
            {
                CheckException(subex, false);
            }
            Subscriptions.TryRemove(Subscription.Name, out ua_subscription);
        }
        /// <summary>
        /// Reads the current Value of each item in one session Read and returns one ItemContainer
        /// per item carrying the status of that read.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            Dictionary<EItem, ItemContainer> dReturnContainers = new Dictionary<EItem, ItemContainer>();
            foreach (EItem eitem in lItems)
            {
                // Every item starts at BadNothingToDo, so any early return reports items that were
                // not read. A duplicate item in the list makes Add throw.
                dReturnContainers.Add(eitem, new ItemContainer(eitem, StatusCodes.BadNothingToDo));
            }

            #region First read the diagnostic items and set all items to Bad until they are properly read
            // Diagnostic items are read locally and reported Good without any server call.
            foreach (EItem eitem in lItems.Where(o => o is DiagnosticItem))
            {
                eitem.Read();
                dReturnContainers[eitem].StatusCode = Opc.Ua.StatusCodes.Good;
            }
            // With no UA items the server is not contacted at all.
            if (lItems.Where(o => o is UAItem).Count() == 0)
                return dReturnContainers.Values.ToList();
            #endregion

            // A null or disconnected session returns the containers as they are, so UA items stay
            // BadNothingToDo.
            if (m_session?.Connected != true)
            {
                Debugging.LogTrace.WriteError("UA Server: " + UserFriendlyName + " is not connected.");
                return dReturnContainers.Values.ToList();
            }

            ReadValueIdCollection nodekeys = new ReadValueIdCollection();
            Dictionary<NodeId, EItem> nodemap = new Dictionary<NodeId, EItem>();
            DataValueCollection results;
            DiagnosticInfoCollection m_diagnosticInfos;

            #region Prepare for the read
            foreach (EItem eitem in lItems)
            {
                if (eitem is DiagnosticItem)
                    continue;

                // Only the Value attribute is requested here, unlike GetItemProperties, so there
                // is exactly one request per UA item.
                SortedDictionary<UInt32, DataValue> attributes = new SortedDictionary<UInt32, DataValue>();
                attributes.Add(Attributes.Value, null);

                // build list of values to read.
                foreach (uint key in attributes.Keys)
                {
                    ReadValueId nodeKey = new ReadValueId();
                    nodeKey.NodeId = (NodeId)(eitem as UAItem).Item.NodeId;
                    nodeKey.AttributeId = (uint)key;
                    nodekeys.Add(nodeKey);
                }
                // This Add is outside any try, so a NodeId listed twice throws to the caller.
                nodemap.Add((NodeId)(eitem as UAItem).Item.NodeId, eitem);

            }
            #endregion
            #region Actually read the items
            //read the item properties
            results = null;
            m_diagnosticInfos = null;
            try
            {
                // The count is nonzero whenever a UA item was passed.
                if (nodekeys.Count > 0)
                {
                    ResponseHeader m_responseHeader = m_session.Read(
                                                        null,
                                                        0,
                                                        TimestampsToReturn.Both,
                                                        nodekeys,
                                                        out results,
                                                        out m_diagnosticInfos);
                    // validate response.
                    ClientBase.ValidateResponse((IList)results, (IList)nodekeys);
                    ClientBase.ValidateDiagnosticInfos(m_diagnosticInfos, (IList)nodekeys);
                }
            }
            catch (Exception m_RequestHeader_Timeout)
            {
                // On failure all UA items keep their BadNothingToDo status and the LastContact
                // diagnostic is not updated.
                LogTrace.WriteError(string.Format("An error occurred reading items on server {0}.  The error was:/n/n{1}", UserFriendlyName, m_RequestHeader_Timeout.ToString()));
                return dReturnContainers.Values.ToList();
            }

            // Ensures only the first bad result in a call is logged and raised through
            // CheckException, so one fault does not flood the log.
            bool bCommReported = false;
            for (int ii = 0; ii < nodekeys.Count; ii++)
            {
                EItem ritem = nodemap[nodekeys[ii].NodeId];
                // The container status is set for good and bad results alike; only good results
                // update the item's properties.
                dReturnContainers[ritem].StatusCode = results[ii].StatusCode;
                if (StatusCode.IsBad(results[ii].StatusCode))
                {
                    // Something went wrong when doing a read, so we should communicate the error and
                    // create a communication problem if not already done.
                    if (!bCommReported)
                    {
                        bCommReported = true;
                        LogTrace.WriteError("The read call for item: " + ritem.BrowsePath + " returned an error: " + results[ii].StatusCode);
                        // The exception is raised on the item whose read failed first; later bad
                        // items only get their status.
                        ritem.CheckException(new ServiceResultException(results[ii].StatusCode));
                    }
                }
                else
                    (ritem as UAItem).SetProperties(results[ii], false);
            }
            #endregion
            // Records an informational entry describing the poll for this server and its computer.
            ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            // One item is named, as "Polled (MaxAge) Tank1 from Server1"; otherwise the count is
            // given, as "Polled (MaxAge) 5 items from Server1".
            if (lItems.Count() == 1)
                ri.Description = "Polled (MaxAge) " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
            else
                ri.Description = "Polled (MaxAge) " + lItems.Count() + " items from " + UserFriendlyName;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            // EnqueueIfUnique is used, so repeated identical poll descriptions do not pile up.
            this.ResourceInfo.EnqueueIfUnique(ri);

            // LastContact is stamped with local time only after a read that reached the server.
            DiagnosticItem ritempublishing = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
            ritempublishing?.ForceWrite(DateTime.Now);
            return dReturnContainers.Values.ToList();
        }

        /// <summary>
        /// Writes each container's value, with its optional timestamps and quality, to the Value
        /// attribute in one session Write. Method or unspecified nodes are also invoked as method
        /// calls first. Result statuses are copied back into the containers by index.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            RequestHeader requestheader = new RequestHeader();
            // The initial capacity is one; the collection grows as tags are added.
            WriteValueCollection writetags = new WriteValueCollection(1);
            StatusCodeCollection results = null;
            var m_diagnosticInfos = (DiagnosticInfoCollection)null;
            foreach (ItemContainer icontainer in itemstowrite)
            {
                WriteValue tag = new WriteValue();
                // Method and Unspecified nodes are called as methods, and only while the
                // communication flag is open.
                if (((icontainer.Item as UAItem).Item.NodeClass == NodeClass.Method || (icontainer.Item as UAItem).Item.NodeClass == NodeClass.Unspecified))
                {
                    if (m_communicationopen)
                    {
                        // Only the local path of the URLs is compared, so host and port
                        // differences are ignored.
                        Uri LocalURL = new Uri("opc.tcp://localhost:51210/UA/JalvaLia_OPC_Server"); //Temp fix for the Spectral method call
                        if (new Uri(Url).LocalPath.ToLower() == LocalURL.LocalPath.ToLower())
                            SpectralMethodCall(icontainer);
                        else
                        {
                            // The parent is looked up once and cached on the item, so later calls
                            // reuse it.
                            if (icontainer.Item.Branch == null)
                            {
                                icontainer.Item.Branch = GetParentFromServer(icontainer);
                            }
                            // The container's value is passed as the method's only argument.
                            this.CallMethod(icontainer.Item.Branch, icontainer.Item as UAItem, new object[] { icontainer.Value });
                        }
                    }
                }

                // Every container, method items included, gets a write entry, so results[x] lines
                // up with itemstowrite[x].
                DataValue dvalue = new DataValue(new Variant(icontainer.Value));
                tag.AttributeId = Attributes.Value;
                tag.Value = dvalue;
                // Timestamps and status are sent only when the container marks them as specified;
                // otherwise the DataValue defaults are used.
                if (icontainer.SourceTimestampSpecified)
                    tag.Value.SourceTimestamp = icontainer.SourceTimeStamp;
                if (icontainer.ServerTimestampSpecified)
                    tag.Value.ServerTimestamp = icontainer.ServerTimeStamp;
                if (icontainer.QualitySpecified)
                    tag.Value.StatusCode = icontainer.StatusCode;
                tag.NodeId = (NodeId)(icontainer.Item as UAItem).Item.NodeId;
                writetags.Add(tag);
            }
            try
            {
                // When the communication flag is closed the write is skipped, results stays null
                // and the null branch below runs.
                if (m_communicationopen)
                    m_session.Write(requestheader, writetags, out results, out m_diagnosticInfos);
            }
            catch (Exception e)
            {
                // Any write exception marks communication closed; later writes are skipped until
                // the flag is set open again.
                m_communicationopen = false;
                CheckException(e);
            }

            // Null results, from a skipped or failed write, close communication and raise a
            // generic E_FAIL, leaving every container status unchanged.
            if (results == null)
            {
                m_communicationopen = false;
                System.Diagnostics.Debug.WriteLine("A write error occurred.  Results are null");
                CheckException(new ResultIDException(ResultID.E_FAIL));
            }
            else
            {
                for (int x = 0; x < results.Count; x++)
                {
                    // A bad status on a method item is ignored and its container status is left as
                    // it was; other bad statuses raise on the item and are stored.
                    if (StatusCode.IsNotGood(results[x].Code) && (itemstowrite[x].Item as UAItem).Item.NodeClass != NodeClass.Method)
                    {
                        itemstowrite[x].Item.CheckException(new ServiceResultException(results[x]));
                        itemstowrite[x].StatusCode = results[x].Code;
                    }
                    else if (StatusCode.IsGood(results[x].Code))
                        itemstowrite[x].StatusCode = results[x].Code;
                }

                // LastContact is updated only when the server returned results.
                DiagnosticItem ritempublishing = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
                ritempublishing?.ForceWrite(DateTime.Now);
            }
            return itemstowrite;
        }
        #endregion
        /// <summary>
        /// Invokes one of two fixed server methods depending on the written value, then reports the
        /// outcome through the item's properties.
        /// </summary>
        private void SpectralMethodCall(ItemContainer itemcontainer)
        {
            // A null value calls nothing and leaves the item untouched.
            if (itemcontainer.Value == null)
                return;

            string calltoolNode = "ns=2;i=15321";
            string calltoolREFERENCE_TYPES_METHOD = "ns=2;i=15319";
            string runtoolNode = "ns=2;i=16312";
            string runtoolREFERENCE_SPECTRA_METHOD = "ns=2;i=16311";
            string cancelNode = "ns=2;i=16313";
            string cancel = "ns=2;i=16311";

            LogTrace.WriteImportantInfo("23102701");
            LogTrace.WriteImportantInfo("23102702 " + itemcontainer.Value?.ToString());
            try
            {
                IList<Object> results;
                // The value is compared as a string, so both the number 0 and the text "0" select
                // the cancel call; any other value selects the other call.
                if (itemcontainer.Value?.ToString() == "0")
                    results = m_session.Call(new NodeId(cancel), new NodeId(cancelNode), new Object[] { }); // Method Node
                else
                {
                    results = m_session.Call(new NodeId(calltoolREFERENCE_TYPES_METHOD), new NodeId(calltoolNode), new Object[] { }); // Method Node
                }
                // On success the item reports Good, Value true and ResultID 0, and is put into
                // Asynchronous state with its busy state cleared.
                ItemProperties properties = itemcontainer.Item.Properties;
                properties.StatusCode = StatusCodes.Good;
                properties.Value = true;
                properties.ResultID = 0;
                properties.SourceTimestamp = DateTime.UtcNow;
                itemcontainer.Item.SetProperties(properties);
                itemcontainer.Item.State = EItem.ItemState.Asynchronous;
                itemcontainer.Item.BState = BaseState.None;
            }
            catch (ServiceResultException e)
            {
                // A service fault is reported through CheckException and stored on the item as its
                // status code and ResultID, with Value false.
                CheckException(e);
                ItemProperties properties = itemcontainer.Item.Properties;
                properties.StatusCode = e.StatusCode;
                itemcontainer.Item.Properties.ResultID = (int)e.StatusCode;
                properties.Value = false;
                properties.SourceTimestamp = DateTime.UtcNow;
                itemcontainer.Item.SetProperties(properties);
            }
            catch (Exception e)
            {
                // Any other exception only sets ResultID to 1; the item's value and status are
                // left as they were.
                CheckException(e, false);
                itemcontainer.Item.Properties.ResultID = 1;
            }
        }
    }
}

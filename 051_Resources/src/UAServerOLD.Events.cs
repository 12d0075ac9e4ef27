/*
 * Connects this server object to OPC UA alarms and conditions and to endpoint discovery.
 * SubscribeToEvents creates a subscription and an event monitored item, and
 * m_MonitoredItem_Notification receives its notifications. The handler uses FindEventType and
 * ConstructEvent to turn each event field list into a condition state, then applies it to the
 * shared AlarmsandEvents item and raises a property change. ConstructSelectClauses and the two
 * CollectFields overloads walk an event type's supertypes and aggregated children to list the
 * event fields to select. Other members discover endpoints and rewrite their host names to the
 * configured computer name, call server methods for cache reload and license data, list history
 * aggregates, and sort status codes into disconnections.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Opc.Uaold;
using Opc.Uaold.Client;
using Debugging;
using Resources.Extensions;
using Licensing;

namespace Resources
{
    public partial class UAServerOLD : EServer, IXmlSerializable, IHistorical
    {
        /// <summary>
        /// Builds and registers a subscription, then creates an event monitored item scoped to the
        /// given area and wraps it in a UAItemOLD kept in Items. It wires the notification handler,
        /// applies the changes, and asks the server to replay current conditions. It returns true
        /// whenever no exception escapes; the result of the refresh call is not inspected.
        /// </summary>
        public bool SubscribeToEvents(UABranchOLD area)
        {
            Subscription subscription = new Subscription();
            int updateRate = 1000;
            string subscriptionName = "AC event monitor";


            // initialize the subscription.
            subscription.DisplayName = subscriptionName;
            // With a 1000 ms publishing interval, KeepAliveCount 10 means an idle subscription
            // sends a keep-alive about every 10 s. LifetimeCount 100 lets about 100 intervals pass
            // without a publish request before the server may drop the subscription.
            subscription.PublishingInterval = updateRate;
            subscription.KeepAliveCount = 10;
            subscription.LifetimeCount = 100;
            subscription.MaxNotificationsPerPublish = 1000;
            subscription.PublishingEnabled = true;
            subscription.TimestampsToReturn = TimestampsToReturn.Both;
            
            // add the subscription.
            m_session.AddSubscription(subscription);

            // create the subscription.
            subscription.Create();

            
            
            // select all the alarms and conditions for the item.
            FilterDefinitionOLD filter = new FilterDefinitionOLD();
            // The area is stored before anything else uses it so that the parameterless overload
            // can resubscribe to the same area later.
            AlarmsandEventsBranch = area;
            // A null area makes the Server object the event notifier, so events from the whole
            // address space are monitored.
            filter.AreaId = (area == null) ? ObjectIds.Server : area.NodeIdentifier.NodeId;
            filter.Severity = EventSeverity.Min;
            filter.IgnoreSuppressedOrShelved = true;
            filter.EventTypes = new NodeId[]{ObjectTypeIds.ConditionType};
            // The order of these select clauses is the order of values in every EventFieldList,
            // and FindEventType and ConstructEvent read notification fields by that index.
            filter.SelectClauses = filter.ConstructSelectClauses(this.m_session, NodeId.Parse("ns=2;s=4:2"), NodeId.Parse("ns=2;s=4:1"),ObjectTypeIds.DialogConditionType,ObjectTypeIds.ExclusiveLimitAlarmType,ObjectTypeIds.NonExclusiveLimitAlarmType);
            
            // create the monitored item.
            MonitoredItem monitoredItem = filter.CreateMonitoredItem(this.m_session);
            // The event stream has no browsed node of its own, so a reference with a fixed name in
            // namespace index 3 gives it an identity in the item table.
            ReferenceDescription RD = new ReferenceDescription()
            {
                NodeId = new ExpandedNodeId("All Alarms and Conditions", 3),
                BrowseName = new QualifiedName("All Alarms and Conditions"),
                DisplayName = new LocalizedText("All Alarms and Conditions")
            };

            this.AlarmsandEvents = new UAItemOLD(this,RD);
            this.AlarmsandEvents.MonitoredItem = monitoredItem;
            // If an entry with the same identifier already exists it is overwritten, so calling
            // SubscribeToEvents again keeps one entry instead of adding a duplicate key.
            if (Items.ContainsKey(this.AlarmsandEvents.GetItemIdentifier())) Items[this.AlarmsandEvents.GetItemIdentifier()] = this.AlarmsandEvents;
            else Items.Add(this.AlarmsandEvents.GetItemIdentifier(), this.AlarmsandEvents);

            // add a notification handler.
            monitoredItem.Notification += new MonitoredItemNotificationEventHandler(this.m_MonitoredItem_Notification);

            // add the item.        
            subscription.AddItem(monitoredItem);

            // do it.
            subscription.ApplyChanges();

            // The item is marked enabled and active only after ApplyChanges. The ConditionRefresh
            // call that follows passes this subscription's id, so current condition states arrive
            // between the RefreshStart and RefreshEnd events that the handler skips.
            this.AlarmsandEvents.Enabled = true;
            this.AlarmsandEvents.Active = true;

            // request refresh.
            IList<object> results = this.m_session.Call(
                ObjectTypeIds.ConditionType,
                MethodIds.ConditionType_ConditionRefresh,
                new Variant(subscription.Id));
            return true;
        }
        /// <summary>
        /// Resubscribes with the last area stored by the other overload; if none was stored, null
        /// is passed and the Server object is used.
        /// </summary>
        public bool SubscribeToEvents()
        {
            return SubscribeToEvents(AlarmsandEventsBranch);
        }

        /// <summary>
        /// Returns one operand for the event's own NodeId attribute with an empty browse path,
        /// followed by the fields of each requested type and its supertypes. A null array falls
        /// back to BaseEventType, while an empty array yields only the first operand. A path
        /// reached through several types is added once, because CollectFields checks ContainsPath
        /// before adding.
        /// </summary>
        public SimpleAttributeOperandCollection ConstructSelectClauses(Opc.Uaold.Client.Session session, params NodeId[] eventTypeIds)
        {
            // the list of browse paths for all event fields (including inherited event fields).
            SimpleAttributeOperandCollection eventFields = new SimpleAttributeOperandCollection();

            // always include the NodeId of the source in the event field.
            SimpleAttributeOperand operand = new SimpleAttributeOperand();
            // This operand is always at index 0, ahead of every collected field.
            operand.TypeDefinitionId = ObjectTypeIds.BaseEventType;
            operand.AttributeId = Opc.Uaold.Attributes.NodeId;
            operand.BrowsePath = new QualifiedNameCollection();
            eventFields.Add(operand);

            // collect all of the event type fields for the request.
            if (eventTypeIds != null)
            {
                // All types share one eventFields collection, so fields already added for an
                // earlier type are not repeated for a later one.
                for (int ii = 0; ii < eventTypeIds.Length; ii++)
                {
                    CollectFields(session, eventTypeIds[ii], eventFields);
                }
            }
            else
            {
                CollectFields(session, Opc.Uaold.ObjectTypeIds.BaseEventType, eventFields);
            }

            // construct filter.
            return eventFields;
        }

        /// <summary>
        /// Browses the supertypes of the event type and collects their fields from the last
        /// returned entry to the first, then collects the fields of the type itself. If the
        /// supertype browse returns null, nothing is added at all, not even the type's own fields.
        /// </summary>
        private void CollectFields(Session session, NodeId eventTypeId, SimpleAttributeOperandCollection eventFields)
        {
            // get the the subtype for the event.
            ReferenceDescriptionCollection subtypes = FilterDefinitionOLD.BrowseSuperTypes(session, eventTypeId, false);

            if (subtypes == null)
            {
                return;
            }

            // we need to collect the fields for the subtypes before we get the fields for the node.
            // this is due to the way that BaseObjectType's fields are handled.
            Dictionary<NodeId, QualifiedNameCollection> foundNodes = new Dictionary<NodeId, QualifiedNameCollection>();

            // start from the bottom of the tree.
            QualifiedNameCollection browsePath = new QualifiedNameCollection();

            // All these calls share one foundNodes dictionary. A child node already descended
            // through an earlier type is not walked again, although its first-level entry is still
            // checked by path.
            for (int ii = subtypes.Count - 1; ii >= 0; ii--)
            {
                CollectFields(session, (NodeId)subtypes[ii].NodeId, browsePath, eventFields, foundNodes);
            }

            // recurse.
            CollectFields(session, eventTypeId, browsePath, eventFields, foundNodes);
        }

        /// <summary>
        /// Browses forward Aggregates references (with subtypes) to child objects and variables.
        /// For each child it adds an operand for the path parentPath plus the child's browse name
        /// if that path is new, then recurses into the child once per node id. For example, a child
        /// "EnabledState" with a child "Id" yields the paths ["EnabledState"] and then
        /// ["EnabledState","Id"].
        /// </summary>
        private void CollectFields( Session session, NodeId nodeId, QualifiedNameCollection parentPath, SimpleAttributeOperandCollection eventFields, Dictionary<NodeId, QualifiedNameCollection> foundNodes)
        {
            // fetch the children that are variables or objects.
            BrowseDescription nodeToBrowse = new BrowseDescription();
            nodeToBrowse.NodeId = nodeId;
            nodeToBrowse.BrowseDirection = BrowseDirection.Forward;
            nodeToBrowse.ReferenceTypeId = ReferenceTypeIds.Aggregates;
            nodeToBrowse.IncludeSubtypes = true;
            nodeToBrowse.NodeClassMask = (uint)(Opc.Uaold.NodeClass.Object | Opc.Uaold.NodeClass.Variable);
            nodeToBrowse.ResultMask = (uint)BrowseResultMask.All;

            // find all of the children of the field.
            ReferenceDescriptionCollection references = FilterDefinitionOLD.Browse(session, nodeToBrowse, false);
            
            // A null browse result ends this branch quietly, and collection continues with the
            // caller's remaining references.
            if (references == null)
            {
                return;
            }

            for (int ii = 0; ii < references.Count; ii++)
            {
                // References to nodes on another server are skipped before the path is built. This
                // is why the later conversion of reference.NodeId to a local NodeId only ever sees
                // local references.
                ReferenceDescription reference = references[ii];

                // ignore external references.
                if (reference.NodeId.IsAbsolute)
                {
                    continue;
                }
                
                // construct browse path.
                QualifiedNameCollection browsePath = new QualifiedNameCollection(parentPath);
                browsePath.Add(reference.BrowseName);

                // check if the browse path has already been added.
                if (!FilterDefinitionOLD.ContainsPath(eventFields, browsePath))
                {
                    SimpleAttributeOperand field = new SimpleAttributeOperand();
                    field.TypeDefinitionId = ObjectTypeIds.BaseEventType;
                    field.BrowsePath = browsePath;
                    // A variable child selects its Value attribute, while an object child selects
                    // its NodeId, since objects carry no value.
                    field.AttributeId = (reference.NodeClass == Opc.Uaold.NodeClass.Variable)?Opc.Uaold.Attributes.Value:Opc.Uaold.Attributes.NodeId;
                    eventFields.Add(field);
                }

                NodeId path = (NodeId)reference.NodeId;

                // skip objects that have already been processed (due to poorly constructed type hierachy).
                if (!foundNodes.ContainsKey(path))
                {
                    // The first path that reaches a node is the one recorded, and its children are
                    // walked only under that path. A second route to the same node adds the node's
                    // own path but none of its children's paths. The dictionary also stops a
                    // reference cycle from recursing without end.
                    foundNodes.Add(path, browsePath);
                    CollectFields(session, (NodeId)reference.NodeId, browsePath, eventFields, foundNodes);
                }
            }
        }

        /// <summary>
        /// Finds the select clause whose browse path is the single name "EventType" and returns the
        /// notification value at the same index. For example, if clause 4 is ["EventType"],
        /// EventFields[4] is read. It returns null when the item's filter is not an EventFilter,
        /// when no such clause exists, or when that value is not a NodeId.
        /// </summary>
        public static NodeId FindEventType(Opc.Uaold.Client.MonitoredItem monitoredItem, EventFieldList notification)
        {
            if (monitoredItem.Status.Filter is EventFilter filter)
            {
                for (int ii = 0; ii < filter.SelectClauses.Count; ii++)
                {
                    SimpleAttributeOperand field = filter.SelectClauses[ii];

                    if (field.BrowsePath.Count != 1 || field.BrowsePath[0] != "EventType")
                    {
                        continue;
                    }

                    return notification.EventFields[ii].Value as NodeId;
                }
            }

            return null;
        }

        private void m_MonitoredItem_Notification(Opc.Uaold.Client.MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e)
        {
            // Data-change notifications and any other payload that is not an event field list are
            // ignored.
            if (!(e.NotificationValue is EventFieldList notification))
            {
                return;
            }

            NodeId typeId = FindEventType(monitoredItem, notification);

            // NodeId.IsNull treats both a null reference and a null node id as missing, so events
            // without a usable type are dropped.
            if (NodeId.IsNull(typeId))
            {
                return;
            }

            // RefreshStart and RefreshEnd only bracket the replay requested by ConditionRefresh
            // and carry no condition data.
            if (typeId == Opc.Uaold.ObjectTypeIds.RefreshStartEventType)
            {
                // this starts the update sequence.
                return;
            }

            if (typeId == Opc.Uaold.ObjectTypeIds.RefreshEndEventType)
            {
                // this ends the update sequence.
                return;
            }

            // m_eventTypeMappings acts as a cache. ConstructEvent adds each resolved type, so
            // later events of the same type skip the supertype browse, but only if the field is
            // not null.
            ConditionState condition = ConstructEvent(m_session, monitoredItem, notification, m_eventTypeMappings) as ConditionState;

            // Events that resolve to a non-condition state, such as audit or base events, fail
            // this cast and are only logged.
            if (condition == null)
            {
                Debugging.LogTrace.WriteInfo("Condition is null!");
                return;
            }
            // The type name comes from the session's node cache, and the null-conditional operator
            // leaves it empty when the type node is not found.
            Debugging.LogTrace.WriteInfo(string.Format("SourceName: {0}, ConditionName: {1}, Type: {2}", condition.SourceName.Value, condition.ConditionName.Value, (Pointer as Opc.Uaold.Client.Session).NodeCache.Find(condition.TypeDefinitionId)?.ToString()));
            // AlarmsandEvents holds only the latest condition received. The
            // "AlarmsAndConditionUpdate" property change tells listeners that it was overwritten.
            if (AlarmsandEvents != null)
            {
                this.AlarmsandEvents.SetProperties(condition);
                OnPropertyChanged(this, new PropertyChangedEventArgs("AlarmsAndConditionUpdate"));
            }
        }


        /// <summary>
        /// Resolves the event's type in three steps: the mapping cache, then an exact match in
        /// KnownEventTypes, then the first supertype found there. It creates the matching state
        /// object, fills it from the notification through the select clauses, and stores the
        /// notification as its Handle. It returns null when the type field is missing,
        /// unresolvable, has a null supertype browse, or has a non-numeric identifier.
        /// </summary>
        public static BaseEventState ConstructEvent(
            Opc.Uaold.Client.Session session,
            Opc.Uaold.Client.MonitoredItem monitoredItem,
            EventFieldList notification,
            Dictionary<NodeId, NodeId> eventTypeMappings)
        {
            NodeId typeId = FindEventType(monitoredItem, notification);

            if (typeId == null)
            {
                return null;
            }

            // A null map is replaced by a dictionary local to this call, so nothing resolved here
            // is kept for the next event.
            if (eventTypeMappings == null) eventTypeMappings = new Dictionary<NodeId, NodeId>();

            NodeId knownTypeId = null;

            if (!eventTypeMappings.TryGetValue(typeId, out knownTypeId))
            {
                // An exact match maps the type to itself. Because this branch runs only when
                // TryGetValue failed, the Add cannot meet a duplicate key.
                for (int ii = 0; ii < KnownEventTypes.Length; ii++)
                {
                    if (KnownEventTypes[ii] == typeId)
                    {
                        knownTypeId = typeId;
                        eventTypeMappings.Add(typeId, typeId);
                        break;
                    }
                }

                if (knownTypeId == null)
                {
                    // A vendor subtype is mapped to the first entry in the returned supertype list
                    // that appears in KnownEventTypes. For example, a subtype whose list starts
                    // with ExclusiveLimitAlarmType becomes an ExclusiveLimitAlarmState.
                    ReferenceDescriptionCollection subtypes = FilterDefinitionOLD.BrowseSuperTypes(session, typeId, false);

                    if (subtypes == null)
                    {
                        return null;
                    }

                    for (int ii = 0; ii < subtypes.Count; ii++)
                    {
                        for (int jj = 0; jj < KnownEventTypes.Length; jj++)
                        {
                            if (KnownEventTypes[jj] == (NodeId)subtypes[ii].NodeId)
                            {
                                knownTypeId = KnownEventTypes[jj];
                                eventTypeMappings.Add(typeId, knownTypeId);
                                break;
                            }
                        }

                        // Once a match is found, this breaks the outer loop as well, so the first
                        // matching supertype wins.
                        if (knownTypeId != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (knownTypeId == null)
            {
                return null;
            }

            uint id = uint.MaxValue;

            // The switch needs a numeric identifier, so string, GUID or opaque type ids return
            // null here.
            if (!(knownTypeId.Identifier is uint))
            {
                return null;
            }

            id = (uint)knownTypeId.Identifier;

            BaseEventState e = null;

            // Any other numeric id falls to the default case and becomes a plain BaseEventState.
            switch (id)
            {
                case Opc.Uaold.ObjectTypes.ConditionType:    { e = new ConditionState(null); break; }
                case Opc.Uaold.ObjectTypes.DialogConditionType:    { e = new DialogConditionState(null); break; }
                case Opc.Uaold.ObjectTypes.AlarmConditionType:    { e = new AlarmConditionState(null); break; }
                case Opc.Uaold.ObjectTypes.ExclusiveLimitAlarmType: { e = new ExclusiveLimitAlarmState(null); break; }
                case Opc.Uaold.ObjectTypes.NonExclusiveLimitAlarmType: { e = new NonExclusiveLimitAlarmState(null); break; }
                case Opc.Uaold.ObjectTypes.AuditEventType: { e = new AuditEventState(null); break; }
                case Opc.Uaold.ObjectTypes.AuditUpdateMethodEventType: { e = new AuditUpdateMethodEventState(null); break; }

                default: { e = new BaseEventState(null); break; }
           }

            // Without an EventFilter the state is returned unfilled, holding only its Handle.
            if (monitoredItem.Status.Filter is EventFilter filter)
                e.Update(session.SystemContext, filter.SelectClauses, notification);
           
            // save the notification as the handle to allow other parts of the application to find it.
            e.Handle = notification;

            return e;
        }

        /// <summary>
        /// Calls a fixed server method with no arguments. A null session skips the call through the
        /// null-conditional operator, and any exception is logged but not rethrown.
        /// </summary>
        private void RefreshCache()
        {
            try
            {
                IList<object> outputArguments = this.m_session?.Call(
                     new NodeId("ns=2;s=_System->_ExpertSystem"),
                     new NodeId("ns=3;s=_System->_ExpertSystem.ReloadCache"),
                     Array.Empty<object>());
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("An error occurred trying to refresh the cache: " + e.ToString());
            }
        }

        /// <summary>
        /// Passes Computer.BrowsePath to a server method and reads output 0 as the key, output 1 as
        /// a string array and output 2 as the type. The dictionary and the list are handed to
        /// ValidateRemoteLicense. Any exception, including one raised when the outputs are absent,
        /// is logged, and the dictionary is returned with whatever entries were added before the
        /// failure.
        /// </summary>
        private Dictionary<string,string> RetrieveLicenseInformation()
        {
            Dictionary<string, string> returndictionary = new Dictionary<string, string>();
            try
            {
                string s = Computer.BrowsePath;
                IList<object> outputArguments = this.m_session?.Call(
                    new NodeId("ns=2;s=_System->_ExpertSystem"),
                    new NodeId("ns=3;s=_System->_ExpertSystem.RetrieveLicenseInformation"),
                    new object[]{s});
                
                returndictionary.Add("LicenseKey", outputArguments[0]?.ToString());

                List<string> AlarmandEventsList = new List<string>();
                // When output 1 is not a string array, an empty list is passed to validation.
                if (outputArguments[1] is string[]) AlarmandEventsList = (outputArguments[1]  as string[]).ToList();
                returndictionary.Add("LicenseType",outputArguments[2]?.ToString());
                LicenseManagerStatic.ValidateRemoteLicense(returndictionary, AlarmandEventsList);

            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError(string.Format("An error occurred trying to retrieve the license information from the computer: {0}.  Error:{1}" ,Computer.BrowsePath, e.ToString()));
            }
            return returndictionary;

        }
        /// <summary>
        /// The rate is copied into a local because a property cannot be passed by ref. Any rate
        /// written back by the overload stays in the local and does not reach the template.
        /// </summary>
        private ISubscription AddSubscription(ISubscription subscription)
        {
            int updaterate = subscription.UpdateRate;
            return AddSubscription(subscription.Name, subscription.Enabled, ref updaterate);
        }
        /// <summary>
        /// Same forwarding as above, with the caller's exists flag passed through by reference.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int updaterate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref updaterate, ref exists);
        }


        /// <summary>
        /// Looks up the AggregateFunctions node in the session's node cache and keeps each
        /// reference target whose type definition is AggregateFunctionType. The list is empty when
        /// the node is not cached, and it is returned with what was gathered so far if an exception
        /// occurs, which is logged.
        /// </summary>
        public List<Opc.Uaold.INode> ReturnSupportedAggregates()
        {
            List<Opc.Uaold.INode> aggregates = new List<Opc.Uaold.INode>();

            try
            {
                // get the aggregates
                Debugging.LogTrace.WriteInfo("17042402 - Looking for supported known aggregrates.");
                // The cast throws InvalidCastException if the cached node is not an ILocalNode;
                // the catch below turns that into an empty or partial list.
                ILocalNode HistoricalAggregate = (ILocalNode)m_session.NodeCache.Find(ObjectIds.HistoryServerCapabilities_AggregateFunctions);
                if (HistoricalAggregate != null)
                {
                    foreach (Opc.Uaold.IReference r in HistoricalAggregate.References)
                    {
                        Opc.Uaold.INode n = m_session.NodeCache.Find(r.TargetId);
                        if (n != null)
                        {
                            if (n.TypeDefinitionId == ObjectTypeIds.AggregateFunctionType)
                            {
                                aggregates.Add(n);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("17042401 - There was a problem look for supported aggregates. Exception: " + e.Message);
            }

            return aggregates;
        }

        /// <summary>
        /// Only these four status codes count as a disconnection; every other code, including zero,
        /// returns false.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            bool isDisconnected = false;
            switch (errorcode)
            {
                case 0x800D0000:
                case 0x80131622:
                case 0x808A0000:
                case 0x80AE0000:
                    {
                        isDisconnected = true;
                        break;
                    }
                default: isDisconnected = false;
                    break;
            }
            return isDisconnected;
        }


        /// <summary>
        /// Sets BState to Waiting while GetEndpoints runs and closes the discovery client in both
        /// outcomes. On failure it resets BState, reports the exception unless silent is set, and
        /// returns false. On success it fixes endpoint host names, may change Url, orders the
        /// endpoints, picks a default endpoint if none exists, and refreshes the display names.
        /// </summary>
        public bool DiscoverEndPoints(bool silent)  // UAServer
        {
            Uri url = Opc.Uaold.Utils.ParseUri(Url);

            this.BState = Resource.BaseState.Waiting;
            // Loads the configuration on demand, since both the endpoint configuration and the
            // binding are built from m_configuration.
            if (m_configuration == null) LoadConfigurationFile();
            Opc.Uaold.EndpointConfiguration configuration = Opc.Uaold.EndpointConfiguration.Create(m_configuration);
            configuration.OperationTimeout = 0;
            Opc.Uaold.DiscoveryClient client = Opc.Uaold.DiscoveryClient.Create(url, Opc.Uaold.BindingFactory.Create(m_configuration, m_configuration.CreateMessageContext()), EndpointConfiguration.Create(m_configuration));

            try
            {
                m_endpoints = client.GetEndpoints(null);
            }

            catch (Exception exception)
            {
                BState = BaseState.None;
                if (!silent) CheckException(exception, false);
                return false;
            }

            finally
            {
                client.Close();
            }

            BState = Resource.BaseState.None;
              

            // Host names are corrected against the old Url first. CheckForUpdatedUrlFromEndpoints
            // then reads the first corrected endpoint, before any reordering.
            CheckForValidEndpointUrls(m_endpoints);
            Url = CheckForUpdatedUrlFromEndpoints(m_endpoints);

            m_endpoints = new EndpointDescriptionCollection(OrderEndpointsBySecurity(m_endpoints));

            // A default endpoint is chosen only once. For a Url ending in one specific path
            // (compared case-insensitively) the last endpoint in the security order is taken;
            // otherwise the first is. An empty list passes null to ConfiguredEndpoint.
            if (m_defaultendpoint == null)
            {

                if (this.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
                    DefaultEndpoint = new ConfiguredEndpoint(null, m_endpoints.LastOrDefault());
                else m_defaultendpoint = new ConfiguredEndpoint(null, m_endpoints.FirstOrDefault());
            }

            UriBuilder uri = new UriBuilder(m_defaultendpoint.EndpointUrl);
            uri.Host = uri.Host.ToUpper();

            this.UserFriendlyName = (m_defaultendpoint.Description.Server.ApplicationName)?.ToString() + " (" + Url + ")";
            this.GuiFriendlyName = Url + " (" + (m_defaultendpoint.Description.Server.ApplicationName)?.ToString() + ")";
            this.Description = (m_defaultendpoint.Description.Server.ApplicationName).ToString();
            this.ProgID = this.Url;

            OnPropertyChanged(this, new PropertyChangedEventArgs("NameRefresh"));

            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Successfully grabbed " + m_endpoints.Count().ToString() + " endpoints from the " + this.UserFriendlyName + " server.";
            this.ResourceInfo.EnqueueIfUnique(info);
            return true;
        }
        private string CheckForUpdatedUrlFromEndpoints(EndpointDescriptionCollection m_endpoints)
        {
            if (m_endpoints.Count == 0) return Url;
            string returnvalue;
            EndpointDescription endpoint = m_endpoints.FirstOrDefault();
            Uri endpointurl = new Uri(endpoint.EndpointUrl);
            Uri serverurl = new Uri(Url);
            if (endpointurl.LocalPath != serverurl.LocalPath)
            {
                UriBuilder uri = new UriBuilder(serverurl);
                uri.Host = (endpointurl.Host.ToLower());
                uri.Path = endpointurl.LocalPath;
                returnvalue = uri.ToString();
            }
            else returnvalue = Url;
            return returnvalue;
        }
        /// <summary>
        /// For a remote computer, each endpoint whose host differs from Url's host (ignoring case)
        /// is rewritten in place to Computer.BrowsePath, keeping scheme, port and path. The short
        /// warning is logged per endpoint, while the long ResourceInfo warning is queued once per
        /// call. Mismatched discovery URLs are rewritten the same way and uppercased.
        /// </summary>
        private void CheckForValidEndpointUrls(EndpointDescriptionCollection m_endpoints)
        {
            Uri url = new Uri(Url);
            bool already = false;
            foreach (EndpointDescription endpoint in m_endpoints)
            {
                Uri endpointurl = new Uri(endpoint.EndpointUrl);
                if (endpointurl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
                {
                    Debugging.LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + endpointurl.Host + " instead of: " + Computer.BrowsePath);
                    if (!already)
                    {
                        string message = string.Format("OPC Expert encountered a problem with the endpoint url returned from the \"{0}\" server." + Environment.NewLine +
                            "The computer name in the url returned from the UA server running on the \"{1}\" computer does not match the computer name in OPC Expert." + Environment.NewLine +
                            Environment.NewLine +
                            "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine +
                            "Computer name from the UA discovery server: " + endpointurl.Host + Environment.NewLine +
                            Environment.NewLine +
                            "OPC Expert will automatically update the discovery url with \"{1}\"", UserFriendlyName, Computer.BrowsePath);
                            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.BrowsePath);
                            info.Source = GetType().Name;
                            info.MessageLevel = ResourceInfo.Level.Warning;
                            info.Description = message;
                            Debugging.LogTrace.WriteWarning(message);
                            ResourceInfo.Enqueue(info);
                            already = true;
                        }
                    endpoint.EndpointUrl = new UriBuilder(endpointurl.Scheme, Computer.BrowsePath, endpointurl.Port, endpointurl.LocalPath).Uri.AbsoluteUri;
                }
                // The loop walks a copied list, which is what allows entries in the original
                // DiscoveryUrls to be replaced during iteration.
                List<string> urls = endpoint.Server.DiscoveryUrls.ToList();
                foreach (string discoveryurl in urls)
                {
                    Uri discoveryUrl = new Uri(discoveryurl);
                    if (discoveryUrl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
                    {
                        endpoint.Server.DiscoveryUrls[endpoint.Server.DiscoveryUrls.IndexOf(discoveryurl)] = new UriBuilder(discoveryUrl.Scheme, Computer.BrowsePath, discoveryUrl.Port, discoveryUrl.LocalPath).Uri.AbsoluteUri.ToUpper();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same host rewrite to a single endpoint and returns that same object. Because
        /// already starts false on every call, the long warning is queued each time a mismatch is
        /// found.
        /// </summary>
        private EndpointDescription CheckForValidEndpointUrl(EndpointDescription endpoint)
        {
            Uri url = new Uri(Url);
            bool already = false;
            Uri endpointurl = new Uri(endpoint.EndpointUrl);
            if (endpointurl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
            {
                Debugging.LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + endpointurl.Host + " instead of: " + Computer.BrowsePath);
                if (!already)
                {
                        string message = string.Format("OPC Expert encountered a problem with the endpoint url returned from the \"{0}\" server." + Environment.NewLine +
                    "The computer name in the url returned from the UA server running on the \"{1}\" computer does not match the computer name in OPC Expert." + Environment.NewLine +
                    Environment.NewLine +
                    "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine +
                    "Computer name from the UA discovery server: " + endpointurl.Host + Environment.NewLine +
                    Environment.NewLine +
                    "OPC Expert will automatically update the discovery url with \"{1}\"", UserFriendlyName, Computer.BrowsePath);
                    ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.BrowsePath);
                    info.Source = this.GetType().Name;
                    info.MessageLevel = ResourceInfo.Level.Warning;
                    info.Description = message;
                    Debugging.LogTrace.WriteWarning(message);
                    ResourceInfo.Enqueue(info);
                    already = true;
                }
                endpoint.EndpointUrl = new UriBuilder(endpointurl.Scheme, Computer.BrowsePath, endpointurl.Port, endpointurl.LocalPath).Uri.AbsoluteUri;
            }
            return endpoint;
        }
    }
}

/*
 * Orders a server's endpoints so an unsecured one comes first, rebuilds its subscriptions,
 * converts classic OPC quality words into UA status codes, runs raw history reads and saves the
 * server to XML and reads it back. ReSubscribeItems copies the Subscriptions collection and clears
 * it through ClearSubscriptions. It then recreates the subscriptions with their items, data-change
 * handlers and enabled state, and FinishedResubscribing tracks its progress. GetQualityCode
 * depends on the nested Qualities masks. ReadXml and WriteXml share one element layout of
 * attributes plus child item elements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Opc.Uaold;
using Opc.Uaold.Client;
using CommonInterfaces.Modals;
using Resources.Extensions;
using Debugging;
#pragma warning disable 1591

namespace Resources
{
    public partial class UAServerOLD : EServer, IXmlSerializable, IHistorical
    {

        #region FIELDS
        /// <summary>
        /// The default session name.
        /// </summary>
        private static string m_sessioname = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
        #endregion

        #region PUBLIC_INTERFACE
        /// <summary>
        /// Before any endpoints are stored this returns a new empty list rather than null;
        /// otherwise an unsecured endpoint, when one exists, comes first and the rest follow by
        /// ascending SecurityLevel.
        /// </summary>
        public List<EndpointDescription> GetEndpoints()
        {
            if (m_endpoints == null) return new List<EndpointDescription>();

            return OrderEndpointsBySecurity(m_endpoints);
        }

        /// <summary>
        /// Example: Sign at level 2, None at level 4 and SignAndEncrypt at level 5 sort to 2, 4, 5;
        /// the head is not None, so the None endpoint moves to the front, giving 4, 2, 5. Null or
        /// empty input is returned as is, so a caller can get null back from here.
        /// </summary>
        private List<EndpointDescription> OrderEndpointsBySecurity(List<EndpointDescription> endpoints)
        {
            if (endpoints == null || endpoints.Count == 0) return endpoints;

            // sort endpoints.
            var orderedEndpoints = new List<EndpointDescription>(endpoints.Count);
            // OrderBy is a stable sort, so endpoints that share a SecurityLevel keep their input
            // order.
            orderedEndpoints = endpoints.OrderBy(e => e.SecurityLevel).ToList();

            // try selecting the best.
            var te = orderedEndpoints.FirstOrDefault();
            // te is non-null here because the list is known to be non-empty; when the head is
            // already unsecured the sorted order is kept.
            if (te?.SecurityMode != MessageSecurityMode.None)
            {
                // look for an unsecured endpoint.
                if (orderedEndpoints.Any(e => e.SecurityMode == MessageSecurityMode.None))
                {
                    // Only the first unsecured endpoint in sorted order is moved; any other
                    // unsecured endpoints stay where the sort put them.
                    var most = orderedEndpoints.FirstOrDefault(e => e.SecurityMode == MessageSecurityMode.None);
                    orderedEndpoints.Remove(most);
                    // Remove followed by Insert at index 0 keeps the count and shifts every
                    // endpoint that was ahead of it back by one place.
                    orderedEndpoints.Insert(0, most);
                }
            }

            return orderedEndpoints;
        }
        #endregion

        #region OVERRIDES

        /// <summary>
        /// FinishedResubscribing is false while this runs and is set true on both the normal and
        /// the early exit.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems: " + this.Subscriptions.Count);
            FinishedResubscribing = false;
            // The items are copied into new lists so that clearing the subscriptions cannot empty
            // them before they are added again.
            Dictionary<ISubscription, List<EItem>> servSubscriptions = new Dictionary<ISubscription, List<EItem>>();
            foreach (ISubscription subscription in Subscriptions)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                servSubscriptions.Add(subscription, new List<EItem>(subscription.Items));
            }
            ClearSubscriptions();

            foreach (KeyValuePair<ISubscription, List<EItem>> pair in servSubscriptions)
            {
                // Subscriptions whose name contains "system" in any letter case are dropped and
                // not recreated.
                if (pair.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }

                bool isEvent = false;
                // AddSubscription reports through isEvent whether the new subscription is an event
                // subscription; only data subscriptions get the data-change handler.
                ISubscription tsub = AddSubscription(pair.Key, ref isEvent);
                if (tsub == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    continue;
                }

                if (!isEvent)
                {
                    //Add the on data change event for this subscription.
                    AddDataChangedEvent(tsub);
                }

                try
                {
                    // AddItems runs only when there are items; an empty subscription goes straight
                    // to EnableItems with an empty list. On failure, items left in the Fail state
                    // are removed from ActiveItems.
                    if (pair.Value.Count > 0 && !tsub.AddItems(pair.Value))
                    {
                        //We need to clear the items which were added.
                        this.ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                        //We need to remove this resource info and try again.
                        if (pair.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                        {
                            // When every item failed, the head of the first item's ResourceInfo
                            // queue is moved to the back of the server's queue if it is not
                            // already there, and the method returns at once, so subscriptions
                            // later in the snapshot are not recreated in this call.
                            ResourceInfo item = pair.Value.First().ResourceInfo.Dequeue();

                            //Put it on the back.
                            this.ResourceInfo.EnqueueIfUnique(item);

                            //Over and out.
                            FinishedResubscribing = true;
                            return;
                        }
                    }
                    // Only items flagged Enabled are passed here.
                    tsub.EnableItems(pair.Value.Where(i => i.Enabled).ToList(), true);
                }
                catch (Exception ex)
                {
                    // An exception for one subscription is logged and the loop moves on to the
                    // next one.
                    LogTrace.WriteError("17020702 There was a problem in resubscibe items. Exception: " + ex.Message);
                }
            }
            FinishedResubscribing = true;
            LogTrace.WriteMethodLog(false, "ReSubscribeItems: " + this.Subscriptions.Count);
        }
        /// <summary>
        /// Each inner subscription is disposed before the base class clears the collection; the
        /// null-conditional skips a subscription with no inner subscription.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            foreach (ISubscription sub in Subscriptions)
            {
                (sub as UASubscriptionOLD).InnerSubscription?.Dispose();
            }
            base.ClearSubscriptions();
        }


        /// <summary>
        /// Unhooks both handlers of the data path: the UA subscription's handler on the session
        /// notification and this server's SubscriptionDataChanged. Removing a newly built
        /// DataChange delegate works because delegate equality compares target and method. Errors
        /// are logged and not rethrown.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            try
            {
                m_session.Notification -= (subscription as UASubscriptionOLD).OnDataChange;
                subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred removing the datachanged event for subscription: " + subscription.Name + " Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Works in two passes: the status bits (mask 252) choose the code, then the low two bits
        /// (mask 3) set its LimitBits. Example: 86 &amp; 252 = 84 gives
        /// UncertainEngineeringUnitsExceeded and 86 &amp; 3 = 2 gives LimitBits.High; 193 gives
        /// Good with LimitBits.Low.
        /// </summary>
        public static StatusCode GetQualityCode(short quality)
        {
            // Quality flag code can contain various data encoded into a single value...

            StatusCode qc = StatusCodes.Good;

            // A status value that matches no case, such as 36, leaves the code as Good.
            switch (quality & Qualities.OPC_STATUS_MASK)
            {
                case Qualities.OPC_QUALITY_GOOD:
                    qc = StatusCodes.Good;
                    break;
                case Qualities.OPC_QUALITY_LOCAL_OVERRIDE:
                    qc = StatusCodes.GoodLocalOverride;
                    break;
                case Qualities.OPC_QUALITY_BAD:
                    qc = StatusCodes.Bad;
                    break;
                case Qualities.OPC_QUALITY_SUB_NORMAL:
                    qc = StatusCodes.UncertainSubNormal;
                    break;
                case Qualities.OPC_QUALITY_EGU_EXCEEDED:
                    qc = StatusCodes.UncertainEngineeringUnitsExceeded;
                    break;
                case Qualities.OPC_QUALITY_SENSOR_CAL:
                    qc = StatusCodes.UncertainSensorNotAccurate;
                    break;
                case Qualities.OPC_QUALITY_LAST_USABLE:
                    qc = StatusCodes.UncertainLastUsableValue;
                    break;
                case Qualities.OPC_QUALITY_UNCERTAIN:
                    qc = StatusCodes.Uncertain;
                    break;
                case Qualities.OPC_QUALITY_CONFIG_ERROR:
                    qc = StatusCodes.BadConfigurationError;
                    break;
                case Qualities.OPC_QUALITY_NOT_CONNECTED:
                    qc = StatusCodes.BadNotConnected;
                    break;
                case Qualities.OPC_QUALITY_DEVICE_FAILURE:
                    qc = StatusCodes.BadDeviceFailure;
                    break;
                case Qualities.OPC_QUALITY_SENSOR_FAILURE:
                    qc = StatusCodes.BadSensorFailure;
                    break;
                case Qualities.OPC_QUALITY_COMM_FAILURE:
                    qc = StatusCodes.BadCommunicationError;
                    break;
                case Qualities.OPC_QUALITY_OUT_OF_SERVICE:
                    qc = StatusCodes.BadOutOfService;
                    break;
                case Qualities.OPC_QUALITY_WAITING_FOR_INITIAL_DATA:
                    qc = StatusCodes.BadWaitingForInitialData;
                    break;
                // LAST_KNOWN maps to the same BadOutOfService code as OUT_OF_SERVICE.
                case Qualities.OPC_QUALITY_LAST_KNOWN:
                    qc = StatusCodes.BadOutOfService;
                    break;
            }

            // A limit value of 0 (OPC_LIMIT_OK) matches no case, so the chosen code keeps its own
            // LimitBits.
            switch (quality & Qualities.OPC_LIMIT_MASK)
            {
                case Qualities.OPC_LIMIT_LOW:
                    qc.LimitBits = LimitBits.Low;
                    break;
                case Qualities.OPC_LIMIT_HIGH:
                    qc.LimitBits = LimitBits.High;
                    break;
                case Qualities.OPC_LIMIT_CONST:
                    qc.LimitBits = LimitBits.Constant;
                    break;
            }

            return qc;        
        }

        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails _details)
        {
            var useProcessedRequest = false;
            if (useProcessedRequest)
            {
                Opc.Uaold.HistoryReadDetails processdetails = new ReadProcessedDetails();
                (processdetails as ReadProcessedDetails).StartTime = _details.StartTime.ToUniversalTime();
                (processdetails as ReadProcessedDetails).EndTime = _details.EndTime.ToUniversalTime();
                (processdetails as ReadProcessedDetails).ProcessingInterval = _details.SampleInterval;
                (processdetails as ReadProcessedDetails).AggregateConfiguration.UseSlopedExtrapolation = _details.UseSlopedExtrapolation;


                INode agg = null;
                //Find the supported aggregate whose id matches the requested one.
                foreach (INode a in ReturnSupportedAggregates())
                {
                    try
                    {
                        if (int.Parse(a.NodeId.Identifier.ToString()) == _details.Aggregate)
                        {
                            agg = a;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("21090801 - There was an exception trying to parse the aggregate. Exception: " + e.Message);
                    }
                }
                if (agg == null)
                {
                    LogTrace.WriteError("21090801.1 - There was an error trying to find the aggregate.");
                }

                try
                {
                    NodeId node = (NodeId)agg.NodeId;
                    (processdetails as ReadProcessedDetails).AggregateType.Add(node);

                    (processdetails as ReadProcessedDetails).AggregateConfiguration.UseServerCapabilitiesDefaults = true;
                }
                catch(Exception)
                {

                }

                return HistoryRead(Items, processdetails, null);
            }
            else
            {
                return HistoryReadRaw(Items, _details);
            }
        }

        /// <summary>
        /// Builds raw-read details from the caller's window and bounds flag, then hands them with
        /// the items to HistoryRead, whose list is returned unchanged.
        /// </summary>
        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails historydetails)
        {
            LogTrace.WriteInfo("20120405 - HistoryReadRaw start time: " + historydetails.StartTime.ToString() + ", end time: " + historydetails.EndTime.ToString() + " " + historydetails.Maxvaluestoreturn.ToString());


            ReadRawModifiedDetails details = new ReadRawModifiedDetails();
            details.ReturnBounds = historydetails.ReturnBounds;
            // IsReadModified false asks for the stored raw values rather than modified history.
            details.IsReadModified = false;
            // ToUniversalTime treats an Unspecified-kind DateTime as local time, so a window given
            // in UTC must carry the UTC kind to be read as intended.
            details.StartTime = historydetails.StartTime.ToUniversalTime();
            details.EndTime = historydetails.EndTime.ToUniversalTime();
            LogTrace.WriteInfo("20120406 - HistoryReadRaw start time: " + details.StartTime.ToString() + ", end time: " + details.EndTime.ToString());
            // In OPC UA, zero values per node means the server applies no count limit, so the
            // whole window is requested.
            details.NumValuesPerNode = 0;
            
            var temp = HistoryRead(Items, details);

            LogTrace.WriteInfo("20120407 - HistoryReadRaw start time: " + temp.Count.ToString());

            return temp;
        }
        #endregion

        #region XML_SERIALIZATION
        /// <summary>
        /// IXmlSerializable allows GetSchema to return null; no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element layout that WriteXml produces: the attributes rebuild the
        /// ApplicationDescription passed to Initialize, then the child item elements become entries
        /// in Items. Any Branch child makes the read throw NotImplementedException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            string alias = reader.GetAttribute("Alias");
            string url = reader.GetAttribute("URL");
            string name = reader.GetAttribute("Name");

            this.Alias = alias;

            // Name becomes both the application name and UserFriendlyName, and URL becomes the
            // only discovery URL.
            ApplicationDescription descr = new ApplicationDescription();
            descr.ApplicationName = name;
            descr.DiscoveryUrls.Add(url);

            this.Initialize(descr);
            this.UserFriendlyName = name;

            // A self-closing element has no children, so reading stops after the attributes.
            if (reader.IsEmptyElement) return;
            reader.ReadStartElement();

            reader.MoveToContent();
            if (reader.LocalName == "Branch")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Branch")
                {
                    throw new NotImplementedException("Deserializing of UA Branches are not supported at this time.  Remove the branches from the XML file.");
                }
            }
            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                // Elements whose name ends in "Item" are read one after another until a different
                // node is reached.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem item;

                    if (reader.LocalName == "DiagnosticItem")
                        item = new DiagnosticItem();

                    else
                        item = new UAItem();

                    // The serializer is built for the concrete type picked from the element name,
                    // so the matching class is deserialized.
                    XmlSerializer ser = new XmlSerializer(item.GetType());
                    item = ser.Deserialize(reader) as EItem;

                    if (item is DiagnosticItem)
                    {
                        // A diagnostic item is not kept as read: GetDiagnosticItem supplies the
                        // item for that diagnostic type, and only the Alias from the XML is copied
                        // onto it.
                        DiagnosticItem newdi = GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        newdi.Alias = item.Alias;
                        item = newdi;
                    }
                    else
                    {
                        // A regular item is attached to this server and given a directory path
                        // made of the server's own path plus one entry named by the item's
                        // UserFriendlyName.
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(this.DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(this.GetType(), item.UserFriendlyName));
                    }

                    // Items are keyed by GetItemIdentifier.
                    this.Items.Add(item.GetItemIdentifier(), item);
                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes the Type, Name, Alias and URL attributes that ReadXml looks for, then each branch
        /// and each item as its own child element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("Name", this.UserFriendlyName);
            writer.WriteAttributeString("Alias", this.Alias);
            writer.WriteAttributeString("URL", this.Url);

            XmlSerializer ser = null;

            //write branches.
            foreach (KeyValuePair<string, EBranch> p in this.Branches)
            {
                // Diagnostic and virtual branches are skipped and not written.
                if (p.Value is DiagnosticBranch || p.Value is VirtualBranch) continue;

                // Each element gets a serializer for its runtime type, so the members of a
                // subclass are written too.
                ser = new XmlSerializer(p.Value.GetType());
                ser.Serialize(writer, p.Value);
            }

            //write items.
            foreach (KeyValuePair<string, EItem> k in this.Items)
            {
                ser = new XmlSerializer(k.Value.GetType());
                ser.Serialize(writer, k.Value);
            }
        }
        #endregion
        #region HELPER_FUNCTIONS

        /// <summary>
        /// Builds a browse reference for a string node id in the given namespace, with the id as
        /// browse name and name as display text. The index is cast to ushort, so it must lie in 0
        /// to 65535.
        /// </summary>
        public static ReferenceDescription CreateReferenceDescription(int namespaceindex, string id, string name)
        {
            Opc.Uaold.ReferenceDescription rd = new Opc.Uaold.ReferenceDescription();
            rd.NodeId = new ExpandedNodeId(id, (ushort)namespaceindex);
            rd.BrowseName = new QualifiedName(id);
            rd.DisplayName = new LocalizedText(name);
            return rd;
        }
        #endregion
        /// <summary>
        /// OPC UA object type ids for the base event, condition, alarm and audit event types.
        /// </summary>
        public static NodeId[] KnownEventTypes = new NodeId[]
        {
            Opc.Uaold.ObjectTypeIds.BaseEventType,
            Opc.Uaold.ObjectTypeIds.ConditionType,
            Opc.Uaold.ObjectTypeIds.DialogConditionType,
            Opc.Uaold.ObjectTypeIds.AlarmConditionType,
            Opc.Uaold.ObjectTypeIds.ExclusiveLimitAlarmType,
            Opc.Uaold.ObjectTypeIds.NonExclusiveLimitAlarmType,
            Opc.Uaold.ObjectTypeIds.AuditEventType,
            Opc.Uaold.ObjectTypeIds.AuditUpdateMethodEventType,
        };
        #region NESTED TYPES
        /// <summary>
        /// Masks and values for the classic OPC quality word: bits 7 and 6 hold the quality (mask
        /// 192), bits 7 to 2 hold the quality with its substatus (mask 252) and bits 1 and 0 hold
        /// the limit (mask 3). Example: LOCAL_OVERRIDE 216 is GOOD 192 plus substatus 24.
        /// </summary>
        public static class Qualities
        {
            public const short OPC_QUALITY_MASK = 192;
            public const short OPC_STATUS_MASK = 252;
            public const short OPC_LIMIT_MASK = 3;

            public const short OPC_QUALITY_BAD = 0;
            public const short OPC_QUALITY_UNCERTAIN = 64;
            public const short OPC_QUALITY_GOOD = 192;

            public const short OPC_QUALITY_CONFIG_ERROR = 4;
            public const short OPC_QUALITY_NOT_CONNECTED = 8;
            public const short OPC_QUALITY_DEVICE_FAILURE = 12;
            public const short OPC_QUALITY_SENSOR_FAILURE = 16;
            public const short OPC_QUALITY_LAST_KNOWN = 20;
            public const short OPC_QUALITY_COMM_FAILURE = 24;
            public const short OPC_QUALITY_OUT_OF_SERVICE = 28;
            public const short OPC_QUALITY_WAITING_FOR_INITIAL_DATA = 32;
            public const short OPC_QUALITY_LAST_USABLE = 68;
            public const short OPC_QUALITY_SENSOR_CAL = 80;
            public const short OPC_QUALITY_EGU_EXCEEDED = 84;
            public const short OPC_QUALITY_SUB_NORMAL = 88;
            public const short OPC_QUALITY_LOCAL_OVERRIDE = 216;

            public const short OPC_LIMIT_OK = 0;
            public const short OPC_LIMIT_LOW = 1;
            public const short OPC_LIMIT_HIGH = 2;
            public const short OPC_LIMIT_CONST = 3;
        }
        /// <summary>
        /// Each member is a distinct bit, so values combine; Objects | Types is 0x06. No member has
        /// the value zero.
        /// </summary>
        [Flags]
        public enum UaBrowseType
        {
            /// <summary>
            /// Browse the all branches in the objects folder.
            /// </summary>
            Objects = 0x02,

            /// <summary>
            /// Browse the all branches in the types folder.
            /// </summary>
            Types = 0x04,

            /// <summary>
            /// Browse the all branches in the views folder.
            /// 
            /// </summary>
            Views = 0x08,

            /// <summary>
            /// Browse the root of the tree.
            /// </summary>
            Root = 0x10
        }
        #endregion
    }
}
#pragma warning restore 1591

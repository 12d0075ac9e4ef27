/*
 * Part of the UAServer class, covering quality mapping, history reads, XML persistence and
 * alarm-and-condition subscriptions. GetQualityCode and the nested Qualities constants turn a
 * 16-bit quality word into an OPC UA StatusCode with limit bits. HistoryReadProcessed and
 * HistoryReadRaw translate a HistoryReadDetails into UA read details and pass them with the items
 * to HistoryRead. ReadXml rebuilds the server's identity and items from attributes and child
 * elements, and WriteXml writes the matching form. UpdateFilter puts an alarm item back into its
 * subscription and then asks the server for a condition refresh.
 */
using Google.Protobuf.Collections;
using Google.Protobuf.WellKnownTypes;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using static Resources.FilterDefinition;
using Browser = Opc.Ua.Client.Browser;


namespace Resources
{
    public partial class UAServer : EServer, IXmlSerializable, IHistorical, IAlarmsConditions
    {
        /// <summary>
        /// The quality and status masks combine to 0xFC, so bits 2 to 7 choose the base code and
        /// bits 0 and 1 choose the limit. For example, 0xC1 yields 0xC0 (Good) plus LimitBits.Low,
        /// and 0xD8 yields GoodLocalOverride. Unlisted combinations stay Good, and OPC_LIMIT_OK
        /// leaves the limit bits untouched.
        /// </summary>
        public static Opc.Ua.StatusCode GetQualityCode(short quality)
        {
            Opc.Ua.StatusCode q = Opc.Ua.StatusCodes.Good;

            switch (quality & (Qualities.OPC_QUALITY_MASK | Qualities.OPC_STATUS_MASK))
            {
                case Qualities.OPC_QUALITY_GOOD: { q = Opc.Ua.StatusCodes.Good; break; }
                case Qualities.OPC_QUALITY_LOCAL_OVERRIDE: { q = Opc.Ua.StatusCodes.GoodLocalOverride; break; }
                case Qualities.OPC_QUALITY_UNCERTAIN: { q = Opc.Ua.StatusCodes.Uncertain; break; }
                case Qualities.OPC_QUALITY_SUB_NORMAL: { q = Opc.Ua.StatusCodes.UncertainSubNormal; break; }
                case Qualities.OPC_QUALITY_EGU_EXCEEDED: { q = Opc.Ua.StatusCodes.UncertainEngineeringUnitsExceeded; break; }
                case Qualities.OPC_QUALITY_SENSOR_CAL: { q = Opc.Ua.StatusCodes.UncertainSensorNotAccurate; break; }
                case Qualities.OPC_QUALITY_LAST_USABLE: { q = Opc.Ua.StatusCodes.UncertainLastUsableValue; break; }
                case Qualities.OPC_QUALITY_BAD: { q = Opc.Ua.StatusCodes.Bad; break; }
                case Qualities.OPC_QUALITY_CONFIG_ERROR: { q = Opc.Ua.StatusCodes.BadConfigurationError; break; }
                case Qualities.OPC_QUALITY_NOT_CONNECTED: { q = Opc.Ua.StatusCodes.BadNotConnected; break; }
                case Qualities.OPC_QUALITY_DEVICE_FAILURE: { q = Opc.Ua.StatusCodes.BadDeviceFailure; break; }
                case Qualities.OPC_QUALITY_SENSOR_FAILURE: { q = Opc.Ua.StatusCodes.BadSensorFailure; break; }
                // LAST_KNOWN and OUT_OF_SERVICE both map to BadOutOfService.
                case Qualities.OPC_QUALITY_LAST_KNOWN: { q = Opc.Ua.StatusCodes.BadOutOfService; break; }
                case Qualities.OPC_QUALITY_COMM_FAILURE: { q = Opc.Ua.StatusCodes.BadNoCommunication; break; }
                case Qualities.OPC_QUALITY_OUT_OF_SERVICE: { q = Opc.Ua.StatusCodes.BadOutOfService; break; }
                case Qualities.OPC_QUALITY_WAITING_FOR_INITIAL_DATA: { q = Opc.Ua.StatusCodes.BadWaitingForInitialData; break; }
            }

            switch (quality & Qualities.OPC_LIMIT_MASK)
            {
                case Qualities.OPC_LIMIT_LOW: { q.LimitBits = LimitBits.Low; break; }
                case Qualities.OPC_LIMIT_HIGH: { q.LimitBits = LimitBits.High; break; }
                case Qualities.OPC_LIMIT_CONST: { q.LimitBits = LimitBits.Constant; break; }
            }

            return q;
        }

        /// <summary>
        /// Looks up the requested aggregate among ReturnSupportedAggregates by its numeric
        /// identifier, then issues a processed read with start and end times converted to UTC.
        /// </summary>
        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails _details)
        {
            List<HistoricalValues> history = null;
            ReadProcessedDetails details = new ReadProcessedDetails();
            details.StartTime = _details.StartTime.ToUniversalTime();
            details.EndTime = _details.EndTime.ToUniversalTime();
            details.ProcessingInterval = (double)_details.SampleInterval;
            details.AggregateConfiguration.UseSlopedExtrapolation = _details.UseSlopedExtrapolation;

            // Determine the correct opcaggregate

            INode node = default;

            foreach (var item in ReturnSupportedAggregates())
            {
                try
                {
                    // int.Parse throws on identifiers that are not integers. The error is logged
                    // and the search moves on to the next aggregate.
                    if (int.Parse(item.NodeId.Identifier.ToString()) == _details.Aggregate)
                    {
                        node = item;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("21090801 - There was an exception trying to parse the aggregate. Exception: " + ex.Message);
                }
            }

            // A missing aggregate is only logged, and execution continues.
            if (node == null)
            {
                Debugging.LogTrace.WriteError("21090801.1 - There was an error trying to find the aggregate.");
            }

            try
            {
                // When node is null, reading _node.NodeId throws and the empty catch skips both
                // settings, so the read goes ahead with no aggregate type added.
                var _node = node;

                details.AggregateType.Add((NodeId)_node.NodeId);

                details.AggregateConfiguration.UseServerCapabilitiesDefaults = true;
            }
            catch (Exception)
            {

            }

            history = HistoryRead(Items, details, null);
            return history;
        }

        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails historydetails)
        {

            Debugging.LogTrace.WriteInfo(("20120405 - HistoryReadRaw start time: " + historydetails.StartTime.ToString() + ", end time: " + historydetails.EndTime.ToString() + " " + historydetails.Maxvaluestoreturn.ToString()));

            ReadRawModifiedDetails raw = new ReadRawModifiedDetails();
            raw.ReturnBounds = historydetails.ReturnBounds;
            // IsReadModified false asks for raw values rather than modification records.
            raw.IsReadModified = false;
            raw.StartTime = historydetails.StartTime.ToUniversalTime();
            raw.EndTime = historydetails.EndTime.ToUniversalTime();
            Debugging.LogTrace.WriteInfo(("20120406 - HistoryReadRaw start time: " + raw.StartTime.ToString() + ", end time: " + raw.EndTime.ToString()));
            // A NumValuesPerNode of 0 places no per-node limit on the values returned.
            raw.NumValuesPerNode = 0;

            var result = HistoryRead(Items, raw);

            // The null-conditional lets a null result be logged without throwing.
            Debugging.LogTrace.WriteInfo(("20120407 - HistoryReadRaw start time: " + result?.Count));

            return result;
        }

        /// <summary>
        /// Layout of the quality word: 0xC0 selects the quality in bits 6 and 7, 0xFC the quality
        /// with its substatus in bits 2 to 7, and 0x03 the limit in bits 0 and 1. The status values
        /// already include their quality bits. For example, LAST_USABLE 0x44 is uncertain 0x40 plus
        /// substatus 0x04.
        /// </summary>
        public static class Qualities
        {
            public const short OPC_QUALITY_MASK = 0xC0;
            public const short OPC_STATUS_MASK = 0xFC;
            public const short OPC_LIMIT_MASK = 0x3;
            //	Individual bit enumeration
            public const short OPC_QUALITY_BAD = 0x00;
            public const short OPC_QUALITY_UNCERTAIN = 0x40;
            public const short OPC_QUALITY_GOOD = 0xC0;
            public const short OPC_QUALITY_CONFIG_ERROR = 0x04;
            public const short OPC_QUALITY_NOT_CONNECTED = 0x08;
            public const short OPC_QUALITY_DEVICE_FAILURE = 0x0C;
            public const short OPC_QUALITY_SENSOR_FAILURE = 0x10;
            public const short OPC_QUALITY_LAST_KNOWN = 0x14;
            public const short OPC_QUALITY_COMM_FAILURE = 0x18;
            public const short OPC_QUALITY_OUT_OF_SERVICE = 0x1C;
            public const short OPC_QUALITY_WAITING_FOR_INITIAL_DATA = 0x20;
            public const short OPC_QUALITY_LAST_USABLE = 0x44;
            public const short OPC_QUALITY_SENSOR_CAL = 0x50;
            public const short OPC_QUALITY_EGU_EXCEEDED = 0x54;
            public const short OPC_QUALITY_SUB_NORMAL = 0x58;
            public const short OPC_QUALITY_LOCAL_OVERRIDE = 0xD8;
            public const short OPC_LIMIT_OK = 0x00;
            public const short OPC_LIMIT_LOW = 0x01;
            public const short OPC_LIMIT_HIGH = 0x02;
            public const short OPC_LIMIT_CONST = 0x03;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the server identity from attributes, with Description falling back to Name, and
        /// initializes the server from it. It then reads consecutive Item and DiagnosticItem
        /// children into Items. The Type attribute is read but does not choose the class.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string itemname = reader.GetAttribute("Type");
            string alias = reader.GetAttribute("Alias");

            string url = reader.GetAttribute("URL");
            string name = reader.GetAttribute("Name");
            string description = reader.GetAttribute("Description");

            if (String.IsNullOrEmpty(description))
            {
                description = name;
            }
            Alias = alias;

            ApplicationDescription appDescription = new ApplicationDescription();
            appDescription.ApplicationName = description;
            appDescription.DiscoveryUrls.Add(url);

            this.Initialize(appDescription);
            this.UserFriendlyName = name;

            // An empty element has no children to read.
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();
            reader.MoveToContent();

            // Any Branch child makes loading throw NotImplementedException.
            if (reader.LocalName == "Branch")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Branch")
                {
                    throw new NotImplementedException("Deserializing of UA Branches are not supported at this time.  Remove the branches from the XML file.");

                }
            }

            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                // The loop takes every consecutive element whose name ends in Item. The element
                // name alone decides whether DiagnosticItem or UAItem is the serializer type.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem q;
                    if (reader.LocalName == "DiagnosticItem")
                        q = new DiagnosticItem();
                    else
                        q = new UAItem();

                    XmlSerializer serializer = new XmlSerializer(q.GetType());
                    q = serializer.Deserialize(reader) as EItem;

                    //Convert the item to its correct type
                    if (q is DiagnosticItem)
                    {
                        // A deserialized DiagnosticItem is replaced by the one GetDiagnosticItem
                        // returns for its DiagnosticType, and only Alias is carried over.
                        var diagnosticItem = GetDiagnosticItem((q as DiagnosticItem).DiagnosticType);

                        diagnosticItem.Alias = q.Alias;

                        q = diagnosticItem;
                    }
                    else
                    {
                        // UA items get this server as Server and Parent. Their directory path is
                        // the server's path plus one entry for the item's own name.
                        q.Server = this;
                        q.Parent = this;
                        q.DirectoryPath.AddRange(DirectoryPath);
                        q.DirectoryPath.Add(new BrowseObject(this.GetType(), q.UserFriendlyName));
                    }

                    this.Items.Add(q.GetItemIdentifier(), q);
                    reader.MoveToContent();
                    reader.Read();
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Type holds the runtime class name. ReadXml reads it but builds the server from the
            // other attributes.
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("Description", Description);

            // Diagnostic and virtual branches are left out of the file, and so are the browsed UA branches: ReadXml
            // reads no branches back (they are browsed again from the server), and UABranch has no XML form.
            foreach (var item in Branches)
            {
                //If a branch is virtual we do not output it
                if (item.Value is DiagnosticBranch || item.Value is VirtualBranch || item.Value is UABranch)
                {
                    continue;
                }

                XmlSerializer ser = new XmlSerializer(item.Value.GetType());
                ser.Serialize(writer, item.Value);
            }

            // Each item is serialized with a serializer for its runtime type, so its element name
            // comes from that type's XML mapping.
            foreach (var item in Items)
            {
                XmlSerializer ser = new XmlSerializer(item.Value.GetType());
                ser.Serialize(writer, item.Value);
            }
        }


        /// <summary>
        /// Computed once, when the type is initialized, from the executable's file name without its
        /// extension.
        /// </summary>
        private static string m_sessioname = System.IO.Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);


        /// <summary>
        /// Builds a reference with a string identifier in the given namespace. BrowseName uses id,
        /// and only DisplayName uses name. The namespace index is cast to ushort, so it has to fit
        /// in 0 to 65535.
        /// </summary>
        public static ReferenceDescription CreateReferenceDescription(int namespaceindex, String id, string name)
        {
            ReferenceDescription reference = new ReferenceDescription();
            reference.NodeId = new ExpandedNodeId(id, (ushort)namespaceindex);
            reference.BrowseName = new QualifiedName(id);
            reference.DisplayName = new LocalizedText(name);

            return reference;
        }

        /// <summary>
        /// Bit flags, so values combine; for example, Objects | Types is 0x06.
        /// </summary>
        [Flags]
        public enum UaBrowseType
        {
            Objects = 0x02,
            Types = 0x04,
            Views = 0x08,
            Root = 0x10
        };

        public void ConditionRefresh(UAItem area)
        {
            // Calls ConditionRefresh on the ConditionType node with the server-side id of the
            // item's subscription, and discards the returned outputs. The area's Subscription has
            // to be a UASubscription, or the cast yields null before InnerSubscription is read.
            IList<object> output = m_session.Call(
                ObjectTypeIds.ConditionType,
                MethodIds.ConditionType_ConditionRefresh,
                new Variant((area.Subscription as UASubscription).InnerSubscription.Id));
        }

        public void SubscribeToAllEvents(EBranch area, bool unsubscribe)
        {
            throw new NotImplementedException();
        }



        public void SubscribeToSimpleEvents(bool unsubscribe)
        {
            // Does nothing for either value of unsubscribe.
            return;
        }

        public void SubscribeToEvents(object sourceId, uint subscriptionId, EBranch area, bool unsubscribe)
        {
            throw new NotImplementedException();
        }

        public EItem SubscribeToEvents(EBranch area, bool unsubscribe)
        {
            // A branch that is not a UABranch reaches the overload as null.
            return SubscribeToEvents(area as UABranch);
        }

        /// <summary>
        /// Removes the item, makes sure this server knows the subscription, adds the item back as
        /// an alarm item and enables it. It then calls ConditionRefresh, so the server resends the
        /// states of current conditions.
        /// </summary>
        public void UpdateFilter(UAItem uAItem, FilterDefinition filterDefinition)
        {
            var subscription = uAItem.Subscription as UASubscription;

            // The item has to be removed before it is re-added
            subscription.RemoveItems(new List<EItem>() { uAItem });

            // Subscriptions is checked by subscription name. A subscription missing from it is
            // added before the item goes back in.
            if (!Subscriptions.ContainsKey(subscription.Name))
            {
                AddSubscription(subscription);
            }

            subscription.AddACItems(new List<UAItem>() { uAItem });

            subscription.EnableItems(new List<EItem>() { uAItem }, true);

            ConditionRefresh(uAItem);
        }

    }
}

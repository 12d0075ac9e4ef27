// Stands in for the OPC UA .NET stack: the structures that the services exchange (Part 4), each with its collection.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public partial class ReferenceDescription
    {
        public ReferenceDescription() { ReferenceTypeId = Opc.Ua.NodeId.Null; NodeId = ExpandedNodeId.Null; BrowseName = QualifiedName.Null; DisplayName = LocalizedText.Null; TypeDefinition = ExpandedNodeId.Null; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IsForward { get; set; }
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
        public ExpandedNodeId TypeDefinition { get; set; }
    }

    public partial class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
        public ReferenceDescriptionCollection() { }
        public ReferenceDescriptionCollection(int capacity) : base(capacity) { }
        public ReferenceDescriptionCollection(IEnumerable<ReferenceDescription> items) : base(items) { }
    }

    public partial class BrowseDescription
    {
        public BrowseDescription() { NodeId = Opc.Ua.NodeId.Null; ReferenceTypeId = Opc.Ua.NodeId.Null; }
        public NodeId NodeId { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public uint ResultMask { get; set; }
        public object Handle { get; set; }
    }

    public partial class BrowseDescriptionCollection : List<BrowseDescription>
    {
        public BrowseDescriptionCollection() { }
        public BrowseDescriptionCollection(int capacity) : base(capacity) { }
        public BrowseDescriptionCollection(IEnumerable<BrowseDescription> items) : base(items) { }
    }

    public partial class BrowseResult
    {
        public BrowseResult() { References = new ReferenceDescriptionCollection(); }
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public ReferenceDescriptionCollection References { get; set; }
    }

    public partial class BrowseResultCollection : List<BrowseResult>
    {
        public BrowseResultCollection() { }
        public BrowseResultCollection(int capacity) : base(capacity) { }
        public BrowseResultCollection(IEnumerable<BrowseResult> items) : base(items) { }
    }

    public partial class ViewDescription
    {
        public ViewDescription() { ViewId = Opc.Ua.NodeId.Null; }
        public NodeId ViewId { get; set; }
        public DateTime Timestamp { get; set; }
        public uint ViewVersion { get; set; }
        public object Handle { get; set; }
    }

    public partial class ViewDescriptionCollection : List<ViewDescription>
    {
        public ViewDescriptionCollection() { }
        public ViewDescriptionCollection(int capacity) : base(capacity) { }
        public ViewDescriptionCollection(IEnumerable<ViewDescription> items) : base(items) { }
    }

    public partial class ReadValueId
    {
        public ReadValueId() { NodeId = Opc.Ua.NodeId.Null; AttributeId = Attributes.Value; DataEncoding = QualifiedName.Null; ParsedIndexRange = NumericRange.Empty; }
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public string IndexRange { get; set; }
        public QualifiedName DataEncoding { get; set; }
        public object Handle { get; set; }
        public bool Processed { get; set; }
        public NumericRange ParsedIndexRange { get; set; }
    }

    public partial class ReadValueIdCollection : List<ReadValueId>
    {
        public ReadValueIdCollection() { }
        public ReadValueIdCollection(int capacity) : base(capacity) { }
        public ReadValueIdCollection(IEnumerable<ReadValueId> items) : base(items) { }
    }

    public partial class WriteValue
    {
        public WriteValue() { NodeId = Opc.Ua.NodeId.Null; AttributeId = Attributes.Value; Value = new DataValue(); ParsedIndexRange = NumericRange.Empty; }
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public string IndexRange { get; set; }
        public DataValue Value { get; set; }
        public object Handle { get; set; }
        public bool Processed { get; set; }
        public NumericRange ParsedIndexRange { get; set; }
    }

    public partial class WriteValueCollection : List<WriteValue>
    {
        public WriteValueCollection() { }
        public WriteValueCollection(int capacity) : base(capacity) { }
        public WriteValueCollection(IEnumerable<WriteValue> items) : base(items) { }
    }

    public partial class CallMethodRequest
    {
        public CallMethodRequest() { ObjectId = Opc.Ua.NodeId.Null; MethodId = Opc.Ua.NodeId.Null; InputArguments = new VariantCollection(); }
        public NodeId ObjectId { get; set; }
        public NodeId MethodId { get; set; }
        public VariantCollection InputArguments { get; set; }
        public object Handle { get; set; }
        public bool Processed { get; set; }
    }

    public partial class CallMethodRequestCollection : List<CallMethodRequest>
    {
        public CallMethodRequestCollection() { }
        public CallMethodRequestCollection(int capacity) : base(capacity) { }
        public CallMethodRequestCollection(IEnumerable<CallMethodRequest> items) : base(items) { }
    }

    public partial class CallMethodResult
    {
        public CallMethodResult() { InputArgumentResults = new StatusCodeCollection(); InputArgumentDiagnosticInfos = new DiagnosticInfoCollection(); OutputArguments = new VariantCollection(); }
        public StatusCode StatusCode { get; set; }
        public StatusCodeCollection InputArgumentResults { get; set; }
        public DiagnosticInfoCollection InputArgumentDiagnosticInfos { get; set; }
        public VariantCollection OutputArguments { get; set; }
    }

    public partial class CallMethodResultCollection : List<CallMethodResult>
    {
        public CallMethodResultCollection() { }
        public CallMethodResultCollection(int capacity) : base(capacity) { }
        public CallMethodResultCollection(IEnumerable<CallMethodResult> items) : base(items) { }
    }

    public partial class Argument : IEncodeable
    {
        public Argument() { DataType = Opc.Ua.NodeId.Null; ValueRank = ValueRanks.Scalar; ArrayDimensions = new UInt32Collection(); Description = LocalizedText.Null; }
        public string Name { get; set; }
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
        public UInt32Collection ArrayDimensions { get; set; }
        public LocalizedText Description { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(296u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is Argument o && Utils.IsEqual(Name, o.Name) && Utils.IsEqual(DataType, o.DataType) && Utils.IsEqual(ValueRank, o.ValueRank) && Utils.IsEqual(ArrayDimensions, o.ArrayDimensions) && Utils.IsEqual(Description, o.Description));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ArgumentCollection : List<Argument>
    {
        public ArgumentCollection() { }
        public ArgumentCollection(int capacity) : base(capacity) { }
        public ArgumentCollection(IEnumerable<Argument> items) : base(items) { }
    }

    public partial class HistoryReadValueId
    {
        public HistoryReadValueId() { NodeId = Opc.Ua.NodeId.Null; DataEncoding = QualifiedName.Null; ParsedIndexRange = NumericRange.Empty; }
        public NodeId NodeId { get; set; }
        public string IndexRange { get; set; }
        public QualifiedName DataEncoding { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public object Handle { get; set; }
        public bool Processed { get; set; }
        public NumericRange ParsedIndexRange { get; set; }
    }

    public partial class HistoryReadValueIdCollection : List<HistoryReadValueId>
    {
        public HistoryReadValueIdCollection() { }
        public HistoryReadValueIdCollection(int capacity) : base(capacity) { }
        public HistoryReadValueIdCollection(IEnumerable<HistoryReadValueId> items) : base(items) { }
    }

    public partial class HistoryReadResult
    {
        public HistoryReadResult() { HistoryData = ExtensionObject.Null; }
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public ExtensionObject HistoryData { get; set; }
    }

    public partial class HistoryReadResultCollection : List<HistoryReadResult>
    {
        public HistoryReadResultCollection() { }
        public HistoryReadResultCollection(int capacity) : base(capacity) { }
        public HistoryReadResultCollection(IEnumerable<HistoryReadResult> items) : base(items) { }
    }

    public partial class HistoryData : IEncodeable
    {
        public HistoryData() { DataValues = new DataValueCollection(); }
        public DataValueCollection DataValues { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(656u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is HistoryData o && Utils.IsEqual(DataValues, o.DataValues));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class HistoryDataCollection : List<HistoryData>
    {
        public HistoryDataCollection() { }
        public HistoryDataCollection(int capacity) : base(capacity) { }
        public HistoryDataCollection(IEnumerable<HistoryData> items) : base(items) { }
    }

    public partial class HistoryEventFieldList
    {
        public HistoryEventFieldList() { EventFields = new VariantCollection(); }
        public VariantCollection EventFields { get; set; }
    }

    public partial class HistoryEventFieldListCollection : List<HistoryEventFieldList>
    {
        public HistoryEventFieldListCollection() { }
        public HistoryEventFieldListCollection(int capacity) : base(capacity) { }
        public HistoryEventFieldListCollection(IEnumerable<HistoryEventFieldList> items) : base(items) { }
    }

    public partial class HistoryEvent : IEncodeable
    {
        public HistoryEvent() { Events = new HistoryEventFieldListCollection(); }
        public HistoryEventFieldListCollection Events { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(659u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is HistoryEvent o && Utils.IsEqual(Events, o.Events));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class HistoryEventCollection : List<HistoryEvent>
    {
        public HistoryEventCollection() { }
        public HistoryEventCollection(int capacity) : base(capacity) { }
        public HistoryEventCollection(IEnumerable<HistoryEvent> items) : base(items) { }
    }

    public partial class MonitoringParameters
    {
        public MonitoringParameters() { Filter = ExtensionObject.Null; DiscardOldest = true; }
        public uint ClientHandle { get; set; }
        public double SamplingInterval { get; set; }
        public ExtensionObject Filter { get; set; }
        public uint QueueSize { get; set; }
        public bool DiscardOldest { get; set; }
    }

    public partial class MonitoringParametersCollection : List<MonitoringParameters>
    {
        public MonitoringParametersCollection() { }
        public MonitoringParametersCollection(int capacity) : base(capacity) { }
        public MonitoringParametersCollection(IEnumerable<MonitoringParameters> items) : base(items) { }
    }

    public partial class MonitoredItemCreateRequest
    {
        public MonitoredItemCreateRequest() { ItemToMonitor = new ReadValueId(); MonitoringMode = MonitoringMode.Reporting; RequestedParameters = new MonitoringParameters(); }
        public ReadValueId ItemToMonitor { get; set; }
        public MonitoringMode MonitoringMode { get; set; }
        public MonitoringParameters RequestedParameters { get; set; }
        public bool Processed { get; set; }
    }

    public partial class MonitoredItemCreateRequestCollection : List<MonitoredItemCreateRequest>
    {
        public MonitoredItemCreateRequestCollection() { }
        public MonitoredItemCreateRequestCollection(int capacity) : base(capacity) { }
        public MonitoredItemCreateRequestCollection(IEnumerable<MonitoredItemCreateRequest> items) : base(items) { }
    }

    public partial class MonitoredItemModifyRequest
    {
        public MonitoredItemModifyRequest() { RequestedParameters = new MonitoringParameters(); }
        public uint MonitoredItemId { get; set; }
        public MonitoringParameters RequestedParameters { get; set; }
        public bool Processed { get; set; }
    }

    public partial class MonitoredItemModifyRequestCollection : List<MonitoredItemModifyRequest>
    {
        public MonitoredItemModifyRequestCollection() { }
        public MonitoredItemModifyRequestCollection(int capacity) : base(capacity) { }
        public MonitoredItemModifyRequestCollection(IEnumerable<MonitoredItemModifyRequest> items) : base(items) { }
    }

    public partial class MonitoredItemCreateResult
    {
        public MonitoredItemCreateResult() { FilterResult = ExtensionObject.Null; }
        public StatusCode StatusCode { get; set; }
        public uint MonitoredItemId { get; set; }
        public double RevisedSamplingInterval { get; set; }
        public uint RevisedQueueSize { get; set; }
        public ExtensionObject FilterResult { get; set; }
    }

    public partial class MonitoredItemCreateResultCollection : List<MonitoredItemCreateResult>
    {
        public MonitoredItemCreateResultCollection() { }
        public MonitoredItemCreateResultCollection(int capacity) : base(capacity) { }
        public MonitoredItemCreateResultCollection(IEnumerable<MonitoredItemCreateResult> items) : base(items) { }
    }

    public partial class MonitoredItemNotification
    {
        public MonitoredItemNotification() { Value = new DataValue(); }
        public uint ClientHandle { get; set; }
        public DataValue Value { get; set; }
    }

    public partial class MonitoredItemNotificationCollection : List<MonitoredItemNotification>
    {
        public MonitoredItemNotificationCollection() { }
        public MonitoredItemNotificationCollection(int capacity) : base(capacity) { }
        public MonitoredItemNotificationCollection(IEnumerable<MonitoredItemNotification> items) : base(items) { }
    }

    public partial class EventFieldList
    {
        public EventFieldList() { EventFields = new VariantCollection(); }
        public uint ClientHandle { get; set; }
        public VariantCollection EventFields { get; set; }
    }

    public partial class EventFieldListCollection : List<EventFieldList>
    {
        public EventFieldListCollection() { }
        public EventFieldListCollection(int capacity) : base(capacity) { }
        public EventFieldListCollection(IEnumerable<EventFieldList> items) : base(items) { }
    }

    public partial class DataChangeNotification : NotificationData
    {
        public DataChangeNotification() { MonitoredItems = new MonitoredItemNotificationCollection(); DiagnosticInfos = new DiagnosticInfoCollection(); }
        public MonitoredItemNotificationCollection MonitoredItems { get; set; }
        public DiagnosticInfoCollection DiagnosticInfos { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(809u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class DataChangeNotificationCollection : List<DataChangeNotification>
    {
        public DataChangeNotificationCollection() { }
        public DataChangeNotificationCollection(int capacity) : base(capacity) { }
        public DataChangeNotificationCollection(IEnumerable<DataChangeNotification> items) : base(items) { }
    }

    public partial class EventNotificationList : NotificationData
    {
        public EventNotificationList() { Events = new EventFieldListCollection(); }
        public EventFieldListCollection Events { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(914u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class EventNotificationListCollection : List<EventNotificationList>
    {
        public EventNotificationListCollection() { }
        public EventNotificationListCollection(int capacity) : base(capacity) { }
        public EventNotificationListCollection(IEnumerable<EventNotificationList> items) : base(items) { }
    }

    public partial class NotificationMessage
    {
        public NotificationMessage() { NotificationData = new ExtensionObjectCollection(); }
        public uint SequenceNumber { get; set; }
        public DateTime PublishTime { get; set; }
        public ExtensionObjectCollection NotificationData { get; set; }
    }

    public partial class NotificationMessageCollection : List<NotificationMessage>
    {
        public NotificationMessageCollection() { }
        public NotificationMessageCollection(int capacity) : base(capacity) { }
        public NotificationMessageCollection(IEnumerable<NotificationMessage> items) : base(items) { }
    }

    public partial class AggregateConfiguration
    {
        public AggregateConfiguration() { UseServerCapabilitiesDefaults = true; TreatUncertainAsBad = true; PercentDataBad = 100; PercentDataGood = 100; }
        public bool UseServerCapabilitiesDefaults { get; set; }
        public bool TreatUncertainAsBad { get; set; }
        public byte PercentDataBad { get; set; }
        public byte PercentDataGood { get; set; }
        public bool UseSlopedExtrapolation { get; set; }
    }

    public partial class AggregateConfigurationCollection : List<AggregateConfiguration>
    {
        public AggregateConfigurationCollection() { }
        public AggregateConfigurationCollection(int capacity) : base(capacity) { }
        public AggregateConfigurationCollection(IEnumerable<AggregateConfiguration> items) : base(items) { }
    }

    public partial class ApplicationDescription : IEncodeable
    {
        public ApplicationDescription() { ApplicationName = LocalizedText.Null; DiscoveryUrls = new StringCollection(); }
        public string ApplicationUri { get; set; }
        public string ProductUri { get; set; }
        public LocalizedText ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public string GatewayServerUri { get; set; }
        public string DiscoveryProfileUri { get; set; }
        public StringCollection DiscoveryUrls { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(308u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is ApplicationDescription o && Utils.IsEqual(ApplicationUri, o.ApplicationUri) && Utils.IsEqual(ProductUri, o.ProductUri) && Utils.IsEqual(ApplicationName, o.ApplicationName) && Utils.IsEqual(ApplicationType, o.ApplicationType) && Utils.IsEqual(GatewayServerUri, o.GatewayServerUri) && Utils.IsEqual(DiscoveryProfileUri, o.DiscoveryProfileUri) && Utils.IsEqual(DiscoveryUrls, o.DiscoveryUrls));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ApplicationDescriptionCollection : List<ApplicationDescription>
    {
        public ApplicationDescriptionCollection() { }
        public ApplicationDescriptionCollection(int capacity) : base(capacity) { }
        public ApplicationDescriptionCollection(IEnumerable<ApplicationDescription> items) : base(items) { }
    }

    public partial class UserTokenPolicy : IEncodeable
    {
        public UserTokenPolicy() {  }
        public string PolicyId { get; set; }
        public UserTokenType TokenType { get; set; }
        public string IssuedTokenType { get; set; }
        public string IssuerEndpointUrl { get; set; }
        public string SecurityPolicyUri { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(304u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is UserTokenPolicy o && Utils.IsEqual(PolicyId, o.PolicyId) && Utils.IsEqual(TokenType, o.TokenType) && Utils.IsEqual(IssuedTokenType, o.IssuedTokenType) && Utils.IsEqual(IssuerEndpointUrl, o.IssuerEndpointUrl) && Utils.IsEqual(SecurityPolicyUri, o.SecurityPolicyUri));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class UserTokenPolicyCollection : List<UserTokenPolicy>
    {
        public UserTokenPolicyCollection() { }
        public UserTokenPolicyCollection(int capacity) : base(capacity) { }
        public UserTokenPolicyCollection(IEnumerable<UserTokenPolicy> items) : base(items) { }
    }

    public partial class EndpointDescription : IEncodeable
    {
        public EndpointDescription() { Server = new ApplicationDescription(); SecurityMode = MessageSecurityMode.None; SecurityPolicyUri = SecurityPolicies.None; UserIdentityTokens = new UserTokenPolicyCollection(); TransportProfileUri = Profiles.UaTcpTransport; }
        public string EndpointUrl { get; set; }
        public ApplicationDescription Server { get; set; }
        public byte[] ServerCertificate { get; set; }
        public MessageSecurityMode SecurityMode { get; set; }
        public string SecurityPolicyUri { get; set; }
        public UserTokenPolicyCollection UserIdentityTokens { get; set; }
        public string TransportProfileUri { get; set; }
        public byte SecurityLevel { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(312u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is EndpointDescription o && Utils.IsEqual(EndpointUrl, o.EndpointUrl) && Utils.IsEqual(Server, o.Server) && Utils.IsEqual(ServerCertificate, o.ServerCertificate) && Utils.IsEqual(SecurityMode, o.SecurityMode) && Utils.IsEqual(SecurityPolicyUri, o.SecurityPolicyUri) && Utils.IsEqual(UserIdentityTokens, o.UserIdentityTokens) && Utils.IsEqual(TransportProfileUri, o.TransportProfileUri) && Utils.IsEqual(SecurityLevel, o.SecurityLevel));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class EndpointDescriptionCollection : List<EndpointDescription>
    {
        public EndpointDescriptionCollection() { }
        public EndpointDescriptionCollection(int capacity) : base(capacity) { }
        public EndpointDescriptionCollection(IEnumerable<EndpointDescription> items) : base(items) { }
    }

    public partial class BuildInfo : IEncodeable
    {
        public BuildInfo() {  }
        public string ProductUri { get; set; }
        public string ManufacturerName { get; set; }
        public string ProductName { get; set; }
        public string SoftwareVersion { get; set; }
        public string BuildNumber { get; set; }
        public DateTime BuildDate { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(338u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is BuildInfo o && Utils.IsEqual(ProductUri, o.ProductUri) && Utils.IsEqual(ManufacturerName, o.ManufacturerName) && Utils.IsEqual(ProductName, o.ProductName) && Utils.IsEqual(SoftwareVersion, o.SoftwareVersion) && Utils.IsEqual(BuildNumber, o.BuildNumber) && Utils.IsEqual(BuildDate, o.BuildDate));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class BuildInfoCollection : List<BuildInfo>
    {
        public BuildInfoCollection() { }
        public BuildInfoCollection(int capacity) : base(capacity) { }
        public BuildInfoCollection(IEnumerable<BuildInfo> items) : base(items) { }
    }

    public partial class ServerStatusDataType : IEncodeable
    {
        public ServerStatusDataType() { BuildInfo = new BuildInfo(); ShutdownReason = LocalizedText.Null; }
        public DateTime StartTime { get; set; }
        public DateTime CurrentTime { get; set; }
        public ServerState State { get; set; }
        public BuildInfo BuildInfo { get; set; }
        public uint SecondsTillShutdown { get; set; }
        public LocalizedText ShutdownReason { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(862u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is ServerStatusDataType o && Utils.IsEqual(StartTime, o.StartTime) && Utils.IsEqual(CurrentTime, o.CurrentTime) && Utils.IsEqual(State, o.State) && Utils.IsEqual(BuildInfo, o.BuildInfo) && Utils.IsEqual(SecondsTillShutdown, o.SecondsTillShutdown) && Utils.IsEqual(ShutdownReason, o.ShutdownReason));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ServerStatusDataTypeCollection : List<ServerStatusDataType>
    {
        public ServerStatusDataTypeCollection() { }
        public ServerStatusDataTypeCollection(int capacity) : base(capacity) { }
        public ServerStatusDataTypeCollection(IEnumerable<ServerStatusDataType> items) : base(items) { }
    }

    public partial class RequestHeader
    {
        public RequestHeader() { AuthenticationToken = Opc.Ua.NodeId.Null; }
        public NodeId AuthenticationToken { get; set; }
        public DateTime Timestamp { get; set; }
        public uint RequestHandle { get; set; }
        public uint ReturnDiagnostics { get; set; }
        public string AuditEntryId { get; set; }
        public uint TimeoutHint { get; set; }
    }

    public partial class RequestHeaderCollection : List<RequestHeader>
    {
        public RequestHeaderCollection() { }
        public RequestHeaderCollection(int capacity) : base(capacity) { }
        public RequestHeaderCollection(IEnumerable<RequestHeader> items) : base(items) { }
    }

    public partial class ResponseHeader
    {
        public ResponseHeader() { StringTable = new StringCollection(); }
        public DateTime Timestamp { get; set; }
        public uint RequestHandle { get; set; }
        public StatusCode ServiceResult { get; set; }
        public DiagnosticInfo ServiceDiagnostics { get; set; }
        public StringCollection StringTable { get; set; }
    }

    public partial class ResponseHeaderCollection : List<ResponseHeader>
    {
        public ResponseHeaderCollection() { }
        public ResponseHeaderCollection(int capacity) : base(capacity) { }
        public ResponseHeaderCollection(IEnumerable<ResponseHeader> items) : base(items) { }
    }

    public partial class SignatureData : IEncodeable
    {
        public SignatureData() {  }
        public string Algorithm { get; set; }
        public byte[] Signature { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(456u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is SignatureData o && Utils.IsEqual(Algorithm, o.Algorithm) && Utils.IsEqual(Signature, o.Signature));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class SignatureDataCollection : List<SignatureData>
    {
        public SignatureDataCollection() { }
        public SignatureDataCollection(int capacity) : base(capacity) { }
        public SignatureDataCollection(IEnumerable<SignatureData> items) : base(items) { }
    }

    public partial class SignedSoftwareCertificate
    {
        public SignedSoftwareCertificate() {  }
        public byte[] CertificateData { get; set; }
        public byte[] Signature { get; set; }
    }

    public partial class SignedSoftwareCertificateCollection : List<SignedSoftwareCertificate>
    {
        public SignedSoftwareCertificateCollection() { }
        public SignedSoftwareCertificateCollection(int capacity) : base(capacity) { }
        public SignedSoftwareCertificateCollection(IEnumerable<SignedSoftwareCertificate> items) : base(items) { }
    }

    public partial class SimpleAttributeOperand : FilterOperand
    {
        public SimpleAttributeOperand() { TypeDefinitionId = Opc.Ua.NodeId.Null; BrowsePath = new QualifiedNameCollection(); AttributeId = Attributes.Value; }
        public NodeId TypeDefinitionId { get; set; }
        public QualifiedNameCollection BrowsePath { get; set; }
        public uint AttributeId { get; set; }
        public string IndexRange { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(601u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class SimpleAttributeOperandCollection : List<SimpleAttributeOperand>
    {
        public SimpleAttributeOperandCollection() { }
        public SimpleAttributeOperandCollection(int capacity) : base(capacity) { }
        public SimpleAttributeOperandCollection(IEnumerable<SimpleAttributeOperand> items) : base(items) { }
    }

    public partial class ContentFilterElement
    {
        public ContentFilterElement() { FilterOperands = new ExtensionObjectCollection(); }
        public FilterOperator FilterOperator { get; set; }
        public ExtensionObjectCollection FilterOperands { get; set; }
    }

    public partial class ContentFilterElementCollection : List<ContentFilterElement>
    {
        public ContentFilterElementCollection() { }
        public ContentFilterElementCollection(int capacity) : base(capacity) { }
        public ContentFilterElementCollection(IEnumerable<ContentFilterElement> items) : base(items) { }
    }

    public partial class RelativePathElement
    {
        public RelativePathElement() { ReferenceTypeId = Opc.Ua.NodeId.Null; IncludeSubtypes = true; TargetName = QualifiedName.Null; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IsInverse { get; set; }
        public bool IncludeSubtypes { get; set; }
        public QualifiedName TargetName { get; set; }
    }

    public partial class RelativePathElementCollection : List<RelativePathElement>
    {
        public RelativePathElementCollection() { }
        public RelativePathElementCollection(int capacity) : base(capacity) { }
        public RelativePathElementCollection(IEnumerable<RelativePathElement> items) : base(items) { }
    }

    public partial class RelativePath
    {
        public RelativePath() { Elements = new RelativePathElementCollection(); }
        public RelativePathElementCollection Elements { get; set; }
    }

    public partial class RelativePathCollection : List<RelativePath>
    {
        public RelativePathCollection() { }
        public RelativePathCollection(int capacity) : base(capacity) { }
        public RelativePathCollection(IEnumerable<RelativePath> items) : base(items) { }
    }

    public partial class BrowsePath
    {
        public BrowsePath() { StartingNode = Opc.Ua.NodeId.Null; RelativePath = new RelativePath(); }
        public NodeId StartingNode { get; set; }
        public RelativePath RelativePath { get; set; }
    }

    public partial class BrowsePathCollection : List<BrowsePath>
    {
        public BrowsePathCollection() { }
        public BrowsePathCollection(int capacity) : base(capacity) { }
        public BrowsePathCollection(IEnumerable<BrowsePath> items) : base(items) { }
    }

    public partial class BrowsePathTarget
    {
        public BrowsePathTarget() { TargetId = ExpandedNodeId.Null; }
        public ExpandedNodeId TargetId { get; set; }
        public uint RemainingPathIndex { get; set; }
    }

    public partial class BrowsePathTargetCollection : List<BrowsePathTarget>
    {
        public BrowsePathTargetCollection() { }
        public BrowsePathTargetCollection(int capacity) : base(capacity) { }
        public BrowsePathTargetCollection(IEnumerable<BrowsePathTarget> items) : base(items) { }
    }

    public partial class BrowsePathResult
    {
        public BrowsePathResult() { Targets = new BrowsePathTargetCollection(); }
        public StatusCode StatusCode { get; set; }
        public BrowsePathTargetCollection Targets { get; set; }
    }

    public partial class BrowsePathResultCollection : List<BrowsePathResult>
    {
        public BrowsePathResultCollection() { }
        public BrowsePathResultCollection(int capacity) : base(capacity) { }
        public BrowsePathResultCollection(IEnumerable<BrowsePathResult> items) : base(items) { }
    }

    public partial class EUInformation : IEncodeable
    {
        public EUInformation() { DisplayName = LocalizedText.Null; Description = LocalizedText.Null; }
        public string NamespaceUri { get; set; }
        public int UnitId { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(887u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is EUInformation o && Utils.IsEqual(NamespaceUri, o.NamespaceUri) && Utils.IsEqual(UnitId, o.UnitId) && Utils.IsEqual(DisplayName, o.DisplayName) && Utils.IsEqual(Description, o.Description));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class EUInformationCollection : List<EUInformation>
    {
        public EUInformationCollection() { }
        public EUInformationCollection(int capacity) : base(capacity) { }
        public EUInformationCollection(IEnumerable<EUInformation> items) : base(items) { }
    }

    public partial class Range : IEncodeable
    {
        public Range() {  }
        public double Low { get; set; }
        public double High { get; set; }
        public virtual ExpandedNodeId TypeId => new ExpandedNodeId(884u);
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable) || (encodeable is Range o && Utils.IsEqual(Low, o.Low) && Utils.IsEqual(High, o.High));
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class RangeCollection : List<Range>
    {
        public RangeCollection() { }
        public RangeCollection(int capacity) : base(capacity) { }
        public RangeCollection(IEnumerable<Range> items) : base(items) { }
    }

    public partial class EventFilterResult : MonitoringFilterResult
    {
        public EventFilterResult() { SelectClauseResults = new StatusCodeCollection(); }
        public StatusCodeCollection SelectClauseResults { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(734u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class EventFilterResultCollection : List<EventFilterResult>
    {
        public EventFilterResultCollection() { }
        public EventFilterResultCollection(int capacity) : base(capacity) { }
        public EventFilterResultCollection(IEnumerable<EventFilterResult> items) : base(items) { }
    }

    public partial class DataChangeFilter : MonitoringFilter
    {
        public DataChangeFilter() { Trigger = DataChangeTrigger.StatusValue; }
        public DataChangeTrigger Trigger { get; set; }
        public uint DeadbandType { get; set; }
        public double DeadbandValue { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(722u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class DataChangeFilterCollection : List<DataChangeFilter>
    {
        public DataChangeFilterCollection() { }
        public DataChangeFilterCollection(int capacity) : base(capacity) { }
        public DataChangeFilterCollection(IEnumerable<DataChangeFilter> items) : base(items) { }
    }

    public partial class AggregateFilter : MonitoringFilter
    {
        public AggregateFilter() { AggregateType = Opc.Ua.NodeId.Null; AggregateConfiguration = new AggregateConfiguration(); }
        public DateTime StartTime { get; set; }
        public NodeId AggregateType { get; set; }
        public double ProcessingInterval { get; set; }
        public AggregateConfiguration AggregateConfiguration { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(728u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class AggregateFilterCollection : List<AggregateFilter>
    {
        public AggregateFilterCollection() { }
        public AggregateFilterCollection(int capacity) : base(capacity) { }
        public AggregateFilterCollection(IEnumerable<AggregateFilter> items) : base(items) { }
    }

    public partial class EventFilter : MonitoringFilter
    {
        public EventFilter() { SelectClauses = new SimpleAttributeOperandCollection(); WhereClause = new ContentFilter(); }
        public SimpleAttributeOperandCollection SelectClauses { get; set; }
        public ContentFilter WhereClause { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(725u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class EventFilterCollection : List<EventFilter>
    {
        public EventFilterCollection() { }
        public EventFilterCollection(int capacity) : base(capacity) { }
        public EventFilterCollection(IEnumerable<EventFilter> items) : base(items) { }
    }

    public partial class AggregateFilterResult : MonitoringFilterResult
    {
        public AggregateFilterResult() { RevisedAggregateConfiguration = new AggregateConfiguration(); }
        public DateTime RevisedStartTime { get; set; }
        public double RevisedProcessingInterval { get; set; }
        public AggregateConfiguration RevisedAggregateConfiguration { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(737u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class AggregateFilterResultCollection : List<AggregateFilterResult>
    {
        public AggregateFilterResultCollection() { }
        public AggregateFilterResultCollection(int capacity) : base(capacity) { }
        public AggregateFilterResultCollection(IEnumerable<AggregateFilterResult> items) : base(items) { }
    }

    public partial class ReadRawModifiedDetails : HistoryReadDetails
    {
        public ReadRawModifiedDetails() {  }
        public bool IsReadModified { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public uint NumValuesPerNode { get; set; }
        public bool ReturnBounds { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(647u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ReadRawModifiedDetailsCollection : List<ReadRawModifiedDetails>
    {
        public ReadRawModifiedDetailsCollection() { }
        public ReadRawModifiedDetailsCollection(int capacity) : base(capacity) { }
        public ReadRawModifiedDetailsCollection(IEnumerable<ReadRawModifiedDetails> items) : base(items) { }
    }

    public partial class ReadProcessedDetails : HistoryReadDetails
    {
        public ReadProcessedDetails() { AggregateType = new NodeIdCollection(); AggregateConfiguration = new AggregateConfiguration(); }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double ProcessingInterval { get; set; }
        public NodeIdCollection AggregateType { get; set; }
        public AggregateConfiguration AggregateConfiguration { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(650u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ReadProcessedDetailsCollection : List<ReadProcessedDetails>
    {
        public ReadProcessedDetailsCollection() { }
        public ReadProcessedDetailsCollection(int capacity) : base(capacity) { }
        public ReadProcessedDetailsCollection(IEnumerable<ReadProcessedDetails> items) : base(items) { }
    }

    public partial class ReadAtTimeDetails : HistoryReadDetails
    {
        public ReadAtTimeDetails() { ReqTimes = new DateTimeCollection(); }
        public DateTimeCollection ReqTimes { get; set; }
        public bool UseSimpleBounds { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(653u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ReadAtTimeDetailsCollection : List<ReadAtTimeDetails>
    {
        public ReadAtTimeDetailsCollection() { }
        public ReadAtTimeDetailsCollection(int capacity) : base(capacity) { }
        public ReadAtTimeDetailsCollection(IEnumerable<ReadAtTimeDetails> items) : base(items) { }
    }

    public partial class ReadEventDetails : HistoryReadDetails
    {
        public ReadEventDetails() { Filter = new EventFilter(); }
        public uint NumValuesPerNode { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public EventFilter Filter { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(644u);
        public virtual object Clone() => MemberwiseClone();
    }

    public partial class ReadEventDetailsCollection : List<ReadEventDetails>
    {
        public ReadEventDetailsCollection() { }
        public ReadEventDetailsCollection(int capacity) : base(capacity) { }
        public ReadEventDetailsCollection(IEnumerable<ReadEventDetails> items) : base(items) { }
    }

}

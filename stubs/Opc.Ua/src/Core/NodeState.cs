// Stands in for the OPC UA .NET stack: the in-memory nodes of a server's address space (NodeState and its
// subclasses), their references, children, attribute reads and writes, and the events and conditions built on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    public interface IReference
    {
        NodeId ReferenceTypeId { get; }
        bool IsInverse { get; }
        ExpandedNodeId TargetId { get; }
    }

    public class NodeStateReference : IReference
    {
        public NodeStateReference(NodeId referenceTypeId, bool isInverse, NodeState target) { ReferenceTypeId = referenceTypeId; IsInverse = isInverse; Target = target; TargetId = target?.NodeId; }
        public NodeStateReference(NodeId referenceTypeId, bool isInverse, NodeId targetId) { ReferenceTypeId = referenceTypeId; IsInverse = isInverse; TargetId = targetId; }
        public NodeStateReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId) { ReferenceTypeId = referenceTypeId; IsInverse = isInverse; TargetId = targetId; }
        public NodeId ReferenceTypeId { get; }
        public bool IsInverse { get; }
        public ExpandedNodeId TargetId { get; }
        public NodeState Target { get; }
        public override bool Equals(object obj) => obj is IReference r && r.ReferenceTypeId == ReferenceTypeId && r.IsInverse == IsInverse && r.TargetId == TargetId;
        public override int GetHashCode() => (ReferenceTypeId?.GetHashCode() ?? 0) ^ (TargetId?.GetHashCode() ?? 0) ^ (IsInverse ? 1 : 0);
    }

    [Flags] public enum NodeStateChangeMasks { None = 0, Children = 1, References = 2, NonValue = 4, Value = 8, Deleted = 16 }

    public delegate void NodeStateChangedHandler(ISystemContext context, NodeState node, NodeStateChangeMasks changes);
    public delegate ServiceResult NodeValueEventHandler(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp);
    public delegate ServiceResult NodeValueSimpleEventHandler(ISystemContext context, NodeState node, ref object value);
    public delegate ServiceResult GenericMethodCalledEventHandler(ISystemContext context, MethodState method, IList<object> inputArguments, IList<object> outputArguments);
    public delegate ServiceResult GenericMethodCalledEventHandler2(ISystemContext context, MethodState method, NodeId objectId, IList<object> inputArguments, IList<object> outputArguments);
    public delegate ServiceResult NodeAttributeEventHandler<T>(ISystemContext context, NodeState node, ref T value);

    public interface IFilterTarget { }

    /// <summary>A node of the address space held in memory.</summary>
    public abstract class NodeState : IDisposable, IFilterTarget
    {
        private readonly List<IReference> m_references = new List<IReference>();
        private readonly List<BaseInstanceState> m_children = new List<BaseInstanceState>();
        private readonly List<NodeState> m_notifiers = new List<NodeState>();

        protected NodeState(NodeClass nodeClass) { NodeClass = nodeClass; }

        public NodeClass NodeClass { get; }
        public NodeId NodeId { get; set; } = NodeId.Null;
        public QualifiedName BrowseName { get; set; } = QualifiedName.Null;
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }
        public AttributeWriteMask WriteMask { get; set; }
        public AttributeWriteMask UserWriteMask { get; set; }
        public string SymbolicName { get; set; }
        public object Handle { get; set; }
        public NodeStateChangeMasks ChangeMasks { get; private set; }
        public bool Initialized { get; protected set; }
        public ushort? AccessRestrictions { get; set; }
        public RolePermissionTypeCollection RolePermissions { get; set; }
        public RolePermissionTypeCollection UserRolePermissions { get; set; }
        public StringCollection Categories { get; set; }
        public System.Xml.XmlElement[] Extensions { get; set; }
        public string NodeSetDocumentation { get; set; }
        public string Specification { get; set; }
        public Export.ReleaseStatus ReleaseStatus { get; set; }
        public bool ValidationRequired { get; set; }
        public bool Deleted { get; private set; }
        public NodeStateChangedHandler OnStateChanged;

        public virtual void Initialize(ISystemContext context) { Initialized = true; }
        public virtual void Initialize(ISystemContext context, NodeState source)
        {
            if (source == null) return;
            NodeId = source.NodeId; BrowseName = source.BrowseName; DisplayName = source.DisplayName; Description = source.Description;
            WriteMask = source.WriteMask; UserWriteMask = source.UserWriteMask; SymbolicName = source.SymbolicName;
        }
        public virtual void Create(ISystemContext context, NodeId nodeId, QualifiedName browseName, LocalizedText displayName, bool assignNodeIds)
        {
            Initialize(context);
            if (!NodeId.IsNull(nodeId)) NodeId = nodeId;
            else if (assignNodeIds && context?.NodeIdFactory != null) NodeId = context.NodeIdFactory.New(context, this);
            if (!QualifiedName.IsNull(browseName)) BrowseName = browseName;
            DisplayName = displayName ?? (BrowseName != null ? new LocalizedText(BrowseName.Name) : null);
            if (assignNodeIds && context?.NodeIdFactory != null)
                foreach (BaseInstanceState child in m_children) if (NodeId.IsNull(child.NodeId)) child.NodeId = context.NodeIdFactory.New(context, child);
            OnAfterCreate(context, this);
        }
        protected virtual void OnAfterCreate(ISystemContext context, NodeState node) { }

        // references
        public void AddReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            lock (m_references)
            {
                NodeStateReference r = new NodeStateReference(referenceTypeId, isInverse, targetId);
                if (!m_references.Contains(r)) m_references.Add(r);
            }
            ChangeMasks |= NodeStateChangeMasks.References;
        }
        public bool RemoveReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            lock (m_references) { bool r = m_references.Remove(new NodeStateReference(referenceTypeId, isInverse, targetId)); if (r) ChangeMasks |= NodeStateChangeMasks.References; return r; }
        }
        public bool ReferenceExists(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            lock (m_references) return m_references.Contains(new NodeStateReference(referenceTypeId, isInverse, targetId));
        }
        public void AddReferences(IList<IReference> references) { foreach (IReference r in references) AddReference(r.ReferenceTypeId, r.IsInverse, r.TargetId); }
        public virtual void GetReferences(ISystemContext context, IList<IReference> references)
        {
            lock (m_references) foreach (IReference r in m_references) references.Add(r);
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            GetChildren(context, children);
            foreach (BaseInstanceState c in children) references.Add(new NodeStateReference(c.ReferenceTypeId ?? ReferenceTypeIds.HasComponent, false, c));
            if (this is BaseInstanceState i && !NodeId.IsNull(i.TypeDefinitionId)) references.Add(new NodeStateReference(ReferenceTypeIds.HasTypeDefinition, false, i.TypeDefinitionId));
            lock (m_notifiers) foreach (NodeState n in m_notifiers) references.Add(new NodeStateReference(ReferenceTypeIds.HasNotifier, false, n));
        }
        public virtual void GetReferences(ISystemContext context, IList<IReference> references, NodeId referenceTypeId, bool isInverse)
        {
            List<IReference> all = new List<IReference>();
            GetReferences(context, all);
            foreach (IReference r in all) if (r.ReferenceTypeId == referenceTypeId && r.IsInverse == isInverse) references.Add(r);
        }

        // children
        public void AddChild(BaseInstanceState child)
        {
            if (child == null) return;
            lock (m_children) { if (!m_children.Contains(child)) m_children.Add(child); }
            if (child.Parent == null) child.Parent = this;
            ChangeMasks |= NodeStateChangeMasks.Children;
        }
        public void RemoveChild(BaseInstanceState child) { lock (m_children) m_children.Remove(child); ChangeMasks |= NodeStateChangeMasks.Children; }
        public virtual void GetChildren(ISystemContext context, IList<BaseInstanceState> children) { lock (m_children) foreach (BaseInstanceState c in m_children) children.Add(c); }
        public BaseInstanceState FindChild(ISystemContext context, QualifiedName browseName) => FindChild(context, browseName, false, null);
        public virtual BaseInstanceState FindChild(ISystemContext context, QualifiedName browseName, bool createOrReplace, BaseInstanceState replacement)
        {
            lock (m_children)
            {
                BaseInstanceState found = m_children.FirstOrDefault(c => c.BrowseName == browseName || (c.BrowseName?.Name == browseName?.Name && browseName?.NamespaceIndex == 0));
                if (createOrReplace && replacement != null)
                {
                    if (found != null) m_children.Remove(found);
                    m_children.Add(replacement);
                    replacement.Parent = this;
                    return replacement;
                }
                return found;
            }
        }
        public BaseInstanceState FindChildBySymbolicName(ISystemContext context, string symbolicName)
        {
            lock (m_children) return m_children.FirstOrDefault(c => c.SymbolicName == symbolicName || c.BrowseName?.Name == symbolicName);
        }
        /// <summary>Sets the value of the child variable with that browse name.</summary>
        public bool SetChildValue(ISystemContext context, QualifiedName browseName, object value, bool copy)
        {
            BaseVariableState child = FindChild(context, browseName) as BaseVariableState;
            if (child == null) return false;
            child.Value = copy ? Utils.Clone(value) : value;
            return true;
        }

        // notifiers (event propagation)
        public void AddNotifier(ISystemContext context, NodeId referenceTypeId, bool isInverse, NodeState target)
        {
            if (target == null) return;
            if (!isInverse) lock (m_notifiers) { if (!m_notifiers.Contains(target)) m_notifiers.Add(target); }
            else target.AddNotifier(context, referenceTypeId, false, this);
        }
        public void RemoveNotifier(ISystemContext context, NodeState target, bool bidirectional) { lock (m_notifiers) m_notifiers.Remove(target); if (bidirectional) target?.RemoveNotifier(context, this, false); }
        public bool AreEventsMonitored { get; set; }
        public event Action<ISystemContext, IFilterTarget> OnReportEvent;
        /// <summary>Reports an event at this node; it goes up through every node that has this one as a notifier.</summary>
        public virtual void ReportEvent(ISystemContext context, IFilterTarget e)
        {
            OnReportEvent?.Invoke(context, e);
            NodeState parent = (this as BaseInstanceState)?.Parent;
            parent?.ReportEvent(context, e);
        }

        public virtual void ClearChangeMasks(ISystemContext context, bool includeChildren)
        {
            NodeStateChangeMasks changes = ChangeMasks;
            ChangeMasks = NodeStateChangeMasks.None;
            if (changes != NodeStateChangeMasks.None) OnStateChanged?.Invoke(context, this, changes);
            if (includeChildren) { List<BaseInstanceState> children = new List<BaseInstanceState>(); GetChildren(context, children); foreach (BaseInstanceState c in children) c.ClearChangeMasks(context, true); }
        }
        protected void MarkChanged(NodeStateChangeMasks mask) { ChangeMasks |= mask; }

        public virtual void Delete(ISystemContext context)
        {
            Deleted = true;
            ChangeMasks |= NodeStateChangeMasks.Deleted;
            OnStateChanged?.Invoke(context, this, NodeStateChangeMasks.Deleted);
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            GetChildren(context, children);
            foreach (BaseInstanceState c in children) c.Delete(context);
        }

        // attributes
        public virtual ServiceResult ReadAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, QualifiedName dataEncoding, DataValue value)
        {
            object result = null;
            StatusCode status = StatusCodes.Good;
            DateTime sourceTimestamp = DateTime.MinValue;
            ServiceResult error = ReadNonValueAttribute(context, attributeId, ref result);
            if (error != null && error.StatusCode == StatusCodes.BadAttributeIdInvalid)
                error = ReadValueAttribute(context, attributeId, indexRange, dataEncoding, ref result, ref status, ref sourceTimestamp);
            if (ServiceResult.IsBad(error)) { value.Value = null; value.StatusCode = error.StatusCode; return error; }
            value.Value = result;
            value.StatusCode = status;
            value.SourceTimestamp = sourceTimestamp;
            value.ServerTimestamp = DateTime.UtcNow;
            return ServiceResult.Good;
        }

        protected virtual ServiceResult ReadNonValueAttribute(ISystemContext context, uint attributeId, ref object value)
        {
            switch (attributeId)
            {
                case Attributes.NodeId: value = NodeId; return ServiceResult.Good;
                case Attributes.NodeClass: value = (int)NodeClass; return ServiceResult.Good;
                case Attributes.BrowseName: value = BrowseName; return ServiceResult.Good;
                case Attributes.DisplayName: value = DisplayName; return ServiceResult.Good;
                case Attributes.Description: value = Description; return ServiceResult.Good;
                case Attributes.WriteMask: value = (uint)WriteMask; return ServiceResult.Good;
                case Attributes.UserWriteMask: value = (uint)UserWriteMask; return ServiceResult.Good;
            }
            return new ServiceResult(StatusCodes.BadAttributeIdInvalid);
        }

        protected virtual ServiceResult ReadValueAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime sourceTimestamp)
            => new ServiceResult(StatusCodes.BadAttributeIdInvalid);

        public virtual ServiceResult WriteAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, DataValue value)
        {
            if (value == null) return StatusCodes.BadTypeMismatch;
            switch (attributeId)
            {
                case Attributes.DisplayName:
                    if ((WriteMask & AttributeWriteMask.DisplayName) == 0) return StatusCodes.BadNotWritable;
                    DisplayName = value.Value as LocalizedText ?? new LocalizedText(value.Value?.ToString()); MarkChanged(NodeStateChangeMasks.NonValue); return ServiceResult.Good;
                case Attributes.Description:
                    if ((WriteMask & AttributeWriteMask.Description) == 0) return StatusCodes.BadNotWritable;
                    Description = value.Value as LocalizedText ?? new LocalizedText(value.Value?.ToString()); MarkChanged(NodeStateChangeMasks.NonValue); return ServiceResult.Good;
                case Attributes.NodeId: case Attributes.NodeClass: case Attributes.BrowseName: case Attributes.WriteMask: case Attributes.UserWriteMask:
                    return StatusCodes.BadNotWritable;
            }
            return WriteValueAttribute(context, attributeId, indexRange, value);
        }
        protected virtual ServiceResult WriteValueAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, DataValue value) => StatusCodes.BadAttributeIdInvalid;

        public override string ToString() => DisplayName?.Text ?? BrowseName?.Name ?? NodeId?.ToString();
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public abstract class BaseInstanceState : NodeState
    {
        protected BaseInstanceState(NodeClass nodeClass, NodeState parent) : base(nodeClass) { Parent = parent; }
        public NodeState Parent { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public NodeId TypeDefinitionId { get; set; }
        public NodeId ModellingRuleId { get; set; }
        public NodeId NumericId { get; set; }
        public virtual NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => null;
        public override void Initialize(ISystemContext context)
        {
            base.Initialize(context);
            if (NodeId.IsNull(TypeDefinitionId)) TypeDefinitionId = GetDefaultTypeDefinitionId(context?.NamespaceUris);
        }
        public override void GetReferences(ISystemContext context, IList<IReference> references)
        {
            base.GetReferences(context, references);
            if (Parent != null && ReferenceTypeId != null) references.Add(new NodeStateReference(ReferenceTypeId, true, Parent));
        }
        public string GetDisplayPath() => Parent is BaseInstanceState p ? p.GetDisplayPath() + "/" + DisplayName : DisplayName?.Text;
    }

    public class BaseObjectState : BaseInstanceState
    {
        public BaseObjectState(NodeState parent) : base(NodeClass.Object, parent) { }
        public byte EventNotifier { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.BaseObjectType;
        protected override ServiceResult ReadNonValueAttribute(ISystemContext context, uint attributeId, ref object value)
        {
            if (attributeId == Attributes.EventNotifier) { value = EventNotifier; return ServiceResult.Good; }
            return base.ReadNonValueAttribute(context, attributeId, ref value);
        }
    }

    public class FolderState : BaseObjectState
    {
        public FolderState(NodeState parent) : base(parent) { }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.FolderType;
    }

    /// <summary>An object type: its supertype is a HasSubtype reference, the declarations of its instances' fields its children.</summary>
    public class BaseObjectTypeState : NodeState
    {
        public BaseObjectTypeState() : base(NodeClass.ObjectType) { }
    }

    /// <summary>A variable node: value, status, timestamp, data type, rank and access levels.</summary>
    public class BaseVariableState : BaseInstanceState
    {
        private object m_value;
        public BaseVariableState(NodeState parent) : base(NodeClass.Variable, parent)
        {
            AccessLevel = UserAccessLevel = AccessLevels.CurrentRead;
            ValueRank = ValueRanks.Scalar;
            DataType = DataTypeIds.BaseDataType;
            Timestamp = DateTime.UtcNow;
        }
        public virtual object Value { get => m_value; set { m_value = value; MarkChanged(NodeStateChangeMasks.Value); } }
        public Variant WrappedValue { get => new Variant(m_value); set => Value = value.Value; }
        public StatusCode StatusCode { get; set; }
        public DateTime Timestamp { get; set; }
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
        public ReadOnlyList<uint> ArrayDimensions { get; set; }
        public byte AccessLevel { get; set; }
        public byte UserAccessLevel { get; set; }
        public double MinimumSamplingInterval { get; set; }
        public bool Historizing { get; set; }
        public NodeValueEventHandler OnReadValue;
        public NodeValueEventHandler OnWriteValue;
        public NodeValueSimpleEventHandler OnSimpleReadValue;
        public NodeValueSimpleEventHandler OnSimpleWriteValue;
        public NodeAttributeEventHandler<byte> OnReadUserAccessLevel;
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => VariableTypeIds.BaseDataVariableType;

        /// <summary>Applies the index range to a value; only the default data encoding is supported.</summary>
        public static ServiceResult ApplyIndexRangeAndDataEncoding(ISystemContext context, NumericRange indexRange, QualifiedName dataEncoding, ref object value)
        {
            if (!QualifiedName.IsNull(dataEncoding) && dataEncoding.Name != "Default Binary" && dataEncoding.Name != "Default XML") return StatusCodes.BadDataEncodingUnsupported;
            if (indexRange.IsEmpty) return ServiceResult.Good;
            StatusCode result = indexRange.ApplyRange(ref value);
            return StatusCode.IsBad(result) ? new ServiceResult(result) : ServiceResult.Good;
        }

        protected override ServiceResult ReadNonValueAttribute(ISystemContext context, uint attributeId, ref object value)
        {
            switch (attributeId)
            {
                case Attributes.DataType: value = DataType; return ServiceResult.Good;
                case Attributes.ValueRank: value = ValueRank; return ServiceResult.Good;
                case Attributes.ArrayDimensions: value = ArrayDimensions?.ToArray(); return ServiceResult.Good;
                case Attributes.AccessLevel: value = AccessLevel; return ServiceResult.Good;
                case Attributes.UserAccessLevel:
                    byte level = UserAccessLevel;
                    if (OnReadUserAccessLevel != null) { ServiceResult r = OnReadUserAccessLevel(context, this, ref level); if (ServiceResult.IsBad(r)) return r; }
                    value = level; return ServiceResult.Good;
                case Attributes.MinimumSamplingInterval: value = MinimumSamplingInterval; return ServiceResult.Good;
                case Attributes.Historizing: value = Historizing; return ServiceResult.Good;
            }
            return base.ReadNonValueAttribute(context, attributeId, ref value);
        }

        protected override ServiceResult ReadValueAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime sourceTimestamp)
        {
            if (attributeId != Attributes.Value) return new ServiceResult(StatusCodes.BadAttributeIdInvalid);
            if ((AccessLevel & AccessLevels.CurrentRead) == 0) return new ServiceResult(StatusCodes.BadNotReadable);
            value = m_value; statusCode = StatusCode; sourceTimestamp = Timestamp;
            if (OnSimpleReadValue != null) { ServiceResult r = OnSimpleReadValue(context, this, ref value); if (ServiceResult.IsBad(r)) return r; }
            if (OnReadValue != null) { ServiceResult r = OnReadValue(context, this, indexRange, dataEncoding, ref value, ref statusCode, ref sourceTimestamp); if (ServiceResult.IsBad(r)) return r; }
            if (!indexRange.IsEmpty) { StatusCode rs = indexRange.ApplyRange(ref value); if (StatusCode.IsBad(rs)) return new ServiceResult(rs); }
            return ServiceResult.Good;
        }

        protected override ServiceResult WriteValueAttribute(ISystemContext context, uint attributeId, NumericRange indexRange, DataValue value)
        {
            switch (attributeId)
            {
                case Attributes.Value:
                    if ((AccessLevel & AccessLevels.CurrentWrite) == 0) return StatusCodes.BadNotWritable;
                    object v = value.Value;
                    StatusCode sc = value.StatusCode;
                    DateTime ts = value.SourceTimestamp == DateTime.MinValue ? DateTime.UtcNow : value.SourceTimestamp;
                    if (OnSimpleWriteValue != null) { ServiceResult r = OnSimpleWriteValue(context, this, ref v); if (ServiceResult.IsBad(r)) return r; }
                    if (OnWriteValue != null) { ServiceResult r = OnWriteValue(context, this, indexRange, null, ref v, ref sc, ref ts); if (ServiceResult.IsBad(r)) return r; }
                    m_value = v; StatusCode = sc; Timestamp = ts;
                    MarkChanged(NodeStateChangeMasks.Value);
                    return ServiceResult.Good;
                case Attributes.Historizing:
                    if ((WriteMask & AttributeWriteMask.Historizing) == 0) return StatusCodes.BadNotWritable;
                    Historizing = Convert.ToBoolean(value.Value); return ServiceResult.Good;
                case Attributes.AccessLevel:
                    if ((WriteMask & AttributeWriteMask.AccessLevel) == 0) return StatusCodes.BadNotWritable;
                    AccessLevel = Convert.ToByte(value.Value); return ServiceResult.Good;
                case Attributes.DataType: case Attributes.ValueRank: case Attributes.ArrayDimensions: case Attributes.UserAccessLevel: case Attributes.MinimumSamplingInterval:
                    return StatusCodes.BadNotWritable;
            }
            return base.WriteValueAttribute(context, attributeId, indexRange, value);
        }
    }

    public class ReadOnlyList<T> : List<T>
    {
        public ReadOnlyList() { }
        public ReadOnlyList(IEnumerable<T> items) : base(items) { }
        public static implicit operator ReadOnlyList<T>(T[] values) => values == null ? null : new ReadOnlyList<T>(values);
    }

    public class BaseDataVariableState : BaseVariableState
    {
        public BaseDataVariableState(NodeState parent) : base(parent) { }
    }
    public class BaseDataVariableState<T> : BaseDataVariableState
    {
        public BaseDataVariableState(NodeState parent) : base(parent) { DataType = TypeInfo.GetDataTypeId(typeof(T)); }
        public new T Value { get => base.Value is T t ? t : default(T); set => base.Value = value; }
    }
    public class DataItemState : BaseDataVariableState
    {
        public DataItemState(NodeState parent) : base(parent) { }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => VariableTypeIds.DataItemType;
    }

    public class PropertyState : BaseVariableState
    {
        public PropertyState(NodeState parent) : base(parent) { ReferenceTypeId = ReferenceTypeIds.HasProperty; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => VariableTypeIds.PropertyType;
        public static PropertyState With<T>(NodeState parent) => new PropertyState<T>(parent);
    }
    public class PropertyState<T> : PropertyState
    {
        public PropertyState(NodeState parent) : base(parent) { DataType = TypeInfo.GetDataTypeId(typeof(T)); ValueRank = TypeInfo.GetValueRank(typeof(T)); }
        public new T Value { get => base.Value is T t ? t : default(T); set => base.Value = value; }
    }

    public class TwoStateVariableState : BaseDataVariableState<LocalizedText>
    {
        public TwoStateVariableState(NodeState parent) : base(parent) { Id = new PropertyState<bool>(this) { BrowseName = "Id", DisplayName = "Id" }; AddChild(Id); }
        public PropertyState<bool> Id { get; set; }
        public LocalizedText TrueState { get; set; } = "True";
        public LocalizedText FalseState { get; set; } = "False";
        public void SetState(bool state) { Id.Value = state; base.Value = state ? TrueState : FalseState; }
    }

    /// <summary>A method node with its argument properties and handler.</summary>
    public class MethodState : BaseInstanceState
    {
        public MethodState(NodeState parent) : base(NodeClass.Method, parent) { Executable = UserExecutable = true; ReferenceTypeId = ReferenceTypeIds.HasComponent; }
        public bool Executable { get; set; }
        public bool UserExecutable { get; set; }
        public NodeId MethodDeclarationId { get; set; }
        public PropertyState<Argument[]> InputArguments { get; set; }
        public PropertyState<Argument[]> OutputArguments { get; set; }
        public GenericMethodCalledEventHandler OnCallMethod;
        public GenericMethodCalledEventHandler2 OnCallMethod2;
        protected override ServiceResult ReadNonValueAttribute(ISystemContext context, uint attributeId, ref object value)
        {
            if (attributeId == Attributes.Executable) { value = Executable; return ServiceResult.Good; }
            if (attributeId == Attributes.UserExecutable) { value = UserExecutable; return ServiceResult.Good; }
            return base.ReadNonValueAttribute(context, attributeId, ref value);
        }
        public override void GetChildren(ISystemContext context, IList<BaseInstanceState> children)
        {
            if (InputArguments != null) children.Add(InputArguments);
            if (OutputArguments != null) children.Add(OutputArguments);
            base.GetChildren(context, children);
        }
        /// <summary>Checks the input arguments against the declared ones and runs the handler.</summary>
        public virtual ServiceResult Call(ISystemContext context, NodeId objectId, IList<Variant> inputArguments, IList<ServiceResult> argumentErrors, IList<Variant> outputArguments)
        {
            if (!Executable || !UserExecutable) return StatusCodes.BadNotExecutable;
            Argument[] declared = InputArguments?.Value ?? new Argument[0];
            if (inputArguments.Count < declared.Length) return StatusCodes.BadArgumentsMissing;
            if (inputArguments.Count > declared.Length && InputArguments != null) return StatusCodes.BadTooManyArguments;
            List<object> inputs = inputArguments.Select(v => v.Value).ToList();
            foreach (Variant v in inputArguments) argumentErrors.Add(ServiceResult.Good);
            List<object> outputs = new List<object>();
            int outCount = OutputArguments?.Value?.Length ?? 0;
            for (int i = 0; i < outCount; i++) outputs.Add(null);
            ServiceResult result;
            if (OnCallMethod2 != null) result = OnCallMethod2(context, this, objectId, inputs, outputs);
            else if (OnCallMethod != null) result = OnCallMethod(context, this, inputs, outputs);
            else return StatusCodes.BadNotImplemented;
            foreach (object o in outputs) outputArguments.Add(new Variant(o));
            return result;
        }
    }

    // events and conditions

    /// <summary>An event instance: its fields are its child variables.</summary>
    public class BaseEventState : BaseObjectState
    {
        public BaseEventState(NodeState parent) : base(parent)
        {
            EventId = Add(new PropertyState<byte[]>(this), BrowseNames.EventId);
            EventType = Add(new PropertyState<NodeId>(this), BrowseNames.EventType);
            SourceNode = Add(new PropertyState<NodeId>(this), BrowseNames.SourceNode);
            SourceName = Add(new PropertyState<string>(this), BrowseNames.SourceName);
            Time = Add(new PropertyState<DateTime>(this), BrowseNames.Time);
            ReceiveTime = Add(new PropertyState<DateTime>(this), "ReceiveTime");
            Message = Add(new PropertyState<LocalizedText>(this), BrowseNames.Message);
            Severity = Add(new PropertyState<ushort>(this), BrowseNames.Severity);
            LocalTime = Add(new PropertyState<TimeZoneDataType>(this), "LocalTime");
        }
        public PropertyState<TimeZoneDataType> LocalTime { get; set; }

        /// <summary>Sets the fields of this event from a received field list, in the order of the select clauses.</summary>
        public void Update(ISystemContext context, SimpleAttributeOperandCollection selectClauses, EventFieldList e)
        {
            for (int i = 0; i < selectClauses.Count && i < e.EventFields.Count; i++)
            {
                NodeState current = this;
                foreach (QualifiedName name in selectClauses[i].BrowsePath) { current = current?.FindChild(context, name); }
                if (current is BaseVariableState v && selectClauses[i].AttributeId == Attributes.Value) v.Value = e.EventFields[i].Value;
                else if (current == this && selectClauses[i].AttributeId == Attributes.NodeId && e.EventFields[i].Value is NodeId id) NodeId = id;
            }
        }
        protected T Add<T>(T child, string name) where T : BaseInstanceState { child.BrowseName = name; child.DisplayName = name; AddChild(child); return child; }
        public PropertyState<byte[]> EventId { get; set; }
        public PropertyState<NodeId> EventType { get; set; }
        public PropertyState<NodeId> SourceNode { get; set; }
        public PropertyState<string> SourceName { get; set; }
        public PropertyState<DateTime> Time { get; set; }
        public PropertyState<DateTime> ReceiveTime { get; set; }
        public PropertyState<LocalizedText> Message { get; set; }
        public PropertyState<ushort> Severity { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.BaseEventType;
        public void Initialize(ISystemContext context, NodeState source, EventSeverity severity, LocalizedText message) => Initialize(context, source, (ushort)severity, message);
        public void Initialize(ISystemContext context, NodeState source, ushort severity, LocalizedText message)
        {
            Initialize(context);
            EventId.Value = Guid.NewGuid().ToByteArray();
            EventType.Value = TypeDefinitionId;
            if (source != null) { SourceNode.Value = source.NodeId; SourceName.Value = source is BaseInstanceState bi ? bi.GetDisplayPath() : source.DisplayName?.Text; }
            Time.Value = ReceiveTime.Value = DateTime.UtcNow;
            Severity.Value = severity;
            Message.Value = message;
        }
        /// <summary>Returns the value of the field that the operand's browse path names.</summary>
        public virtual object GetFieldValue(SimpleAttributeOperand operand)
        {
            NodeState current = this;
            foreach (QualifiedName name in operand.BrowsePath)
            {
                current = current.FindChild(null, name);
                if (current == null) return null;
            }
            if (operand.AttributeId == Attributes.NodeId) return current.NodeId;
            return current is BaseVariableState v ? v.Value : null;
        }
    }

    public class AuditEventState : BaseEventState
    {
        public AuditEventState(NodeState parent) : base(parent)
        {
            ActionTimeStamp = Add(new PropertyState<DateTime>(this), "ActionTimeStamp");
            Status = Add(new PropertyState<bool>(this), "Status");
            ServerId = Add(new PropertyState<string>(this), "ServerId");
            ClientAuditEntryId = Add(new PropertyState<string>(this), "ClientAuditEntryId");
            ClientUserId = Add(new PropertyState<string>(this), "ClientUserId");
        }
        public PropertyState<DateTime> ActionTimeStamp { get; set; }
        public PropertyState<bool> Status { get; set; }
        public PropertyState<string> ServerId { get; set; }
        public PropertyState<string> ClientAuditEntryId { get; set; }
        public PropertyState<string> ClientUserId { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.AuditEventType;
    }
    public class AuditUpdateMethodEventState : AuditEventState
    {
        public AuditUpdateMethodEventState(NodeState parent) : base(parent)
        {
            MethodId = Add(new PropertyState<NodeId>(this), "MethodId");
            InputArguments = Add(new PropertyState<Variant[]>(this), BrowseNames.InputArguments);
        }
        public PropertyState<NodeId> MethodId { get; set; }
        public PropertyState<Variant[]> InputArguments { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.AuditUpdateMethodEventType;
    }

    public class ConditionVariableState<T> : BaseDataVariableState<T>
    {
        public ConditionVariableState(NodeState parent) : base(parent) { SourceTimestamp = new PropertyState<DateTime>(this) { BrowseName = "SourceTimestamp" }; AddChild(SourceTimestamp); }
        public PropertyState<DateTime> SourceTimestamp { get; set; }
    }

    /// <summary>A condition: enabled state, retain, comments and quality, reported as events when they change.</summary>
    public class ConditionState : BaseEventState
    {
        public ConditionState(NodeState parent) : base(parent)
        {
            ConditionName = Add(new PropertyState<string>(this), "ConditionName");
            BranchId = Add(new PropertyState<NodeId>(this), "BranchId");
            Retain = Add(new PropertyState<bool>(this), "Retain");
            EnabledState = Add(new TwoStateVariableState(this) { TrueState = "Enabled", FalseState = "Disabled" }, "EnabledState");
            Quality = Add(new ConditionVariableState<StatusCode>(this), "Quality");
            LastSeverity = Add(new ConditionVariableState<ushort>(this), "LastSeverity");
            Comment = Add(new ConditionVariableState<LocalizedText>(this), "Comment");
            ClientUserId = Add(new PropertyState<string>(this), "ClientUserId");
            ConditionClassId = Add(new PropertyState<NodeId>(this), "ConditionClassId");
            ConditionClassName = Add(new PropertyState<LocalizedText>(this), "ConditionClassName");
            ConditionSubClassId = Add(new PropertyState<NodeId[]>(this), "ConditionSubClassId");
            ConditionSubClassName = Add(new PropertyState<LocalizedText[]>(this), "ConditionSubClassName");
            Enable = Add(new MethodState(this) { NodeId = MethodIds.ConditionType_Enable }, "Enable");
            Disable = Add(new MethodState(this) { NodeId = MethodIds.ConditionType_Disable }, "Disable");
            AddComment = Add(new MethodState(this) { NodeId = MethodIds.ConditionType_AddComment }, "AddComment");
            AddComment.InputArguments = CommentArguments(AddComment);
            Enable.OnCallMethod = (context, method, inputs, outputs) => OnEnableDisable(context, true);
            Disable.OnCallMethod = (context, method, inputs, outputs) => OnEnableDisable(context, false);
            AddComment.OnCallMethod = (context, method, inputs, outputs) => OnCommentedCall(context, inputs, () => ServiceResult.Good);
        }
        /// <summary>The input arguments of AddComment, Acknowledge and Confirm: the id of the event they answer and the comment.</summary>
        protected static PropertyState<Argument[]> CommentArguments(MethodState method) => new PropertyState<Argument[]>(method)
        {
            BrowseName = BrowseNames.InputArguments, DisplayName = BrowseNames.InputArguments,
            Value = new[] { new Argument { Name = "EventId", DataType = DataTypeIds.ByteString }, new Argument { Name = "Comment", DataType = DataTypeIds.LocalizedText } },
        };
        /// <summary>Enable and Disable: the state changes and is reported, the disabling too.</summary>
        private ServiceResult OnEnableDisable(ISystemContext context, bool enabled)
        {
            if (Enabled == enabled) return enabled ? StatusCodes.BadConditionAlreadyEnabled : StatusCodes.BadConditionAlreadyDisabled;
            EnabledState.SetState(enabled);
            UpdateRetain();
            ReportStateChange(context, true);
            return ServiceResult.Good;
        }
        /// <summary>
        /// A method with an event id and a comment, on an enabled condition and its last event: the change is made, the
        /// comment and the user who made it are kept, and the new state is reported.
        /// </summary>
        protected ServiceResult OnCommentedCall(ISystemContext context, IList<object> inputs, Func<ServiceResult> change)
        {
            if (!Enabled) return StatusCodes.BadConditionDisabled;
            if (!Utils.IsEqual(inputs[0], EventId.Value)) return StatusCodes.BadEventIdUnknown;
            ServiceResult result = change();
            if (ServiceResult.IsBad(result)) return result;
            SetComments(context, inputs[1] as LocalizedText, context?.UserIdentity?.DisplayName);
            UpdateRetain();
            ReportStateChange(context, false);
            return ServiceResult.Good;
        }
        /// <summary>A disabled condition is not retained.</summary>
        protected virtual void UpdateRetain() { if (!Enabled) Retain.Value = false; }
        public PropertyState<NodeId[]> ConditionSubClassId { get; set; }
        public PropertyState<LocalizedText[]> ConditionSubClassName { get; set; }
        public MethodState Enable { get; set; }
        public MethodState Disable { get; set; }
        public MethodState AddComment { get; set; }
        public PropertyState<string> ConditionName { get; set; }
        public PropertyState<NodeId> BranchId { get; set; }
        public PropertyState<bool> Retain { get; set; }
        public TwoStateVariableState EnabledState { get; set; }
        public ConditionVariableState<StatusCode> Quality { get; set; }
        public ConditionVariableState<ushort> LastSeverity { get; set; }
        public ConditionVariableState<LocalizedText> Comment { get; set; }
        public PropertyState<string> ClientUserId { get; set; }
        public PropertyState<NodeId> ConditionClassId { get; set; }
        public PropertyState<LocalizedText> ConditionClassName { get; set; }
        public bool AutoReportStateChanges { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.ConditionType;
        public virtual void SetEnableState(ISystemContext context, bool enabled) { EnabledState.SetState(enabled); UpdateEffectiveState(context); }
        public virtual void SetSeverity(ISystemContext context, EventSeverity severity) => SetSeverity(context, (ushort)severity);
        public virtual void SetSeverity(ISystemContext context, ushort severity) { LastSeverity.Value = Severity.Value; Severity.Value = severity; }
        public virtual void SetComments(ISystemContext context, LocalizedText comment, string clientUserId) { Comment.Value = comment; ClientUserId.Value = clientUserId; }
        protected virtual void UpdateEffectiveState(ISystemContext context) { if (AutoReportStateChanges) ReportStateChange(context, false); }
        public void ReportStateChange(ISystemContext context, bool ignoreDisabledState)
        {
            if (!ignoreDisabledState && EnabledState.Id.Value == false) return;
            EventId.Value = Guid.NewGuid().ToByteArray();
            Time.Value = DateTime.UtcNow;
            ReportEvent(context, this);
        }
        public bool Enabled => EnabledState.Id.Value;
    }

    public class DialogConditionState : ConditionState
    {
        public DialogConditionState(NodeState parent) : base(parent)
        {
            Prompt = Add(new PropertyState<LocalizedText>(this), "Prompt");
            ResponseOptionSet = Add(new PropertyState<LocalizedText[]>(this), "ResponseOptionSet");
            DefaultResponse = Add(new PropertyState<int>(this), "DefaultResponse");
            OkResponse = Add(new PropertyState<int>(this), "OkResponse");
            CancelResponse = Add(new PropertyState<int>(this), "CancelResponse");
            LastResponse = Add(new PropertyState<int>(this), "LastResponse");
            DialogState = Add(new TwoStateVariableState(this) { TrueState = "Active", FalseState = "Inactive" }, "DialogState");
        }
        public PropertyState<LocalizedText> Prompt { get; set; }
        public PropertyState<LocalizedText[]> ResponseOptionSet { get; set; }
        public PropertyState<int> DefaultResponse { get; set; }
        public PropertyState<int> OkResponse { get; set; }
        public PropertyState<int> CancelResponse { get; set; }
        public PropertyState<int> LastResponse { get; set; }
        public TwoStateVariableState DialogState { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.DialogConditionType;
        public virtual void Activate(ISystemContext context) { DialogState.SetState(true); Retain.Value = true; UpdateEffectiveState(context); }
        public virtual void SetResponse(ISystemContext context, int response) { LastResponse.Value = response; DialogState.SetState(false); Retain.Value = false; UpdateEffectiveState(context); }
    }

    public class AcknowledgeableConditionState : ConditionState
    {
        public AcknowledgeableConditionState(NodeState parent) : base(parent)
        {
            AckedState = Add(new TwoStateVariableState(this) { TrueState = "Acknowledged", FalseState = "Unacknowledged" }, "AckedState");
            ConfirmedState = Add(new TwoStateVariableState(this) { TrueState = "Confirmed", FalseState = "Unconfirmed" }, "ConfirmedState");
            Acknowledge = Add(new MethodState(this) { NodeId = MethodIds.AcknowledgeableConditionType_Acknowledge }, "Acknowledge");
            Confirm = Add(new MethodState(this) { NodeId = MethodIds.AcknowledgeableConditionType_Confirm }, "Confirm");
            Acknowledge.InputArguments = CommentArguments(Acknowledge);
            Confirm.InputArguments = CommentArguments(Confirm);
            Acknowledge.OnCallMethod = (context, method, inputs, outputs) => OnCommentedCall(context, inputs, () =>
            {
                if (AckedState.Id.Value) return StatusCodes.BadConditionBranchAlreadyAcked;
                AckedState.SetState(true);
                // What is acknowledged waits for its confirmation.
                ConfirmedState.SetState(false);
                return ServiceResult.Good;
            });
            Confirm.OnCallMethod = (context, method, inputs, outputs) => OnCommentedCall(context, inputs, () =>
            {
                if (ConfirmedState.Id.Value) return StatusCodes.BadConditionBranchAlreadyConfirmed;
                ConfirmedState.SetState(true);
                return ServiceResult.Good;
            });
        }
        public TwoStateVariableState AckedState { get; set; }
        public TwoStateVariableState ConfirmedState { get; set; }
        public MethodState Acknowledge { get; set; }
        public MethodState Confirm { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.AcknowledgeableConditionType;
        public virtual void SetAcknowledgedState(ISystemContext context, bool acknowledged) { AckedState.SetState(acknowledged); UpdateEffectiveState(context); }
        public virtual void SetConfirmedState(ISystemContext context, bool confirmed) { ConfirmedState.SetState(confirmed); UpdateEffectiveState(context); }
    }

    public class AlarmConditionState : AcknowledgeableConditionState
    {
        public AlarmConditionState(NodeState parent) : base(parent)
        {
            ActiveState = Add(new TwoStateVariableState(this) { TrueState = "Active", FalseState = "Inactive" }, "ActiveState");
            SuppressedState = Add(new TwoStateVariableState(this) { TrueState = "Suppressed", FalseState = "Unsuppressed" }, "SuppressedState");
            SuppressedOrShelved = Add(new PropertyState<bool>(this), BrowseNames.SuppressedOrShelved);
            InputNode = Add(new PropertyState<NodeId>(this), "InputNode");
        }
        public TwoStateVariableState ActiveState { get; set; }
        public TwoStateVariableState SuppressedState { get; set; }
        public PropertyState<bool> SuppressedOrShelved { get; set; }
        public PropertyState<NodeId> InputNode { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.AlarmConditionType;
        public virtual void SetActiveState(ISystemContext context, bool active)
        {
            ActiveState.SetState(active);
            if (active) AckedState.SetState(false);
            UpdateRetain();
            UpdateEffectiveState(context);
        }
        /// <summary>An enabled alarm is retained while it is active or not acknowledged.</summary>
        protected override void UpdateRetain() => Retain.Value = Enabled && (ActiveState.Id.Value || AckedState.Id.Value == false);
        public virtual void SetSuppressedState(ISystemContext context, bool suppressed) { SuppressedState.SetState(suppressed); SuppressedOrShelved.Value = suppressed; UpdateEffectiveState(context); }
    }

    [Flags] public enum LimitAlarmStates { Inactive = 0, HighHigh = 1, High = 2, Low = 4, LowLow = 8 }

    public class LimitAlarmState : AlarmConditionState
    {
        public LimitAlarmState(NodeState parent) : base(parent)
        {
            HighHighLimit = Add(new PropertyState<double>(this), "HighHighLimit");
            HighLimit = Add(new PropertyState<double>(this), "HighLimit");
            LowLimit = Add(new PropertyState<double>(this), "LowLimit");
            LowLowLimit = Add(new PropertyState<double>(this), "LowLowLimit");
        }
        public PropertyState<double> HighHighLimit { get; set; }
        public PropertyState<double> HighLimit { get; set; }
        public PropertyState<double> LowLimit { get; set; }
        public PropertyState<double> LowLowLimit { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.LimitAlarmType;
    }
    public class ExclusiveLimitAlarmState : LimitAlarmState
    {
        public ExclusiveLimitAlarmState(NodeState parent) : base(parent) { LimitState = Add(new BaseDataVariableState<LocalizedText>(this), "LimitState"); }
        public BaseDataVariableState<LocalizedText> LimitState { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.ExclusiveLimitAlarmType;
        public void SetLimitState(ISystemContext context, LimitAlarmStates state) { LimitState.Value = state.ToString(); SetActiveState(context, state != LimitAlarmStates.Inactive); }
    }
    public class NonExclusiveLimitAlarmState : LimitAlarmState
    {
        public NonExclusiveLimitAlarmState(NodeState parent) : base(parent)
        {
            HighHighState = Add(new TwoStateVariableState(this), "HighHighState");
            HighState = Add(new TwoStateVariableState(this), "HighState");
            LowState = Add(new TwoStateVariableState(this), "LowState");
            LowLowState = Add(new TwoStateVariableState(this), "LowLowState");
        }
        public TwoStateVariableState HighHighState { get; set; }
        public TwoStateVariableState HighState { get; set; }
        public TwoStateVariableState LowState { get; set; }
        public TwoStateVariableState LowLowState { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.NonExclusiveLimitAlarmType;
        public void SetLimitState(ISystemContext context, LimitAlarmStates state)
        {
            HighHighState.SetState((state & LimitAlarmStates.HighHigh) != 0); HighState.SetState((state & LimitAlarmStates.High) != 0);
            LowState.SetState((state & LimitAlarmStates.Low) != 0); LowLowState.SetState((state & LimitAlarmStates.LowLow) != 0);
            SetActiveState(context, state != LimitAlarmStates.Inactive);
        }
    }
    public class DiscreteAlarmState : AlarmConditionState
    {
        public DiscreteAlarmState(NodeState parent) : base(parent) { }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.DiscreteAlarmType;
    }

    public class HistoricalDataConfigurationState : BaseObjectState
    {
        public HistoricalDataConfigurationState(NodeState parent) : base(parent)
        {
            Stepped = new PropertyState<bool>(this) { BrowseName = "Stepped", DisplayName = "Stepped" }; AddChild(Stepped);
            MinTimeInterval = new PropertyState<double>(this) { BrowseName = "MinTimeInterval", DisplayName = "MinTimeInterval" }; AddChild(MinTimeInterval);
            MaxTimeInterval = new PropertyState<double>(this) { BrowseName = "MaxTimeInterval", DisplayName = "MaxTimeInterval" }; AddChild(MaxTimeInterval);
            AggregateConfiguration = new BaseObjectState(this) { BrowseName = "AggregateConfiguration", DisplayName = "AggregateConfiguration" }; AddChild(AggregateConfiguration);
        }
        public PropertyState<bool> Stepped { get; set; }
        public PropertyState<double> MinTimeInterval { get; set; }
        public PropertyState<double> MaxTimeInterval { get; set; }
        public BaseObjectState AggregateConfiguration { get; set; }
        public PropertyState<DateTime> StartOfArchive { get; set; }
        public PropertyState<DateTime> StartOfOnlineArchive { get; set; }
        public override NodeId GetDefaultTypeDefinitionId(NamespaceTable namespaceUris) => ObjectTypeIds.HistoricalDataConfigurationType;
    }

    public class HistoryServerCapabilitiesState : BaseObjectState
    {
        public HistoryServerCapabilitiesState(NodeState parent) : base(parent)
        {
            AccessHistoryDataCapability = Prop("AccessHistoryDataCapability"); AccessHistoryEventsCapability = Prop("AccessHistoryEventsCapability");
            InsertDataCapability = Prop("InsertDataCapability"); ReplaceDataCapability = Prop("ReplaceDataCapability"); UpdateDataCapability = Prop("UpdateDataCapability");
            DeleteRawCapability = Prop("DeleteRawCapability"); DeleteAtTimeCapability = Prop("DeleteAtTimeCapability");
            InsertEventCapability = Prop("InsertEventCapability"); ReplaceEventCapability = Prop("ReplaceEventCapability"); UpdateEventCapability = Prop("UpdateEventCapability");
            InsertAnnotationCapability = Prop("InsertAnnotationCapability");
        }
        private PropertyState<bool> Prop(string name) { PropertyState<bool> p = new PropertyState<bool>(this) { BrowseName = name, DisplayName = name }; AddChild(p); return p; }
        public PropertyState<bool> AccessHistoryDataCapability { get; set; }
        public PropertyState<bool> AccessHistoryEventsCapability { get; set; }
        public PropertyState<bool> InsertDataCapability { get; set; }
        public PropertyState<bool> ReplaceDataCapability { get; set; }
        public PropertyState<bool> UpdateDataCapability { get; set; }
        public PropertyState<bool> DeleteRawCapability { get; set; }
        public PropertyState<bool> DeleteAtTimeCapability { get; set; }
        public PropertyState<bool> InsertEventCapability { get; set; }
        public PropertyState<bool> ReplaceEventCapability { get; set; }
        public PropertyState<bool> UpdateEventCapability { get; set; }
        public PropertyState<bool> InsertAnnotationCapability { get; set; }
    }
}

// Stands in for the OPC UA .NET stack: the context in which nodes are read and written (namespaces, type tree,
// user identity, session).
using System;

namespace Opc.Ua
{
    public interface ISystemContext
    {
        object SystemHandle { get; }
        NodeId SessionId { get; }
        IUserIdentity UserIdentity { get; }
        NamespaceTable NamespaceUris { get; }
        StringTable ServerUris { get; }
        ITypeTable TypeTable { get; }
        IEncodeableFactory EncodeableFactory { get; }
        INodeIdFactory NodeIdFactory { get; }
    }

    public interface INodeIdFactory { NodeId New(ISystemContext context, NodeState node); }
    public interface ITypeTable { bool IsTypeOf(NodeId subTypeId, NodeId superTypeId); NodeId FindSuperType(NodeId typeId); }

    /// <summary>Keeps the subtype links of the standard and added types.</summary>
    public class TypeTable : ITypeTable
    {
        private readonly System.Collections.Generic.Dictionary<NodeId, NodeId> m_superTypes = new System.Collections.Generic.Dictionary<NodeId, NodeId>();
        public TypeTable(NamespaceTable namespaceUris)
        {
            NamespaceUris = namespaceUris;
            void Add(NodeId sub, NodeId super) => m_superTypes[sub] = super;
            Add(ReferenceTypeIds.HierarchicalReferences, new NodeId(ReferenceTypes.References));
            Add(ReferenceTypeIds.NonHierarchicalReferences, new NodeId(ReferenceTypes.References));
            Add(ReferenceTypeIds.HasChild, ReferenceTypeIds.HierarchicalReferences);
            Add(ReferenceTypeIds.Organizes, ReferenceTypeIds.HierarchicalReferences);
            Add(ReferenceTypeIds.HasEventSource, ReferenceTypeIds.HierarchicalReferences);
            Add(ReferenceTypeIds.HasNotifier, ReferenceTypeIds.HasEventSource);
            Add(ReferenceTypeIds.Aggregates, ReferenceTypeIds.HasChild);
            Add(ReferenceTypeIds.HasSubtype, ReferenceTypeIds.HasChild);
            Add(ReferenceTypeIds.HasComponent, ReferenceTypeIds.Aggregates);
            Add(ReferenceTypeIds.HasProperty, ReferenceTypeIds.Aggregates);
            Add(ReferenceTypeIds.HasOrderedComponent, ReferenceTypeIds.HasComponent);
            Add(ReferenceTypeIds.HasTypeDefinition, ReferenceTypeIds.NonHierarchicalReferences);
            Add(ReferenceTypeIds.HasModellingRule, ReferenceTypeIds.NonHierarchicalReferences);
            Add(ReferenceTypeIds.HasCondition, ReferenceTypeIds.NonHierarchicalReferences);
            Add(ReferenceTypeIds.HasHistoricalConfiguration, ReferenceTypeIds.Aggregates);
            Add(ObjectTypeIds.FolderType, ObjectTypeIds.BaseObjectType);
            Add(ObjectTypeIds.BaseEventType, ObjectTypeIds.BaseObjectType);
            Add(ObjectTypeIds.AuditEventType, ObjectTypeIds.BaseEventType);
            Add(ObjectTypeIds.AuditUpdateMethodEventType, ObjectTypeIds.AuditEventType);
            Add(ObjectTypeIds.SystemEventType, ObjectTypeIds.BaseEventType);
            Add(ObjectTypeIds.RefreshStartEventType, ObjectTypeIds.SystemEventType);
            Add(ObjectTypeIds.RefreshEndEventType, ObjectTypeIds.SystemEventType);
            Add(ObjectTypeIds.ConditionType, ObjectTypeIds.BaseEventType);
            Add(ObjectTypeIds.DialogConditionType, ObjectTypeIds.ConditionType);
            Add(ObjectTypeIds.AcknowledgeableConditionType, ObjectTypeIds.ConditionType);
            Add(ObjectTypeIds.AlarmConditionType, ObjectTypeIds.AcknowledgeableConditionType);
            Add(ObjectTypeIds.LimitAlarmType, ObjectTypeIds.AlarmConditionType);
            Add(ObjectTypeIds.ExclusiveLimitAlarmType, ObjectTypeIds.LimitAlarmType);
            Add(ObjectTypeIds.NonExclusiveLimitAlarmType, ObjectTypeIds.LimitAlarmType);
            Add(ObjectTypeIds.DiscreteAlarmType, ObjectTypeIds.AlarmConditionType);
            Add(VariableTypeIds.BaseDataVariableType, VariableTypeIds.BaseVariableType);
            Add(VariableTypeIds.PropertyType, VariableTypeIds.BaseVariableType);
            Add(VariableTypeIds.DataItemType, VariableTypeIds.BaseDataVariableType);
            Add(VariableTypeIds.AnalogItemType, VariableTypeIds.DataItemType);
        }
        public NamespaceTable NamespaceUris { get; }
        public void AddSubtype(NodeId subTypeId, NodeId superTypeId) { lock (m_superTypes) m_superTypes[subTypeId] = superTypeId; }
        public NodeId FindSuperType(NodeId typeId) { lock (m_superTypes) return typeId != null && m_superTypes.TryGetValue(typeId, out NodeId s) ? s : null; }
        public bool IsTypeOf(NodeId subTypeId, NodeId superTypeId)
        {
            NodeId current = subTypeId;
            while (current != null) { if (current == superTypeId) return true; current = FindSuperType(current); }
            return false;
        }
    }

    public class SystemContext : ISystemContext
    {
        public SystemContext() { }
        public object SystemHandle { get; set; }
        public NodeId SessionId { get; set; }
        public IUserIdentity UserIdentity { get; set; }
        public NamespaceTable NamespaceUris { get; set; }
        public StringTable ServerUris { get; set; }
        public ITypeTable TypeTable { get; set; }
        public IEncodeableFactory EncodeableFactory { get; set; }
        public INodeIdFactory NodeIdFactory { get; set; }
        public System.Collections.Generic.IList<string> PreferredLocales { get; set; }
        public object OperationContext { get; set; }
    }
}

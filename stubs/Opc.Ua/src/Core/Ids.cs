// Stands in for the OPC UA .NET stack: the identifiers of the standard nodes (namespace 0), with the numeric values
// of the OPC UA specification (Part 6, NodeIds.csv), and the attribute, access level, value rank and namespace constants.
using System.Reflection;

namespace Opc.Ua
{
    public static partial class DataTypes
    {
        public const uint Boolean = 1;
        public const uint SByte = 2;
        public const uint Byte = 3;
        public const uint Int16 = 4;
        public const uint UInt16 = 5;
        public const uint Int32 = 6;
        public const uint UInt32 = 7;
        public const uint Int64 = 8;
        public const uint UInt64 = 9;
        public const uint Float = 10;
        public const uint Double = 11;
        public const uint String = 12;
        public const uint DateTime = 13;
        public const uint Guid = 14;
        public const uint ByteString = 15;
        public const uint XmlElement = 16;
        public const uint NodeId = 17;
        public const uint ExpandedNodeId = 18;
        public const uint StatusCode = 19;
        public const uint QualifiedName = 20;
        public const uint LocalizedText = 21;
        public const uint Structure = 22;
        public const uint DataValue = 23;
        public const uint BaseDataType = 24;
        public const uint DiagnosticInfo = 25;
        public const uint Number = 26;
        public const uint Integer = 27;
        public const uint UInteger = 28;
        public const uint Enumeration = 29;
        public const uint Image = 30;
        public const uint Decimal = 50;
        public const uint MethodNode = 276;
        public const uint Duration = 290;
        public const uint UtcTime = 294;
        public const uint LocaleId = 295;
        public const uint Argument = 296;
        public const uint TimeZoneDataType = 8912;
    }

    public static partial class DataTypeIds
    {
        public static readonly NodeId Boolean = new NodeId(1u);
        public static readonly NodeId SByte = new NodeId(2u);
        public static readonly NodeId Byte = new NodeId(3u);
        public static readonly NodeId Int16 = new NodeId(4u);
        public static readonly NodeId UInt16 = new NodeId(5u);
        public static readonly NodeId Int32 = new NodeId(6u);
        public static readonly NodeId UInt32 = new NodeId(7u);
        public static readonly NodeId Int64 = new NodeId(8u);
        public static readonly NodeId UInt64 = new NodeId(9u);
        public static readonly NodeId Float = new NodeId(10u);
        public static readonly NodeId Double = new NodeId(11u);
        public static readonly NodeId String = new NodeId(12u);
        public static readonly NodeId DateTime = new NodeId(13u);
        public static readonly NodeId Guid = new NodeId(14u);
        public static readonly NodeId ByteString = new NodeId(15u);
        public static readonly NodeId XmlElement = new NodeId(16u);
        public static readonly NodeId NodeId = new NodeId(17u);
        public static readonly NodeId ExpandedNodeId = new NodeId(18u);
        public static readonly NodeId StatusCode = new NodeId(19u);
        public static readonly NodeId QualifiedName = new NodeId(20u);
        public static readonly NodeId LocalizedText = new NodeId(21u);
        public static readonly NodeId Structure = new NodeId(22u);
        public static readonly NodeId DataValue = new NodeId(23u);
        public static readonly NodeId BaseDataType = new NodeId(24u);
        public static readonly NodeId DiagnosticInfo = new NodeId(25u);
        public static readonly NodeId Number = new NodeId(26u);
        public static readonly NodeId Integer = new NodeId(27u);
        public static readonly NodeId UInteger = new NodeId(28u);
        public static readonly NodeId Enumeration = new NodeId(29u);
        public static readonly NodeId Image = new NodeId(30u);
        public static readonly NodeId Decimal = new NodeId(50u);
        public static readonly NodeId MethodNode = new NodeId(276u);
        public static readonly NodeId Duration = new NodeId(290u);
        public static readonly NodeId UtcTime = new NodeId(294u);
        public static readonly NodeId LocaleId = new NodeId(295u);
        public static readonly NodeId Argument = new NodeId(296u);
        public static readonly NodeId TimeZoneDataType = new NodeId(8912u);
    }

    public static partial class ObjectIds
    {
        public static readonly NodeId RootFolder = new NodeId(84u);
        public static readonly NodeId ObjectsFolder = new NodeId(85u);
        public static readonly NodeId TypesFolder = new NodeId(86u);
        public static readonly NodeId ViewsFolder = new NodeId(87u);
        public static readonly NodeId ObjectTypesFolder = new NodeId(88u);
        public static readonly NodeId VariableTypesFolder = new NodeId(89u);
        public static readonly NodeId DataTypesFolder = new NodeId(90u);
        public static readonly NodeId ReferenceTypesFolder = new NodeId(91u);
        public static readonly NodeId Server = new NodeId(2253u);
        public static readonly NodeId HistoryServerCapabilities_AggregateFunctions = new NodeId(11201u);
    }

    public static partial class ObjectTypes
    {
        public const uint BaseObjectType = 58;
        public const uint FolderType = 61;
        public const uint BaseEventType = 2041;
        public const uint AuditEventType = 2052;
        public const uint AuditUpdateMethodEventType = 2127;
        public const uint ServerType = 2004;
        public const uint SystemEventType = 2130;
        public const uint HistoricalDataConfigurationType = 2318;
        public const uint ConditionType = 2782;
        public const uint RefreshStartEventType = 2787;
        public const uint RefreshEndEventType = 2788;
        public const uint DialogConditionType = 2830;
        public const uint AcknowledgeableConditionType = 2881;
        public const uint AlarmConditionType = 2915;
        public const uint LimitAlarmType = 2955;
        public const uint ExclusiveLimitAlarmType = 9341;
        public const uint NonExclusiveLimitAlarmType = 9906;
        public const uint DiscreteAlarmType = 10523;
    }

    public static partial class ObjectTypeIds
    {
        public static readonly NodeId BaseObjectType = new NodeId(58u);
        public static readonly NodeId AggregateFunctionType = new NodeId(2340u);
        public static readonly NodeId FolderType = new NodeId(61u);
        public static readonly NodeId BaseEventType = new NodeId(2041u);
        public static readonly NodeId AuditEventType = new NodeId(2052u);
        public static readonly NodeId AuditUpdateMethodEventType = new NodeId(2127u);
        public static readonly NodeId ServerType = new NodeId(2004u);
        public static readonly NodeId SystemEventType = new NodeId(2130u);
        public static readonly NodeId HistoricalDataConfigurationType = new NodeId(2318u);
        public static readonly NodeId ConditionType = new NodeId(2782u);
        public static readonly NodeId RefreshStartEventType = new NodeId(2787u);
        public static readonly NodeId RefreshEndEventType = new NodeId(2788u);
        public static readonly NodeId DialogConditionType = new NodeId(2830u);
        public static readonly NodeId AcknowledgeableConditionType = new NodeId(2881u);
        public static readonly NodeId AlarmConditionType = new NodeId(2915u);
        public static readonly NodeId LimitAlarmType = new NodeId(2955u);
        public static readonly NodeId ExclusiveLimitAlarmType = new NodeId(9341u);
        public static readonly NodeId NonExclusiveLimitAlarmType = new NodeId(9906u);
        public static readonly NodeId DiscreteAlarmType = new NodeId(10523u);
    }

    public static partial class ReferenceTypes
    {
        public const uint References = 31;
        public const uint NonHierarchicalReferences = 32;
        public const uint HierarchicalReferences = 33;
        public const uint HasChild = 34;
        public const uint Organizes = 35;
        public const uint HasEventSource = 36;
        public const uint HasModellingRule = 37;
        public const uint HasEncoding = 38;
        public const uint HasDescription = 39;
        public const uint HasTypeDefinition = 40;
        public const uint GeneratesEvent = 41;
        public const uint Aggregates = 44;
        public const uint HasSubtype = 45;
        public const uint HasProperty = 46;
        public const uint HasComponent = 47;
        public const uint HasNotifier = 48;
        public const uint HasOrderedComponent = 49;
        public const uint HasHistoricalConfiguration = 56;
        public const uint HasCondition = 9006;
    }

    public static partial class ReferenceTypeIds
    {
        public static readonly NodeId References = new NodeId(31u);
        public static readonly NodeId NonHierarchicalReferences = new NodeId(32u);
        public static readonly NodeId HierarchicalReferences = new NodeId(33u);
        public static readonly NodeId HasChild = new NodeId(34u);
        public static readonly NodeId Organizes = new NodeId(35u);
        public static readonly NodeId HasEventSource = new NodeId(36u);
        public static readonly NodeId HasModellingRule = new NodeId(37u);
        public static readonly NodeId HasEncoding = new NodeId(38u);
        public static readonly NodeId HasDescription = new NodeId(39u);
        public static readonly NodeId HasTypeDefinition = new NodeId(40u);
        public static readonly NodeId GeneratesEvent = new NodeId(41u);
        public static readonly NodeId Aggregates = new NodeId(44u);
        public static readonly NodeId HasSubtype = new NodeId(45u);
        public static readonly NodeId HasProperty = new NodeId(46u);
        public static readonly NodeId HasComponent = new NodeId(47u);
        public static readonly NodeId HasNotifier = new NodeId(48u);
        public static readonly NodeId HasOrderedComponent = new NodeId(49u);
        public static readonly NodeId HasHistoricalConfiguration = new NodeId(56u);
        public static readonly NodeId HasCondition = new NodeId(9006u);
    }

    public static partial class VariableTypes
    {
        public const uint BaseVariableType = 62;
        public const uint BaseDataVariableType = 63;
        public const uint PropertyType = 68;
        public const uint DataItemType = 2365;
        public const uint AnalogItemType = 2368;
    }

    public static partial class VariableTypeIds
    {
        public static readonly NodeId BaseVariableType = new NodeId(62u);
        public static readonly NodeId BaseDataVariableType = new NodeId(63u);
        public static readonly NodeId PropertyType = new NodeId(68u);
        public static readonly NodeId DataItemType = new NodeId(2365u);
        public static readonly NodeId AnalogItemType = new NodeId(2368u);
    }

    public static partial class Methods
    {
        public const uint ConditionType_ConditionRefresh = 3875;
        public const uint ConditionType_Enable = 9027;
        public const uint ConditionType_Disable = 9028;
        public const uint ConditionType_AddComment = 9029;
        public const uint AcknowledgeableConditionType_Acknowledge = 9111;
        public const uint AcknowledgeableConditionType_Confirm = 9113;
    }

    public static partial class MethodIds
    {
        public static readonly NodeId ConditionType_ConditionRefresh = new NodeId(3875u);
        public static readonly NodeId ConditionType_Enable = new NodeId(9027u);
        public static readonly NodeId ConditionType_Disable = new NodeId(9028u);
        public static readonly NodeId ConditionType_AddComment = new NodeId(9029u);
        public static readonly NodeId AcknowledgeableConditionType_Acknowledge = new NodeId(9111u);
        public static readonly NodeId AcknowledgeableConditionType_Confirm = new NodeId(9113u);
    }

    public static partial class Variables
    {
        public const uint Server_ServerArray = 2254;
        public const uint Server_NamespaceArray = 2255;
        public const uint Server_ServerStatus = 2256;
        public const uint Server_ServerStatus_StartTime = 2257;
        public const uint Server_ServerStatus_CurrentTime = 2258;
        public const uint Server_ServerStatus_State = 2259;
    }

    public static partial class VariableIds
    {
        public static readonly NodeId Server_ServerArray = new NodeId(2254u);
        public static readonly NodeId Server_NamespaceArray = new NodeId(2255u);
        public static readonly NodeId Server_ServerStatus = new NodeId(2256u);
        public static readonly NodeId Server_ServerStatus_StartTime = new NodeId(2257u);
        public static readonly NodeId Server_ServerStatus_CurrentTime = new NodeId(2258u);
        public static readonly NodeId Server_ServerStatus_State = new NodeId(2259u);
    }

    public static partial class Objects
    {
        public const uint RootFolder = 84;
        public const uint ObjectsFolder = 85;
        public const uint TypesFolder = 86;
        public const uint ViewsFolder = 87;
        public const uint Server = 2253;
    }

    public static class BrowseNames
    {
        public const string EventType = "EventType";
        public const string Severity = "Severity";
        public const string SuppressedOrShelved = "SuppressedOrShelved";
        public const string Message = "Message";
        public const string SourceName = "SourceName";
        public const string SourceNode = "SourceNode";
        public const string Time = "Time";
        public const string EventId = "EventId";
        public const string InputArguments = "InputArguments";
        public const string OutputArguments = "OutputArguments";
    }

    public static class Attributes
    {
        public const uint NodeId = 1;
        public const uint NodeClass = 2;
        public const uint BrowseName = 3;
        public const uint DisplayName = 4;
        public const uint Description = 5;
        public const uint WriteMask = 6;
        public const uint UserWriteMask = 7;
        public const uint IsAbstract = 8;
        public const uint Symmetric = 9;
        public const uint InverseName = 10;
        public const uint ContainsNoLoops = 11;
        public const uint EventNotifier = 12;
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint ValueRank = 15;
        public const uint ArrayDimensions = 16;
        public const uint AccessLevel = 17;
        public const uint UserAccessLevel = 18;
        public const uint MinimumSamplingInterval = 19;
        public const uint Historizing = 20;
        public const uint Executable = 21;
        public const uint UserExecutable = 22;
        public static bool IsValid(uint attributeId) => attributeId >= NodeId && attributeId <= UserExecutable;
        public static string GetBrowseName(uint identifier)
        {
            foreach (FieldInfo field in typeof(Attributes).GetFields(BindingFlags.Public | BindingFlags.Static))
                if ((uint)field.GetValue(null) == identifier) return field.Name;
            return string.Empty;
        }
        public static uint GetIdentifier(string browseName)
        {
            FieldInfo field = typeof(Attributes).GetField(browseName, BindingFlags.Public | BindingFlags.Static);
            return field != null ? (uint)field.GetValue(null) : 0;
        }
    }

    public static class AccessLevels
    {
        public const byte None = 0;
        public const byte CurrentRead = 1;
        public const byte CurrentWrite = 2;
        public const byte CurrentReadOrWrite = 3;
        public const byte HistoryRead = 4;
        public const byte HistoryWrite = 8;
        public const byte HistoryReadOrWrite = 12;
        public const byte SemanticChange = 16;
    }

    public static class ValueRanks
    {
        public const int ScalarOrOneDimension = -3;
        public const int Any = -2;
        public const int Scalar = -1;
        public const int OneOrMoreDimensions = 0;
        public const int OneDimension = 1;
        public const int TwoDimensions = 2;
    }

    public static class EventNotifiers
    {
        public const byte None = 0;
        public const byte SubscribeToEvents = 1;
        public const byte HistoryRead = 4;
        public const byte HistoryWrite = 8;
    }

    public static class Namespaces
    {
        public const string OpcUa = "http://opcfoundation.org/UA/";
        public const string OpcUaXsd = "http://opcfoundation.org/UA/2008/02/Types.xsd";
    }

    public enum EventSeverity { Max = 1000, High = 800, MediumHigh = 600, Medium = 500, MediumLow = 400, Low = 200, Min = 1 }
}

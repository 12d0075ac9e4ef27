using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;
using TeldeTix.UaPluginServer;

namespace AlarmsConditions
{
    /// <summary>
    /// Publishes the calculation alarms of the plug-in node manager as alarm conditions: an area under the Server object
    /// with one event source per alarm, each holding an AlarmConditionState that is active while the alarm's formula is
    /// true. State changes are reported as events through the area, and condition refresh returns the retained ones.
    /// It shares the plug-in node manager's namespace; its node ids start with areaidentifier or sourceidentifier.
    /// </summary>
    public class AlarmConditionServerNodeManager : CustomNodeManager2
    {
        public static string areaidentifier = "Area:";
        public static string sourceidentifier = "Source:";

        private readonly PluginNodeManager m_pluginmanager;
        private readonly Dictionary<CalculationAlarm, AlarmConditionState> m_conditions = new Dictionary<CalculationAlarm, AlarmConditionState>();
        private long m_lastid;

        public AlarmConditionServerNodeManager(IServerInternal server, PluginNodeManager pluginmanager, ApplicationConfiguration configuration)
            : base(server, configuration, pluginmanager.NamespaceUris.ToArray())
        {
            SystemContext.NodeIdFactory = this;
            m_pluginmanager = pluginmanager;
        }

        public override NodeId New(ISystemContext context, NodeState node)
        {
            return new NodeId(sourceidentifier + Interlocked.Increment(ref m_lastid), NamespaceIndex);
        }

        protected override bool IsNodeIdInNamespace(NodeId nodeId)
        {
            string identifier = nodeId?.Identifier as string;
            return base.IsNodeIdInNamespace(nodeId) && identifier != null && (identifier.StartsWith(areaidentifier) || identifier.StartsWith(sourceidentifier));
        }

        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            lock (Lock)
            {
                FolderState area = new FolderState(null)
                {
                    NodeId = new NodeId(areaidentifier + "Calculations", NamespaceIndex),
                    BrowseName = new QualifiedName("Calculations", NamespaceIndex),
                    DisplayName = "Calculations",
                    EventNotifier = EventNotifiers.SubscribeToEvents,
                    ReferenceTypeId = ReferenceTypeIds.HasNotifier
                };
                area.AddReference(ReferenceTypeIds.HasNotifier, true, ObjectIds.Server);
                AddExternalReference(ObjectIds.Server, ReferenceTypeIds.HasNotifier, false, area.NodeId, externalReferences);

                foreach (CalculationAlarm alarm in m_pluginmanager.GetAlarms())
                {
                    BaseObjectState source = new BaseObjectState(area)
                    {
                        NodeId = new NodeId(sourceidentifier + alarm.ItemID, NamespaceIndex),
                        BrowseName = new QualifiedName(alarm.Name, NamespaceIndex),
                        DisplayName = alarm.Name,
                        EventNotifier = EventNotifiers.SubscribeToEvents,
                        ReferenceTypeId = ReferenceTypeIds.HasEventSource
                    };
                    area.AddChild(source);

                    AlarmConditionState condition = new AlarmConditionState(source)
                    {
                        NodeId = new NodeId(sourceidentifier + alarm.ItemID + ".Condition", NamespaceIndex),
                        BrowseName = new QualifiedName(alarm.Name + " Alarm", NamespaceIndex),
                        DisplayName = alarm.Name + " Alarm",
                        ReferenceTypeId = ReferenceTypeIds.HasComponent
                    };
                    condition.Initialize(SystemContext, source, EventSeverity.High, new LocalizedText(alarm.Name + " is active!"));
                    condition.ConditionName.Value = alarm.Name;
                    condition.SetEnableState(SystemContext, true);
                    condition.SetAcknowledgedState(SystemContext, true);
                    condition.SetActiveState(SystemContext, alarm.Active);
                    condition.AutoReportStateChanges = true;
                    source.AddChild(condition);

                    m_conditions[alarm] = condition;
                    alarm.AlarmChanged += Alarm_AlarmChanged;
                }

                AddPredefinedNode(SystemContext, area);
                AddRootNotifier(area);
            }
        }

        private void Alarm_AlarmChanged(CalculationAlarm alarm)
        {
            lock (Lock)
            {
                if (m_conditions.TryGetValue(alarm, out AlarmConditionState condition))
                {
                    condition.SetActiveState(SystemContext, alarm.Active);
                }
            }
        }
    }
}

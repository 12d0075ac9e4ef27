// Stands in for AutomationData.SystemDataObjectType of the FlexII vendor assembly AutomationData.dll:
// the system data object types a client reads or subscribes to, sent by name. The members are the
// object types that the SelvaRo device driver (034) asks the automation service for.
namespace AutomationData
{
    public enum SystemDataObjectType
    {
        OPCSystemCommands,
        OPCSystemObjects
    }
}

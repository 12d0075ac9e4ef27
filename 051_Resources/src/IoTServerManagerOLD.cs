/*
 * Declares an empty public class that carries no state and defines no behavior.
 */
using System.Xml.Serialization;
using LiteInterfaces;
using LiteInterfaces.IoTProfileInterface;
using LiteInterfaces.NetworkInterface;
using LiteInterfaces.ScheduleInterface;
using Resources;

namespace Resources
{
    public class IoTServerManagerOLD
    {
    }
}

/*
 * Lets an implementer expose a byte value through the Bits property.
 */
namespace MQTT_Library.Interfaces
{
    public interface IQualityOfService
    {
        byte Bits { get; }
    }
}

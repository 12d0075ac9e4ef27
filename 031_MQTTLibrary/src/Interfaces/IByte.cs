/*
 * Lets an implementer supply its content as a single byte.
 */
namespace MQTT_Library.Interfaces
{
    public interface IByte
    {
        byte AsByte();
    }
}

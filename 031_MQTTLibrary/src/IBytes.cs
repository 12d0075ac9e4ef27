/*
 * Lets an implementer supply its content as a byte array.
 */
namespace MQTT_Library
{
    public interface IBytes
    {
        byte[] AsBytes();
    }
}

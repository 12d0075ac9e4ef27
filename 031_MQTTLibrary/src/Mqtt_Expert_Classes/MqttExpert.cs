/*
 * Declares an empty MqttExpert class in a separate child namespace.
 */
using MQTT_Library.Mqtt_Expert_Classes;
using MQTT_Library;

namespace MQTT_Library.Mqtt_Expert_Classes
{
    public class MqttExpert
    {

    }

}

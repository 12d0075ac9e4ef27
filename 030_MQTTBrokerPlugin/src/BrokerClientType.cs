/*
 * Lists the client kinds, each fixed to an explicit integer value starting from zero.
 */
namespace MQTT_Broker_Plugin
{
    public enum BrokerClientType
    {
        Regular = 0,
        Source = 1,
        Destination = 2,
        Azure = 3,
    }
}

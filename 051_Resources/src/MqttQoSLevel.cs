namespace Resources
{
    /// <summary>
    /// The MQTT quality-of-service levels as the protocol numbers them: 0 at most once, 1 at
    /// least once (PUBACK), 2 exactly once (PUBREC/PUBREL/PUBCOMP).
    /// </summary>
    public enum MqttQoSLevel : byte
    {
        AtMostOnceDelivery = 0,
        AtLeastOnceDelivery = 1,
        ExactlyOnceDelivery = 2
    }
}

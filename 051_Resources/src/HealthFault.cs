/*
 * Pairs one health-check fault kind, or NoFaults, with an identifier string naming what it
 * concerns.
 */
namespace Resources
{
    public class HealthFault
    {
        public enum Fault
        {
            ServerNotConnected,
            SubscriptionNotEnabled,
            ItemNotAdded,
            ItemNotEnabled,
            ItemReachedMaxAge,
            NoFaults
        }
        public Fault FaultType { get; set; }
        public string Identifier { get; set; }
    }
}

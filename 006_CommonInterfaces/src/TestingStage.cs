/*
 * Names three stages, numbered 0 to 2 in declaration order.
 */
namespace CommonInterfaces
{
    public enum TestingStage
    {
        ComServer, Network, XiServer
    }
}

/*
 * Keeps one shared array of BridgeMasterService controllers in a static field that any code can
 * reach.
 */
namespace CalreLor.BridgeMasterControlPanel
{
    public static class BMGlobal
    {
        public static BridgeMasterService[] serviceControllers;
    }
}

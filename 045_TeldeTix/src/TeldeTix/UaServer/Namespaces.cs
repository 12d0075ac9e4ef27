/*
 * Holds two public namespace URI constants, reachable without an instance since the class is
 * static.
 */
namespace TeldeTix.UaServer
{
    // UA Namespaces
    public static class Namespaces
    {
         public const string UAPlugin = "http://opcfoundation.org/TeldeTix/UAPlugin";
        public const string ItemNamespace = "http://opcfoundation.org/TeldeTix/ItemNamespace ";
    }
}

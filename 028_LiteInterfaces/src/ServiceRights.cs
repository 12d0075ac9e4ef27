/*
 * Enumerates service access rights; only one member, valued 65536, is defined.
 */
namespace LiteInterfaces
{
    public enum ServiceRights
    {
        StandardRightsRequired = 65536
    }
}

/*
 * Callback type receiving a JSON string and returning an object.
 */
namespace LiteInterfaces.WCF
{
    public delegate object UpdateDelegate(string json);
}

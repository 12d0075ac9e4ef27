/*
 * Callback type taking a command string plus variable arguments and returning an object.
 */
namespace LiteInterfaces.WCF
{
    public delegate object CommandDelegate(string command, params object[] args);
}

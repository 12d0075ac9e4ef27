/*
 * Declares the callback signature for handlers receiving a sender and RawKeyEventArgs.
 */
namespace LiteInterfaces
{
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
}

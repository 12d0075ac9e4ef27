/*
 * Holds one virtual item error code, CalculationFailed, which takes the value zero.
 */
namespace Resources
{
    public enum VirtualItemErrorCode
    {
        CalculationFailed
    }
}

/*
 * Lets one 64-bit value be read whole or as two 32-bit halves sharing storage.
 */
using System.Runtime.InteropServices;

namespace LiteInterfaces
{
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct LARGE_INTEGER
    {
        [FieldOffset(0)]
        public long QuadPart;

        [FieldOffset(0)]
        public uint LowPart;

        [FieldOffset(4)]
        public int HighPart;
    }
}

using System;

namespace LiteInterfaces
{
    /// <summary>Facts about the Windows installation this process runs on.</summary>
    public static partial class Windows
    {
        /// <summary>True on a 64-bit operating system.</summary>
        public static bool Is64BitLocal() => Environment.Is64BitOperatingSystem;
    }
}

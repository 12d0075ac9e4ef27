/*
 * Adds the WMI class name for codec files to the shared OperatingSystemClasses constants.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        public struct MultimediaAudioorVisual
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-codecfile
            /// </summary>
            public const string Win32_CodecFile = "Win32_CodecFile";
        }
    }
}

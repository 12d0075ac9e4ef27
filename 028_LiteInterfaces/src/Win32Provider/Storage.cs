/*
 * Adds WMI class names for volume shadow copies, their providers, storage and contexts, and the
 * associations between shadows and volumes, to OperatingSystemClasses. Each value equals its
 * constant name.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// Win32_Volume and Win32_VolumeUserQuota repeat names already in FileSystem with equal
        /// values, so comparing Storage.Win32_Volume with FileSystem.Win32_Volume gives true. Each
        /// copy is still its own constant, and editing only one would make them differ. Because
        /// they sit in separate nested structs, the repeated names do not clash.
        /// </summary>
        public struct Storage
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowby
            /// </summary>
            public const string Win32_ShadowBy = "Win32_ShadowBy";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowcontext
            /// </summary>
            public const string Win32_ShadowContext = "Win32_ShadowContext";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowcopy
            /// </summary>
            public const string Win32_ShadowCopy = "Win32_ShadowCopy";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowdiffvolumesupport
            /// </summary>
            public const string Win32_ShadowDiffVolumeSupport = "Win32_ShadowDiffVolumeSupport";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowfor
            /// </summary>
            public const string Win32_ShadowFor = "Win32_ShadowFor";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowon
            /// </summary>
            public const string Win32_ShadowOn = "Win32_ShadowOn";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowprovider
            /// </summary>
            public const string Win32_ShadowProvider = "Win32_ShadowProvider";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowstorage
            /// </summary>
            public const string Win32_ShadowStorage = "Win32_ShadowStorage";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shadowvolumesupport
            /// </summary>
            public const string Win32_ShadowVolumeSupport = "Win32_ShadowVolumeSupport";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volume
            /// </summary>
            public const string Win32_Volume = "Win32_Volume";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volumeuserquota
            /// </summary>
            public const string Win32_VolumeUserQuota = "Win32_VolumeUserQuota";
        }

    }
}

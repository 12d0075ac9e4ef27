/*
 * Enums describing a Windows service for installation: error severity, access-right flags,
 * service-type flags and start mode. Their numbers match the service control manager's constants.
 * Only StartMode is public; its members carry data-contract markings.
 */
using System.Runtime.Serialization;

namespace Resources.ServiceInstallationHelpers
{
    internal enum ServiceError
    {
        ErrorIgnore = 0x00,
        ErrorNormal = 0x01,
        ErrorSevere = 0x02,
        ErrorCritical = 0x03,
    }

    [System.Flags]
    internal enum ServiceAccess : uint
    {
        QueryConfig          = 0x0001,
        ChangeConfig         = 0x0002,
        QueryStatus          = 0x0004,
        EnumerateDependents  = 0x0008,
        Start                = 0x0010,
        Stop                 = 0x0020,
        PauseContinue        = 0x0040,
        Interrogate          = 0x0080,
        UserDefinedControl   = 0x0100,
        Delete               = 0x00010000,
        ReadControl          = 0x00020000,
        WriteDac             = 0x00040000,
        WriteOwner           = 0x00080000,
        /// <summary>
        /// 0x1FF joins the nine service-specific rights above, and 0xF0000 joins Delete,
        /// ReadControl, WriteDac and WriteOwner.
        /// </summary>
        AllAccess            = 0x000F01FF,
        SystemSecurity       = 0x01000000,
        /// <summary>
        /// ReadControl 0x20000 plus QueryConfig, QueryStatus, EnumerateDependents and Interrogate
        /// (0x01+0x04+0x08+0x80 = 0x8D).
        /// </summary>
        GenericRead          = 0x0002008D,
        /// <summary>
        /// ReadControl plus ChangeConfig.
        /// </summary>
        GenericWrite         = 0x00020002,
        /// <summary>
        /// ReadControl plus Start, Stop, PauseContinue and UserDefinedControl (0x10+0x20+0x40+0x100
        /// = 0x170).
        /// </summary>
        GenericExecute       = 0x00020170
    }

    [System.Flags]
    internal enum ServiceType : uint
    {
        KernelDriver       = 0x00000001,
        FileSystemDriver   = 0x00000002,
        OwnProcess         = 0x00000010,
        ShareProcess       = 0x00000020,
        InteractiveProcess = 0x00000100,
    }

    public enum StartMode : uint
    {
        [EnumMember]
        Boot = 0,
        [EnumMember]
        System = 1,
        [EnumMember]
        Auto = 2,
        [EnumMember]
        Manual = 3,
        [EnumMember]
        Disabled = 4,
    }
}

/*
 * Flag values that pick the icon and sound of a notify icon's balloon tip.
 */
using System;

namespace vbAccelerator.Components.Shell
{
    // Flags/constants for NotifyIconBalloonIcon
    [Flags]
    public enum NotifyIconBalloonIconFlags
    {
        NIIF_NONE = 0,
        NIIF_INFO = 0x1,
        NIIF_WARNING = 0x2,
        NIIF_ERROR = 0x3,
        /// <summary>
        /// A separate bit from the icon values 0 to 3, so it can be combined with any of them.
        /// </summary>
        NIIF_NOSOUND = 0x10
    }
}

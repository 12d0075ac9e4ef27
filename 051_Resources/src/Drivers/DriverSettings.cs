/*
 * Four enums name driver options as numbers: how files are handled, how item names are formatted,
 * whether the driver archives or plays back, and which time source stamps values.
 */
namespace Resources.Drivers
{
    /// <summary>
    /// Each member has an explicit value, so reordering members does not change the integer each
    /// one maps to.
    /// </summary>
    public enum FileChoices
    {
        AppendFile = 0,
        OverwriteFile = 1,
        CreateNewEveryTime = 2,
        CreateNewTimeLimit = 3,
        CreateNewSizeLimit = 4,
        UseItemFileSearching = 5,
    }

    public enum ItemNameFormat
    {
        Integer = 0,
        Userfriendly = 1,
        BrowsePath = 2,
    }

    public enum Mode
    {
        Archive = 0,
        Playback = 1,
    }

    public enum Timestamp
    {
        Recorded = 0,
        Current = 1,
        Offset = 2,
        Subscription = 3,
    }
}

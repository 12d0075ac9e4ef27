/*
 * Lists seven archiving modes, marked serializable so binary serialization can carry them.
 */
using System;

namespace CommonInterfaces
{
    [Serializable]
    public enum ArchiveChoice
    {
        Snapshot, Continuous, ContinuousandSnapshot,
        ArchiveUntilGood, ArchiveUntilOK, ArchiveEverything, Watchdog
    }
}

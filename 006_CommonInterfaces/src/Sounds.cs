/*
 * Groups one audio stream for each of eight states; all but Bad share names with TriggerEvent
 * values.
 */
using System.IO;

namespace CommonInterfaces
{
    [System.Serializable]
    public struct Sounds
    {
        public Stream Good;
        public Stream Bad;
        public Stream NoValueChange;
        public Stream ValueChange;
        public Stream ValueOutOfRange;
        public Stream Disconnected;
        public Stream BadQuality;
        public Stream UncertainQuality;
    }
}

namespace BMTest
{
    /// <summary>
    /// Helpers shared by the forms of the project.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Names the quality bits (0xC0) of an OPC quality: GOOD, UNCERTAIN or BAD, the names the
        /// write path parses back. Any other value is shown as its number.
        /// </summary>
        public static string GetQualityString(int quality)
        {
            switch (quality & 0xC0)
            {
                case 0xC0: return "GOOD";
                case 0x40: return "UNCERTAIN";
                case 0x00: return "BAD";
                default: return quality.ToString();
            }
        }
    }
}

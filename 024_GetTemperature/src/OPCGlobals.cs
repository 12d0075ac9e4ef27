namespace GetTemperature.OPCGlobals
{
    /// <summary>
    /// Text for an OPC quality code.
    /// </summary>
    public class Quality
    {
        /// <summary>
        /// Names the quality bits (0xC0) of an OPC quality: GOOD, UNCERTAIN or BAD, the names the
        /// write path parses back. Any other value is shown as its number.
        /// </summary>
        public string GetQualityString(int quality)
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

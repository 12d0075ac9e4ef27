/*
 * Stores a window's size and screen position, plus an integer form key, as a configuration
 * section. Every property reads and writes the section's value bag through a string key. No
 * attribute is required, so a missing one yields its declared default.
 */
using System.Configuration;

namespace ConfigurationClasses
{
    public class TrendWindowSizesConfiguration : ConfigurationSection 
    {
        [ConfigurationProperty("FormKey", IsRequired = false, DefaultValue = (int)0)]
        public int FormKey
        {
            // The key string must match the name in the attribute above, or the property will not
            // reach its declared entry and default.
            get { return (int) this["FormKey"]; }
            set { this["FormKey"] = value ; }
        }

        /// <summary>
        /// With every attribute absent, the window comes out 473 wide and 676 high, placed at 110,
        /// 110.
        /// </summary>
        [ConfigurationProperty("FormWidth", IsRequired = false,  DefaultValue = (int)473 )]
        public int FormWidth
        {
            get { return (int)this["FormWidth"]; }
            set { this["FormWidth"] = value; }
        }
        [ConfigurationProperty("FormHeight", IsRequired = false, DefaultValue = (int)676)]
        public int FormHeight
        {
            get { return (int)this["FormHeight"]; }
            set { this["FormHeight"] = value; }
        }
        [ConfigurationProperty("FormLocationX", IsRequired = false, DefaultValue = (int)110)]
        public int FormLocationX
        {
            get { return (int)this["FormLocationX"]; }
            set { this["FormLocationX"] = value; }
        }
        [ConfigurationProperty("FormLocationY", IsRequired = false, DefaultValue = (int)110)]
        public int FormLocationY
        {
            get { return (int)this["FormLocationY"]; }
            set { this["FormLocationY"] = value; }
        }
    }
}

namespace GetTemperature.Properties
{
    /// <summary>
    /// Strongly typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("GetTemperature.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Bitmap sync
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("sync", Culture); }
        }

        internal static global::System.Drawing.Bitmap red
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("red", Culture); }
        }

        internal static global::System.Drawing.Bitmap green
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("green", Culture); }
        }

        internal static global::System.Drawing.Bitmap cyber_rs_Network_Drive
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cyber_rs_Network_Drive", Culture); }
        }

        internal static global::System.Drawing.Bitmap cyber_rs_Network_Drive__Offline_
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cyber_rs_Network_Drive__Offline_", Culture); }
        }
    }
}

namespace BridgeMasterControlPanel.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("BridgeMasterControlPanel.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Bitmap calrelor
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("calrelor", Culture); }
        }

        internal static global::System.Drawing.Bitmap CalreLorLogo3DNewTag
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("CalreLorLogo3DNewTag", Culture); }
        }

        internal static global::System.Drawing.Bitmap newbigstop
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("newbigstop", Culture); }
        }

        internal static global::System.Drawing.Bitmap newbigstart
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("newbigstart", Culture); }
        }
    }
}

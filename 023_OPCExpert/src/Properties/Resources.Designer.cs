namespace OPCExpert.Properties
{
    /// <summary>
    /// Typed access to Properties/Resources.resx (manifest name "OPCExpert.Properties.Resources", which
    /// Program.ExtractResource also reads by name).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("OPCExpert.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Icon OpcExpert => (global::System.Drawing.Icon)ResourceManager.GetObject("OpcExpert", Culture);
        internal static global::System.Drawing.Icon OpcItem => (global::System.Drawing.Icon)ResourceManager.GetObject("OpcItem", Culture);
        internal static global::System.Drawing.Icon Branch_Open => (global::System.Drawing.Icon)ResourceManager.GetObject("Branch_Open", Culture);
        internal static global::System.Drawing.Icon Branch_Closed => (global::System.Drawing.Icon)ResourceManager.GetObject("Branch_Closed", Culture);
        internal static global::System.Drawing.Icon show_password => (global::System.Drawing.Icon)ResourceManager.GetObject("show_password", Culture);
        internal static global::System.Drawing.Icon hide_password => (global::System.Drawing.Icon)ResourceManager.GetObject("hide_password", Culture);
        internal static global::System.Drawing.Bitmap left => (global::System.Drawing.Bitmap)ResourceManager.GetObject("left", Culture);
        internal static global::System.Drawing.Bitmap right => (global::System.Drawing.Bitmap)ResourceManager.GetObject("right", Culture);
        internal static global::System.IO.UnmanagedMemoryStream OhOh => ResourceManager.GetStream("OhOh", Culture);
        internal static global::System.IO.UnmanagedMemoryStream Yay => ResourceManager.GetStream("Yay", Culture);
        internal static string OPC_Server_GUIDs => ResourceManager.GetString("OPC_Server_GUIDs", Culture);
    }
}

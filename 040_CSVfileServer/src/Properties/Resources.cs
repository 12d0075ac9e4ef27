namespace CSVfileServer.Properties
{
    /// <summary>
    /// Strongly typed access to the icon in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("CSVfileServer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Icon opc_csv_xml
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("opc_csv_xml", Culture); }
        }
    }
}

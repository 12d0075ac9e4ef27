namespace Json_Server_Reader.Properties
{
    /// <summary>
    /// The tree view's images (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Json_Server_Reader.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Branch_Closed__2_ => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Branch_Closed__2_");
        internal static global::System.Drawing.Bitmap Branch_Open__2_ => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Branch_Open__2_");
        internal static global::System.Drawing.Bitmap OpcItem => (global::System.Drawing.Bitmap)ResourceManager.GetObject("OpcItem");
    }
}

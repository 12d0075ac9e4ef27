namespace ExpertModals.Properties
{
    /// <summary>
    /// Strongly typed access to the library's resources (Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("ExpertModals.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon show_password => (System.Drawing.Icon)ResourceManager.GetObject("show_password");

        internal static System.Drawing.Icon hide_password => (System.Drawing.Icon)ResourceManager.GetObject("hide_password");
    }
}

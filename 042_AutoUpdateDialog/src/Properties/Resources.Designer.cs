namespace Auto_Update_Dialog.Properties
{
    /// <summary>
    /// Strongly typed access to the program's resources (Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Auto_Update_Dialog.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The OPC Rescue program, written to Program Files by the update.
        /// </summary>
        internal static byte[] OPC_Rescue => (byte[])ResourceManager.GetObject("OPC_Rescue");
    }
}

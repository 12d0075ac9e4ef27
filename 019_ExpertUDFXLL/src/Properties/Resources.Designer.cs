namespace ExpertUDFXLL.Properties
{
    /// <summary>
    /// Strongly typed access to the embedded Properties/Resources.resx (manifest name ExpertUDFXLL.Properties.Resources).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("ExpertUDFXLL.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The known-servers list (CSV text) that GetGUIDfromProgID looks a ProgID up in.
        /// </summary>
        internal static string OPC_Server_GUIDs
        {
            get { return ResourceManager.GetString("OPC_Server_GUIDs"); }
        }
    }
}

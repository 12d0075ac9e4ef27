namespace Resources.Properties
{
    /// <summary>
    /// Strongly typed access to the assembly's Properties/Resources.resx (manifest name
    /// Resources.Properties.Resources, which Resource.CurrentDomain_AssemblyResolve also opens).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("Resources.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// The known-servers list (CSV text) that EComputer and OPCServer hand to LoadKnownOPCServers.
        /// </summary>
        internal static string OPC_Server_GUIDs
        {
            get { return ResourceManager.GetString("OPC_Server_GUIDs", resourceCulture); }
        }
    }
}

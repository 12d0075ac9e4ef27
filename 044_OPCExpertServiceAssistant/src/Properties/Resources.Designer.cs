namespace OPC_Expert_Service_Assistant.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx: the tray icons, the list chevrons and the
    /// ConsoleAttachment executable (009's build output).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("OPC_Expert_Service_Assistant.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Icon OpcExpert
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("OpcExpert", Culture); }
        }

        internal static global::System.Drawing.Icon OPCExpertEdit
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("OPCExpertEdit", Culture); }
        }

        internal static global::System.Drawing.Icon OPC_Expert_System_Tray_Busy_1_of_3
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("OPC_Expert_System_Tray_Busy_1_of_3", Culture); }
        }

        internal static global::System.Drawing.Icon OPC_Expert_System_Tray_Busy_2_of_3
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("OPC_Expert_System_Tray_Busy_2_of_3", Culture); }
        }

        internal static global::System.Drawing.Icon OPC_Expert_System_Tray_Busy_3_of_3
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("OPC_Expert_System_Tray_Busy_3_of_3", Culture); }
        }

        internal static global::System.Drawing.Icon OPC_Expert_System_Tray_Attention
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("OPC_Expert_System_Tray_Attention", Culture); }
        }

        internal static global::System.Drawing.Bitmap icons8_chevron_right_26
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("icons8_chevron_right_26", Culture); }
        }

        internal static global::System.Drawing.Bitmap icons8_chevron_down_26
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("icons8_chevron_down_26", Culture); }
        }

        internal static byte[] ConsoleAttachment
        {
            get { return (byte[])ResourceManager.GetObject("ConsoleAttachment", Culture); }
        }
    }
}

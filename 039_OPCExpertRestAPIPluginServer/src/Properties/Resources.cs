namespace OPC_Expert_Rest_API_Plugin_Server.Properties
{
    /// <summary>
    /// The web pages, scripts, styles, images and code snippets the device writes into its web folder (Resources.resx).
    /// A name that the resource file does not hold gives null.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("OPC_Expert_Rest_API_Plugin_Server.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon OpcExpert => (global::System.Drawing.Icon)ResourceManager.GetObject("OpcExpert");
        internal static string Read_CSharp_API => ResourceManager.GetString("Read_CSharp_API");
        internal static string Read_Java_API => ResourceManager.GetString("Read_Java_API");
        internal static string Read_Javascript_API => ResourceManager.GetString("Read_Javascript_API");
        internal static string Read_Python_API => ResourceManager.GetString("Read_Python_API");
        internal static string Read_Visual_API => ResourceManager.GetString("Read_Visual_API");
        internal static string Write_CSharp_API => ResourceManager.GetString("Write_CSharp_API");
        internal static string Write_Java_API => ResourceManager.GetString("Write_Java_API");
        internal static string Write_Javascript_API => ResourceManager.GetString("Write_Javascript_API");
        internal static string Write_Python_API => ResourceManager.GetString("Write_Python_API");
        internal static string Write_Visual_API => ResourceManager.GetString("Write_Visual_API");
        internal static global::System.Drawing.Bitmap _32px => (global::System.Drawing.Bitmap)ResourceManager.GetObject("_32px");
        internal static global::System.Drawing.Bitmap _40px => (global::System.Drawing.Bitmap)ResourceManager.GetObject("_40px");
        internal static string blockly_min => ResourceManager.GetString("blockly_min");
        internal static string calculation => ResourceManager.GetString("calculation");
        internal static string calculation_master => ResourceManager.GetString("calculation_master");
        internal static string calculation_style => ResourceManager.GetString("calculation_style");
        internal static string calculation_toolbox => ResourceManager.GetString("calculation_toolbox");
        internal static string chart_min => ResourceManager.GetString("chart_min");
        internal static string chartjs_adapter_luxon_umd_min => ResourceManager.GetString("chartjs_adapter_luxon_umd_min");
        internal static string chartjs_plugin_annotation => ResourceManager.GetString("chartjs_plugin_annotation");
        internal static string chartjs_plugin_annotation_min => ResourceManager.GetString("chartjs_plugin_annotation_min");
        internal static string chartjs_plugin_streaming_min => ResourceManager.GetString("chartjs_plugin_streaming_min");
        internal static string chartjs_plugin_zoom_min => ResourceManager.GetString("chartjs_plugin_zoom_min");
        internal static string expert_logging_resources => ResourceManager.GetString("expert_logging_resources");
        internal static string expert_resources => ResourceManager.GetString("expert_resources");
        internal static string expert_resources_trend => ResourceManager.GetString("expert_resources_trend");
        internal static string expert_trend => ResourceManager.GetString("expert_trend");
        internal static string expert_trend_chart => ResourceManager.GetString("expert_trend_chart");
        internal static string expert_trend_chart_navigator => ResourceManager.GetString("expert_trend_chart_navigator");
        internal static string expert_trend_chart_navigator_style => ResourceManager.GetString("expert_trend_chart_navigator_style");
        internal static string expert_trend_chart_plugin_custom => ResourceManager.GetString("expert_trend_chart_plugin_custom");
        internal static string expert_trend_chart_plugin_streaming => ResourceManager.GetString("expert_trend_chart_plugin_streaming");
        internal static string expert_trend_chart_plugin_zoom => ResourceManager.GetString("expert_trend_chart_plugin_zoom");
        internal static string expert_trend_chart_style => ResourceManager.GetString("expert_trend_chart_style");
        internal static string expert_trend_history_view => ResourceManager.GetString("expert_trend_history_view");
        internal static string expert_trend_history_view_style => ResourceManager.GetString("expert_trend_history_view_style");
        internal static string expert_trend_list_view => ResourceManager.GetString("expert_trend_list_view");
        internal static string expert_trend_list_view_style => ResourceManager.GetString("expert_trend_list_view_style");
        internal static string expert_trend_master => ResourceManager.GetString("expert_trend_master");
        internal static string expert_trend_menu => ResourceManager.GetString("expert_trend_menu");
        internal static string expert_trend_menu_style => ResourceManager.GetString("expert_trend_menu_style");
        internal static string expert_trend_request_data => ResourceManager.GetString("expert_trend_request_data");
        internal static string expert_trend_request_data_style => ResourceManager.GetString("expert_trend_request_data_style");
        internal static string expert_trend_style => ResourceManager.GetString("expert_trend_style");
        internal static string hammer_min => ResourceManager.GetString("hammer_min");
        internal static string hammer_min_js => ResourceManager.GetString("hammer_min_js");
        internal static string index => ResourceManager.GetString("index");
        internal static string index_master => ResourceManager.GetString("index_master");
        internal static string index_resources => ResourceManager.GetString("index_resources");
        internal static string index_style => ResourceManager.GetString("index_style");
        internal static string jquery_min => ResourceManager.GetString("jquery_min");
        internal static string jstree => ResourceManager.GetString("jstree");
        internal static string jstree_min => ResourceManager.GetString("jstree_min");
        internal static string jstree_style => ResourceManager.GetString("jstree_style");
        internal static string jstree_style_min => ResourceManager.GetString("jstree_style_min");
        internal static string luxon_min => ResourceManager.GetString("luxon_min");
        internal static string plc => ResourceManager.GetString("plc");
        internal static global::System.Drawing.Bitmap throbber => (global::System.Drawing.Bitmap)ResourceManager.GetObject("throbber");
        internal static string tree_view_style => ResourceManager.GetString("tree_view_style");
        internal static string trend => ResourceManager.GetString("trend");
        internal static string trend_chart_js_forms => ResourceManager.GetString("trend_chart_js_forms");
        internal static string trend_chart_js_master => ResourceManager.GetString("trend_chart_js_master");
        internal static string trend_style => ResourceManager.GetString("trend_style");
    }
}

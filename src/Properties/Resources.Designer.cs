namespace mn2.Properties
{
    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("mn2.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string StartSearchString
        {
            get { return ResourceManager.GetString("StartSearchString"); }
        }

        internal static string StopSearchString
        {
            get { return ResourceManager.GetString("StopSearchString"); }
        }

        internal static string SureStr
        {
            get { return ResourceManager.GetString("SureStr"); }
        }

        internal static string mb_ascii_str
        {
            get { return ResourceManager.GetString("mb_ascii_str"); }
        }

        internal static string mb_rtu_str
        {
            get { return ResourceManager.GetString("mb_rtu_str"); }
        }

        internal static string termodat_prot_str
        {
            get { return ResourceManager.GetString("termodat_prot_str"); }
        }

        internal static string table_arc_str
        {
            get { return ResourceManager.GetString("table_arc_str"); }
        }

        internal static string file_arc_str
        {
            get { return ResourceManager.GetString("file_arc_str"); }
        }

        internal static string window_arc_str
        {
            get { return ResourceManager.GetString("window_arc_str"); }
        }

        internal static string from_arcs
        {
            get { return ResourceManager.GetString("from_arcs"); }
        }

        internal static string froma_database
        {
            get { return ResourceManager.GetString("froma_database"); }
        }

        internal static string stop_reading
        {
            get { return ResourceManager.GetString("stop_reading"); }
        }
    }
}

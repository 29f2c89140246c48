namespace ASX_Log_Extractor.Properties
{
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("ASX_Log_Extractor.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to Could not build the log file.</summary>
        internal static string STR_Extractor_CouldNotBuild
        {
            get { return ResourceManager.GetString("STR_Extractor_CouldNotBuild", Culture); }
        }

        /// <summary>Looks up a localized string similar to Failed to query the device parameter list.</summary>
        internal static string STR_Extractor_FailedToQuery
        {
            get { return ResourceManager.GetString("STR_Extractor_FailedToQuery", Culture); }
        }
    }
}

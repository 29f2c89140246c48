/*
 * Builds absolute paths to the XML files the app reads and writes, each rooted in the machine-wide
 * common application data folder rather than a per-user folder.
 */
using System;

namespace XpressConfig
{
    /// <summary>
    /// file paths used by the Xpress application
    /// </summary>
    static class FilePathProvider
    {
        /// <summary>
        /// Recomputed on every read, so each call repeats the folder lookup.
        /// </summary>
        public static string ToStandardMacro { 
            get
            { 
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                    + "\\Zenritro TALRENIX\\ASX Dashboard\\Xpress Config\\StandardXpressMacro.xml";
            }
        }

        public static string ToSyringeSettingsData
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                    + "\\Zenritro TALRENIX\\ASX Dashboard\\Xpress Config\\XpressSyringeSettings.xml";
            }
        }

        /// <summary>
        /// Unlike the two properties, this is a static field, evaluated once when the class is
        /// first used.
        /// </summary>
        public static string ToRecentlyUsedComs =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
            + "\\Zenritro TALRENIX\\ASX Dashboard\\DashbordPorts.xml";
    }
}

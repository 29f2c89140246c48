/*
 * Supplies the folder for log files: a static path built once, when the type is first used, from
 * the machine's shared Documents folder plus fixed subfolders, ending in a backslash so a file
 * name can be appended directly.
 */
using System;

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// The path is a public static field that can be reassigned, so readers see the last value set;
    /// no instance is needed.
    /// </summary>
    public class PathFinder
    {
        //*===============================================================================
        //*===============================================================================
        /// <summary> Gets the log directory path</summary>
        //*===============================================================================
        public static string LogDirectoryPath
            = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +
              "\\Zenritro Labworks\\Autosampler Alignment Utility\\Logs\\";

        //*===============================================================================
        //*===============================================================================
        /// <summary> Initializes a new instance of the <see cref="PathFinder" /> class.</summary>
        //*===============================================================================
        public PathFinder()
        {
        }
    }
}

using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Helpers;

namespace Talrenix.WPF.Framework
{
    /// <summary>
    /// Represents a helper object used to manage multiple help requests.
    /// </summary>
    public static class HelpManager
    {
        /// <summary>
        /// Shows the help page at the specified directory and file path.
        /// </summary>
        /// <param name="directory">A sub-directory path of Application.Directory.</param>
        /// <param name="file">File name located in the sub-directory path.</param>
        /// <returns>True if successful, false if otherwise.</returns>
        public static Result Show(string directory, string file)
        {
            // The path is joined with the platform separator and is not normalized, so a directory
            // or file argument with separators of its own is passed through as is.
            var path = About.Directory + Path.DirectorySeparatorChar + directory + Path.DirectorySeparatorChar + file;
            if (File.Exists(path))
            {
                // Process.Start opens the file with whatever program the shell associates with its
                // extension.
                Process.Start(path);
                // The bool and string returns convert implicitly to Result: true means success,
                // and the string is the error text.
                return true;
            }
            return "Help file not found";
        }
        /// <summary>
        /// Checks if there is a help context already set by the controls.
        /// </summary>
        /// <returns>True if a context exists, false if otherwise.</returns>
        public static bool HasContext()
        {
            // Mouse.DirectlyOver can be null, and then no context is found.
            return (FindHelpObject(Mouse.DirectlyOver) != null);
        }
        /// <summary>
        /// Gets the help context already set by the controls in the context order.
        /// </summary>
        /// <returns>The help context.</returns>
        public static string GetContext()
        {
            var ho = FindHelpObject(Mouse.DirectlyOver);
            if (ho == null)
                return null;
            return Helpers.Help.GetPage(ho);
        }
        private static DependencyObject FindHelpObject(IInputElement element)
        {
            var d = element as DependencyObject;
            while (d != null)
            {
                if (Helpers.Help.GetPage(d) != null)
                    break;
                // The walk only climbs visual parents, so a non-Visual element such as a text Run
                // ends the search with null.
                d = d is Visual ? VisualTreeHelper.GetParent(d) : null;
            }
            return d;
        }
    }
}

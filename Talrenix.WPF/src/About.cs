using System.IO;
using System.Reflection;

namespace Talrenix.WPF
{
    /// <summary>
    /// Facts about the running program, read from its entry assembly's attributes and location.
    /// </summary>
    public static class About
    {
        private static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(About).Assembly;

        public static string Title => Entry.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? Entry.GetName().Name;

        public static string Company => Entry.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;

        /// <summary>
        /// The folder holding the program's executable.
        /// </summary>
        public static string Directory => Path.GetDirectoryName(Entry.Location);
    }
}

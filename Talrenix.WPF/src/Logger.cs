using System;
using System.Diagnostics;

namespace Talrenix.WPF
{
    /// <summary>
    /// Writes time-stamped lines to the trace listeners configured for the program.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
        }
    }
}

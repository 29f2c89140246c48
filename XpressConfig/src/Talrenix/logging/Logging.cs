using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Talrenix.logging
{
    /// <summary>
    /// Utility to log messages to text File.  Based on NLog, use Logging LogMessage to write a string to log file.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Target log file in the location being written to.  Based on NLog, can be accessed directly to provide additional configuration, etc.
        /// </summary>
        protected FileTarget logFileTarget;
        /// <summary>
        /// Root directory of Log files.  Old log directories can be deleted using NukeOldLogFiles.
        /// </summary>
        protected string DirectoryRoot;
        /// <summary>
        /// Directory specific to the current run.  All log files will be written to this directory path.
        /// </summary>
        protected string LogPath;
        /// <summary>
        /// Full file path to logfile
        /// </summary>
        protected string logFile;
        /// <summary>
        /// Conterted class object hash code (unsigned). NLog uses string, and must support thread safety. 
        /// </summary>
        protected string loggerName;
        /// <summary>
        /// NLog.LoggingRule. Based on Nlog, may be accessed directly to modify, add to the configuration rules.
        /// </summary>
        protected LoggingRule debugRule;
        /// <summary>
        /// NLog.LoggingRule. Based on Nlog, may be accessed directly to modify, add to the configuration rules.
        /// </summary>
        protected LoggingRule infoRule;

        private NLog.Logger logger;
        private LoggingConfiguration Configuration;

        public const string LOGFILE_EXT = ".txt";
        public const string DEFAULT_LOGFILE = "logfile";
        /// <summary>
        /// Gets the full path to the log file directory.
        /// </summary>
        public string BaseDirectory => DirectoryRoot;

        // ========================================================================
        /// <summary>
        /// Class constructor. Creates a new logfile directory for the run.
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="BaseDirectory">(Optional) Directory in which the log files will be placed</param>
        public Logging(string FileName = "", string BaseDirectory = "")
        {
            // The pattern strips backslash, forward slash and colon; the timestamp format below
            // contains none of them, so today it leaves the name unchanged.
            var rx = "[\\\\/:]"; // Characters that must be removed from a directory path in Windows
            var logNumber = 0;

            // Assert if the directory exists.  Create it if it doesn't
            DirectoryRoot = GetRootDirectory(BaseDirectory);
            // The run directory name is the start time down to milliseconds, for example
            // 20240101_093005_123. Two instances started in the same millisecond would share one
            // directory.
            LogPath = DirectoryRoot + Regex.Replace(DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"), rx, string.Empty) + "\\";
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);

            // Use the default file name if none was given
            if (FileName == "")
                FileName = DEFAULT_LOGFILE + LOGFILE_EXT;

            // DirectoryRoot is concatenated directly, so a caller-supplied BaseDirectory must
            // already end with a backslash.
            logFile = LogPath + FileName;

            // In case we get multple files with the same name, append a number 01 - 99
            do { logNumber++; } while (File.Exists(Regex.Replace(logFile, LOGFILE_EXT, $"{logNumber.ToString("0#")}.txt")) && logNumber < 100);
            // LOGFILE_EXT is used as a regex pattern, so its dot matches any character, and every
            // match in the path is replaced, not only the final extension. With the default name
            // this turns logfile.txt into logfile01.txt. The loop stops at 100, so once 01 to 99
            // all exist the counter is 100 and it formats as "100".
            logFile = Regex.Replace(logFile, LOGFILE_EXT, $"{logNumber.ToString("0#")}.txt");

            // ========================================================================
            // Unique string hash for multi threads
            loggerName = Math.Abs(logFile.GetHashCode()).ToString();

            // Create logger, configuration and file target for NLog
            logger = LogManager.GetLogger(loggerName);
            // The process-wide NLog configuration is reused when one exists, so each new Logging
            // instance adds its rule and target alongside those set up before it.
            Configuration = LogManager.Configuration ?? new LoggingConfiguration();
            logFileTarget = new FileTarget(loggerName);

            // Assign target to configuration, and set file / layout format
            Configuration.AddTarget(logFileTarget);

            logFileTarget.FileName = logFile;
            // Each line has the form timestamp|LEVEL|message, for example
            // 20240101.09.30.05.123|INFO|text.
            logFileTarget.Layout = "${date:format=yyyyMMdd.HH.mm.ss.fff}|${level:uppercase=true}|${message}";

            // Add configuration rules (e.g. properties that the configuration must have to determine if it should be applied
            infoRule = new LoggingRule(loggerName, LogLevel.Info, LogLevel.Fatal, logFileTarget);

            // Apply configuration
            Configuration.LoggingRules.Add(infoRule);
            // Only events from Info through Fatal are written, so Debug and Trace messages are
            // dropped.
            if (LogManager.Configuration != Configuration)
                LogManager.Configuration = Configuration;
            else
                LogManager.ReconfigExistingLoggers();
        }

        // ========================================================================
        ~Logging()
        {
            // This runs on the finalizer thread at an unpredictable time. It removes this
            // instance's rule and target and refreshes loggers only if that configuration is active.
            if (Configuration == null)
                return;
            Configuration.LoggingRules.Remove(infoRule);
            Configuration.RemoveTarget(loggerName);
            if (LogManager.Configuration == Configuration)
                LogManager.ReconfigExistingLoggers();

            logger = null;
        }// ~Logging()
        // ========================================================================
        /// <summary>
        /// Returns the root directory of the log files. The root is 
        /// formated CommonDocuments + "\Teledyne TALRENIX\[application name]\Logs\"
        /// </summary>
        /// <param name="BaseDirectory"></param>
        /// <returns></returns>
        protected string GetRootDirectory(string BaseDirectory = "")
        {
            string logDirectory;

            if (BaseDirectory == "")
            {
                // The folder name comes from the assembly file name, so renaming the executable
                // moves the default log root.
                var appName = Path.GetFileNameWithoutExtension(GetType().Assembly.Location);
                logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + $"\\Zenritro TALRENIX\\{appName}\\Logs\\";
            }//if (BaseDir..
            else
            {
                logDirectory = BaseDirectory;
            }

            return logDirectory;
        }// private string GetRootDirectory...

        /// <summary>
        /// Attemps to nuke old log files in old directories
        /// </summary>
        /// <param name="AgeLimitInDays"></param>
        /// <param name="BaseDirectory">(Optional) Path to the log root directory </param>
        /// <returns></returns>
        public bool NukeOldLogFiles(int AgeLimitInDays, string BaseDirectory = "")
        {
            // Any failure, including a missing root directory, yields false. Directories deleted
            // before the failure stay deleted.
            try
            {
                BaseDirectory = GetRootDirectory(BaseDirectory);
                DirectoryInfo directoryInfo = new DirectoryInfo(BaseDirectory);

                // Only subdirectories are examined; files lying directly in the root are never
                // removed. Age is judged by creation time, not last write.
                foreach (var directory in directoryInfo.GetDirectories())
                {
                    // Delete files that are DateTime.Now - TimeSpan
                    if (directory.CreationTime < DateTime.Now - TimeSpan.FromDays(AgeLimitInDays))
                        Directory.Delete(directory.FullName, true);
                }
            }
            catch 
            {
                return false;
            }

            return true;
        }// public bool NukeOldLogFile...

        // ========================================================================
        /// <summary>
        /// Write message log file
        /// </summary>
        /// <param name="Level"></param>
        /// <param name="message"></param>
        public void LogMessage(LogLevel Level, string message)
        {
            // The event carries loggerName, which is what makes infoRule route it to this
            // instance's file target.
            LogEventInfo info = new LogEventInfo(Level, loggerName, message);
            logger.Log(info);
        }// public void LogLine...
        // ========================================================================
    } // class
}// namespace Talrenix.logging

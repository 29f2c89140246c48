using System;
using System.IO;
using System.Text.RegularExpressions;
using NLog;
using NLog.Layouts;
using NLog.Targets;
using NLog.Config;

namespace Talrenix.logging
{
    public class Logging
    {
        //protected system variables
        protected FileTarget logFileTarget;
        protected string DirectoryRoot;
        protected string LogPath;
        protected string logFile;
        protected string loggerName;

        protected LoggingRule debugRule;
        protected LoggingRule infoRule;

        public const string LOGFILE_EXT = ".txt";
        public const string DEFAULT_LOGFILE = "logfile";

        private Logger logger;
        private LoggingConfiguration Configuration;

        public string BaseDirectory { get { return DirectoryRoot; } }

        /// <summary>
        /// Constructor for basic file logging
        /// </summary>
        /// <param name="FileName">Name of the logfile to use.  Defaults to logfile.txt if not provided.</param>
        /// <param name="BaseDirectory">Defaults to a Logs folder for the assembly under the common documents folder.  Provide full path to override default.</param>
        public Logging(string FileName = "", string BaseDirectory = "")
        {
            // Removes path characters so the timestamp forms a single folder name.
            string r = @"[\\/:]";
            int logNumber = 0;
            // DirectoryRoot is joined by plain concatenation, so a supplied BaseDirectory must end
            // with a backslash.
            DirectoryRoot = GetRootDirectory(BaseDirectory);
            //Generate log directory name
            LogPath = DirectoryRoot + Regex.Replace(System.DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"), r, String.Empty) + "\\";
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
            if (FileName == "")
            {
                FileName = DEFAULT_LOGFILE + LOGFILE_EXT;
            }
            logFile = LogPath + FileName;
            // This finds the first unused number from 01 upward, so "logfile.txt" becomes
            // "logfile01.txt". It stops at 100 even if that name exists. A FileName without ".txt"
            // gets no number.
            do
            {
                logNumber++;
            }
            while ((File.Exists(Regex.Replace(logFile, LOGFILE_EXT, $"{logNumber.ToString("0#")}{LOGFILE_EXT}")) && (logNumber < 100)));
            logFile = Regex.Replace(logFile, LOGFILE_EXT, $"{logNumber.ToString("0#")}{LOGFILE_EXT}");
            // Math.Abs throws OverflowException if the hash equals int.MinValue.
            loggerName = Math.Abs(logFile.GetHashCode()).ToString();
            //logger name must be unique
            logger = LogManager.GetLogger(loggerName);
            //Use the shared logging configuration, or create one, so it can be associated with a file, 
            Configuration = LogManager.Configuration ?? new LoggingConfiguration();
            logFileTarget = new FileTarget(loggerName);
            Configuration.AddTarget(logFileTarget);
            //set up connection to logfile and provide format
            logFileTarget.FileName = logFile;
            logFileTarget.Layout = "${date:format=yyyyMMdd.HH.mm.ss.fff}|${level:uppercase=true}|${message}";
            //Add rule to log file and map the file target to the log level
            infoRule = new LoggingRule(loggerName, LogLevel.Info, LogLevel.Fatal, logFileTarget);
            Configuration.LoggingRules.Add(infoRule);
            //Apply configuration
            LogManager.Configuration = Configuration;
        }

        /// <summary>
        /// Finialization removes the File Target from the logging configuration, and turns off logging
        /// </summary>
        ~Logging()
        {
            // This runs on the finalizer thread at an unspecified time, and it refreshes loggers only
            // when the configuration it edited is still the active one.
            Configuration.LoggingRules.Remove(infoRule);
            Configuration.RemoveTarget(loggerName);
            if (ReferenceEquals(LogManager.Configuration, Configuration)) LogManager.ReconfigExistingLoggers();
            logger = null;
        }

        /// <summary>
        /// Gets Default Root Directory if BaseDirectory is not provided
        /// </summary>
        /// <param name="BaseDirectory">Defaults to a Logs folder for the assembly under the common documents folder.  Provide full path to override default.</param>
        protected string GetRootDirectory(string BaseDirectory = "")
        {
            string LogDirectory;
            if (BaseDirectory == "")
            {
                string appName = this.GetType().Assembly.Location;
                appName = Path.GetFileNameWithoutExtension(appName);
                // The default is a per-assembly Logs folder under the common documents folder.
                LogDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Zenritro TALRENIX\\" + appName + "\\Logs\\";
            }
            else
            {
                LogDirectory = BaseDirectory;
            }
            return LogDirectory;
        }
        /// <summary>
        /// Use to delete log files older than X days.
        /// </summary>
        /// <param name="AgeLimitInDays">Files created date less than DateTime.Now - AgeLimitInDays will be removed</param>
        /// <param name="BaseDirectory">Defaults to a Logs folder for the assembly under the common documents folder.  Provide full path to override default.</param>
        public bool NukeOldLogFiles(int AgeLimitInDays, string BaseDirectory = "")
        {
            try
            {
                BaseDirectory = GetRootDirectory(BaseDirectory);
                DirectoryInfo di = new DirectoryInfo(BaseDirectory);
                // Only subfolders are removed, along with their contents; files directly in the
                // root are left. An AgeLimitInDays of 0 or less also removes this instance's own
                // folder.
                foreach (DirectoryInfo subDir in di.GetDirectories())
                {
                    if (subDir.CreationTime < DateTime.Now - TimeSpan.FromDays(AgeLimitInDays))
                    {
                        Directory.Delete(subDir.FullName, true);
                    }
                }
            }
            catch
            {
                // Any exception stops the loop and returns false. Folders deleted before the
                // failure stay deleted.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Messages below Info are discarded by the rule set up in the constructor.
        /// </summary>
        public void LogMessage(LogLevel Level, string message)
        {
            var logEvent = new NLog.LogEventInfo(Level, loggerName, message);
            logger.Log(logEvent);
        }
    }
}

using Talrenix.WPF.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using XpressConfig.Models;
using XpressConfig.Models.CommandLibrary;
using XpressConfig.ViewModels;
using Talrenix.WPF.Themes;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace XpressConfig
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        const string FIELDTYPE_BOOLEAN = "Boolean";
        const string FIELDTYPE_DECIMAL = "Decimal";
        /// <summary>
        /// The name is machine-wide, so a GUI run and a command-line run also exclude each other.
        /// </summary>
        const string MUTEX_GUID = "989f0499-66c2-46c5-a9dc-0c12824b082d";

        private Mutex mutex;
        // provides all communications for sending and receiving messages between 
        // this app and the Xpress hardware
        private InstrumentCOM instrument;
        // Provides a list of Xpress Device commands related to the current 
        // Xpress Settings data in refernce to the Xpress Sequence commands
        // referenced from xdoc to Xpress Device command in this class. 
        // Commands are then sent from this class to the Xpress device 
        // instrument class
        private CommandFactory cmdFactory;
        // This valid for current calls.  However, it must be created each 
        // time a request to update the template has been made.  I'm including 
        // template settings here since it's referenced more than 
        // just syringe settings.
        /// <summary>
        /// the template setting class provides a 
        /// template of context sensitive commands for the xpress.
        /// this template is an array of multiple command chains where
        /// each chain represents a different operational mode.
        /// </summary>
        private TemplateSettingsData templateSettingsData;
        ///Syringe Settings data is not included here as it is 
        ///subject to change.
        private MethodSettingsData methodSettingsData;
        // target directory of the service log dump
        private string logDumpPath;

        /// <summary>
        /// Keys are lower-case because argument names are lowered when parsed. The values are
        /// MethodSettingsData field names looked up by reflection, so renaming one of those fields
        /// breaks the matching argument.
        /// </summary>
        private Dictionary<string, string> optionalParams = new Dictionary<string, string>
        {
            {"loopload", "LoopLoadValue"},
            {"proberinse", "ProbeRinseValue"},
            {"loopevacuationdelay", "LoopEvacuationDelayValue"},
            {"extralooprinse", "ExtraLoopRinse"},
            {"rinsestationfill", "RinseStationFillValue"},
            {"stirdelay", "StirDelayValue"},
            {"equalizationdelay", "EqualizationDelayValue"},
            {"timetoevacuateprobe", "TimeToEvacProbeValue"},
            {"looprinsedelay", "RinseEvacuationDelayValue"},
            {"logdump", "LogDump"},
            {"port", "Port"}
        };

        private enum exitCodes
        {
            Success = 0,
            InstanceAlreadyOpen = 1,
            FailedHWConnection = 2,
            IOError = 3,
            InvalidArgument = 4
        }
        /// <summary>
        /// Args is filled only when arguments are passed. RunCmdList iterates it, so it is expected
        /// to run only in command-line mode.
        /// </summary>
        private Dictionary<string, string> Args;
        private bool logDump;

        [STAThread]
        public static void Main(string[] args)
        {
            // Show the splash screen only when the GUI will be opened
            if (args.Length == 0)
            {
                SplashScreen splash;
                // The splash appears only in GUI mode so that command-line runs stay headless.
                if (ThemeManager.Theme == AppTheme.Dark)
                    splash = new SplashScreen("images/splash_dark.png");
                else
                    splash = new SplashScreen("images/splash.png");
                splash.Show(true, true);
            }

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Make sure only one instance is running at a time
            mutex = new Mutex(true, MUTEX_GUID, out var createdNew);
            // The mutex is not owned here, and Stop closes it.
            if (!createdNew)
            {
                Stop((int)exitCodes.InstanceAlreadyOpen);
                return;
            }

            // Check arguments
            if (e.Args.Length > 0)
            {
                try
                {
                    // Arguments arrive as one string in the form key=value;key=value. A pair
                    // without "=" throws an index error, and a repeated key throws in
                    // ToDictionary; both become InvalidArgument. Anything after a second "=" is
                    // dropped.
                    Args = e.Args[0].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(part => part.Split('='))
                        .ToDictionary(split => split[0].ToLower(), split => split[1]);
                }
                catch
                {
                    Stop((int)exitCodes.InvalidArgument);
                    return;
                }

                // Establish a connection with the Xpress Instrument before pulling 
                // the template info and reading configuration.
                instrument = new InstrumentCOM();

                // Get Instrument Port anyway, default to a port
                var port = instrument.LastUsedComPort();

                // "port" and "logdump" are removed here because RunCmdList rejects any key that
                // does not map to a settings field.
                if (Args.ContainsKey("port"))
                {
                    port = Args["port"];
                    Args.Remove("port");
                }

                if (Args.ContainsKey("logdump"))
                {
                    logDump = true;
                    logDumpPath = Args["logdump"];
                    Args.Remove("logdump");
                }

                // When there is no "port" argument, the fallback is the port recorded in the
                // recently used ports file. If that is empty too, the run exits with
                // FailedHWConnection.
                if (!String.IsNullOrWhiteSpace(port))
                {
                    var result = instrument.Open(port);
                    if (result.IsError)
                    {
                        Stop((int)exitCodes.FailedHWConnection);
                        return;
                    }

                    // PopulateTemplateSettingsData
                    templateSettingsData = new TemplateSettingsData(FilePathProvider.ToStandardMacro, out var error);

                    // TemplateSettingsData reports a load failure through the error out value, not
                    // by throwing.
                    if (String.IsNullOrWhiteSpace(error))
                    {
                        // Read First Pass commands
                        var FPcommands = templateSettingsData.ReadTemplateSettingsData(TemplateSettingsData.CmdListType.Connect);
                        // Read Methidcal Settings
                        var RMScommands = templateSettingsData.ReadTemplateSettingsData(TemplateSettingsData.CmdListType.ReadConfig);
                        // Combine both lists for first pass
                        FPcommands.AddRange(RMScommands);

                        methodSettingsData = new MethodSettingsData();
                        cmdFactory = new CommandFactory(FPcommands, methodSettingsData, null);

                        // Assert First Pass instrument communication
                        if (RunCmdList(cmdFactory.Commands, out methodSettingsData))
                        {
                            TemplateSettingsData.CmdListType cmdType;
                            // The syringe macro takes precedence. Vacuum mode picks ELE when
                            // ExtraLoopRinse is set (the value after arguments were applied) and
                            // ELD otherwise. With neither macro enabled, MacroDisabled is used.
                            if (methodSettingsData.EnableSyringeMacro)
                                cmdType = TemplateSettingsData.CmdListType.PS;
                            else
                                if (methodSettingsData.EnableVacuumMacro)
                                if (methodSettingsData.ExtraLoopRinse)
                                    cmdType = TemplateSettingsData.CmdListType.ELE;
                                else
                                    cmdType = TemplateSettingsData.CmdListType.ELD;
                            else
                                    cmdType = TemplateSettingsData.CmdListType.MacroDisabled;

                            var commands = templateSettingsData.ReadTemplateSettingsData(cmdType);
                            cmdFactory = new CommandFactory(commands, methodSettingsData, null);

                            // define syringe-settings from runtime arguments
                            if (RunCmdList(cmdFactory.Commands, out methodSettingsData))
                            {
                                //Application feature to dump Xpress data 
                                if (logDump)
                                {
                                    //Verify for validpath prior to dump attempt
                                    string regexstring = @"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$";
                                    // The path must be a drive-letter or UNC-style absolute path.
                                    // Names containing / : * ? < > " or | are rejected.
                                    Regex reg = new Regex(regexstring);
                                    if (!reg.IsMatch(logDumpPath))
                                    {
                                        Stop((int)exitCodes.InvalidArgument);
                                        return;
                                    }
                                    var SvcCommands = templateSettingsData.ReadTemplateSettingsData(TemplateSettingsData.CmdListType.ServiceLog);
                                    cmdFactory = new CommandFactory(SvcCommands, methodSettingsData, null);

                                    var ServiceLogs = cmdFactory.Commands;
                                    foreach (var SvcCommand in ServiceLogs)
                                    {
                                        // The service priority is what makes RunCmdList collect
                                        // these commands and write the log file.
                                        SvcCommand.MessagePriority = Command.MsgPriority.service;
                                    }
                                    // When this run leaves NewDeviceParamsSet false, RunCmdList
                                    // returns true without reapplying arguments.
                                    int exitcode = RunCmdList(ServiceLogs, out methodSettingsData) ? (int)exitCodes.Success : (int)exitCodes.IOError;
                                    Stop(exitcode);
                                    return;
                                }
                                // Exit upon success
                                Stop((int)exitCodes.Success);
                                return;
                            }
                            // error related to reading or writing commands
                            else
                            {
                                // On failure RunCmdList has already called Stop where it detected
                                // the error, so the code just returns. A false ContextSet result
                                // exits with InvalidArgument.
                                return;
                            }
                        }
                        // error related to reading or writing commands
                        else
                        {
                            return;
                        }
                    }
                    // error finding device or Xpress Sequences template
                    else
                    {
                        Stop((int)exitCodes.FailedHWConnection);
                        return;
                    }
                }
                // Port not found
                else
                {
                    Stop((int)exitCodes.FailedHWConnection);
                    return;
                }
            }
            // no arguments were passed in, open the GUI
            else
            {
                Start();
            }
        }
        /// <summary>
        /// cmdData streams commands to the Xpress hardware one command at a time.
        /// </summary>
        /// <param name="cmdData"></param>
        /// <param name="_methodSettingsData"></param>
        bool RunCmdList(List<Command> cmdData, out MethodSettingsData _methodSettingsData)
        {
            // This default is what the caller receives when no new device parameters arrive.
            _methodSettingsData = methodSettingsData;
            var ServiceLogInfo = new List<Command>();
            // for start and writes only.  commands are streamed across all command lists.
            if (cmdData != null)
            {
                foreach (var cmd in cmdData)
                {
                    // Commands are sent strictly in order, and each one waits for its reply. The
                    // shared response buffer is cleared on every write, so the order matters.
                    var result = instrument.Write(cmd.FullCmdName);
                    if (!(bool)result)
                    {
                        Stop((int)exitCodes.IOError);
                        return false;
                    }
                    // Wait for the response to the command to be complete or very large timeout
                    int waitedMs = 0;
                    // The reply is complete when it ends with a carriage return. After 10 seconds
                    // the wait gives up, and the partial text is evaluated anyway.
                    while (!instrument.Response.EndsWith("\r") && waitedMs < 10000)
                    { System.Threading.Thread.Sleep(125); waitedMs += 125; }

                    cmd.HWResponse = instrument.Response;
                    var lastError = string.Empty;
                    cmd.ReviewCmdResponse(instrument.Response, out lastError);
                    cmd.CommunicationAlive(instrument.Response);

                    // This static flag is expected to be set by CommunicationAlive. A failure
                    // stops the whole run, not just this command.
                    if (Command.CommunicationFailure)
                    {
                        Stop((int)exitCodes.IOError);
                        return false;
                    }
                    // inclusion for Service Log dump functionality
                    if (cmd.MessagePriority == Command.MsgPriority.service)
                    {
                        ServiceLogInfo.Add(cmd);
                    }
                }
                //Service Log
                if (ServiceLogInfo.Count > 0)
                    {
                        if (!WriteServiceLog(ServiceLogInfo))
                        {
                            Stop((int)exitCodes.IOError);
                            return false;
                        }
                    }
            }

            // The static flag is reset before it is used, so later lists do not reapply the
            // arguments unless the device sends parameters again.
            if (Command.NewDeviceParamsSet)
            {
                // processing of command line arguments begins here
                Command.NewDeviceParamsSet = false;
                _methodSettingsData = new MethodSettingsData(Command.DeviceParams, true);

                foreach (KeyValuePair<string, string> entry in Args)
                {
                    string param = string.Empty;
                    try
                    {
                        // A key that is not in optionalParams throws KeyNotFoundException, which
                        // becomes InvalidArgument.
                        param = optionalParams[entry.Key];
                    }
                    catch
                    {
                        Stop((int)exitCodes.InvalidArgument);
                        return false;
                    }

                    if (!String.IsNullOrWhiteSpace(param))
                    {
                        try
                        {
                            var type = _methodSettingsData.GetType();
                            System.Reflection.FieldInfo f = type.GetField(param);

                            // Only bool and decimal fields can be set from arguments. GetField
                            // returns null for a missing public field, and the resulting
                            // NullReferenceException is handled below.
                            switch (f.FieldType.Name)
                            {
                                case FIELDTYPE_BOOLEAN:
                                    try
                                    {
                                        // Convert.ToBoolean accepts only "true" or "false", so
                                        // values such as 1 or yes fail.
                                        f.SetValue(_methodSettingsData, Convert.ToBoolean(entry.Value.ToLower()));
                                    }
                                    catch
                                    {
                                        Stop((int)exitCodes.InvalidArgument);
                                        return false;
                                    }
                                    break;
                                case FIELDTYPE_DECIMAL:
                                    try
                                    {
                                        // The decimal is parsed with the current culture, so the
                                        // expected decimal separator depends on the machine.
                                        f.SetValue(_methodSettingsData, Convert.ToDecimal(entry.Value));
                                    }
                                    catch
                                    {
                                        Stop((int)exitCodes.InvalidArgument);
                                        return false;
                                    }
                                    break;
                                default:
                                    Stop((int)exitCodes.InvalidArgument);
                                    return false;
                            }
                        }
                        catch (NullReferenceException)
                        {
                            Stop((int)exitCodes.InvalidArgument);
                            return false;
                        }
                    }
                    else
                    {
                        Stop((int)exitCodes.InvalidArgument);
                        return false;
                    }
                }

                // Arguments are assigned to fields directly, so range checking happens only
                // through ContextSet.
                if (!_methodSettingsData.ContextSet)
                {
                    Stop((int)exitCodes.InvalidArgument);
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Stop is reached only after Application_Startup has assigned mutex, so mutex is never
        /// null here.
        /// </summary>
        void Stop(int exitCode)
        {
            Environment.ExitCode = exitCode;
            if (instrument != null && instrument.IsPortOpen)
            {
                instrument.Close();
            }
            // KeepAlive keeps the mutex reachable until this point, so the garbage collector
            // cannot release it while the app is running.
            GC.KeepAlive(mutex);
            mutex.Close();

            Current.Shutdown();
        }

        void Start()
        {
            // If we are here, no process arguments were passed in, we will open GUI
            // The direct controls run on the last used port. The manual cycle reads the shipped
            // template with the unit's method settings (the template's ReadConfig replies, or the
            // defaults when the unit doesn't answer). When the unit answers and the syringe
            // settings file loads, the syringe values come from that file; a missing or unreadable
            // file leaves an empty section or zero syringe values.
            instrument = new InstrumentCOM();
            instrument.Open(instrument.LastUsedComPort());
            var template = new TemplateSettingsData(FilePathProvider.ToStandardMacro, out _);
            foreach (var cmd in new CommandFactory(template.ReadTemplateSettingsData(TemplateSettingsData.CmdListType.ReadConfig), new MethodSettingsData(), null).Commands)
            {
                if (!(bool)instrument.Write(cmd.FullCmdName))
                    break;
                for (int waited = 0; !instrument.Response.EndsWith("\r") && waited < cmd.WaitForCmdReturn; waited += 125)
                    Thread.Sleep(125);
                // A blank or error reply is no answer: the run stops there, as RunCmdList does.
                cmd.CommunicationAlive(instrument.Response);
                if (Command.CommunicationFailure)
                    break;
                cmd.ReviewCmdResponse(instrument.Response, out _);
            }
            Command.CommunicationFailure = false;
            var syringe = new SyringeSettingsData(FilePathProvider.ToSyringeSettingsData, out string syringeError);
            var main = new MainWindow();
            main.DataContext = new DirectControlsViewModel
            {
                InstrumentCOM = instrument,
                Logger = new Talrenix.logging.Logging(),
                TemplateSettingsData = template,
                MethodSettingsData = !Command.NewDeviceParamsSet ? new MethodSettingsData()
                    : syringeError == string.Empty ? new MethodSettingsData(Command.DeviceParams, syringe.SyringeParams, true)
                    : new MethodSettingsData(Command.DeviceParams, true),
                SyringeSettingsData = syringe
            };
            main.Show();
        }

        bool WriteServiceLog(List<Command> ServiceLogInfo)
        {
            // The hh specifier gives a 12-hour clock and the name has no seconds. Two dumps in the
            // same minute, or at the same hour AM and PM, overwrite each other.
            var filename = String.Format("Log-{0:yyyy-MM-dd_hh-mm}.txt", DateTime.Now);
            var directory = new DirectoryInfo(logDumpPath);
            try

            {
                if (!directory.Exists)
                {
                    directory = Directory.CreateDirectory(directory.FullName);
                }
                // Built string to print
                var log = new StringBuilder();
                
                foreach (var cmd in ServiceLogInfo)
                {
                    // Each reply is split on carriage returns, empty lines are dropped, and each
                    // line is rewritten with the platform newline.
                    var response = cmd.HWResponse.Split(new string[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    // Header for Service Command
                    log.Append(System.Environment.NewLine);
                    log.Append(cmd.Description);
                    log.Append(System.Environment.NewLine);
                    foreach (var line in response)
                    {
                        log.Append(line).Append(System.Environment.NewLine);
                    }
                }

                // Separate Service Commands from Xdoc
                log.Append(System.Environment.NewLine);

                log.Append(templateSettingsData.Description);
                log.Append(System.Environment.NewLine);

                // Along with the replies, the log records the template document that was in use.
                var Xdoc = templateSettingsData.TemplateXDocToString;
                var XDocResponse = Xdoc.Split(new string[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in XDocResponse)
                {
                    log.Append(line).Append(System.Environment.NewLine);
                }

                // Any failure, including a failed directory creation, is reported as false, and
                // the caller exits with IOError.
                File.WriteAllText(logDumpPath + "\\" + filename, log.ToString());
            }
            catch 
            {
                return false;
            }
            return true;
        }
    }
}

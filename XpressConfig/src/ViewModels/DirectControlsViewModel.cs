using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using Talrenix.XML;
using NLog;
using System.Threading;
using System.Windows;
using XpressConfig.Models;
using XpressConfig.Models.CommandLibrary;
using XpressConfig.Properties;
using Command = XpressConfig.Models.CommandLibrary.Command;
namespace XpressConfig.ViewModels
{
    /// <summary>
    /// View Model used by XpressConfig application.
    /// </summary>
    /// <seealso cref="Talrenix.WPF.MVVM.ViewModel" />
    public class DirectControlsViewModel : ViewModel
    {
        #region Private Declarations

        /// <summary>
        /// The method settings data
        /// </summary>
        private MethodSettingsData _methodSettingsData;

        /// <summary>
        /// The syringe settings data
        /// </summary>
        private SyringeSettingsData _syringeSettingsData;

        /// <summary>
        /// The instrument COM
        /// </summary>
        private InstrumentCOM _instrumentCOM;

        /// <summary>
        /// The template settings data
        /// </summary>
        private TemplateSettingsData _templateSettingsData;

        /// <summary>
        /// The logger
        /// </summary>
        private Talrenix.logging.Logging _logger;

        /// <summary>
        /// The autosampler pump
        /// </summary>
        private bool _autosamplerPump;

        /// <summary>
        /// The vacuum pump
        /// </summary>
        private bool _vacuumPump;

        /// <summary>
        /// The vacuum visibility
        /// </summary>
        private Visibility _vacuumVisibility;

        /// <summary>
        /// The syringe visibility
        /// </summary>
        private Visibility _syringeVisibility;

        #endregion Private Declarations

        #region Public Properties

        /// <summary>
        /// Gets or sets the method settings data.
        /// </summary>
        /// <value>
        /// The method settings data.
        /// </value>
        public MethodSettingsData MethodSettingsData
        {
            get
            {
                return _methodSettingsData;
            }

            set
            {
                SetProperty(ref _methodSettingsData, value);
            }
        }

        /// <summary>
        /// Gets or sets the syringe settings data.
        /// </summary>
        /// <value>
        /// The syringe settings data.
        /// </value>
        public SyringeSettingsData SyringeSettingsData
        {
            get
            {
                return _syringeSettingsData;
            }

            set
            {
                SetProperty(ref _syringeSettingsData, value);
            }
        }

        /// <summary>
        /// Gets or sets the instrumentCOM.
        /// </summary>
        /// <value>
        /// The instrumentCOM.
        /// </value>
        public InstrumentCOM InstrumentCOM
        {
            get
            {
                return _instrumentCOM;
            }

            set
            {
                SetProperty(ref _instrumentCOM, value);
            }
        }

        /// <summary>
        /// Gets or sets the template settings data.
        /// </summary>
        /// <value>
        /// The template settings data.
        /// </value>
        public TemplateSettingsData TemplateSettingsData
        {
            get
            {
                return _templateSettingsData;
            }

            set
            {
                SetProperty(ref _templateSettingsData, value);
            }
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public Talrenix.logging.Logging Logger
        {
            get
            {
                return _logger;
            }

            set
            {
                SetProperty(ref _logger, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [autosampler pump].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [autosampler pump]; otherwise, <c>false</c>.
        /// </value>
        public bool AutosamplerPump
        {
            get
            {
                return _autosamplerPump;
            }

            set
            {
                SetProperty(ref _autosamplerPump, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [vacuum pump].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [vacuum pump]; otherwise, <c>false</c>.
        /// </value>
        public bool VacuumPump
        {
            get
            {
                return _vacuumPump;
            }

            set
            {
                SetProperty(ref _vacuumPump, value);
            }
        }

        /// <summary>
        /// Gets or sets the vacuum visibility.
        /// </summary>
        /// <value>
        /// The vacuum visibility.
        /// </value>
        public Visibility VacuumVisibility
        {
            get
            {
                return _vacuumVisibility;
            }

            set
            {
                SetProperty(ref _vacuumVisibility, value);
            }
        }

        /// <summary>
        /// Gets or sets the syringe visibility.
        /// </summary>
        /// <value>
        /// The syringe visibility.
        /// </value>
        public Visibility SyringeVisibility
        {
            get
            {
                return _syringeVisibility;
            }

            set
            {
                SetProperty(ref _syringeVisibility, value);
            }
        }

        #region Commands

        /// <summary>
        /// Gets the home autosampler command.
        /// </summary>
        /// <value>
        /// The home autosampler command.
        /// </value>
        public System.Windows.Input.ICommand HomeAutosamplerCommand
        {
            get { return new RelayCommand(() => Execute(HomeAutosampler)); }
        }

        public System.Windows.Input.ICommand VacuumPumpOnOffCommand
        {
            get
            {
                // The pump command runs after the toggle's bound value has already changed.
                // VacuumPump therefore holds the state the user asked for, not the previous state.
                return new RelayCommand(() =>
                {
                    if (VacuumPump)
                    {
                        Execute(VacuumPumpOn);
                    }
                    else
                    {
                        Execute(VacuumPumpOff);
                    }
                });
            }
        }

        public System.Windows.Input.ICommand AutosamplerManualCycleCommand
        {
            get { return new RelayCommand(() => Execute(AutosamplerManualCycle)); }
        }

        public System.Windows.Input.ICommand ValveHomeCommand
        {
            get { return new RelayCommand(() => Execute(ValveHome)); }
        }

        public System.Windows.Input.ICommand ValveLoadCommand
        {
            get { return new RelayCommand(() => Execute(ValveLoad)); }
        }

        public System.Windows.Input.ICommand ValveInjectCommand
        {
            get { return new RelayCommand(() => Execute(ValveInject)); }
        }

        public System.Windows.Input.ICommand AutosamplerPumpOnOffCommand
        {
            get
            {
                // As with the vacuum pump, the bound value is read after the toggle, so true sends
                // the on command.
                return new RelayCommand(() =>
                {
                    if (AutosamplerPump)
                    {
                        Execute(AutosamplerPumpOn);
                    }
                    else
                    {
                        Execute(AutosamplerPumpOff);
                    }
                });
            }
        }

        public System.Windows.Input.ICommand InitializeSyringeCommand
        {
            get { return new RelayCommand(() => Execute(InitializeSyringe)); }
        }

        public System.Windows.Input.ICommand EmptySyringeCommand
        {
            get { return new RelayCommand(() => Execute(EmptySyringe)); }
        }

        public System.Windows.Input.ICommand PrimeSyringeCommand
        {
            get { return new RelayCommand(() => Execute(PrimeSyringe)); }
        }

        public System.Windows.Input.ICommand SyringeToHaftCommand
        {
            get { return new RelayCommand(() => Execute(SyringeToHalf)); }
        }

        #endregion Commands

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Homes the autosampler.
        /// </summary>
        private void HomeAutosampler()
        {
            SendCommand(new PROBE2RINSE(Command.CommandType.Action));
        }

        /// <summary>
        /// Autosamplers the pump on.
        /// </summary>
        private void AutosamplerPumpOn()
        {
            // Only the pump-on command takes MethodSettingsData. Pump-off is built without any
            // settings.
            SendCommand(new PPMP_ON(MethodSettingsData, Command.CommandType.Action));
        }

        /// <summary>
        /// Autosamplers the pump off.
        /// </summary>
        private void AutosamplerPumpOff()
        {
            SendCommand(new PPMP_OFF(Command.CommandType.Action));
        }

        /// <summary>
        /// Performs a full autosampler manual cycle based on method settings.
        /// </summary>
        private void AutosamplerManualCycle()
        {
            TemplateSettingsData.CmdListType cmdListType;
            // The syringe macro setting takes precedence. The loop-rinse setting chooses between
            // the two other command templates only when the macro is off.
            if (_methodSettingsData.EnableSyringeMacro)
            {
                cmdListType = TemplateSettingsData.CmdListType.DemoPS;
            }
            else
            {
                cmdListType = (_methodSettingsData.ExtraLoopRinse ?
                    TemplateSettingsData.CmdListType.DemoELE :
                    TemplateSettingsData.CmdListType.DemoELD);
            }

            // The template for the chosen list type is read fresh on each run. The factory
            // combines it with the current method and syringe settings, so edits made on screen
            // apply to the next cycle.
            CommandFactory commandFactory = new CommandFactory(TemplateSettingsData.ReadTemplateSettingsData(cmdListType),
                    MethodSettingsData, SyringeSettingsData);
            // The return value of SendCommand is ignored here. After a communication failure the
            // remaining commands still loop, but each one returns at the failure check without
            // being sent.
            foreach (Command command in commandFactory.Commands)
            {
                SendCommand(command);
            }
        }

        /// <summary>
        /// Homes the valve.
        /// </summary>
        private void ValveHome()
        {
            // The valve is sent inject, load, inject, load. Each move waits for its reply before
            // the next is sent, and the sequence always ends in the load position.
            SendCommand(new VLV2INJECT(Command.CommandType.Action));
            SendCommand(new VLV2LOAD(Command.CommandType.Action));
            SendCommand(new VLV2INJECT(Command.CommandType.Action));
            SendCommand(new VLV2LOAD(Command.CommandType.Action));
        }

        /// <summary>
        /// Valves load.
        /// </summary>
        private void ValveLoad()
        {
            SendCommand(new VLV2LOAD(Command.CommandType.Action));
        }

        /// <summary>
        /// Valves inject.
        /// </summary>
        private void ValveInject()
        {
            SendCommand(new VLV2INJECT(Command.CommandType.Action));
        }

        /// <summary>
        /// Vacuum pump on.
        /// </summary>
        private void VacuumPumpOn()
        {
            SendCommand(new DPMP_ON(Command.CommandType.Action));
        }

        /// <summary>
        /// Vacuum pump off.
        /// </summary>
        private void VacuumPumpOff()
        {
            SendCommand(new DPMP_OFF(Command.CommandType.Action));
        }

        /// <summary>
        /// Initializes the syringe.
        /// </summary>
        private void InitializeSyringe()
        {
            // This sends the pass-through string unchanged and then waits for the syringe. The
            // wait is marked Informative, unlike the Action waits used in PrimeSyringe.
            SendCommand(new SyringePassThrough(@"@\/1ZR", Command.CommandType.Pass));
            SendCommand(new WAIT4SYR(Command.CommandType.Informative));
        }

        /// <summary>
        /// Primes the syringe.
        /// </summary>
        private void PrimeSyringe()
        {
            // The probe is sent to the rinse position and lowered before the syringe strokes, and
            // it is raised only after the last wait. The probe stays down for the whole priming
            // sequence.
            SendCommand(new PROBE2RINSE(Command.CommandType.Action));
            SendCommand(new PROBE_DOWN(Command.CommandType.Action));
            // The two pass-through strings alternate, and each one is followed by a syringe wait
            // before the next stroke is sent. There are three of the first and two of the second,
            // so the sequence ends on the first string.
            SendCommand(new SyringePassThrough(@"@\/1V1000IA0R", Command.CommandType.Pass));
            SendCommand(new WAIT4SYR(Command.CommandType.Action));
            SendCommand(new SyringePassThrough(@"@\/1V1000OA3000R", Command.CommandType.Pass));
            SendCommand(new WAIT4SYR(Command.CommandType.Action));
            SendCommand(new SyringePassThrough(@"@\/1V1000IA0R", Command.CommandType.Pass));
            SendCommand(new WAIT4SYR(Command.CommandType.Action));
            SendCommand(new SyringePassThrough(@"@\/1V1000OA3000R", Command.CommandType.Pass));
            SendCommand(new WAIT4SYR(Command.CommandType.Action));
            SendCommand(new SyringePassThrough(@"@\/1V1000IA0R", Command.CommandType.Pass));
            SendCommand(new WAIT4SYR(Command.CommandType.Action));
            SendCommand(new PROBE_UP(Command.CommandType.Action));
        }

        /// <summary>
        /// Empties the syringe.
        /// </summary>
        private void EmptySyringe()
        {
            // These two strings are sent back to back with no syringe wait. The job can finish,
            // and clear the busy flag, while the syringe is still moving.
            SendCommand(new SyringePassThrough(@"@\/1V1000R", Command.CommandType.Pass));
            SendCommand(new SyringePassThrough(@"@\/1OA0R", Command.CommandType.Pass));
        }

        /// <summary>
        /// Moves the syringe to half position.
        /// </summary>
        private void SyringeToHalf()
        {
            // These two strings also have no syringe wait, so the busy flag can clear before the
            // motion ends.
            SendCommand(new SyringePassThrough(@"@\/1V600R", Command.CommandType.Pass));
            SendCommand(new SyringePassThrough(@"@\/1OA1500R", Command.CommandType.Pass));
        }

        /// <summary>
        /// Executes the Thread in the parameter.
        /// </summary>
        /// <param name="threadStart">The thread delegate.</param>
        private void Execute(ThreadStart threadStart)
        {
            // Only one job runs at a time, and the only guard is this flag. The flag is set inside
            // SendCommand on the worker thread, not here. So two clicks close together can both
            // pass this check before either job sets it.
            if (!InstrumentCOM.BusyFlag)
            {
                // Release the busy flag after the command is done executing.
                threadStart += () =>
                {
                    InstrumentCOM.BusyFlag = false;
                    Command.CommunicationFailure = false;
                };

                // IsBackground lets the application close while a job is still polling the
                // instrument. Without it, an unfinished cycle would keep the process alive.
                Thread thread = new Thread(threadStart) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else
            {
                // Display busy message
                DisplayMessageToUser(Resources.Msg_XpressIsBusy);
            }
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="command">The command.</param>
        private bool SendCommand(Command command)
        {
            // Every command sets the flag again rather than relying on Execute. This keeps it true
            // across all the steps of a multi-command job until the chained reset runs at the very
            // end.
            InstrumentCOM.BusyFlag = true;
            int thresholdIntervalInMilliseconds = 125; // Don't want to poll too quickly.
            int totalIntervalPolled = 0;

            // This flag is a Communication time-out flag, mainly used for executing a command list.
            // Don't want to continue executing individual commands while running a command list.
            if (Command.CommunicationFailure)
            {
                return false;
            }

            var result = InstrumentCOM.Write(command.FullCmdName);

            if (result.IsError)
            {
                DisplayMessageToUser(result.Error, Resources.Communication_Error);
                return false;
            }

            // A reply counts as complete when it ends in a carriage return. Otherwise polling
            // stops after command.WaitForCmdReturn milliseconds, checked in 125 ms steps. For
            // example, a wait of 1000 allows 8 sleeps, and the last one can run up to 125 ms past
            // the limit. A wait of 0 or less skips polling entirely and reads whatever response is
            // present.
            while (!InstrumentCOM.Response.EndsWith("\r") &&
                totalIntervalPolled < command.WaitForCmdReturn)
            {
                Thread.Sleep(thresholdIntervalInMilliseconds);
                totalIntervalPolled = totalIntervalPolled + thresholdIntervalInMilliseconds;
            }

            // Save the insturment response back to the command.
            command.HWResponse = InstrumentCOM.Response;
            // CommunicationAlive receives the raw reply, which may be partial or empty after a
            // timeout. It is called before the review so the reply is checked first.
            command.CommunicationAlive(command.HWResponse);

            string messageToDisplay = string.Empty;
            command.ReviewCmdResponse(command.HWResponse, out messageToDisplay);

            // The && binds tighter than ||. A message is shown either when it is non-blank and
            // user priority, or whenever a communication failure is flagged, even if the message
            // is blank.
            if (!string.IsNullOrWhiteSpace(messageToDisplay) && command.MessagePriority == Command.MsgPriority.user ||
                Command.CommunicationFailure)
            {
                DisplayMessageToUser(messageToDisplay, Resources.Communication_Response);
            }

            // The caller's log level is not used for the per-line entries. LogMessage always
            // writes Info, and only the pass/fail line switches to Error.
            LogMessage(LogLevel.Info, command);

            return true;
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="cmd">The command.</param>
        private void LogMessage(LogLevel logLevel, Command cmd)
        {
            Logger.LogMessage(LogLevel.Info, string.Empty);
            Logger.LogMessage(LogLevel.Info, Resources.Log_Description + cmd.Description);
            Logger.LogMessage(LogLevel.Info, Resources.Log_Issued + cmd.FullCmdName);
            Logger.LogMessage(LogLevel.Info, Resources.Log_Response + cmd.HWResponse);
            Logger.LogMessage(LogLevel.Info, Resources.Log_CmdType + cmd.CmdType.ToString());
            Logger.LogMessage((cmd.ResponseSuccess) ? LogLevel.Info : LogLevel.Error, Resources.Log_RespSuccess +
                ((cmd.ResponseSuccess) ? Resources.Log_Pass : Resources.Log_Fail));
        }

        /// <summary>
        /// sends messages.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="header">The header.</param>
        private void DisplayMessageToUser(string msg, string header = null)
        {
            // A null header falls back to the general status header. The busy message relies on
            // this.
            DialogManager.Show(msg, header ?? Resources.Msg_StatusMsgHeader);
        }

        #endregion Private Methods
    }
}

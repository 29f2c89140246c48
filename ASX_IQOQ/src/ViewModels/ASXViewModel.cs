/*
 * Base view model for an equipment test screen that drives a manual-control object over an open
 * COMS port. It offers a four-corners travel test, a pump on/off test and an IO check, each
 * recording a nullable status, plus report generation. Commands start async void methods that set
 * Busy, do the hardware calls on a worker task, then copy the results into bindable properties.
 * Busy hides GridEnabled, and ResetData restores defaults whenever AutomatedTest changes.
 */
using Talrenix.WPF.MVVM;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrenix.WPF.Framework;
using Talrenix.WPF.Controls;
using System.Windows.Input;
using System;
using ASX_IQOQ.Models;

namespace ASX_IQOQ.ViewModels
{
    public abstract class ASXViewModel : ViewModel
    {
        #region Internal Fields
        /// <summary>
        /// Stays null when coms is null or its port is closed, yet every test method dereferences
        /// it, so the commands assume a connected port.
        /// </summary>
        internal IQOQ_ManualControl _manualControls;
        internal COMS _coms;
        internal int _ProbeDepth;
        internal bool _Pump1On;
        internal bool? _Pump1Success;
        internal bool? _FourCornersStatus;
        internal bool? _IOStatus;
        #endregion

        #region Private Fields
        bool _AutomatedTest;
        List<IOState> _Input;
        List<IOState> _Output;
        List<bool> _OutputSet;
        bool _busy;
        /// <summary>
        /// None marks a channel not yet checked; Open and Closed are readings; Error marks an
        /// unexpected or zero reading.
        /// </summary>
        public enum IOState { None, Open, Closed, Error };
        #endregion

        #region Constructor
        /// <summary>
        /// With null coms nothing runs and the IO lists stay null. With a closed port Reset still
        /// runs, but _coms stays null, so Connected is false.
        /// </summary>
        public ASXViewModel(COMS coms)
        {
            if (coms != null)
            {
                if (coms.IsPortOpen)
                {
                    _coms = coms;
                    _manualControls = new IQOQ_ManualControl(coms);
                    // Not awaited: the constructor returns while the max extents are still being
                    // set up on a worker task.
                    GetMAX();
                }
                Reset();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Binding refresh relies on Busy raising this name; no notification is raised when the
        /// port state changes.
        /// </summary>
        public bool GridEnabled { get { return Connected && !Busy; } }

        bool Connected { get { return _coms != null && _coms.IsPortOpen; } }

        public bool AutomatedTest
        {
            get { return _AutomatedTest; }
            set
            {
                SetProperty(ref _AutomatedTest, value);
                // Any change of test mode, even to the same value, clears all results.
                ResetData();
            }
        }

        public int PROBE_DEPTH_MAX { get; } = 60;

        public int PROBE_DEPTH_DEF { get; } = 55;

        public int ProbeDepth
        {
            get { return _ProbeDepth; }
            set { SetProperty(ref _ProbeDepth, value); }
        }

        public virtual bool Pump1On
        {
            get { return _Pump1On; }
            set
            {
                // The pump command is sent before the field is stored; 1 switches it on, 0
                // switches it off.
                _manualControls.Toggle_Pump(value ? 1 : 0, 99);
                SetProperty(ref _Pump1On, value);
                if (!value)
                {
                    // Only switching off triggers the check, which waits until the controls are
                    // idle and then reads both on and off results.
                    SetPump1Status();
                }
            }
        }

        public bool? Pump1Success
        {
            get { return _Pump1Success; }
            set
            {
                SetProperty(ref _Pump1Success, value);
                // PumpsStatus and AllTestsPerformed are derived from this value, so their bindings
                // are refreshed here.
                OnPropertyChanged("PumpsStatus");
                OnPropertyChanged("AllTestsPerformed");
            }
        }

        public List<IOState> Input
        {
            get { return _Input; }
            set { SetProperty(ref _Input, value); }
        }

        public List<IOState> Output
        {
            get { return _Output; }
            set { SetProperty(ref _Output, value); }
        }

        public List<bool> OutputSet {
            get { return _OutputSet; }
            set { SetProperty(ref _OutputSet, value); }
        }

        public bool? FourCornersStatus
        {
            get { return _FourCornersStatus; }
            set
            {
                SetProperty(ref _FourCornersStatus, value);
                OnPropertyChanged("AllTestsPerformed");
            }
        }

        public virtual bool? PumpsStatus {
            // Maps Pump1Success so that true gives true, false (the reset value, meaning not yet
            // run) gives null, and null (a failed run) gives false.
            get {
                if (Pump1Success == true)
                {
                    return true;
                }
                if (Pump1Success == false)
                {
                    return null;
                }
                return false;
            }
        }

        public bool? IOStatus
        {
            get { return _IOStatus; }
            set
            {
                SetProperty(ref _IOStatus, value);
                OnPropertyChanged("AllTestsPerformed");
            }
        }

        public bool Busy
        {
            get { return _busy; }
            set {
                SetProperty(ref _busy, value);
                OnPropertyChanged("GridEnabled");
            }
        }

        /// <summary>
        /// Counts a test as performed once its status is non-null, whether it passed or failed.
        /// </summary>
        public bool AllTestsPerformed { get { return FourCornersStatus != null && PumpsStatus != null && IOStatus != null; } }
        #endregion

        #region Commands
        /// <summary>
        /// Each get builds a new command object.
        /// </summary>
        public ICommand RunAutomatedCommand { get { return new RelayCommand(RunAutomated); } }

        public ICommand FourCornersCommand { get { return new RelayCommand(FourCorners); } }

        public ICommand ValidateIOCommand { get { return new RelayCommand(ValidateIO); } }

        public ICommand WriteReportCommand { get { return new RelayCommand(WriteReport); } }
        #endregion

        #region Private Helper methods

        private async void GetMAX() { await Task.Run(() => { _manualControls.InitiateMaxExtents(); }); }

        private async void Reset()
        {
            await WaitIfBusy();

            // Writes the field so that the setter, which would call ResetData a second time, is
            // bypassed.
            _AutomatedTest = true;
            ResetData();

            //All success flags are null
            OnPropertyChanged("");
        }

        /// <summary>
        /// Fields are written directly, without per-property events, and the empty-name
        /// notification at the end refreshes every binding. The list sizes, four inputs and seven
        /// outputs, set the loop counts in InspectIO and UpdateIO.
        /// </summary>
        internal virtual void ResetData()
        {
            _FourCornersStatus = null;
            _IOStatus = null;
            _ProbeDepth = PROBE_DEPTH_DEF;

            _Pump1On = false;
            _Pump1Success = false;

            Input = new List<IOState> { IOState.None, IOState.None, IOState.None, IOState.None };
            Output = new List<IOState> { IOState.None, IOState.None, IOState.None, IOState.None, IOState.None, IOState.None, IOState.None };
            OutputSet = new List<bool> { false, false, false, false, false, false, false };
            OnPropertyChanged("");
        }

        internal async void FourCorners()
        {
            Busy = true;
            await Task.Run(() => { GoToFourCorners(); });
            // Only an explicit failure shows the controller's last error; a null status shows
            // nothing.
            if (FourCornersStatus == false)
            {
                DialogManager.Show(_manualControls.LastError, "Four Corners Test");
            }
            Busy = false;
        }

        internal void GoToFourCorners()
        {
            _manualControls.Travel_FourCorners(ProbeDepth);
            FourCornersStatus = _manualControls.Successful_FourCornnerTrav;
        }


        /// <summary>
        /// Polls every 250 ms on a worker thread until the controls report idle, and returns at
        /// once if there are no controls.
        /// </summary>
        internal async Task WaitIfBusy() { await Task.Run(() => { while (_manualControls != null && _manualControls.Busy) { Task.Delay(250).Wait(); } }); }

        internal async void SetPump1Status()
        {
            await WaitIfBusy();
            if (_manualControls.Successful_pump1On_Operations && _manualControls.Successful_pump1Off_Operations)
            {
                Pump1Success = true;
            }
            else
            {
                // A failure is stored as null, which PumpsStatus reports as false.
                Pump1Success = null;
            }
        }

        async void ValidateIO()
        {
            Busy = true;
            await Task.Run(() => {
                InspectIO();
                UpdateIO();
            });
            Busy = false;
        }

        internal void InspectIO()
        {
            // Marked busy before validation, so WaitIfBusy callers block while it runs.
            _manualControls.Busy = true;
            //Mapping set of booleans to ints
            Dictionary<int, int> outputDictionary = new Dictionary<int, int>();
            for (int i = 0; i < OutputSet.Count; i++)
            {
                // Keys are 1-based; OutputSet {true, false, …} becomes {1:1, 2:0, …, 7:0}.
                outputDictionary.Add(i + 1, OutputSet[i] ? 1 : 0);
            }
            _manualControls.Validate_IO(Input.Count, outputDictionary);
        }

        internal void UpdateIO() {
            // Cleared first, so any Error reading below can set it to false.
            _IOStatus = null;
            List<IOState> input = new List<IOState>();
            int i;
            for (i = 0; i < Input.Count; i++)
            {
                // A reading of 0 means open and 1 means closed; any other value is an error and
                // fails the IO test.
                switch (_manualControls.IoInput[i])
                {
                    case 0:
                        input.Add(IOState.Open);
                        break;
                    case 1:
                        input.Add(IOState.Closed);
                        break;
                    default:
                        input.Add(IOState.Error);
                        IOStatus = false;
                        break;
                }

            }
            Input = input;

            List<IOState> output = new List<IOState>();
            int k;
            for (k = 0; k < Output.Count; k++)
            {
                // Only a zero reading counts as an error; otherwise the shown state comes from the
                // requested OutputSet value, not from the reading.
                if (_manualControls.IoOutput[k] == 0)
                {
                    output.Add(IOState.Error);
                    IOStatus = false;
                }
                else if (OutputSet[k])
                {
                    output.Add(IOState.Closed);
                }
                else {
                    output.Add(IOState.Open);
                }
            }
            Output = output;

            // Still null here means no errors were found, so the test passes; one error leaves it
            // false.
            if (IOStatus == null || IOStatus == true)
            {
                IOStatus = true;
            }
        }

        /// <summary>
        /// Runs all three tests in order on one worker task, then generates the report behind a
        /// busy dialog.
        /// </summary>
        internal virtual async void RunAutomated()
        {
            Busy = true;
            Dialog d = new Dialog { DialogStyle = DialogStyle.BusyIndicator, Title = "Running test", IsProgress = true };
            DialogManager.Show(d);
            await Task.Run(() => {
                GoToFourCorners();
                Pump1On = true;
                // Switching the pump off starts SetPump1Status, which waits for the controls to
                // become idle before it records the result.
                Pump1On = false;
                InspectIO();
                UpdateIO();
            });
            // The grid is enabled again before report generation starts.
            Busy = false;
            d.Title = "Generating report";
            await Task.Run(() => { _manualControls.GenerateReport(); });
            d.Close();
        }

        async void WriteReport()
        {
            Dialog d = new Dialog { DialogStyle = DialogStyle.BusyIndicator, Title = "Generating report", IsProgress = true };
            DialogManager.Show(d);
            await Task.Run(() => { _manualControls.GenerateReport(); });
            d.Close();
        }
        #endregion
    }
}

/*
 * Drives the main window through a small state machine: every command and lifecycle hook sends an
 * AppAction to Do, which acts only if the action fits the current AppState and then starts an
 * async Do* worker. Each worker does its device or dialog work and reports back by sending the
 * matching *Complete action, which returns State to Disconnected or Connected and clears Busy.
 * Device view models come from ASXViewModel.Connect, are registered with the DialogManager while
 * connected, and are exposed through AsxViewModel and AsxVisible for binding. A successful
 * connection chains straight into a first read.
 */
using Talrenix.Mirario;
using Talrenix.USB;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ASX_Config.ViewModels
{
    /// <summary>
    /// Main window of the ASX Config application
    /// </summary>
    public class MainViewModel : ViewModel
    {
        /// <summary>
        /// Actions the app can take
        /// </summary>
        public enum AppAction
        {
            Refresh,
            RefreshComplete,
            Connect,
            ConnectComplete,
            Disconnect,
            DisconnectComplete,
            Read,
            ReadComplete,
            Write,
            WriteComplete,
            TestSpeed,
            TestSpeedComplete
        }

        /// <summary>
        /// The state the app can be in. Determines which actions are available
        /// </summary>
        public enum AppState
        {
            /// <summary>
            /// Refreshing the COM port list
            /// </summary>
            Refreshing,
            /// <summary>
            /// Connecting to a device
            /// </summary>
            Connecting,
            /// <summary>
            /// Connected to a device
            /// </summary>
            Connected,
            /// <summary>
            /// Disconnecting from a device
            /// </summary>
            Disconnecting,
            /// <summary>
            /// Disconnected from a device
            /// </summary>
            Disconnected,
            /// <summary>
            /// Reading from a connected device
            /// </summary>
            Reading,
            /// <summary>
            /// Writing to a connected device
            /// </summary>
            Writing,
            /// <summary>
            /// Testing the speed of axes on a connected device
            /// </summary>
            TestingSpeed
        }

        /// <summary>
        /// Changed only inside Do; it starts as Disconnected so the refresh sent by OnLoad is
        /// accepted.
        /// </summary>
        private AppState State = AppState.Disconnected;
        private IEnumerable<IUSBDevice> _Devices;
        private IUSBDevice _SelectedDevice;
        private bool _Connected;
        private bool _Busy;
        private ASXViewModel _AsxViewModel;
        private bool _AsxVisible;

        /// <summary>
        /// Base constructor
        /// </summary>
        public MainViewModel()
        {
            // Starts with an empty list so Devices is not null before the first refresh assigns
            // it.
            Devices = new List<IUSBDevice>();
        }

        /// <summary>
        /// Load the app
        /// run a refresh
        /// </summary>
        public override void OnLoad()
        {
            Do(AppAction.Refresh);
        }

        /// <summary>
        /// Close the app
        /// disconnect from the device
        /// </summary>
        public override void OnClose()
        {
            // Disconnect is acted on only in the Connected state; if the app is disconnected,
            // connecting, reading, writing or testing, closing sends an action that Do ignores.
            Do(AppAction.Disconnect);
        }

        /// <summary>
        /// Actions that don't fit the current state fall through and are ignored, so repeated
        /// clicks during a running operation do nothing. Busy is set true when a long operation
        /// starts and is cleared only when its completion action arrives in the matching state.
        /// </summary>
        private void Do(AppAction action)
        {
            switch (State)
            {
                case AppState.Refreshing:
                    if (action == AppAction.RefreshComplete)
                    {
                        State = AppState.Disconnected;
                    }
                    break;
                case AppState.Disconnecting:
                    if (action == AppAction.DisconnectComplete)
                    {
                        State = AppState.Disconnected;
                    }
                    break;
                case AppState.Disconnected:
                    switch (action)
                    {
                        case AppAction.Refresh:
                            State = AppState.Refreshing;
                            DoRefresh();
                            break;
                        case AppAction.Connect:
                            // Busy is raised before DoConnect so the progress bar shows for the
                            // whole attempt, including any error dialog.
                            Busy = true;
                            State = AppState.Connecting;
                            DoConnect();
                            break;
                    }
                    break;
                case AppState.Connecting:
                    if (action == AppAction.ConnectComplete)
                    {
                        // DoConnect sets Connected before it sends ConnectComplete, so this check
                        // sees the outcome of the attempt.
                        if (Connected)
                        {
                            State = AppState.Connected;
                            // Lets the first read replace whatever the new view model holds
                            // without the overwrite prompt; Busy stays true because the Read
                            // action raises it again.
                            OverwriteChanges = true;
                            Do(AppAction.Read);
                        }
                        else
                        {
                            State = AppState.Disconnected;
                            Busy = false;
                        }
                    }
                    break;
                case AppState.Connected:
                    switch (action)
                    {
                        case AppAction.Disconnect:
                            State = AppState.Disconnecting;
                            DoDisconnect();
                            break;
                        // Completion actions that arrive while already Connected leave the state
                        // unchanged.
                        case AppAction.DisconnectComplete:
                            State = AppState.Connected;
                            break;
                        case AppAction.Read:
                            Busy = true;
                            State = AppState.Reading;
                            DoRead();
                            break;
                        case AppAction.ReadComplete:
                            State = AppState.Connected;
                            break;
                        case AppAction.Write:
                            Busy = true;
                            State = AppState.Writing;
                            DoWrite();
                            break;
                        case AppAction.WriteComplete:
                            State = AppState.Connected;
                            break;
                        case AppAction.TestSpeed:
                            Busy = true;
                            State = AppState.TestingSpeed;
                            DoTestSpeed();
                            break;
                    }
                    break;
                case AppState.Reading:
                    // Clears the Busy flag that the Read action raised; this is reached after a
                    // finished read and also from DoRead when it stops to ask about overwriting.
                    if (action == AppAction.ReadComplete)
                    {
                        State = AppState.Connected;
                        Busy = false;
                        return;
                    }
                    break;
                case AppState.Writing:
                    if (action == AppAction.WriteComplete)
                    {
                        State = AppState.Connected;
                        Busy = false;
                        return;
                    }
                    break;
                case AppState.TestingSpeed:
                    if (action == AppAction.TestSpeedComplete)
                    {
                        State = AppState.Connected;
                        Busy = false;
                        return;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When true, the next read skips the unsaved-changes prompt; DoRead clears it after
        /// reading.
        /// </summary>
        private bool OverwriteChanges = false;

        /// <summary>
        /// Shows a progress dialog while the device scan runs on a worker thread, then preselects a
        /// device and closes the dialog before it sends RefreshComplete.
        /// </summary>
        private async void DoRefresh()
        {
            var dialog = new Dialog() { DialogStyle = DialogStyle.Cancel, Title = "Looking for autosamplers", IsProgress = true };
            DialogManager.Show(this, dialog);
            await Task.Run(() =>
            {
                Devices = Models.ASX.Refresh();
            });

            // determine which device to select on next connection
            SelectedDevice = null;

            // first check for a device on the last used port
            string lastUsedPort = Models.ASX.LastUsedComPort();
            // A device on the last used COM port wins: for example, if COM3 and COM5 are found and
            // COM5 was last used, COM5 is selected even though COM3 is first.
            foreach (var info in Devices)
            {
                if (info.PortName == lastUsedPort)
                {
                    SelectedDevice = info;
                    break;
                }
            }

            // fallback is to select the first port in the list
            if (SelectedDevice == null && Devices.Count() > 0)
            {
                // Otherwise the first scanned device is preselected; an empty scan leaves
                // SelectedDevice null, which DoConnect reports as no port selected.
                SelectedDevice = Devices.ElementAt(0);
            }

            dialog.Close();
            Do(AppAction.RefreshComplete);
        }

        private async void DoConnect()
        {
            // With nothing selected, ConnectComplete is sent while Connected is still false, so Do
            // returns to Disconnected and clears Busy before the error dialog appears.
            if (SelectedDevice == null || Devices.Count() == 0)
            {
                Do(AppAction.ConnectComplete);
                DialogManager.Show(this, new Dialog() { DialogStyle = DialogStyle.Okay, Title = "Error", Content = "No COM port selected" });
                return;
            }

            // The main TestSpeedCommand is handed to the device view model, so its test speed
            // action runs through this state machine.
            var result = await ASXViewModel.Connect(SelectedDevice, TestSpeedCommand);
            if (result.IsError)
            {
                // ConnectComplete waits until the user closes the error dialog, so the app stays
                // Connecting and Busy until then.
                DialogManager.Show(this, new Dialog()
                {
                    DialogStyle = DialogStyle.Okay,
                    Title = "Connection Error",
                    Content = result.Error,
                    OnClosed = (_) => Do(AppAction.ConnectComplete)
                });
                return;
            }

            AsxViewModel = (ASXViewModel)result;
            // Registered with the DialogManager alongside this view model, since ASXViewModel
            // shows pump error dialogs against itself; DoDisconnect unregisters it.
            DialogManager.RegisterSubViewModel(this, AsxViewModel);
            AsxVisible = true;

            Connected = true;
            Do(AppAction.ConnectComplete);
        }

        private async void DoDisconnect()
        {
            // Cleared first so anything bound to Connected updates before the device link is
            // closed.
            Connected = false;

            AsxViewModel.Disconnect();

            DialogManager.UnRegisterSubViewModel(this, AsxViewModel);
            AsxVisible = false;
            // AsxViewModel stays assigned for 300 ms after it is hidden, so views bound to it keep
            // their data during that interval before it is cleared.
            await Task.Delay(300);
            AsxViewModel = null;

            // The Disconnecting case turns this into Disconnected, after which Refresh and Connect
            // are accepted again.
            Do(AppAction.DisconnectComplete);
        }

        private async void DoRead()
        {
            // Prompts only when the user has unsaved edits and no overwrite was requested; the
            // first read after connecting skips this because the Connecting case set
            // OverwriteChanges.
            if (AsxViewModel.ChangeObserved && !OverwriteChanges)
            {
                // ReadComplete is sent before the prompt so the state returns to Connected and
                // Busy clears while the dialog is open; answering Yes sets the flag and starts a
                // new read, and answering No keeps the edits.
                Do(AppAction.ReadComplete);
                DialogManager.Show(this, new Dialog()
                {
                    DialogStyle = DialogStyle.YesNo,
                    Title = "Data Changed",
                    Content = "Do you want to overwrite your changes?",
                    OnClosed = (dialogresult) =>
                    {
                        if (dialogresult == true)
                        {
                            OverwriteChanges = true;
                            Do(AppAction.Read);
                        }
                    }
                });
                return;
            }

            var readResult = await AsxViewModel.Read();
            if (readResult.IsError)
            {
                DialogManager.Show(this, new Dialog() { DialogStyle = DialogStyle.Okay, Title = "Read Error", Content = readResult.Error });
            }

            // Reset even after a failed read, so the next read with unsaved edits prompts again.
            OverwriteChanges = false;
            Do(AppAction.ReadComplete);
        }

        private async void DoWrite()
        {
            var writeResult = await AsxViewModel.Write();
            if (writeResult.IsError)
            {
                DialogManager.Show(this, new Dialog() { DialogStyle = DialogStyle.Okay, Title = "Write Error", Content = writeResult.Error });
            }

            // Sent on success and on failure alike; the error is reported only through the dialog.
            Do(AppAction.WriteComplete);
        }

        private async void DoTestSpeed()
        {
            await AsxViewModel.TestSpeed();
            // TestSpeed returns no result, so completion is sent as soon as the worker task ends.
            Do(AppAction.TestSpeedComplete);
        }


        public IEnumerable<IUSBDevice> Devices
        {
            get => _Devices;
            private set => SetProperty(ref _Devices, value);
        }
        public IUSBDevice SelectedDevice
        {
            get => _SelectedDevice;
            set => SetProperty(ref _SelectedDevice, value);
        }
        public bool Connected
        {
            get => _Connected;
            set => SetProperty(ref _Connected, value);
        }
        public bool Busy
        {
            get => _Busy;
            set
            {
                // ProgressBarVisibility is computed from Busy, so its change is raised by hand.
                SetProperty(ref _Busy, value);
                OnPropertyChanged("ProgressBarVisibility");
            }
        }
        public Visibility ProgressBarVisibility
        {
            get
            {
                // Hidden rather than Collapsed keeps the bar's layout space, so the window doesn't
                // shift when Busy toggles.
                return Busy ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public ASXViewModel AsxViewModel
        {
            get => _AsxViewModel;
            private set => SetProperty(ref _AsxViewModel, value);
        }
        public bool AsxVisible
        {
            get => _AsxVisible;
            private set => SetProperty(ref _AsxVisible, value);
        }
        /// <summary>
        /// Refresh COM port list
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // Each read of a command property builds a new RelayCommand; each one only feeds
                // an action into Do, which decides whether it runs.
                return new RelayCommand(() => Do(AppAction.Refresh));
            }
        }
        /// <summary>
        /// Connect to a device
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                return new RelayCommand(() => Do(AppAction.Connect));
            }
        }
        /// <summary>
        /// Disconnect from a device
        /// </summary>
        public ICommand DisconnectCommand
        {
            get
            {
                return new RelayCommand(() => Do(AppAction.Disconnect));
            }
        }
        /// <summary>
        /// Read from the connected device
        /// </summary>
        public ICommand ReadCommand
        {
            get
            {
                return new RelayCommand(() => Do(AppAction.Read));
            }
        }
        /// <summary>
        /// Write to the connected device
        /// </summary>
        public ICommand WriteCommand
        {
            get
            {
                return new RelayCommand(() => Do(AppAction.Write));
            }
        }
        /// <summary>
        /// Test speed of axis on the connected device
        /// </summary>
        public ICommand TestSpeedCommand
        {
            get
            {
                return new RelayCommand(() => Do(AppAction.TestSpeed));
            }
        }
    }
}

/*
 * Drives a device-programming utility's page flow: it loads upgrade (CUP) packages, lists attached
 * devices, lets the user pick a device and a package, and hands both to ProgrammingViewModel. Load
 * runs on start and on every Reload: it may sync logs, loads and syncs packages only in production
 * mode, refreshes the device list, subscribes to device watchers, then navigates to Connect.
 * Navigate acts as the state machine; Connect resets selections and program flags and picks the
 * next page from how many devices are present. The package list is shown through a filtered
 * CollectionView that reads both filters and the selected device, so each of those setters calls
 * UpdateFilter. Programming detaches the device watchers for its duration and re-attaches them
 * afterwards.
 */
using Talrenix.CUP;
using Talrenix.Mirario;
using Talrenix.Pipelines;
using Talrenix.USB;
using Talrenix.WPF;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using ASX_Programming_Utility.Models;
using ASX_Programming_Utility.Views;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using DeviceInfo = ASX_Programming_Utility.Models.DeviceInfo;
using FTDI = Talrenix.USB.FTDI;

namespace ASX_Programming_Utility.ViewModels
{
    /// <summary>
    /// Production mode, the RS-232 flag and saved settings live on App.Current; everything else is
    /// held here and mostly reset by Navigate(Page.Connect).
    /// </summary>
    public class MainViewModel : ViewModel
    {
        public string WindowTitle => App.Current.ProductionMode ? About.Title + " (Production)" : About.Title;
        public bool ProductionMode
        {
            get => App.Current.ProductionMode;
            set
            {
                // WindowTitle has no backing field and is computed from this same flag, so it is
                // raised here as well.
                App.Current.ProductionMode = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(WindowTitle));
            }
        }
        public bool AllowRS232
        {
            // RefreshDevices reads this flag to decide whether serial ports are listed; setting it
            // alone does not refresh, which is why ToggleRS232Command follows it with Reload.
            get => App.Current.AllowRS232;
            set
            {
                App.Current.AllowRS232 = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starting at Loading matters: when Load navigates to Connect with exactly one device, the
        /// Loading page lets it go straight to setup instead of SelectDevice.
        /// </summary>
        private Page selectedPage = Page.Loading;
        public Page SelectedPage
        {
            get => selectedPage;
            set => SetProperty(ref selectedPage, value);
        }
        private string loadingMessage = string.Empty;
        public string LoadingMessage
        {
            get => loadingMessage;
            set => SetProperty(ref loadingMessage, value);
        }
        public ObservableCollection<DeviceInfo> Devices { get; } = new ObservableCollection<DeviceInfo>();
        private DeviceInfo selectedDevice;
        public DeviceInfo SelectedDevice
        {
            get => selectedDevice;
            set
            {
                // Raising IsDeviceSelected and AdvancedMode makes bindings re-read them; the
                // AdvancedMode getter can clear SerialNumber and force advanced mode for the new
                // device.
                SetProperty(ref selectedDevice, value);
                OnPropertyChanged(nameof(IsDeviceSelected));
                // A factory-direct device gets an empty serial number, which fails
                // IsSerialNumberValid until the operator types one.
                if (SelectedDevice != null && !SelectedDevice.IsFactoryDirect())
                {
                    SerialNumber = SelectedDevice?.SerialNumber ?? string.Empty;
                }
                else
                {
                    SerialNumber = string.Empty;
                }
                OnPropertyChanged(nameof(AdvancedMode));
                // The package filter depends on the device generation, and UpdateFilter may
                // replace SelectedConfig as a result.
                UpdateFilter();
            }
        }
        public bool IsDeviceSelected => SelectedDevice != null;
        /// <summary>
        /// Filled only by LoadFiles, which runs in production mode; SelectFile sets SelectedConfig
        /// without adding to this list.
        /// </summary>
        public ObservableCollection<CUPFile> UpgradeFiles { get; } = new ObservableCollection<CUPFile>();
        private CUPFile selectedConfig;
        public CUPFile SelectedConfig
        {
            get => selectedConfig;
            set
            {
                SetProperty(ref selectedConfig, value);
                OnPropertyChanged(nameof(IsConfigSelected));
                OnPropertyChanged(nameof(IsCustomerPageValid));
            }
        }
        public bool IsConfigSelected => SelectedConfig != null;


        /// <summary>
        /// One watcher per known USB vendor/product pair, built in the constructor and attached or
        /// detached as a group.
        /// </summary>
        private readonly IEnumerable<DeviceWatcher> deviceWatchers;
        private string configFilter = string.Empty;
        public string ConfigFilter
        {
            get => configFilter;
            set
            {
                SetProperty(ref configFilter, value);
                UpdateFilter();
            }
        }
        private string nameFilter = string.Empty;
        public string NameFilter
        {
            get => nameFilter;
            set
            {
                SetProperty(ref nameFilter, value);
                UpdateFilter();
            }
        }
        private readonly CollectionView upgradeFilesView;
        /// <summary>
        /// Picks the package after any filter change. Example: a part-number filter matching three
        /// files selects the first; no filter and exactly one file selects it; no filter and two
        /// files gives null. Because the device and both filter setters call this, changing any of
        /// them replaces SelectedConfig, including one loaded through SelectFile.
        /// </summary>
        private void UpdateFilter()
        {
            // Refresh re-runs UpgradeFileFilter over every item, so Count below reflects the
            // current filters.
            upgradeFilesView.Refresh();
            if ((upgradeFilesView.Count > 0 && !string.IsNullOrEmpty(configFilter)) || upgradeFilesView.Count == 1)
            {
                // The first item in view order that passed the filter becomes current and is read
                // back as the selection.
                upgradeFilesView.MoveCurrentToFirst();
                SelectedConfig = (CUPFile)upgradeFilesView.CurrentItem;
            }
            else
            {
                SelectedConfig = null;
            }
        }
        /// <summary>
        /// All conditions are combined with AND, and an empty filter adds no condition. When the
        /// selected device has no MirarioUSBDevice, the firmware type is not checked at all.
        /// </summary>
        private bool UpgradeFileFilter(object item)
        {
            // The view holds only the CUPFile items of UpgradeFiles, so the cast is expected to
            // succeed.
            var file = item as CUPFile;
            bool isMatch = true;
            if (!string.IsNullOrEmpty(ConfigFilter))
            {
                // string.Contains is ordinal and case-sensitive, so part-number matching depends
                // on letter case.
                isMatch &= file.PartNumber.Contains(ConfigFilter);
            }
            if (!string.IsNullOrEmpty(NameFilter))
            {
                // Both sides are upper-cased with the invariant culture so the name comparison
                // ignores case.
                var fileName = file.Name.ToUpperInvariant();
                var matchString = NameFilter.ToUpperInvariant();
                isMatch &= fileName.IsLike(matchString);
            }
            if (SelectedDevice?.MirarioUSBDevice != null)
            {
                if (SelectedDevice.IsGeneric)
                {
                    isMatch &= file.MCU.Type == FirmwareType.Generic || file.MCU.Type == FirmwareType.Unknown;
                }
                else
                {
                    // For generation 2 and 3 these are the same type sets
                    // IsFirmwareCompatibleWithDevice accepts, so a package taken from this list
                    // passes the check in Navigate(Page.Program); for any other generation number
                    // this filter adds no condition.
                    if (SelectedDevice.MirarioUSBDevice.GenerationNumber == 2)
                    {
                        isMatch &= file.MCU.Type == FirmwareType.ColdfireWhole ||
                   file.MCU.Type == FirmwareType.ColdfireUpgrade ||
                   file.MCU.Type == FirmwareType.Generic;
                    }
                    else if (SelectedDevice.MirarioUSBDevice.GenerationNumber == 3)
                    {
                        isMatch &= file.MCU.Type == FirmwareType.RL78G14;
                    }
                }
            }


            return isMatch;
        }
        private string serialNumber = string.Empty;
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                // After storing the value, the derived validity flags are raised so the page's
                // bindings re-evaluate.
                SetProperty(ref serialNumber, value, Validation.IsAlphaNumeric);
                OnPropertyChanged(nameof(IsSerialNumberValid));
                OnPropertyChanged(nameof(IsCustomerPageValid));
            }
        }
        /// <summary>
        /// An empty string is invalid even though it holds no non-alphanumeric character.
        /// </summary>
        public bool IsSerialNumberValid => SerialNumber.Length > 0 && (bool)Validation.IsAlphaNumeric((SerialNumber));
        private bool advancedMode;
        public bool AdvancedMode
        {
            // The getter has a side effect: whenever a USB device is selected and
            // ShouldForceSerialNumberUpdate holds, reading it clears SerialNumber and turns
            // advanced mode on.
            get
            {
                if (SelectedDevice?.MirarioUSBDevice != null)
                {
                    if (ShouldForceSerialNumberUpdate())
                    {
                        SerialNumber = string.Empty;
                        advancedMode = true;
                    }
                }
                return advancedMode;
            }
            set
            {
                // FPGA programming is switched on only when entering advanced mode with a package
                // whose FPGA part is not empty; with no package the null-conditional gives null,
                // null == false is false, so ProgramFPGA becomes false. Leaving advanced mode
                // always clears it.
                ProgramFPGA = value && (SelectedConfig?.FPGA.IsEmpty == false);
                SetProperty(ref advancedMode, value);
            }
        }

        /// <summary>
        /// Advanced mode is forced when the device is factory direct, the current serial is empty
        /// or not alphanumeric, or the device is a DFUDevice.
        /// </summary>
        private bool ShouldForceSerialNumberUpdate()
        {
            // Callers check MirarioUSBDevice first, so SelectedDevice is non-null when the
            // last operand is reached.
            return SelectedDevice?.IsFactoryDirect() == true || !IsSerialNumberValid || SelectedDevice.MirarioUSBDevice is DFUDevice;
        }

        private bool programFTDI;
        public bool ProgramFTDI
        {
            get => programFTDI;
            set
            {
                // Switching FTDI programming off restores the serial number reported by the
                // device, replacing anything typed; switching it on leaves the field unchanged.
                if (!value && SelectedDevice != null)
                {
                    SerialNumber = SelectedDevice.SerialNumber;
                }

                SetProperty(ref programFTDI, value);
                OnPropertyChanged(nameof(IsCustomerPageValid));
            }
        }
        private bool programFPGA;
        public bool ProgramFPGA
        {
            get => programFPGA;
            set
            {
                SetProperty(ref programFPGA, value);
                OnPropertyChanged(nameof(IsCustomerPageValid));
            }
        }
        private bool programMCU;
        public bool ProgramMCU
        {
            get => programMCU;
            set
            {
                SetProperty(ref programMCU, value);
                OnPropertyChanged(nameof(IsCustomerPageValid));
            }
        }
        private bool programConfig;
        public bool ProgramConfig
        {
            get => programConfig;
            set
            {
                SetProperty(ref programConfig, value);
                OnPropertyChanged(nameof(IsCustomerPageValid));
            }
        }
        /// <summary>
        /// Example: a package selected, serial "ABC123" and only ProgramMCU set gives true; the
        /// same with an empty serial, or with all four program flags off, gives false.
        /// </summary>
        public bool IsCustomerPageValid => IsConfigSelected && IsSerialNumberValid && (ProgramFTDI || ProgramFPGA || ProgramMCU || ProgramConfig);
        private bool isCanceled;
        public bool IsCanceled
        {
            get => isCanceled;
            set => SetProperty(ref isCanceled, value);
        }
        /// <summary>
        /// Each command property builds a new RelayCommand on every read; the CanExecute lambdas on
        /// settings, reload and the two toggles disable them while the Program page is shown.
        /// </summary>
        public ICommand NavigateCommand => new RelayCommand<Page>(Navigate);
        public ICommand CancelCommand => new RelayCommand(Cancel);
        public ICommand SettingsCommand => new RelayCommand(async () =>
        {
            if (await DialogManager.ShowDialog(this, new SettingsDialog()) == true)
            {
                // Only a confirmed settings dialog triggers a full reload.
                Reload();
            }
        }, () => SelectedPage != Page.Program);
        public ICommand HelpCommand => new RelayCommand(() => DialogManager.ShowDialog(this, new HelpDialog()));
        public ICommand ReloadCommand => new RelayCommand(Reload, () => SelectedPage != Page.Program);
        public ICommand SelectFileCommand => new RelayCommand(SelectFile);
        public ICommand ToggleAdvancedCommand => new RelayCommand(() => AdvancedMode = !AdvancedMode);
        public ICommand ToggleProductionCommand => new RelayCommand(() =>
        {
            // Only internal users can toggle; the new value is written to App.Current and
            // persisted to settings, then Reload runs because production mode decides whether
            // packages are loaded.
            if (App.IsInternalUser)
            {
                ProductionMode = !ProductionMode;
                App.Current.Settings.ProductionMode = ProductionMode;
                App.Current.Settings.Save();
                Reload();
            }
        }, () => SelectedPage != Page.Program);
        public ICommand ToggleRS232Command => new RelayCommand(() =>
        {
            if (App.IsInternalUser)
            {
                AllowRS232 = !AllowRS232;
                App.Current.Settings.AllowRS232 = AllowRS232;
                App.Current.Settings.Save();
                Reload();
            }
        }, () => SelectedPage != Page.Program);
        /// <summary>
        /// Holds the programming run; Program reads its State afterwards to choose Success or
        /// Failure.
        /// </summary>
        public ProgrammingViewModel ProgrammingViewModel { get; } = new ProgrammingViewModel();
        /// <summary>
        /// With a count of one and Wait(0), a Reload requested while another is running returns
        /// immediately and is dropped rather than queued.
        /// </summary>
        private readonly SemaphoreSlim reload = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The view must be assigned before the setters below run, because ConfigFilter and
        /// NameFilter call UpdateFilter, which uses upgradeFilesView.
        /// </summary>
        public MainViewModel()
        {
            var watchers = new List<DeviceWatcher>();
            foreach (var u in USBDeviceManager.ALL_USBIDs)
            {
                watchers.Add(DeviceWatcher.Create(u.VendorID, u.ProductID));
            }
            deviceWatchers = watchers;

            // The default view is the one WPF bindings to UpgradeFiles use, so the filter set here
            // applies to the displayed list.
            upgradeFilesView = (CollectionView)CollectionViewSource.GetDefaultView(UpgradeFiles);
            if (upgradeFilesView == null)
            {
                throw new Exception("No default view for upgrade files");
            }
            upgradeFilesView.Filter = UpgradeFileFilter;
            SerialNumber = string.Empty;
            ConfigFilter = string.Empty;
            NameFilter = string.Empty;
        }
        /// <summary>
        /// OnLoad returns at the first await; the rest of Load continues afterwards on the calling
        /// context.
        /// </summary>
        public override async void OnLoad()
        {
            await Load();
        }
        /// <summary>
        /// Devices must be refreshed before Navigate(Page.Connect), since that branch chooses the
        /// next page from Devices.Count. ConnectionSubscribe is guarded by the subscribed flag, so
        /// repeated loads do not attach handlers twice.
        /// </summary>
        private async Task Load()
        {
            if (App.IsProductionUser) SyncLogs();
            if (ProductionMode)
            {
                LoadingMessage = "Loading files...";
                await LoadFiles();
            }
            LoadingMessage = "Refreshing devices...";
            await RefreshDevices();
            await Task.Run(ConnectionSubscribe);
            Navigate(Page.Connect);
        }
        private async void Reload()
        {
            if (reload.Wait(0))
            {
                // Going back to Loading also makes the final Navigate(Page.Connect) treat a single
                // device like a first load.
                SelectedPage = Page.Loading;
                await Load();
                reload.Release();
            }
        }
        public override void OnClose()
        {
            ConnectionUnsubscribe();
        }
        /// <summary>
        /// Closing during programming is blocked and replaced by the cancel confirmation;
        /// Cancel(true) then sets exitAfterCancel so Program shuts the app down once programming
        /// stops.
        /// </summary>
        public override void OnClosing(CancelEventArgs e)
        {
            if (SelectedPage == Page.Program)
            {
                e.Cancel = true;
                Cancel(true);
            }
        }
        /// <summary>
        /// Loads one .cup from disk and turns on a program flag for each part the file contains.
        /// Example: a file with MCU and Configuration parts but empty USB and FTDI sets ProgramMCU
        /// and ProgramConfig and clears ProgramFTDI, which also restores the device's serial
        /// number.
        /// </summary>
        private void SelectFile()
        {
            var dlg = new CommonOpenFileDialog()
            {
                DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                RestoreDirectory = true,
                Multiselect = false
            };
            dlg.Filters.Add(new CommonFileDialogFilter("CUP", ".cup"));

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    SelectedConfig = CUPFile.Load(dlg.FileName);
                    ProgramFTDI = !SelectedConfig.USB.IsEmpty || !SelectedConfig.FTDI.IsEmpty;
                    ProgramMCU = !SelectedConfig.MCU.IsEmpty;
                    ProgramConfig = !SelectedConfig.Configuration.IsEmpty;
                    AdvancedMode = AdvancedMode;  /* This will update ProgramFPGA if necessary */
                }
                catch (Exception ex)
                {
                    // Shows the load error together with the inner exception's message when there
                    // is one.
                    DialogManager.ShowDialog(this, new Dialog() { Title = "Failed to open file", Content = ex.Message + "\n" + ex.InnerException?.Message });
                }
            }
        }
        /// <summary>
        /// Syncs first, then parses every .cup under App.UpgradeFilePath, subfolders included, on a
        /// worker thread. A file that fails to load is recorded and skipped, so one bad file does
        /// not stop the rest. UpgradeFiles is changed only after the worker finishes, back on the
        /// awaiting context.
        /// </summary>
        private async Task LoadFiles()
        {
            await SyncUpgradeFiles();
            var files = new List<CUPFile>();
            var errors = new List<(string fileName, string error)>();
            await Task.Run(() =>
            {
                foreach (var f in Directory.EnumerateFiles(App.UpgradeFilePath, "*.cup", SearchOption.AllDirectories))
                {
                    try
                    {
                        var cup = CUPFile.Load(f);
                        files.Add(cup);
                    }
                    catch (Exception e)
                    {
                        errors.Add((f, e.Message));
                    }
                }
            });
            UpgradeFiles.Clear();
            foreach (var file in files)
            {
                UpgradeFiles.Add(file);
            }

            OnPropertyChanged(nameof(UpgradeFiles));

            if (errors.Count > 0)
            {
                // Each failure becomes an indented line such as "    path: message".
                var errorString = string.Join("\n", errors.Select(x => "    " + x.fileName + ": " + x.error));
                await DialogManager.ShowDialog(this, new Dialog() { DialogStyle = DialogStyle.Error, Title = "Error", Content = "Failed to open the following files:\n" + errorString });
            }
        }
        /// <summary>
        /// USB devices are listed first; with RS-232 allowed, FTDI ports, then WMI serial entries,
        /// then plain port names are added only when their port is not already listed, so earlier
        /// sources win for a shared port.
        /// </summary>
        private async Task RefreshDevices()
        {
            var devices = new List<DeviceInfo>();
            await Task.Run(() =>
            {
                var usbDevices = USBDeviceManager.EnumerateUSB();
                devices.AddRange(usbDevices.Select(x => new DeviceInfo(x)));
            });
            if (AllowRS232)
            {
                await Task.Run(() =>
                {
                    var ftdiDevices = FTDI.Enumerate();
                    devices.AddRange(ftdiDevices.Where(x => devices.All(y => x.Port != y.PortName)).Select(x => (DeviceInfo)x));
                    // WMI query of Win32_PnPEntity entries filtered by a device class GUID; each
                    // match is parsed for a COM name below.
                    var serialDevices = new ManagementObjectSearcher(@"root\cimv2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"")
                        .Get();
                    foreach (var d in serialDevices)
                    {
                        // Example: the caption "USB Serial Port (COM7)" yields the port "COM7".
                        var match = GenericCOM.Match((string)d.Properties["Caption"].Value);
                        if (match.Success)
                        {
                            var port = match.Groups[1].Value;
                            if (!devices.Any(x => (string)x == port))
                            {
                                devices.Add(new DeviceInfo(port, (string)d.Properties["Manufacturer"].Value, (string)d.Properties["Description"].Value));
                            }
                        }
                    }
                    var serialPorts = System.IO.Ports.SerialPort.GetPortNames();
                    devices.AddRange(serialPorts.Where(x => devices.All(y => x != y.PortName)).Select(x => (DeviceInfo)x));
                });
            }
            // The selected device's ID is kept so the same device can be reselected after the list
            // is rebuilt; if it is gone, the selection becomes null.
            string deviceId = SelectedDevice?.DeviceID;
            Devices.Clear();
            foreach (var info in devices)
            {
                Devices.Add(info);
            }
            OnPropertyChanged(nameof(Devices));
            SyncSelectedDevice(deviceId);
        }
        /// <summary>
        /// The device behind the watcher's ID is looked up on a worker thread and appended without
        /// rebuilding the list.
        /// </summary>
        private async Task AddDevice(string id)
        {
            var device = new DeviceInfo(await Task.Run(() => USBDeviceManager.FromUnknownID(id)));
            if (device != null)
            {
                Devices.Add(device);
                OnPropertyChanged(nameof(Devices));
            }
        }
        /// <summary>
        /// The ID is compared with both SerialNumber and DeviceID; when the selected device's
        /// serial matches, the selection is cleared first.
        /// </summary>
        private void RemoveDevice(string id)
        {
            if (SelectedDevice?.SerialNumber == id)
            {
                Devices.Remove(SelectedDevice);
                SelectedDevice = null;
            }
            var removeList = Devices.Where(x => x.SerialNumber == id || x.DeviceID == id).ToList();
            if (removeList.Any())
            {
                foreach (var d in removeList)
                {
                    Devices.Remove(d);
                }
            }
            OnPropertyChanged(nameof(Devices));
        }
        private void SyncSelectedDevice(string deviceId)
        {
            // A null deviceId matches entries whose DeviceID is also null, so the first of those
            // would be selected if any exist.
            var devInfo = Devices.Where(x => x.DeviceID == deviceId);
            if (devInfo.Count() > 0)
            {
                SelectedDevice = devInfo.First();
            }
            else
            {
                SelectedDevice = null;
            }
        }
        private void ConnectionSubscribe()
        {
            // The flag keeps repeated Load and Program calls from attaching the handler more than
            // once per watcher.
            if (!subscribed)
            {
                subscribed = true;
                foreach (DeviceWatcher d in deviceWatchers)
                {
                    d.ConnectionChanged += Device_ConnectionChanged;
                }
            }
        }
        private void ConnectionUnsubscribe()
        {
            if (subscribed)
            {
                subscribed = false;
                foreach (DeviceWatcher d in deviceWatchers)
                {
                    d.ConnectionChanged -= Device_ConnectionChanged;
                }
            }
        }
        /// <summary>
        /// Watcher events are marshalled onto the UI dispatcher because the handler changes Devices
        /// and page state. Invoke returns when the async lambda reaches its first await, so the
        /// one-second delay does not hold the watcher's thread.
        /// </summary>
        private void Device_ConnectionChanged(ushort vid, ushort pid, bool connected, string deviceId)
        {
            App.Current.Dispatcher.Invoke(async () =>
            {
                if (!connected)
                {
                    RemoveDevice(deviceId);
                }
                else
                {
                    // Give it a second to initialize
                    await Task.Delay(1000);
                    await AddDevice(deviceId);
                }
                // Navigate(Page.Connect) resets selections and program flags; a connection event
                // while a device is selected on a later page leaves that page as it is.
                if (SelectedPage == Page.Connect || Devices.Count == 0 || SelectedDevice == null)
                {
                    Navigate(Page.Connect);
                }
            });
        }
        private bool subscribed;
        /// <summary>
        /// Watchers are detached for the whole run, so device connect or disconnect events during
        /// programming neither edit Devices nor navigate. After the result page is shown, the
        /// device list is refreshed, a device reselected, watchers re-attached and logs synced for
        /// production users.
        /// </summary>
        private async Task Program()
        {
            ConnectionUnsubscribe();
            await ProgrammingViewModel.Program(SelectedDevice, SelectedConfig, SerialNumber, ProgramFTDI, ProgramFPGA, ProgramMCU, ProgramConfig);
            // The exit flag is only set when cancellation came from closing the window.
            if (IsCanceled && exitAfterCancel)
            {
                App.Current.Shutdown();
            }
            if (ProgrammingViewModel.State == PipeActionState.Finished)
            {
                Navigate(Page.Success);
            }
            else
            {
                Navigate(Page.Failure);
            }
            await RefreshDevices();
            SyncSelectedDevice(SerialNumber);
            await Task.Run(ConnectionSubscribe);
            if (App.IsProductionUser) SyncLogs();
        }

        /// <summary>
        /// Example: an MCU version "3.1.0" with a generation 2 device shows "Device with a 2nd
        /// generation main board cannot be programmed with a 3rd generation CUP file".
        /// </summary>
        private async Task OnCupMismatch(CUPFile selectedConfig, DeviceInfo selectedDevice)
        {
            /* Display error */
            var (cupVersion, deviceVersion) = GetCupAndDeviceVersion(selectedConfig, selectedDevice);
            await DialogManager.ShowDialog(this, new Dialog
            { 
                Title = "Unable to program",
                Content = $"Device with a {ToOrdinal(deviceVersion)} generation main board cannot be programmed with a {ToOrdinal(cupVersion)} generation CUP file"
            });
        }

        /// <summary>
        /// Only 1, 2 and 3 get their own suffixes; every other value gets "th", for example 4 gives
        /// "4th".
        /// </summary>
        private static string ToOrdinal(int value)
        {
            var s = value.ToString();
            switch (value)
            {
                case 1: s += "st"; break;
                case 2: s += "nd"; break;
                case 3: s += "rd"; break;
                default: s += "th"; break;
            }
            return s;
        }

        /// <summary>
        /// A package with no MCU part is rejected, because an unlisted firmware type falls to
        /// false. A generic RS-232 board has no generation to check, and the package filter shows
        /// it every package.
        /// </summary>
        private static bool CupMatchesDevice(CUPFile selectedConfig, DeviceInfo selectedDevice)
        {
            if (selectedDevice.IsGeneric)
            {
                return true;
            }
            var type = selectedConfig.MCU.Type;
            var device = selectedDevice.MirarioUSBDevice.GenerationNumber;
            return IsFirmwareCompatibleWithDevice(type, device);
        }

        /// <summary>
        /// Example: Generic firmware with generation 3 gives false, and RL78G14 with generation 3
        /// gives true.
        /// </summary>
        private static bool IsFirmwareCompatibleWithDevice(FirmwareType firmwareType, int generationNumber)
        {
            switch (firmwareType)
            {
                case FirmwareType.ColdfireWhole:
                case FirmwareType.ColdfireUpgrade:
                case FirmwareType.Generic:
                    return generationNumber == 2;
                case FirmwareType.RL78G14:
                    return generationNumber == 3;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The package's major version is the text before the first dot, so "2.05" gives 2; a
        /// version without a dot is parsed whole, and non-numeric text makes int.Parse throw
        /// FormatException.
        /// </summary>
        private static (int cupVersion, int deviceVersion) GetCupAndDeviceVersion(CUPFile selectedConfig, DeviceInfo selectedDevice)
        {
            var cupVersion = int.Parse(selectedConfig.MCU.Version.Split('.')[0]);
            var deviceVersion = selectedDevice.MirarioUSBDevice.GenerationNumber;
            return (cupVersion, deviceVersion);
        }

        /// <summary>
        /// Nothing happens unless the user confirms. A shutdown request outside the Program page
        /// exits at once; during programming it only sets exitAfterCancel so Program can exit once
        /// the run returns.
        /// </summary>
        private async void Cancel(bool shutdown)
        {
            if (await DialogManager.ShowDialog(this, new Dialog()
            {
                DialogStyle = DialogStyle.ConfirmCancel,
                Title = "Cancel Programming",
                Content = "Are you sure you want to cancel programming?"
            }) == true)
            {
                if (shutdown)
                {
                    if (SelectedPage != Page.Program)
                    {
                        App.Current.Shutdown();
                    }
                    else
                    {
                        exitAfterCancel = true;
                    }
                }
                // IsCanceled is set before ProgrammingViewModel.Cancel, so Program sees it when
                // the run returns; Navigate(Page.Connect) clears it again.
                IsCanceled = true;
                ProgrammingViewModel.Cancel();
            }
        }
        private bool exitAfterCancel = false;
        /// <summary>
        /// CancelCommand uses this overload, which cancels without closing the app.
        /// </summary>
        private void Cancel() => Cancel(false);
        private void SyncLogs()
        {
            // Copies the local log folder to the log path configured in settings.
            Sync.Folder(App.LogPath, App.Current.Settings.LogPath, true, false);
        }
        /// <summary>
        /// Copies packages from the configured path into App.UpgradeFilePath and retries until it
        /// succeeds. On failure a warning is shown; a true or null result stops retrying and
        /// LoadFiles continues with whatever files are already local, while false tries the sync
        /// again.
        /// </summary>
        private async Task SyncUpgradeFiles()
        {
            bool success = false;
            while (!success)
            {
                success = await Sync.FolderAsync(App.Current.Settings.UpgradeFilePath, App.UpgradeFilePath, false, true, "obsolete");
                if (!success)
                {
                    var result = DialogManager.ShowDialog(new Dialog()
                    {
                        DialogStyle = DialogStyle.Warning,
                        Title = "Warning",
                        Content = "Failed to synchronize upgrade files. Check network status.",
                        ButtonOne = "CONTINUE OFFLINE"
                    });
                    if (result ?? true)
                    {
                        break;
                    }
                }
            }
        }
        private void Navigate(Page p)
        {
            // Repeating the current page is ignored, except Connect, which always re-runs its
            // reset and device check.
            if (p == SelectedPage && p != Page.Connect)
            {
                return;
            }
            switch (p)
            {
                // Example outcomes: two devices select the first and show SelectDevice; one device
                // right after Loading or Connect goes straight to SelectConfig in production mode
                // or CustomerSetup otherwise; one device from any other page shows SelectDevice;
                // no devices stay on Connect with nothing selected.
                case Page.Connect:
                    // Clearing the device first also empties SerialNumber, and with no device the
                    // ProgramFTDI setter below does not touch the serial.
                    SelectedDevice = null;
                    SelectedConfig = null;
                    ConfigFilter = string.Empty;
                    NameFilter = string.Empty;
                    IsCanceled = false;
                    AdvancedMode = false;
                    // In production mode every part is preselected for programming; otherwise
                    // every flag starts off.
                    ProgramFTDI = ProductionMode;
                    ProgramFPGA = ProductionMode;
                    ProgramMCU = ProductionMode;
                    ProgramConfig = ProductionMode;
                    if (Devices.Count > 1 || (Devices.Count == 1 && SelectedPage != Page.Loading && SelectedPage != Page.Connect))
                    {
                        SelectedDevice = Devices[0];
                        p = Page.SelectDevice;
                    }
                    else if (Devices.Count == 1)
                    {
                        SelectedDevice = Devices[0];
                        p = ProductionMode ? Page.SelectConfig : Page.CustomerSetup;
                    }
                    break;
                // A package that does not match the device shows the mismatch dialog and keeps the
                // current page. Program is not awaited; it navigates to Success or Failure on its
                // own when it finishes.
                case Page.Program:
                    if (!CupMatchesDevice(SelectedConfig, SelectedDevice))
                    {
                        OnCupMismatch(SelectedConfig, SelectedDevice);
                        return;
                    }
                    Program();
                    break;
                case Page.SelectConfig:
                    // Customer mode has no package list, so SelectConfig is replaced by
                    // CustomerSetup.
                    if (!ProductionMode)
                    {
                        p = Page.CustomerSetup;
                    }
                    break;
                default:
                    break;
            }
            SelectedPage = p;
        }

        /// <summary>
        /// Captures "COM" plus one to three digits inside parentheses; the greedy prefix means the
        /// last such group in a caption wins, for example "Communications Port (COM1)" gives
        /// "COM1".
        /// </summary>
        private static readonly Regex GenericCOM = new Regex(".*\\((COM[0-9]{1,3})\\)");
    }
}

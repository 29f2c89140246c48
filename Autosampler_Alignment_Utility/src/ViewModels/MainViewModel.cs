/*
 * Drives an autosampler alignment session from a WPF view: it opens a serial port through Portal,
 * loads an alignment file, and walks the probe through origin, landmark, test-point and save steps
 * for each zone. Hardware events arrive in HardwareComs_Messaging and broadcast topics in
 * ListenForBroadcastedMessages; together they set the model, the file filter, the travel limits
 * (MaxX_Coord, MaxY_Coord, MaxZ_Coord) and the crash flag that the motion code reads. Start,
 * SetLandMark and SaveZone form the per-zone cycle and share focusedZone, ActiveZoneIdx, zoneCntr,
 * alignmentData and drawZones, so InitializeAlignmentProcess must run before any of them. The
 * RelX, RelY and RelZ jog methods are gated by the AlignmentStarted flags and by Portal.BusyComs,
 * and positions read from the device are divided by 100 before they are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autosampler_Alignment_Utility.Models;
using Autosampler_Alignment_Utility.Properties;
using Talrenix.Accessories;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal;
using Talrenix.Portal.Communication;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;


namespace Autosampler_Alignment_Utility.ViewModels
{
   public class MainViewModel : ViewModel
   {
      /// <summary>
      /// Passed as the timeout value with the GRP-0 and GRP-1 commands in SetZHeight, not when
      /// opening the port.
      /// </summary>
      const int DEVICE_CONNECT_TIMEOUT         = 5000;
      /// <summary>
      /// Number of zone slots addressed on the device: DoOrigin disables and EraseAllZones erases
      /// indices 0 through 15. It is also reused as the normal probe-location font size.
      /// </summary>
      const int Zone_COUNT                    = 16;
      const double Z_HEIGTH_SAFETY_MARGIN     =  2.0;

      const string DEF_XML_FILE_EXT           = "*.xml";

      /// <summary>
      /// Reused by BroadCastMessage, which replaces it with a fresh instance on every broadcast.
      /// </summary>
      Talrenix.Portal.BroadCastEventArgs BroadCastEventArgs;
      private Talrenix.logging.Logging Logger;
      AlignmentData alignmentData;
      DrawZones drawZones;
      /// <summary>
      /// The zone being aligned or verified. Start, SetZHeight and VerifyAlignment replace it, and
      /// the jog and GoToPoint code write the probe's live X, Y, Z and W strings back into it, so
      /// it must exist before any jog or probe command runs.
      /// </summary>
      FocusedZone focusedZone;
      /// <summary>
      /// Kept after BrowseForAlignmentFile so NewAlignment can reload the same file name.
      /// </summary>
      CommonOpenFileDialog Dialog;

      /// <summary>
      /// Position within alignmentData.ZOrder of the zone being saved; reset to 0 on each file load
      /// and advanced by SaveZone.
      /// </summary>
      int zoneCntr = 0;

      private string _userSelectedComPort;
      private List<string> _availableComPorts;
      private bool _connected ;
      Portal _portal;
      bool _busy;
      Visibility _busyBar;
      string _ritchText;
      bool _isBold;
      Visibility _zoneSelectionVisibility;
      Visibility _zoneMapVisibility;
      Visibility _attentionIconVisibility;
      Visibility _inTransitionVisibility;
      Visibility _settingZHeightVisibility;
      string _displayProbeLocation;
      string _displayXCoordinate;
      string _displayYCoordinate;
      string _displayZCoordinate;
      string _displayWCoordinate;
      int _probeLocationFontSize = 12;
      private ObservableCollection<ZoneRectangle> _zones;
      private ObservableCollection<ZoneLabels> _zoneLabels;
      private int _activeZoneIdx;
      private bool _gridEnabled;
      private bool _startOriginEnabled;
      private bool _originStarted;
      private bool _saveOriginEnabled;
      private bool _alignmentStarted_XY_Axis;
      private bool _alignmentStarted_ZW_Axis;
      private bool _alignmentStarted_StepSize;
      private string _alignmentFilePath;
      private bool _readyToAlignZones;
      private string _openedAlignmentFileName;
      private int _canvasWidth;
      private int _canvasHeight;
      private bool _startAlingmentEnabled;
      private bool _saveAlignmentEnabled;
      private bool _enableZHeight;
      private bool _availableZoneSelectionEnabled;
      private bool _realignHomeEnabled;
      private bool _readyToSave;
      private bool _verifyAlignmentEnabled;
      /// <summary>
      /// Set by HardwareComs_Messaging on a device error outside origin mode and polled by the
      /// SetZHeight loop to stop descending.
      /// </summary>
      private bool CrashDetected { get; set; }
      private decimal _stepSize;
      private bool _stepSize0_01;
      private bool _stepSize0_1;
      private bool _stepSize0_5;
      private bool _stepSize1_0;
      private bool _stepSize5_0;
      private bool _stepSize10_0;
      /// <summary>
      /// True when zones are aligned in file order after an origin step; false when the user picks
      /// zones on the map.
      /// </summary>
      private bool _userDecisionForOriginFirstForAlignments;
      private bool _startAlignmentWithOrigin;
      private string _alignmentFileExtension;
      private int _zSliderValue;
      private string _quickZDepthValue = "0";
      private Visibility _inProductionMode; 
      private bool _enableGripperControls;

      /// <summary>
      /// Builds the portal and subscribes to its two event streams before any command can run, then
      /// sets the starting UI state: no alignment buttons enabled, origin-first mode, a 1.0 step
      /// and a slider depth of 120.
      /// </summary>
      public MainViewModel()
      {
         // The portal is built for the Aquila (S-series) model. The connected model is read later from the
         // device's model response.
         Portal = new Portal(Portal.AutosamplerModel.Aquila);

         // The port list is read once here; RefreshPorts reads it again on demand.
         AvailableComPorts = Portal.PortNames;
         Busy = false;

         Logger = new Talrenix.logging.Logging("logfile.txt", PathFinder.LogDirectoryPath);
         Logger.NukeOldLogFiles(30, PathFinder.LogDirectoryPath);

         // HardwareComs_Messaging handles connection, busy and device-message events;
         // ListenForBroadcastedMessages handles broadcast topics such as DisableGrid and
         // GetMaxCoordinates.
         Portal.HardwareComs.Messaging += HardwareComs_Messaging;
         Portal.Messaging += ListenForBroadcastedMessages;

         StartAlignmentEnabled = false;
         SaveAlignmentEnabled = false;
         EnableZHeight = false;

         AlignmentFileExtension = DEF_XML_FILE_EXT;
         // The flag's setter also sets StepSize to 1.0.
         StepSize1_0 = true;

         IsBold = false;
         ZoneSelectionVisibility = Visibility.Collapsed;
         ZoneMapVisibility = Visibility.Collapsed;
         AttentionIconVisibility = Visibility.Hidden;
         InTransitionVisibility = Visibility.Collapsed;
         SettingZHeightVisibility = Visibility.Collapsed;
         UserDecisionForOriginFirstForAlignments = true;
         StartAlignmentWithOrigin = true;
         RealignHomeEnabled = true;
         InProductionMode = Visibility.Collapsed;
         // The setter also sets QuickZDepthValue to "120".
         ZSliderValue = 120;

         DisplayXCoordinate = "X: 0";                           
         DisplayYCoordinate = "Y: 0";                        
         DisplayZCoordinate = "Z: 0";                        
         DisplayWCoordinate = "W: 0";                              

         // Reuses the zone-count constant, so the starting font size is 16; HotKey_P toggles
         // between this and 22.
         ProbeLocationFontSize = Zone_COUNT;
      }

      public int ProbeLocationFontSize                          
      {
         get => _probeLocationFontSize;
         set => SetProperty(ref _probeLocationFontSize, value);
      }

      public string UserSelectedComPort
      {
         get => _userSelectedComPort;
         set => SetProperty(ref _userSelectedComPort, value);
      }

      public List<string> AvailableComPorts
      {
         get => _availableComPorts;
         set => SetProperty(ref _availableComPorts, value);
      }


      /// <summary>
      /// Set only from ConnectionStatusChangedEventArgs in HardwareComs_Messaging.
      /// </summary>
      public bool Connected
      {
         get => _connected;
         set => SetProperty(ref _connected, value);
      }


      public Portal Portal
      {
         get => _portal;
         set => _portal = value;
      }


      /// <summary>
      /// Busy does not call SetProperty, so only BusyBar notifies the view; true shows the bar and
      /// false hides it.
      /// </summary>
      public bool Busy
      {
         get => _busy;

         set
         {
            _busy = value;
            BusyBar = value ? Visibility.Visible : Visibility.Hidden;
         }
      }


      public Visibility BusyBar
      {
         get => _busyBar;
         set => SetProperty(ref _busyBar, value);
      }


      public string RitchText
      {
         get => _ritchText;
         set => SetProperty(ref _ritchText, value);
      }


      public bool IsBold
      {
         get => _isBold;
         set => SetProperty(ref _isBold, value);
      }


      public Visibility ZoneSelectionVisibility
      {
         get => _zoneSelectionVisibility;
         set => SetProperty(ref _zoneSelectionVisibility, value);
      }


      public Visibility ZoneMapVisibility
      {
         get => _zoneMapVisibility;
         set => SetProperty(ref _zoneMapVisibility, value);
      }

      public Visibility AttentionIconVisibility
      {
         get => _attentionIconVisibility;
         set => SetProperty(ref _attentionIconVisibility, value);
      }


      public Visibility InTransitionVisibility
      {
         get => _inTransitionVisibility;
         set => SetProperty(ref _inTransitionVisibility, value);
      }


      public Visibility SettingZHeightVisibility
      {
         get => _settingZHeightVisibility;
         set => SetProperty(ref _settingZHeightVisibility, value);
      }


      public string DisplayProbeLocation
      {
         get => _displayProbeLocation;
         set => SetProperty(ref _displayProbeLocation, value);
      }

      public string DisplayXCoordinate
      {
         get => _displayXCoordinate;
         set => SetProperty(ref _displayXCoordinate, value);
      }

      public string DisplayYCoordinate
      {
         get => _displayYCoordinate;
         set => SetProperty(ref _displayYCoordinate, value);
      }

      public string DisplayZCoordinate
      {
         get => _displayZCoordinate;
         set => SetProperty(ref _displayZCoordinate, value);
      }

      public string DisplayWCoordinate
      {
         get => _displayWCoordinate;
         set => SetProperty(ref _displayWCoordinate, value);
      }

      public ObservableCollection<ZoneRectangle> Zones
      {
         get => _zones;
         set => SetProperty(ref _zones, value);
      }

      public ObservableCollection<ZoneLabels> ZoneLabels
      {
         get => _zoneLabels;
         set => SetProperty(ref _zoneLabels, value);
      }


      /// <summary>
      /// Changing to a different index clears all three AlignmentStarted flags, locking every jog
      /// axis until Start or SaveZone sets them again; assigning the same index leaves them as they
      /// are. It raises no change notification.
      /// </summary>
      private int ActiveZoneIdx
      {
         get => _activeZoneIdx;
         set
         {
            if (value != _activeZoneIdx)
            {
               AlignmentStarted_XY_Axis = false;
               AlignmentStarted_ZW_Axis = false;
               AlignmentStarted_StepSize = false;

            }
            _activeZoneIdx = value;
         }
      }


      /// <summary>
      /// Cleared and restored by DisableGrid broadcasts around long device operations and set from
      /// the connection state.
      /// </summary>
      public bool GridEnabled
      {
         get => _gridEnabled;
         set => SetProperty(ref _gridEnabled, value);
      }


      public bool StartOriginEnabled
      {
         get => _startOriginEnabled;
         set => SetProperty(ref _startOriginEnabled, value);
      }


      public bool OriginStarted
      {
         get => _originStarted;
         set => SetProperty(ref _originStarted, value);
      }


      public bool SaveOriginEnabled
      {
         get => _saveOriginEnabled;
         set => SetProperty(ref _saveOriginEnabled, value);
      }

      /// <summary>
      /// Gates the X and Y jog methods; SetLandMark clears it at the test point so only Z/W can
      /// move there.
      /// </summary>
      public bool AlignmentStarted_XY_Axis
      {
         get => _alignmentStarted_XY_Axis;
         set => SetProperty(ref _alignmentStarted_XY_Axis, value);
      }

      /// <summary>
      /// Gates the Z jog methods and stays on at the test point.
      /// </summary>
      public bool AlignmentStarted_ZW_Axis
      {
         get => _alignmentStarted_ZW_Axis;
         set => SetProperty(ref _alignmentStarted_ZW_Axis, value);
      }

      public bool AlignmentStarted_StepSize
      {
         get => _alignmentStarted_StepSize;
         set => SetProperty(ref _alignmentStarted_StepSize, value);
      }


      public string AlignmentFilePath
      {
         get => _alignmentFilePath;
         set => SetProperty(ref _alignmentFilePath, value);
      }


      public bool ReadyToAlignZones
      {
         get => _readyToAlignZones;
         set => SetProperty(ref _readyToAlignZones, value);
      }

      public string OpenedAlignmentFileName
      {
         get => _openedAlignmentFileName;
         set => SetProperty(ref _openedAlignmentFileName, value);
      }


      public int CanvasWidth
      {
         get => _canvasWidth;
         set => SetProperty(ref _canvasWidth, value);
      }


      public int CanvasHeight
      {
         get => _canvasHeight;
         set => SetProperty(ref _canvasHeight, value);
      }

      public bool StartAlignmentEnabled
      {
         get => _startAlingmentEnabled;
         set => SetProperty(ref _startAlingmentEnabled, value);
      }

      public bool SaveAlignmentEnabled
      {
         get => _saveAlignmentEnabled;
         set => SetProperty(ref _saveAlignmentEnabled, value);
      }


      public bool EnableZHeight
      {
         get => _enableZHeight;
         set => SetProperty(ref _enableZHeight, value);
      }


      public bool AvailableZoneSelectionEnabled
      {
         get => _availableZoneSelectionEnabled;
         set => SetProperty(ref _availableZoneSelectionEnabled, value);
      }


      public bool RealignHomeEnabled
      {
         get => _realignHomeEnabled;
         set => SetProperty(ref _realignHomeEnabled, value);
      }


      public bool ReadyToSave
      {
         get => _readyToSave;
         set => SetProperty(ref _readyToSave, value);
      }

      public bool VerifyAlignmentEnabled
      {
         get => _verifyAlignmentEnabled;
         set => SetProperty(ref _verifyAlignmentEnabled, value);
      }


      public decimal StepSize
      {
         get => _stepSize;
         set => SetProperty(ref _stepSize, value);
      }

      /// <summary>
      /// Each step-size flag sets StepSize only when it is turned on; turning one off keeps the
      /// previous value, so the last flag switched on decides the step. The jog methods send
      /// StepSize × 100, e.g. 0.01 → "1" and 10.0 → "1000".
      /// </summary>
      public bool StepSize0_01
      {
         get => _stepSize0_01;
         set
         { 
            SetProperty(ref _stepSize0_01, value);
            StepSize = value ? 0.01M : StepSize;
         }
      }

      public bool StepSize0_1
      {
         get => _stepSize0_1;
         set
         {
            SetProperty(ref _stepSize0_1, value);
            StepSize = value ? 0.1M : StepSize;
         }
      }

      public bool StepSize0_5
      {
         get => _stepSize0_5;
         set
         { 
            SetProperty(ref _stepSize0_5, value);
            StepSize = value ? 0.5M : StepSize;
         }
      }

      public bool StepSize1_0
      {
         get => _stepSize1_0;
         set
         { 
            SetProperty(ref _stepSize1_0, value);
            StepSize = value ? 1.0M : StepSize;
         }
      }
      
      public bool StepSize5_0
      {
         get => _stepSize5_0;
         set
         { 
            SetProperty(ref _stepSize5_0, value);
            StepSize = value ? 5.0M : StepSize;
         }
      }

      public bool StepSize10_0
      {
         get => _stepSize10_0;
         set
         { 
            SetProperty(ref _stepSize10_0, value);
            StepSize = value ? 10.0M : StepSize;
         }
      }


      /// <summary>
      /// Turning this off also enables map zone selection, and Start then skips the origin step.
      /// </summary>
      public bool UserDecisionForOriginFirstForAlignments
      {
         get => _userDecisionForOriginFirstForAlignments;
         set
         {
            SetProperty(ref _userDecisionForOriginFirstForAlignments, value);
            AvailableZoneSelectionEnabled = !value;
         } 
      }

      public bool StartAlignmentWithOrigin
      {
         get => _startAlignmentWithOrigin;
         set => SetProperty(ref _startAlignmentWithOrigin, value);
      }


      /// <summary>
      /// Set when the loaded file reports Msg_Origin_Only; SaveZone then stops after writing the
      /// origin and clears it.
      /// </summary>
      private bool DoOriginOnly { get; set; }


      public string AlignmentFileExtension
      {
         get => _alignmentFileExtension;
         set => SetProperty(ref _alignmentFileExtension, value);
      }


      /// <summary>
      /// Travel limits stored as text from the GetMaxCoordinates broadcast. MoveRelativeX and
      /// MoveRelativeY divide X and Y by 10, while MoveRelativeZ and SetZoneBounds use Z as it
      /// stands.
      /// </summary>
      private string MaxX_Coord { get; set; }
      private string MaxY_Coord { get; set; }
      private string MaxZ_Coord { get; set; }

      /// <summary>
      /// Model text from the device's model reply with its last character removed;
      /// InitializeAlignmentProcess uses it as a regular-expression pattern against the file's
      /// model.
      /// </summary>
      private string AUTOSAMPLER_MODEL { get; set; }


      public int ZSliderValue
      {
         get => _zSliderValue;
         set
         {
            SetProperty(ref _zSliderValue, value);
            QuickZDepthValue = value.ToString();
         }
      }


      public string QuickZDepthValue
      {
         get => _quickZDepthValue;
         set => SetProperty(ref _quickZDepthValue, value);
      }


      public Visibility InProductionMode
      {
         get => _inProductionMode;
         set => SetProperty(ref _inProductionMode, value);
      }
      

      public bool EnableGripperControls
      {
         get => _enableGripperControls;
         set => SetProperty(ref _enableGripperControls, value);
      }


      /// <summary>
      /// Each read of these expression-bodied properties builds a new RelayCommand. The Task from
      /// Connect is discarded, so the connection result reaches the view only through the
      /// ConnectionStatusChangedEventArgs handled in HardwareComs_Messaging.
      /// </summary>
      public ICommand ConnectCommand => new RelayCommand(() =>
                                                         {
                                                            Connect();
                                                         });


      public ICommand DisconnectCommand => new RelayCommand(Disconnect);


      public ICommand RefreshPortsCommand => new RelayCommand(RefreshPorts);


      public ICommand BrowseForAlignmentFileCommand => new RelayCommand(BrowseForAlignmentFile);


      public ICommand StartCommand => new RelayCommand(Start);


      public ICommand ReStartCommand => new RelayCommand(ReStart);


      public ICommand NewAlignmentCommand => new RelayCommand(NewAlignment);


      public ICommand MarkCommand => new RelayCommand(SetLandMark);


      public ICommand SetZHeightCommand => new RelayCommand(SetZHeight);


      public ICommand SaveCommand => new RelayCommand(SaveZone);


      public ICommand RelYMinusCommand => new RelayCommand(RelYMinus);


      public ICommand RelXMinusCommand => new RelayCommand(RelXMinus);


      public ICommand RelYPlusCommand => new RelayCommand(RelYPlus);


      public ICommand RelXPlusCommand => new RelayCommand(RelXPlus);


      public ICommand RelZPlusCommand => new RelayCommand(RelZPlus);


      public ICommand RelZMinusCommand => new RelayCommand(RelZMinus);


      public ICommand VerifyAlignmentCommand => new RelayCommand(VerifyAlignment);


      /// <summary>
      /// The hotkey commands route WASD, the keypad arrows and the plus/minus keys to the same
      /// relative moves as the buttons, so they obey the same busy and AlignmentStarted gates.
      /// </summary>
      public ICommand HotKey_W_Command => new RelayCommand(HotKey_W_YMinus);

      public ICommand HotKey_S_Command => new RelayCommand(HotKey_S_YPlus);

      public ICommand HotKey_D_Command => new RelayCommand(HotKeyRight_D_XPlus);

      public ICommand HotKey_A_Command => new RelayCommand(HotKey_A_XMinus);

      public ICommand HotKey_Subtract_Command => new RelayCommand(HotKey_Subtract_ZMinus);

      public ICommand HotKey_Add_Command => new RelayCommand(HotKey_Add_ZPlus);

      public ICommand HotKey_OemMinus_Command => new RelayCommand(HotKey_Subtract_ZMinus);

      public ICommand HotKey_OemPlus_Command => new RelayCommand(HotKey_Add_ZPlus);

      public ICommand HotKey_NumPad8_Command => new RelayCommand(HotNumPad8_YMinus);

      public ICommand HotKey_NumPad4_Command => new RelayCommand(HotNumPad4_XMinus);

      public ICommand HotKey_NumPad2_Command => new RelayCommand(HotNumPad2_YPlus);

      public ICommand HotKey_NumPad6_Command => new RelayCommand(HotNumPad6_XPlus);

      public ICommand HotKey_P_Command => new RelayCommand(HotKey_P);

      public ICommand SendZDownCommand => new RelayCommand(SendZDown);


      public ICommand RaiseProbeCommand => new RelayCommand(RaiseProbe);


      public ICommand OpenGripperCommand => new RelayCommand(OpenGripper);


      public ICommand CloseGripperComamnd => new RelayCommand(CloseGripper);


      public ICommand EraseAllZonesCommand => new RelayCommand(EraseAllZones);


      public ICommand StepSizeMenuSelectCommand => new RelayCommand(StepSizeMenuSelect);


      public ICommand MouseScrollRelZDownCommand => new RelayCommand(MouseScrollRelZDown);


      public ICommand MouseScrollRelZUPCommand => new RelayCommand(MouseScrollRelZUP);


      public ICommand MouseScrollRelXRightCommand => new RelayCommand(MouseScrollRelXRight);


      public ICommand MouseScrollRelXLeftCommand => new RelayCommand(MouseScrollRelXLeft);


      public ICommand MouseScrollRelYUPCommand => new RelayCommand(MouseScrollRelYUP);


      public ICommand MouseScrollRelYDownCommand => new RelayCommand(MouseScrollRelYDown);


      /// <summary>
      /// Opens only when the port is closed; exceptions from Open are caught and dropped here.
      /// </summary>
      async Task Connect()
      {
         try
         {
            if (!Portal.IsPortOpen)
            {
               await Portal.Open(UserSelectedComPort);
            }
         }
         catch { }
      }


      /// <summary>
      /// Order matters: the log broadcast goes out first, pending traffic is waited out, and only
      /// then is the pump switched off and the port closed. Busy is cleared only when closing has
      /// already turned Connected false.
      /// </summary>
      async void Disconnect()
      {
         var logMessage = new BroadCastEventArgs { Topic = BroadCastEventArgs.BroadCastTopics.Log, State = true };
         _portal.BroadcastMessage(logMessage);

         await WaitIfBusy();

         // Enable Disabled features
         await Enable_SmrtStir_SmplAvoidance();

         await _portal.Pump.PumpOff(0);

         await Portal.Close();
         AvailableComPorts = null;
         if (!Connected)
         { Busy = false; }
      }


      /// <summary>
      /// Reads the port names on a thread-pool thread and shows the busy bar while it does.
      /// </summary>
      async void RefreshPorts()
      {
         await Task.Run(() =>
                        {
                           Busy = true;
                           AvailableComPorts = Portal.PortNames;
                           Busy = false;
                        });
      }


      async Task Enable_SmrtStir_SmplAvoidance()
      {
      }


      /// <summary>
      /// The log broadcast is sent only after Enable_SmrtStir_SmplAvoidance completes.
      /// </summary>
      public override async void OnClosing(CancelEventArgs e)
      {
         // Last chance to do something before application unloads
         var logMessage = new BroadCastEventArgs { Topic = BroadCastEventArgs.BroadCastTopics.Log, State = true };

         await Enable_SmrtStir_SmplAvoidance();

         _portal.BroadcastMessage(logMessage);
      }


      /// <summary>
      /// Returns once Portal.BusyComs reads false; Disconnect and BroadCast_MaxExtents call it
      /// before acting.
      /// </summary>
      async Task WaitIfBusy()
      { await Task.Run(() => { while (Portal.BusyComs) { Task.Delay(250); } }); }


      /// <summary>
      /// Validates a max-extents reply and rebroadcasts its first three numbers. The reply is split
      /// on the axis letters, '=', spaces, backslash and carriage return, and every remaining piece
      /// must be all digits or the method returns false, so any '-' or '.' rejects it. For example
      /// "X=2000 Y=1500 Z=150" gives 2000, 1500 and 150, broadcast as "2000,1500,150" for
      /// ListenForBroadcastedMessages to store.
      /// </summary>
      async Task<bool> BroadCast_MaxExtents(string cmdRsp)
      {
         await WaitIfBusy();

         var valid = false;
         string[] cleanParams = null;

         if (!string.IsNullOrWhiteSpace(cmdRsp))
         {
            cleanParams = cmdRsp.Split(new char[] { 'A', 'B', 'S', 'M', 'W', 'X', 'Y', 'Z', '=', ' ', '\\', '\r' },
                                       StringSplitOptions.RemoveEmptyEntries);

            foreach (var param in cleanParams)
            {
               foreach (var ch in param)
               {
                  if (ch < '0' || ch > '9')
                     return false;
               }
            }
         }

         // An empty or whitespace reply leaves cleanParams null and fails here.
         if (cleanParams == null)
            return false;

         valid = cleanParams.Length != 0;

         if (valid)
            BroadCastMessage(BroadCastEventArgs.BroadCastTopics.GetMaxCoordinates, $"{cleanParams[0]},{cleanParams[1]},{cleanParams[2]}", valid);

         return valid;
      }


      /// <summary>
      /// Starts either the origin step or one zone. In origin mode it erases the origin offset
      /// through DoOrigin, unlocks every axis so the probe can be positioned freely, and returns;
      /// SaveZone later writes that position as the origin. Otherwise it homes, builds focusedZone
      /// from ZoneParameters[ActiveZoneIdx], shows any zone prompt, and moves to the first
      /// landmark.
      /// </summary>
      async void Start()
      {
         RealignHomeEnabled = false;

         EnableZHeight = false;
         VerifyAlignmentEnabled = false;

         // When zones are picked on the map, the origin step is skipped and treated as already
         // done.
         if (!UserDecisionForOriginFirstForAlignments)
         {
            StartAlignmentWithOrigin = false;
            OriginStarted = true;
         }

         if (StartAlignmentWithOrigin)
         {
            if (await DoOrigin())
            {
               focusedZone = new FocusedZone();

               ReadyToSave = true;
               AlignmentStarted_XY_Axis = true;
               AlignmentStarted_ZW_Axis = true;
               AlignmentStarted_StepSize = true;
               OriginStarted = true;
               SaveOriginEnabled = true;
            }

            // The origin path never reaches zone setup; the next Start, after SaveZone clears
            // StartAlignmentWithOrigin, does.
            return;
         }


         StartOriginEnabled = false;
         ReadyToAlignZones = true;
         ReadyToSave = false;
         StartAlignmentEnabled = false;

         // An ActiveZoneIdx past the end of the zone list ends Start with no message, after the
         // flags above have already changed.
         if (alignmentData.ZoneParameters.Count - 1 >= ActiveZoneIdx)
         {
            await GoHomeAndUpdatePosition();

            try
            {
               if (alignmentData.ZOrder.Count.Equals(alignmentData.ZoneParameters.Count))
                  focusedZone = new FocusedZone(alignmentData.ZoneParameters[ActiveZoneIdx]);
               else
                  focusedZone = new FocusedZone(alignmentData.ZoneParameters[ActiveZoneIdx]);
            }
            catch (Exception ex)
            {
               DialogManager.ShowDialog(new Dialog
                                        {
                                           DialogStyle = DialogStyle.Okay, 
                                           Title = "Zone Message",
                                           Content = $"{Autosampler_Alignment_Utility.Properties.Resources.Msg_ZOrder_ZCount_Discrepancy} {ex.Message}"
                                        });
               return;
            }


            // An empty string adds nothing, since AddToRitchText skips empty lines.
            await AddToRitchText(string.Empty);
            await AddToRitchText(string.Format(Autosampler_Alignment_Utility.Properties.Resources.Msg_Starting_Zone + " {0}", focusedZone.ZoneDescription), "▶");

            // If available, launch any user information to inform user of zone specific instructions.
            var promptMessage = string.Empty;
            if (!string.IsNullOrWhiteSpace(focusedZone.ZoneStartUpPrompt))
            { promptMessage = focusedZone.ZoneStartUpPrompt; }

            if (!string.IsNullOrWhiteSpace(promptMessage))
            {
               var promptDialog = new Dialog
                                  {
                                     DialogStyle = DialogStyle.Okay, 
                                     Title = "Zone Message",
                                     Content = promptMessage
                                  };
               DialogManager.Show(promptDialog);

               // Holds the sequence until the prompt is closed, so the probe does not move while
               // it is open.
               await Task.Run(() => { while (promptDialog.IsOpen) { Task.Delay(250); } });
            }

            // Since this is the first landmark presented for this Zone, 
            // update the lanmark status to "In Transition"
            drawZones.UpdateZonePointColor(ActiveZoneIdx, 0, RectangleName.LandMark, FocusedZone.Status.InTransition);

            // The probe goes to the first landmark's X and Y at landmark 0's Z; the jog axes
            // unlock only after that move succeeds.
            if (await focusedZone.ProvideNextLandMark())
            {
               if (await GoToPoint(focusedZone.X, focusedZone.Y, focusedZone.LandMarks[0].Z))
               {
                  AlignmentStarted_XY_Axis = true;
                  AlignmentStarted_ZW_Axis = true;
                  AlignmentStarted_StepSize = true;
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, 0, RectangleName.LandMark, FocusedZone.Status.InLocation);

                  await AddToRitchText(Autosampler_Alignment_Utility.Properties.Resources.Msg_Arrived_At_Trgt);
                  await AddToRitchText(string.Format(Autosampler_Alignment_Utility.Properties.Resources.Msg_Make_XYZ_Adjustment, "NEXT TARGET"));

                  SaveAlignmentEnabled = true;
                  StartOriginEnabled = true;
                  StartOriginEnabled = true;
                  StartAlignmentEnabled = true;
               }
               else
               {
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
                  StartAlignmentEnabled = true;
                  StartOriginEnabled = true;
                  SaveAlignmentEnabled = false;
               }
            }
         }
      }


      /// <summary>
      /// Puts the device into origin-offset mode: erase the stored offset, home, enable the offset
      /// mode, then disable all 16 zones. The result is true only when both ERASEORGOFFSET and
      /// MODEORGOFFSET succeed; the Home result and any DISABLEZONE failures, reported by 1-based
      /// zone number, do not affect it.
      /// </summary>
      async Task<bool> DoOrigin()
      {
         var erasedOrgOffset = await Portal.Autosampler.CustomCommandAsync_bool("ERASEORGOFFSET", 1000);
         await Portal.Autosampler.Home();
         var origenModeEnabled = await  Portal.Autosampler.CustomCommandAsync_bool("MODEORGOFFSET", 1000);

         if (erasedOrgOffset && origenModeEnabled)
         {
            var progressDialog = new Dialog
                                 {
                                    DialogStyle = DialogStyle.None, 
                                    Title = "Preparing alignment zones...",
                                    IsProgress = true
                                 };

            DialogManager.Show(progressDialog);

            // The DisableGrid broadcasts with state false and then true turn GridEnabled off and
            // back on around the loop.
            BroadCastMessage(BroadCastEventArgs.BroadCastTopics.DisableGrid, $"Disabling Alignmenet Zones 0-15 Starting", false);
            for (var i = 0; i < Zone_COUNT; i++)
            {
               var cmd = $"DISABLEZONE-{i}";
               var response = await Portal.Autosampler.CustomCommandAsync(cmd, 1000);
               if (!response.Contains("OK"))
               { await AddToRitchText($"Failed to disable zone {i + 1}"); }
            }
            BroadCastMessage(BroadCastEventArgs.BroadCastTopics.DisableGrid, $"Disabling Alignmenet Zones 0-15 Completed", true);
            progressDialog.Close();

            SaveOriginEnabled = false;
            await AddToRitchText("First we need to set the autosampler's 'Home' position. To do this: Center the probe in the rinse position using the X, Y, and Z adjustments located in the 'Movement' box, then select 'SAVE HOME'");
            await AddToRitchText(string.Empty);
         }
         else
         {
            DialogManager
               .Show(new Dialog
                     {
                        DialogStyle = DialogStyle.Okay, 
                        Title = "Origin Offset", 
                        Content = "Failed to erase origin offset."
                     });
         }

         return erasedOrgOffset && origenModeEnabled;
      }


      /// <summary>
      /// Ignored while the port is busy; otherwise the active zone's map colours reset and Start
      /// runs the same zone again.
      /// </summary>
      void ReStart()
      {
         if (Portal.BusyComs)
         { return; }

         ReadyToAlignZones = false;
         SaveAlignmentEnabled = false;

         drawZones.RevertZoneToDefaultColors(ActiveZoneIdx);
         Start();
      }


      /// <summary>
      /// Returns to origin-first mode and reloads through the dialog kept from the last browse,
      /// which reloads that same file.
      /// </summary>
      void NewAlignment()
      {
         if (Portal.BusyComs)
         { return; }

         AttentionIconVisibility = Visibility.Hidden;
         StartAlignmentWithOrigin = true;
         UserDecisionForOriginFirstForAlignments = true;
         RealignHomeEnabled = true;
         StartAlignmentEnabled = false;
         SaveAlignmentEnabled = false;
         EnableZHeight = false;

         InitializeAlignmentProcess(Dialog);
      }


      /// <summary>
      /// Marks the current landmark and advances. While landmarks remain, the probe moves to the
      /// next one. When none are left, the zone's alignment variables are computed from
      /// focusedZone, the probe homes and goes to the test point, and XY jogging is locked so only
      /// Z/W can be adjusted before SAVE ZONE. A failed move homes the probe and colours the point
      /// as an error.
      /// </summary>
      async void SetLandMark()
      {
         if (Portal.BusyComs)
            return;

         // Send Probe to Last Landmarks Position
         drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Marked);

         await AddToRitchText("Target set");

         // ProvideNextTestPoint is asked only once ProvideNextLandMark reports no landmark left.
         if (await focusedZone.ProvideNextLandMark())
         {
            // Send Probe to Next Landmarks Position
            drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InTransition);
            StartAlignmentEnabled = false;
            SaveAlignmentEnabled = false;
            StartOriginEnabled = false;

            if (await GoToPoint(focusedZone.X,
                                focusedZone.Y,
                                focusedZone.LandMarks[0].Z))
            {
               drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);

               await AddToRitchText(Autosampler_Alignment_Utility.Properties.Resources.Msg_Arrived_At_Trgt);
               await AddToRitchText(string.Format(Autosampler_Alignment_Utility.Properties.Resources.Msg_Make_XYZ_Adjustment, "NEXT TARGET"));

               StartAlignmentEnabled = true;
               SaveAlignmentEnabled = true;
            }
            else
            {
               await AddToRitchText("Failed to reach target.", "⚠");
               await AddToRitchText("Please verify that a valid Alignment file has been loaded.", "⚠");

               await Portal.Autosampler.Home();

               drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
               SaveAlignmentEnabled = false;
            }

            // Origin stays disabled during the move and is enabled again whatever the outcome.
            StartOriginEnabled = true;
         }
         else if (await focusedZone.ProvideNextTestPoint())
         {
            // Send Probe to Next Test Position
            drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InTransition);

            // This replaces focusedZone.X and Y with the computed validation point, which is where
            // GoToPoint below sends the probe.
            await EnterVerifyZoneHandler();

            StartAlignmentEnabled = false;
            SaveAlignmentEnabled = false;
            StartOriginEnabled = false;

            await GoHomeAndUpdatePosition();

            var zStr = Math.Min(Convert.ToDouble(MaxZ_Coord), Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedZ) - Z_HEIGTH_SAFETY_MARGIN).ToString("F0", CultureInfo.InvariantCulture);

            if (await GoToPoint(focusedZone.X,
                                focusedZone.Y,
                                focusedZone.LandMarks[0].Z))
            {
               await AddToRitchText(Autosampler_Alignment_Utility.Properties.Resources.Msg_Arrived_At_Trgt);
               await AddToRitchText(string.Format(Autosampler_Alignment_Utility.Properties.Resources.Msg_Make_ZW_Adjustment, "SAVE ZONE"));

               drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);

               ReadyToSave = true;
               StartAlignmentEnabled = true;
               SaveAlignmentEnabled = true;
               // Locking XY leaves only the Z/W jog active at the test point.
               AlignmentStarted_XY_Axis = false;
            }
            else
            {
               await AddToRitchText("Failed to reach target.", "⚠");
               await AddToRitchText("Please verify that a valid Alignment file has been loaded.", "⚠");

               await Portal.Autosampler.Home();

               drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
               SaveAlignmentEnabled = false;
            }

            StartOriginEnabled = true;
         }
      }

      /// <summary>
      /// Computes alignment variables for the active zone from focusedZone, appends them to
      /// alignmentData, and moves focusedZone's X and Y to their ValidateX and ValidateY point.
      /// Every call appends a new entry, and WriteAlignmentVariables uses the last entry for the
      /// zone. It always returns true.
      /// </summary>
      async Task<bool> EnterVerifyZoneHandler()
      {
         var alignmentVariables = new AlignmentVariables();
         await alignmentVariables.CalculateAlignmentVariables(focusedZone, ActiveZoneIdx);
         alignmentData.AlignmentVariables.Add(alignmentVariables);

         focusedZone.X = alignmentVariables.ValidateX.ToString();
         focusedZone.Y = alignmentVariables.ValidateY.ToString();

         return true;
      }


      /// <summary>
      /// Finds each zone's Z height by touch. For every zone in ZOrder the probe goes to the first
      /// landmark at Z 150, moves Z by 2000 in the plus direction, then steps 50 at a time,
      /// checking VIALCHECK until a reply contains "1". After 70 more it takes focusedZone.Z as the
      /// height, writes it as the zone's Z bound and saves the zone. A crash error or a move
      /// refused by MoveRelativeZ ends the descent; Stop or a crash ends the zone loop.
      /// </summary>
      async void SetZHeight()
      { 
         StartAlignmentEnabled = false;

         CrashDetected = false;

         var setZHeightMessage = new Dialog { DialogStyle = DialogStyle.Okay, Title = "Zone Height",  
                                              Content = "Place alignment rod into NMR. Remove all other alignment aids in all other zones." };
         DialogManager.ShowDialog(setZHeightMessage);

         var settingZHeightDialog = new Dialog { DialogStyle = DialogStyle.Okay, Title = "Zone Height", 
                                                 Content = "Setting Z Height, click 'STOP' at any time to stop process.", ButtonOne = "Stop" };
         DialogManager.Show(settingZHeightDialog);

         await Portal.Autosampler.SetXYZSpeed(4, 0, 0);

         foreach (var zone in alignmentData.ZOrder)
         {
            // Assigning a new index here clears the AlignmentStarted flags through the
            // ActiveZoneIdx setter.
            ActiveZoneIdx = zone;
            focusedZone = new FocusedZone(alignmentData.ZoneParameters[ActiveZoneIdx]);

            if (await focusedZone.ProvideNextLandMark())
            {
               await GoToPoint(focusedZone.X, focusedZone.Y, "150");
            }
            else
               return;
            
            var incZby50 = "50";
            var incZby70 = "70";
            var incZby2000 = "2000";

            var vialDetected = false;

            await Portal.Autosampler.CustomCommandAsync("GRP-0", DEVICE_CONNECT_TIMEOUT);
            // The grid stays disabled for the whole pass and is only re-enabled at the end of the
            // method.
            BroadCastMessage(BroadCastEventArgs.BroadCastTopics.DisableGrid, $"Setting Z Height, disabling grid", false);

            await MoveRelativeZ(incZby2000, true);

            // CrashDetected is set asynchronously by HardwareComs_Messaging when the device
            // reports an error, so it is checked before every step.
            while (!vialDetected)
            {
               if (CrashDetected)
               {
                  await AddToRitchText("Crash detected. Exiting Zone Height Alignment.");
                  await Portal.Autosampler.CustomCommandAsync("GRP-0", DEVICE_CONNECT_TIMEOUT);
                  break;
               }

               if (!await MoveRelativeZ(incZby50, true))
                  break;

               var vialCheckRsp = await Portal.Autosampler.CustomCommandAsync("VIALCHECK", 1000);
               vialDetected = vialCheckRsp.Contains("1");

               if (vialDetected)
               {
                  if (await MoveRelativeZ(incZby70, true))
                  {
                     // The assignment inside the call also sets focusedZone.ActiveRectangle to
                     // LandMark.
                     drawZones.UpdateZonePointColor(ActiveZoneIdx, 0, focusedZone.ActiveRectangle = RectangleName.LandMark, FocusedZone.Status.Marked);
                  }

                  // MoveRelativeZ refreshed focusedZone.Z from GetPos, so this is the height after
                  // the extra 70.
                  focusedZone.ZHeightSetByGripper = focusedZone.Z;

                  var convResults = double.TryParse(focusedZone.ZHeightSetByGripper, out var zMm);

                  if (convResults)
                  {
                     var zbounds = Convert.ToInt32(zMm);
                     // Passing the height overrides MaxZ_Coord as the Z bound; e.g. "85.3" becomes
                     // 85300 in SETZONEBNDS.
                     await SetZoneBounds(focusedZone.ZHeightSetByGripper);

                     var isWriteSuccess = await Portal.Autosampler.CustomCommandAsync_bool($"WRITEZONE-{ActiveZoneIdx}", 3000);

                     if (isWriteSuccess)
                     {
                        await AddToRitchText($"{focusedZone.ZoneDescription} Z-Height set: {focusedZone.Z}");
                     }
                     else
                     {
                        await AddToRitchText($"Failed to update z height in zone: {focusedZone.ZoneDescription}");
                     }

                     await Portal.Autosampler.CustomCommandAsync("GRP-1", DEVICE_CONNECT_TIMEOUT);
                  }
               } 
            }

            if (CrashDetected)
               break;
            // Stop is only honoured between zones, after the current zone's descent has finished.
            if (settingZHeightDialog.Result is true)
               break;
         }

         settingZHeightDialog.Close();

         // After a crash EnableZHeight is left on; otherwise it is turned off and SetXYZSpeed is
         // called again with different arguments.
         if (CrashDetected)
         {
            EnableZHeight = true;
         }
         else
         { 
            EnableZHeight = false;
            await Portal.Autosampler.SetXYZSpeed(4, 4, 0);
         }

         await Portal.Autosampler.ProbeUp();
         await Portal.Autosampler.Home();

         BroadCastMessage(BroadCastEventArgs.BroadCastTopics.DisableGrid, $"Setting Z Height, enabling grid", true);
      }



      /// <summary>
      /// Saves what the current step produced. In origin mode it writes the probe position as the
      /// origin offset. Otherwise it writes the active zone to the device in a fixed order (erase,
      /// enable, bounds, variables, write) and stops at the first failure among the last three.
      /// After a zone is saved it takes the next zone from ZOrder and restarts, or ends the run
      /// when none is left.
      /// </summary>
      async void SaveZone()
      {
         StartAlignmentEnabled = false;

         if (StartAlignmentWithOrigin)
         {
            // X and Y are scaled by 1000 before Convert_double_ZeroPlace; e.g. X "12.5" passes
            // 12500.0.
            var theX = AlignmentVariables.Convert_double_ZeroPlace(Convert.ToDouble(focusedZone.X) * 1000);
            var theY = AlignmentVariables.Convert_double_ZeroPlace(Convert.ToDouble(focusedZone.Y) * 1000);
            var cmd = $"SETORGOFFSET-{theX}-{theY}-{1000}-{0}";
            var response = await Portal.Autosampler.CustomCommandAsync(cmd, 1000);

            // Without an OK reply nothing changes and origin mode stays on, so SAVE can be pressed
            // again.
            if (response.Contains("OK"))
            {
               if (DoOriginOnly)
               {
                  await AddToRitchText("Home/Origin position has been set");
                  drawZones.UpdateZonePointColor(0, 0, RectangleName.Origin, FocusedZone.Status.Marked);
               }
               else
               {
                  await AddToRitchText("Home/Origin position has been set, select 'START ZONE' to start zone alignment.", "✓");
               }

               // Clearing StartAlignmentWithOrigin switches jogging to the bounded
               // RelativeMovement path and makes the next Start go to a zone.
               StartAlignmentWithOrigin = false;
               SaveOriginEnabled = false;
               ReadyToAlignZones = false;
               await Portal.Autosampler.CustomCommandAsync_bool("MODEORGOFFSET", 1000);
               
               await GoHomeAndUpdatePosition();

               if (DoOriginOnly)
               {
                  DialogManager.Show(new Dialog { DialogStyle = DialogStyle.Okay,
                                                  Title = "Alignment", Content = "Home/Origin position has been set" } );

                  DoOriginOnly = false;

                  AlignmentStarted_StepSize = false;
                  AlignmentStarted_XY_Axis = false;
                  AlignmentStarted_ZW_Axis = false;
               }
               else 
               { 
                  StartAlignmentEnabled = true; 
               }
            }

            return;
         }

         SaveAlignmentEnabled = false;
         StartOriginEnabled = false;

         // Erase and enable results are only reported; a failure here does not stop the save.
         var zoneErased = await Portal.Autosampler.CustomCommandAsync_bool($"ERASEZONE-{ActiveZoneIdx}", 1000);
         await AddToRitchText($"Zone {ActiveZoneIdx} {(zoneErased ? "successfully" : "failed to be")} erased...");

         var zonedEnabled = await Portal.Autosampler.CustomCommandAsync_bool($"ENABLEZONE-{ActiveZoneIdx}", 1000);
         await AddToRitchText($"Zone {ActiveZoneIdx} {(zonedEnabled ? "successfully" : "failed to be")} enabled...");


         // No height is passed, so the Z limit is MaxZ_Coord, or 200 if that is not numeric.
         var zonesBoundsWritten = await SetZoneBounds();

         if (!zonesBoundsWritten)
         {
            await AddToRitchText("Failed to set Zone Bounds");
            return;
         }
         await AddToRitchText("Zone Bounds Set");

         var varWritteSuccess = await WriteAlignmentVariables();

         if (!varWritteSuccess)
         {
            await AddToRitchText("Failed to write alignment variables");
            return;
         }

         await AddToRitchText("Alignment Variables have been written");


         var zoneWriteSuccess = await WriteZone();

         if (!zoneWriteSuccess)
         {
            await AddToRitchText("Failed to write zone");
            return;
         }
         await AddToRitchText("Zone has been written");

         drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Marked);
         AlignmentStarted_XY_Axis = true;

         drawZones.UpdateWriteStatusForZone(drawZones.ActiveZone, true);

         await AddToRitchText($"Zone Saved: {focusedZone.ZoneDescription}", "✓");
         ReadyToSave = false;

         // zoneCntr now points at the next ZOrder entry. With ZOrder [3, 1, 7], the first save
         // gives zoneCntr 1 and idx 1; after the third save zoneCntr is 3, past the list, so idx
         // stays -1 and 3 is passed to ActivateNextAvailableZone instead.
         var idx = -1;
         zoneCntr++;
         if (zoneCntr <= alignmentData.ZOrder.Count - 1)
         {
            idx = alignmentData.ZOrder[zoneCntr];
         }

         // When zones are picked by hand, the save stops here, and the next zone starts from the
         // map selection (see AlignmentZoneSelectionChanged).
         if (!UserDecisionForOriginFirstForAlignments)
         {
            return;
         }

         // If drawZones reports another zone available, it becomes active and Start runs it;
         // otherwise the probe homes and the run is reported finished.
         if (drawZones.ActivateNextAvailableZone(idx == -1 ? zoneCntr : idx))
         {
            ActiveZoneIdx = drawZones.ActiveZone;
            Start();
         }
         else
         {
            await GoHomeAndUpdatePosition();

            StartOriginEnabled = true;
            StartAlignmentEnabled = true;
            // For files that need Z height, that step is offered only after every zone is saved.
            if (alignmentData.DoZHeightAlignment)
            { EnableZHeight = true; }
            await AddToRitchText("");
            await AddToRitchText("");
            await AddToRitchText($"All available zones have been successfully saved", "✔");
            await AddToRitchText("");

            RealignHomeEnabled = true;
            DialogManager.Show(new Dialog { DialogStyle = DialogStyle.Okay, 
                                            Title = "Alignment", 
                                            Content = $"All available zones have been successfully saved" } );
            VerifyAlignmentEnabled = true;
         }
      }


      /// <summary>
      /// Replays every zone listed in drawZones.ZoneWriteStatus: each landmark and then the test
      /// point is visited at Z 0, and the probe is lowered to landmark 0's depth for 2 seconds.
      /// Stop is checked before and after each move, so the current move completes before the loop
      /// exits. Any exception closes the dialog and homes the probe, which is homed again at the
      /// end either way.
      /// </summary>
      public async void VerifyAlignment()
      {
         BroadCastMessage(BroadCastEventArgs.BroadCastTopics.DisableGrid, $"Running Verify Alignment Function", false);

         StartAlignmentEnabled = false;

         var verifyAlignmentDialog = new Dialog
                                     {
                                        DialogStyle = DialogStyle.Okay, 
                                        Title = "Alignment Verification",
                                        Content = "Verifying alignment targets prior to performing an alignment could result in missed targets. " +
                                                  "Click 'STOP' at any time to stop movement.", ButtonOne = "Stop"
                                     };

         DialogManager.Show(verifyAlignmentDialog);

         try
         { 
            foreach (var zone in drawZones.ZoneWriteStatus)
            {
               // Assigning a different index clears the AlignmentStarted flags, so jogging is
               // locked during verification.
               ActiveZoneIdx = zone.Index;
               focusedZone = new FocusedZone(alignmentData.ZoneParameters[ActiveZoneIdx]);

               // A W that is non-empty and not "0" on landmark 0 switches the probe-down to the W
               // axis and uses W as the depth.
               var usingWDepth = false;
               var depth = focusedZone.LandMarks[0].Z;

               if (!string.IsNullOrWhiteSpace(focusedZone.LandMarks[0].W) && focusedZone.LandMarks[0].W != "0")
               {
                  usingWDepth = true;
                  depth = focusedZone.LandMarks[0].W;
               }

               // The depth is rounded to a whole number, so "12.7" becomes 13, and text that does
               // not parse becomes 0. A value outside the Int16 range throws, which the catch
               // below handles.
               var convResult = double.TryParse(depth, out var depthDobule);
               var depthShort = Convert.ToInt16(convResult ? depthDobule : 0);

               depth = depthShort.ToString();

               while (await focusedZone.ProvideNextLandMark())
               {
                  if (verifyAlignmentDialog.Result is true)
                     break;

                  if (await GoToPoint(focusedZone.X, focusedZone.Y, "0"))
                  {
                     if (verifyAlignmentDialog.Result is true)
                        break;

                     if (usingWDepth)
                     {
                        await Portal.Autosampler.ProbeDown_W(depth);
                     }
                     else
                     {
                        await Portal.Autosampler.ProbeDown(depth);
                     }

                     await Task.Delay(2000);
                  }
               }

               if (verifyAlignmentDialog.Result is true)
                  break;

               await focusedZone.ProvideNextTestPoint();
               if (await GoToPoint(focusedZone.X, focusedZone.Y, "0"))
               {
                  if (verifyAlignmentDialog.Result is true)
                     break;
                  if (usingWDepth)
                  {
                     await Portal.Autosampler.ProbeDown_W(depth);
                  }
                  else
                  {
                     await Portal.Autosampler.ProbeDown(depth);
                  }

                  await Task.Delay(2000);
               }

               if (verifyAlignmentDialog.Result is true)
                  break;


            }
         }
         catch
         {
            // The catch closes the dialog and homes; execution then continues below and homes
            // again.
            verifyAlignmentDialog.Close();
            await GoHomeAndUpdatePosition();
         }

         if (verifyAlignmentDialog.Result is true)
         {
            await AddToRitchText("");
            await AddToRitchText("Verify alignment targets: STOPPED by user", "✖");
            await AddToRitchText("");
            await AddToRitchText("Sending probe to home position.");
         }

         await GoHomeAndUpdatePosition();

         BroadCastMessage(BroadCastEventArgs.BroadCastTopics.DisableGrid, $"Completed Verify Alignment Function", true);

         verifyAlignmentDialog.Close();
      }


      #region Hotkey Definitions

      public void HotKey_W_YMinus()
      { RelYMinus(); }
      public void HotKey_S_YPlus()
      { RelYPlus(); }
      public void HotKeyRight_D_XPlus()
      { RelXPlus(); }
      public void HotKey_A_XMinus()
      { RelXMinus(); }
      public void HotKey_Subtract_ZMinus()
      { RelZMinus(); }
      public void HotKey_Add_ZPlus()
      { RelZPlus(); }
      public void HotNumPad8_YMinus()
      { RelYMinus(); }
      public void HotNumPad4_XMinus()
      { RelXMinus(); }
      public void HotNumPad2_YPlus()
      { RelYPlus(); }
      public void HotNumPad6_XPlus()
      { RelXPlus(); }

      /// <summary>
      /// Toggles production mode between Collapsed and Visible, with the location font at 22 when
      /// visible and 16 otherwise. A Hidden value matches neither branch and is left as it is.
      /// </summary>
      public void HotKey_P()
      {
         if (InProductionMode == Visibility.Collapsed)
         {
            InProductionMode = Visibility.Visible;
            ProbeLocationFontSize = 22;
         }
         else if (InProductionMode == Visibility.Visible)
         {
            InProductionMode = Visibility.Collapsed;
            ProbeLocationFontSize = Zone_COUNT;
         }
      }


      /// <summary>
      /// Lowers by the slider value × 100 with no busy or axis check: slider 120 sends "12000",
      /// which MoveRelativeZ checks as 120 plus the current Z against MaxZ_Coord.
      /// </summary>
      public async void SendZDown()
      {
         var depthBy100 = ZSliderValue * 100;
         await MoveRelativeZ(depthBy100.ToString(), true);
      }

      /// <summary>
      /// Raises the probe and shows Z as 0; focusedZone must already exist.
      /// </summary>
      async void RaiseProbe()
      {
         await Portal.Autosampler.ProbeUp();
         focusedZone.Z = "0";
         await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z);
      }

      #endregion



      /// <summary>
      /// Sends the active zone's rectangle and a Z limit as SETZONEBNDS, each multiplied by 1000
      /// and rounded to int. The Z limit is MaxZ_Coord, or 200 if that is not numeric, replaced by
      /// zBounds when that parses. For example UpperLeft_X "10.5" with a Z of 150 gives 10500 and
      /// 150000. Returns true only when the reply contains OK.
      /// </summary>
      async Task<bool> SetZoneBounds(string zBounds = null)
      {
         var convZ = double.TryParse(MaxZ_Coord, out var zboundsDouble);
         var zbounds = convZ ? zboundsDouble : 200;
         if (zBounds != null)
         {
            var convZbounds = double.TryParse(zBounds, out var zboundsMM);
            zbounds = convZbounds ? zboundsMM : zbounds;
         }

         var xTopLeft = Convert.ToDouble(alignmentData.ZoneParameters[ActiveZoneIdx].UpperLeft_X);
         var xBottomRight = Convert.ToDouble(alignmentData.ZoneParameters[ActiveZoneIdx].LowerRight_X);
         var yTopLeft = Convert.ToDouble(alignmentData.ZoneParameters[ActiveZoneIdx].UpperLeft_Y);
         var yBottomRight = Convert.ToDouble(alignmentData.ZoneParameters[ActiveZoneIdx].LowerRight_Y);

         var cmd = $"SETZONEBNDS-{ActiveZoneIdx}-{Convert.ToInt32(xTopLeft * 1000)}-{Convert.ToInt32(xBottomRight * 1000)}-" +
                   $"{Convert.ToInt32(yTopLeft * 1000)}-{Convert.ToInt32(yBottomRight * 1000)}-{Convert.ToInt32(zbounds * 1000)}";
         var response = await Portal.Autosampler.CustomCommandAsync(cmd, 3000);
         return response.Contains("OK");
      }


      /// <summary>
      /// Sends the active zone's offset, scalar and theta for X and then Y as SETZONEVARS. Among
      /// alignmentData entries for ActiveZoneIdx, the last in the list wins because each loop pass
      /// overwrites the strings. With no matching entry the command still goes out with empty
      /// fields; with no alignmentData it returns false without sending.
      /// </summary>
      async Task<bool> WriteAlignmentVariables()
      {
         var setupZoneCmd = "";

         var cmdThetaX = string.Empty;
         var cmdThetaY = string.Empty;
         var cmdScalarX = string.Empty;
         var cmdScalarY = string.Empty;
         var cmdOffsetX = string.Empty;
         var cmdOffsetY = string.Empty;
         var cmdValidateX = string.Empty;
         var cmdValidateY = string.Empty;

         if (alignmentData != null)
         {
            var uniqueItems = (from item in alignmentData.AlignmentVariables
                               where item.ZoneIdx.Equals(ActiveZoneIdx)
                               select new { item.ZoneIdx, item.ThetaX, item.ThetaY, 
                                            item.ScalarX, item.ScalarY, item.OffsetX, item.OffsetY, 
                                            item.ValidateX, item.ValidateY });

            foreach (var r in uniqueItems)
            {
               cmdThetaX = AlignmentVariables.Convert_double_ToAlignmentVarArgs(r.ThetaX);
               cmdThetaY = AlignmentVariables.Convert_double_ToAlignmentVarArgs(r.ThetaY);

               cmdScalarX = AlignmentVariables.Convert_double_ToAlignmentVarArgs(r.ScalarX);
               cmdScalarY = AlignmentVariables.Convert_double_ToAlignmentVarArgs(r.ScalarY);

               cmdOffsetX = AlignmentVariables.Convert_int_ToAlignmentVarArgs(r.OffsetX);
               cmdOffsetY = AlignmentVariables.Convert_int_ToAlignmentVarArgs(r.OffsetY);
               cmdValidateX = AlignmentVariables.Convert_double_ToAlignmentVarArgs(r.ValidateX);
               cmdValidateY = AlignmentVariables.Convert_double_ToAlignmentVarArgs(r.ValidateY);
            }

            setupZoneCmd =
               $"SETZONEVARS-{ActiveZoneIdx}-{cmdOffsetX}-{cmdScalarX}-{cmdThetaX}-{cmdOffsetY}-{cmdScalarY}-{cmdThetaY}";
            var response = await Portal.Autosampler.CustomCommandAsync(setupZoneCmd, 1000);

            return response.Contains("OK");
         }

         return false;
      }


      /// <summary>
      /// Makes the device store the active zone; true when the reply contains OK.
      /// </summary>
      async Task<bool> WriteZone()
      {
         var cmd = $"WRITEZONE-{ActiveZoneIdx}";
         var response = await Portal.Autosampler.CustomCommandAsync(cmd, 1000);
         return response.Contains("OK");
      }


      /// <summary>
      /// Moves to an absolute X/Y/Z and, on success, copies the coordinates into focusedZone and
      /// shows X and Y rounded to three places. Returns false when the port is busy, when X or Y is
      /// not numeric, or when the device rejects the move. focusedZone must exist, since the status
      /// message reads it.
      /// </summary>
      async Task<bool> GoToPoint(string x, string y, string z)
      {
         if (Portal.BusyComs)
            return false;

         try
         {
            var _x = AlignmentVariables.Convert_double_ToAlignmentVarArgs(Convert.ToDouble(x));
            var _y = AlignmentVariables.Convert_double_ToAlignmentVarArgs(Convert.ToDouble(y));

            await AddToRitchText(Autosampler_Alignment_Utility.Properties.Resources.Msg_MoveTo + " " +
               string.Format(Autosampler_Alignment_Utility.Properties.Resources.Msg_Move_To_LandMark_Name_Loc,
               focusedZone.ActiveRectangle.ToString(), focusedZone.ZoneIdx + 1, $", Zone: {ActiveZoneIdx}"));

            if (await Portal.Autosampler.GoToSample_SD_ABS(_x, _y, z, "0"))
            {
               focusedZone.X = x;
               focusedZone.Y = y;
               focusedZone.Z = z;

               var _X = Math.Round(Convert.ToDouble(x), 3).ToString();
               var _Y = Math.Round(Convert.ToDouble(y), 3).ToString();

               await UpdateProbeLocatonDisplay(_X, _Y, focusedZone.Z);

               return true;
            }

            return false;
         }
         catch
         { return false; }
      }

      string Convert_0x1mmTo1m(string coord)
      { return (Convert.ToDouble(coord) * 0.1).ToString(); }

      string Convert_1mmTo0x1mm(string coord)
      { return Math.Floor(Convert.ToDouble(coord, CultureInfo.InvariantCulture.NumberFormat) * 10).ToString("F0"); }

      /// <summary>
      /// Scales a device coordinate by 0.01, e.g. "1250" → "12.5"; text that does not parse gives
      /// "0".
      /// </summary>
      string Convert_0x01mmTo1mm(string coord)
      {
         var convResult = double.TryParse(coord, out var result);
         return convResult ? (result * 0.01).ToString() : "0";
      }


      /// <summary>
      /// Only sets the four display strings; W defaults to "0" for callers without a W axis.
      /// </summary>
      async Task UpdateProbeLocatonDisplay(string x, string y, string z, string w = "0")
      {
         await Task.Run(() =>
                        {
                           DisplayXCoordinate = $"X: {x}";
                           DisplayYCoordinate = $"Y: {y}";
                           DisplayZCoordinate = $"Z: {z}";
                           DisplayWCoordinate = $"W: {w}";
                        });
      }


      /// <summary>
      /// Y jogs are ignored while the port is busy or XY jogging is locked; a StepSize of 0.5 is
      /// sent as "50".
      /// </summary>
      async void RelYMinus()
      {
         if (Portal.BusyComs || !AlignmentStarted_XY_Axis)
            return;

         var t = StepSize * 100;
         await MoveRelativeY(t.ToString("F0"), false);
      }

      async void RelYPlus()
      {
         if (Portal.BusyComs || !AlignmentStarted_XY_Axis)
            return;

         var t = StepSize * 100;
         await MoveRelativeY(t.ToString("F0"), true);
      }

      /// <summary>
      /// In origin mode it uses the negative-offset move, whose result is not checked, and returns
      /// true. Otherwise a refused move is compared with the Y limit (MaxY_Coord / 10) so the user
      /// is told when the target would pass it, and any other refusal colours the point as an
      /// error. Positions read back are divided by 100.
      /// </summary>
      async Task<bool> MoveRelativeY(string stepSize, bool direction)
      {
         if (StartAlignmentWithOrigin)
         {
            await Portal.Autosampler.RelativeMovement_AllowNegOffsets("Y", stepSize, direction, true);
            var cp = await Portal.Autosampler.GetPos();
            if (cp.Length >= 3)
            {
               focusedZone.Y = (Convert.ToDouble(cp[1],CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();
               await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z);
               if (focusedZone.ActiveRectangle != RectangleName.Zone)
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);
            }

            return true;
         }
         else
         {
            if (await Portal.Autosampler.RelativeMovement("Y", stepSize, direction))
            {
               var cp = await Portal.Autosampler.GetPos();
               if (cp.Length >= 3)
               {
                  focusedZone.Y = (Convert.ToDouble(cp[1], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();
                  await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z);
                  if (focusedZone.ActiveRectangle != RectangleName.Zone)
                     drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);
               }

               return true;
            }
            else
            {
               var convParseY = double.TryParse(focusedZone.Y, out var currentY);
               var yCurrent = convParseY ? currentY : 0;

               var convertResultMax = double.TryParse(MaxY_Coord, out var maxYTravel);
               var maxY = convertResultMax ? maxYTravel / 10 : 0;

               var convertResultStep = double.TryParse(stepSize, out var stepSizeNum);
               var stepY = convertResultStep ? stepSizeNum / 100 + yCurrent : 0.0;

               // With MaxY_Coord "2000" the limit is 200; at Y 199.5 a step of "100" aims for
               // 200.5 and produces the message.
               if (stepY >= maxY)
               {
                  await AddToRitchText($"The probe's current Y coordinate is {focusedZone.Y} mm, moving to {stepY} mm will exceed the maximun distance {maxY.ToString()} mm");
               }
               else if (focusedZone.ActiveRectangle != RectangleName.Zone)
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
            }
         }

         return false;
      }


      async void RelXMinus()
      {
         if (Portal.BusyComs || !AlignmentStarted_XY_Axis)
            return;

         var t = StepSize * 100;
         await MoveRelativeX(t.ToString("F0"), false);
      }

      async void RelXPlus()
      {
         if (Portal.BusyComs || !AlignmentStarted_XY_Axis)
            return;

         var t = StepSize * 100;
         await MoveRelativeX(t.ToString("F0"), true);
      }

      /// <summary>
      /// Same flow as MoveRelativeY for the X axis, reading cp[0] and comparing with MaxX_Coord /
      /// 10.
      /// </summary>
      async Task<bool> MoveRelativeX(string stepSize, bool direction)
      {
         if (StartAlignmentWithOrigin)
         {
            await Portal.Autosampler.RelativeMovement_AllowNegOffsets("X", stepSize, direction, true);
            var cp = await Portal.Autosampler.GetPos();
            if (cp.Length >= 3)
            {
               focusedZone.X = (Convert.ToDouble(cp[0], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();
               await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z);
               if (focusedZone.ActiveRectangle != RectangleName.Zone)
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);
            }

            return true;
         }
         else
         {
            if (await Portal.Autosampler.RelativeMovement("X", stepSize, direction))
            {
               var cp = await Portal.Autosampler.GetPos();
               if (cp.Length >= 3)
               {
                  focusedZone.X = (Convert.ToDouble(cp[0], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();
                  await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z);
                  if (focusedZone.ActiveRectangle != RectangleName.Zone)
                     drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);
               }

               return true;
            }
            else
            {
               var convParseX = double.TryParse(focusedZone.X, out var currentX);
               var xCurrent = convParseX ? currentX : 0;

               var convertResultMax = double.TryParse(MaxX_Coord, out var maxXTravel);
               var maxX = convertResultMax ? maxXTravel / 10 : 0;

               var convertResultStep = double.TryParse(stepSize, out var stepSizeNum);
               var stepX = convertResultStep ? stepSizeNum / 100 + xCurrent : 0.0;

               if (stepX >= maxX)
               {
                  await AddToRitchText($"The probe's current X coordinate is {focusedZone.X} mm, moving to {stepX} mm will exceed the maximun distance {maxX.ToString()} mm");
               }
               else if (focusedZone.ActiveRectangle != RectangleName.Zone)
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
            }
         }
         return false;
      }


      /// <summary>
      /// Z jogs need AlignmentStarted_ZW_Axis, which stays on at the test point while XY is locked.
      /// </summary>
      async void RelZPlus()
      {
         if (Portal.BusyComs || !AlignmentStarted_ZW_Axis)
            return;

         var t = StepSize * 100;
         await MoveRelativeZ(t.ToString("F0"), true);
      }


      async void RelZMinus()
      {
         if (Portal.BusyComs || !AlignmentStarted_ZW_Axis)
            return;

         var t = StepSize * 100;
         await MoveRelativeZ(t.ToString("F0"), false);
      }


      /// <summary>
      /// Moves the probe's depth axis: W when landmark 0 has a positive integer W, otherwise Z. The
      /// target (step / 100 plus current Z) is checked against MaxZ_Coord before sending, and a
      /// target at or above the limit is refused with a message; e.g. MaxZ 150, Z 149.5 and step
      /// "100" aim for 150.5 and are refused. When MaxZ_Coord is missing or not numeric the limit
      /// is 0. After any move attempt the position is read back, and a four-value reply also
      /// updates W.
      /// </summary>
      async Task<bool> MoveRelativeZ(string stepSize, bool direction)
      {
         bool hasWaxis = false;
         var axis = "Z";

         if(focusedZone.LandMarks != null  && int.TryParse(focusedZone.LandMarks[0].W, out var waxis) && waxis > 0)
         {
            axis = "W";
            hasWaxis = true;
         }

         var convZ = double.TryParse(focusedZone.Z, out var currentZ);
         var zCurrent = convZ ? currentZ : 0;

         var convertResultZ = double.TryParse(MaxZ_Coord, out var maxZTravel);
         var maxZ = convertResultZ ? maxZTravel : 0;

         var convertResultS = double.TryParse(stepSize, out var stepSizeNum);
         var stepZ = convertResultS ? stepSizeNum / 100 + zCurrent : 0.0;

         if (stepZ >= maxZ)
         {
            await AddToRitchText($"The probe is currently at a depth of {focusedZone.Z} mm, moving to a depth of {stepZ} mm will exceed the maximun allowable depth of {MaxZ_Coord} mm");
            return false;
         }

         if (await Portal.Autosampler.RelativeMovement(axis, stepSize, direction))
         {
            var cp = await Portal.Autosampler.GetPos();

            if (cp.Length >= 3)
            {
               focusedZone.Z = (Convert.ToDouble(cp[2], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();
               if(cp.Length.Equals(4))
                  focusedZone.W = (Convert.ToDouble(cp[3], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();

               await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z, hasWaxis ? focusedZone.W : "0");
               if (focusedZone.ActiveRectangle != RectangleName.Zone)
               {
                  if(alignmentData.DoZHeightAlignment is true)
                     drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.SettingZHeight);
                  else
                     drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.InLocation);
               }
            }

            return true;
         }
         else
         {
            var cp = await Portal.Autosampler.GetPos();
            if (cp.Length >= 3)
            {
               focusedZone.Z = (Convert.ToDouble(cp[2], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();
               if(cp.Length.Equals(4))
                  focusedZone.W = (Convert.ToDouble(cp[3], CultureInfo.InvariantCulture.NumberFormat) / 100.0).ToString();

               await UpdateProbeLocatonDisplay(focusedZone.X, focusedZone.Y, focusedZone.Z, hasWaxis ? focusedZone.W : "0");
            }

            // The limit is recomputed from the refreshed Z. Only a refusal below the limit is
            // flagged, and a W-axis zone on a three-value reply is reported as a wrong file.
            convZ = double.TryParse(focusedZone.Z, out currentZ);
            zCurrent = convZ ? currentZ : 0;

            convertResultZ = double.TryParse(MaxZ_Coord, out maxZTravel);
            maxZ = convertResultZ ? maxZTravel : 0;

            convertResultS = double.TryParse(stepSize, out stepSizeNum);
            stepZ = convertResultS ? stepSizeNum / 100 + zCurrent : 0.0;

            if (!(stepZ >= maxZ))
            {
               if (hasWaxis && cp.Length.Equals(3))
               {
                  AttentionIconVisibility = Visibility.Visible;
                  await AddToRitchText("W axis does not exist on this system. Are you sure you have the correct alignment file?", "⚠");
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
               }
               else if (focusedZone.ActiveRectangle != RectangleName.Zone)
                  drawZones.UpdateZonePointColor(ActiveZoneIdx, focusedZone.ZoneIdx, focusedZone.ActiveRectangle, FocusedZone.Status.Error);
            }
         }

         return false;
      }


      /// <summary>
      /// Resets the session flags, then shows an open dialog filtered by AlignmentFileExtension,
      /// which follows the connected model. The chosen file goes to InitializeAlignmentProcess;
      /// cancelling leaves the reset state.
      /// </summary>
      void BrowseForAlignmentFile()
      {
         AttentionIconVisibility = Visibility.Hidden;

         AlignmentStarted_XY_Axis = false;
         ReadyToSave = false;
         StartAlignmentEnabled = false;
         SaveAlignmentEnabled = false;
         RealignHomeEnabled = true;
         UserDecisionForOriginFirstForAlignments = true;

         Dialog = new CommonOpenFileDialog("Open Alignment File");

         using (Dialog)
         {
            Dialog.Filters.Add(new CommonFileDialogFilter($@"Key files", AlignmentFileExtension));

            Dialog.EnsurePathExists = true;

            // Open dialog
            var result = Dialog.ShowDialog();
            if (result == CommonFileDialogResult.Ok)
            {
               InitializeAlignmentProcess(Dialog);
               VerifyAlignmentEnabled = true;
            }
         }
      }

      /// <summary>
      /// Loads the file into a fresh AlignmentData and resets zoneCntr and the message text. A
      /// model mismatch or any file error other than Msg_Origin_Only stops here. Otherwise it
      /// builds a zone map sized by the file's maximum travel, homes, and enables START. For files
      /// that need Z height it also shows that step, sends GRP-1 and enables the gripper controls.
      /// </summary>
      private async void InitializeAlignmentProcess(CommonOpenFileDialog dialog)
      {
         // Open the file
         alignmentData = new AlignmentData();
         zoneCntr = 0;
         RitchText = string.Empty;
         var errorMessage = string.Empty;
         AlignmentFilePath = alignmentData.ExtractAlignmentData(dialog.FileName, out errorMessage) ? dialog.FileName : string.Empty;

         // Compare the file's autosampler model against the connected autosampler model.
         // This will prevent the user from trying to open the incorrect alignment file.
         if (!string.IsNullOrWhiteSpace(alignmentData.ASX_Model) &&
             !Regex.IsMatch(alignmentData.ASX_Model, AUTOSAMPLER_MODEL ?? string.Empty))
         {
            // AUTOSAMPLER_MODEL is the regex pattern, and a null model becomes an empty pattern
            // that matches any text, so the check only rejects files once the device has reported
            // its model.
            AttentionIconVisibility = Visibility.Visible;
            await AddToRitchText("Invalide file selection!");
            await AddToRitchText("Connected to: " + AUTOSAMPLER_MODEL + ", Attempted to open: " + alignmentData.ASX_Model + " alignment file.");
            return;
         }

         // Msg_Origin_Only is handled as a mode, not an error: the map is built with DoOriginOnly
         // and SaveZone stops after the origin.
         if (errorMessage.Equals(Resources.Msg_Origin_Only))
            DoOriginOnly = true;
         else if(!string.IsNullOrWhiteSpace(errorMessage))
         {
            var fileName = new FileInfo(dialog.FileName).Name;

            MessageBox.Show(errorMessage, fileName);
            return;
         }

         // Update The UI
         ZoneSelectionVisibility = alignmentData.ExplicitZoneSet ? Visibility.Visible : Visibility.Collapsed;
         ZoneMapVisibility = Visibility.Visible;
         
         var file = new FileInfo(AlignmentFilePath);
         OpenedAlignmentFileName = file.Name;

         await AddToRitchText($"Loading File: {OpenedAlignmentFileName}");

         drawZones = new DrawZones(Portal, alignmentData, DoOriginOnly);
         ActiveZoneIdx = drawZones.ActiveZone;

         // The canvas size comes from the file's travel values converted to int.
         CanvasHeight = Convert.ToInt32(alignmentData.MaxYTravel);
         CanvasWidth = Convert.ToInt32(alignmentData.MaxXTravel);

         Zones = drawZones.GetZoneCollecion;
         ZoneLabels = drawZones.GetZoneLabelCollection;

         if (alignmentData.DoZHeightAlignment)
         {
            SettingZHeightVisibility = Visibility.Visible;
            await Portal.Autosampler.CustomCommandAsync("GRP-1", 3000);
         }

         await GoHomeAndUpdatePosition();

         await AddToRitchText("Click 'START ALIGNMENT' to begin.");
         StartOriginEnabled = true;
         SaveOriginEnabled = false;
         OriginStarted = false;

         EnableGripperControls = alignmentData.DoZHeightAlignment;
      }


      /// <summary>
      /// Homes and, only when GetPos returns exactly three values, shows them scaled by 0.01; a
      /// failed home or a four-value reply leaves the display as it was.
      /// </summary>
      async Task GoHomeAndUpdatePosition()
      {
         var isHome = await Portal.Autosampler.Home();
         if (isHome)
         {
            var updatePosition = await Portal.Autosampler.GetPos();

            if (updatePosition.Length.Equals(3))
               await UpdateProbeLocatonDisplay(Convert_0x01mmTo1mm(updatePosition[0]),
                                               Convert_0x01mmTo1mm(updatePosition[1]),
                                               Convert_0x01mmTo1mm(updatePosition[2]));
         }
      }


      /// <summary>
      /// Packages a topic, text with carriage returns removed, and a state flag, and hands them to
      /// the portal; ListenForBroadcastedMessages acts on topics such as DisableGrid and
      /// GetMaxCoordinates.
      /// </summary>
      void BroadCastMessage(BroadCastEventArgs.BroadCastTopics topic, string message, bool state)
      {
         BroadCastEventArgs = new BroadCastEventArgs();
         message = message.Replace("\r", string.Empty);
         BroadCastEventArgs.Topic = topic;
         BroadCastEventArgs.BroadcastMessage = message;
         BroadCastEventArgs.State = state;
         _portal.BroadcastMessage(BroadCastEventArgs);
      }


      /// <summary>
      /// Runs only on an open, idle port; the gripper buttons are disabled until the reply arrives
      /// and are re-enabled even when it fails.
      /// </summary>
      async void OpenGripper()
      {
         if (Portal.IsPortOpen && !Portal.BusyComs)
         {
            EnableGripperControls = false;
            var success = await Portal.Gripper.OpenGripper();

            if (!success)
            { DialogManager.ShowDialog(new Dialog { DialogStyle = DialogStyle.Okay, Title = "Gripper Access", 
                                                    Content = "Gripper Access is not available." }); }

            EnableGripperControls = true;
         }
      }


      async void CloseGripper()
      {
         if (Portal.IsPortOpen && !Portal.BusyComs)
         {
            EnableGripperControls = false;
            var success = await Portal.Gripper.CloseGripper();

            if (!success)
            { DialogManager.ShowDialog(new Dialog { DialogStyle = DialogStyle.Okay, Title = "Gripper Access", 
                                                    Content = "Gripper Access is not available." }); }

            EnableGripperControls = true;
         }
      }


      /// <summary>
      /// After confirmation, erases all 16 zone slots with the grid disabled. A failed slot is
      /// reported and suppresses the final summary, but the loop carries on.
      /// </summary>
      async void EraseAllZones()
      {
         if (Portal.IsPortOpen && !Portal.BusyComs)
         {
            var eraseAllZonesDialog = new Dialog
                                      {
                                         DialogStyle = DialogStyle.OkayCancel, 
                                         Title = "Erase All Zones",
                                         Content = "This will erase all zones, click 'OKAY' to continue."
                                      };
            DialogManager.ShowDialog(eraseAllZonesDialog);

            if (eraseAllZonesDialog.Result is true)
            {
               var allZonesErased = true;
               GridEnabled = false;

               for (var i = 0; i < Zone_COUNT; i++)
               {
                  if (await Portal.Autosampler.CustomCommandAsync_bool($"ERASEZONE-{i}", 1000))
                  {
                     await AddToRitchText($"Zone {i} erased..");
                  }
                  else
                  {
                     await AddToRitchText($"Zone {i} failed to erase..");
                     allZonesErased = false;
                  }
               }

               if (allZonesErased)
               {
                  await AddToRitchText("All zones have been erased..");
                  await AddToRitchText("");
                  await AddToRitchText("Re-start or begin new alignment next..");
                  await AddToRitchText("");
               }

               GridEnabled = true;
            }
         }
      }
      


      async void StepSizeMenuSelect()
      { }

      /// <summary>
      /// Scroll directions map onto the step-size jogs, so they obey the same busy and axis gates;
      /// scrolling Z down calls RelZPlus.
      /// </summary>
      async void MouseScrollRelZDown()
      { RelZPlus(); }

      async void MouseScrollRelZUP()
      { RelZMinus(); }

      async void MouseScrollRelXRight()
      { RelXPlus(); }

      async void MouseScrollRelXLeft()
      { RelXMinus(); }

      async void MouseScrollRelYUP()
      { RelYMinus(); }

      async void MouseScrollRelYDown()
      { RelYPlus(); }

      /// <summary>
      /// Sets RitchText to one formatted line, replacing the previous value rather than appending
      /// to it. An empty string sets nothing and whitespace gives a bare newline; otherwise the
      /// marker (● by default) is prefixed and a space and newline follow, e.g. "Target set" → "●
      /// Target set" plus " \n".
      /// </summary>
      async Task AddToRitchText(string addLine, string UnicodeCharCode = null)
      {
         if (UnicodeCharCode == null)
            UnicodeCharCode = "●";

         await Task.Run(() =>
                        {
                           if (!string.IsNullOrEmpty(addLine))
                           {
                              RitchText = !string.IsNullOrWhiteSpace(addLine) ? $"{UnicodeCharCode} {addLine} {"\n"}" : "\n";
                           }
                        });
      }


      /// <summary>
      /// Dispatches portal hardware events by type. The type test builds a throwaway instance with
      /// Activator.CreateInstance, so every event args type must have a public parameterless
      /// constructor. Connection events set Connected and the grid and, on connect, read device
      /// info and turn off sample avoidance and smart stir. Busy events drive Busy, and device
      /// messages handle errors, the model reply and the max-extents reply before being logged.
      /// </summary>
      async void HardwareComs_Messaging(object sender, System.EventArgs e)
      {
         var type = e.GetType();
         var instance = Activator.CreateInstance(type);
         
         if (instance is ConnectionStatusChangedEventArgs)
         {
            var ce = (ConnectionStatusChangedEventArgs)e;
            // The chained assignment gives GridEnabled and Connected the same value.
            Connected = GridEnabled = ce.Connected;
            if (Connected)
            {
               GridEnabled = true;
               RitchText = string.Empty;
               AttentionIconVisibility = Visibility.Hidden;
               await AddToRitchText("To get started: Click the 'LOAD...' button to select an alignment file.");
               await Portal.Autosampler.GetDeviceInfo();

               // Ensure sample avoidance and smart stir are disabled
               if (await Portal.Autosampler.GetSampleAvoidanceState())
               { await Portal.Autosampler.SetSampleAvoidanceState(false); }

               if (await Portal.Autosampler.GetSmartStirState())
               { await Portal.Autosampler.SetSmartStirState(false); }
            }

            if (!Connected)
            {
               GridEnabled = false;
               AlignmentStarted_XY_Axis = false;
            }
         }
         else if (instance is BusyStatusChangedEventArgs)
         {
            var bc = (BusyStatusChangedEventArgs)e;
            Busy = bc.IsBusy;
         }
         else if (instance is AutosamplerMessageEventArgs)
         {
            var ame = (AutosamplerMessageEventArgs) e;
            AttentionIconVisibility = Visibility.Hidden;

            switch (ame.MsgType)
            {
               case MessageType.Error:
                  // Errors from GRP commands, and any error during origin mode, return before
                  // logging and never set CrashDetected.
                  if (ame.CmdSent.Equals("GRP-0") || ame.CmdSent.Equals("GRP-1"))
                     return;

                  if (StartAlignmentWithOrigin)
                     return;

                  // This flag is what stops the SetZHeight descent.
                  CrashDetected = true;
                  AttentionIconVisibility = Visibility.Visible;
                  await AddToRitchText($"{Autosampler_Alignment_Utility.Properties.Resources.Msg_Error} {ame.CmdResponse}", "⚠");
                  break;
               case MessageType.AutosamplerInfo:
                  if (ame.CmdSent.Equals(_portal.Autosampler.AutosamplerData.Alias_Model))
                  {
                     // The last character of the reply is dropped before comparing. S23 and S25
                     // each pick their own file extension and hide InTransitionVisibility; any
                     // other model falls back to *.xml and shows it.
                     AUTOSAMPLER_MODEL = ame.CmdResponse.Substring(0, ame.CmdResponse.Length - 1); // Remove '\'

                     if (AUTOSAMPLER_MODEL.Equals("S23"))
                     {
                        AlignmentFileExtension = "*.S23";
                        InTransitionVisibility = Visibility.Collapsed;
                     }
                     else if (AUTOSAMPLER_MODEL.Equals("S25"))
                     {
                        AlignmentFileExtension = "*.S25";
                        InTransitionVisibility = Visibility.Collapsed;
                     }
                     else
                     { 
                        AlignmentFileExtension = DEF_XML_FILE_EXT;
                        InTransitionVisibility = Visibility.Visible;
                     }

                  }
                  else if (ame.CmdSent.Equals(_portal.Autosampler.AutosamplerData.Alias_MaxExtents))
                  {
                     // A rejected reply is rebroadcast as "Failed" with state false, which
                     // ListenForBroadcastedMessages passes over because it stores limits only when
                     // the state is true.
                     var progressed = await BroadCast_MaxExtents(ame.CmdResponse);
                     if (!progressed)
                     {
                        BroadCastMessage(BroadCastEventArgs.BroadCastTopics.GetMaxCoordinates, "Failed", false);
                     }
                  }
                  break;
            }

            Logger.LogMessage(LogLevel.Info, "Cmd Sent: " + ame.CmdSent);
            Logger.LogMessage(ame.MsgType == MessageType.Error ? LogLevel.Error : LogLevel.Info, "Cmd Rsp: " + ame.CmdResponse);
         }
      }


      /// <summary>
      /// Applies portal broadcasts: DisableGrid sets GridEnabled from the state, GetDeviceInfo
      /// picks the file extension from a serial-number message, PopulateZone reloads the map
      /// collections, GetMaxCoordinates stores the three travel limits, and
      /// AlignmentZoneSelectionChanged starts the clicked zone when zones are picked by hand.
      /// </summary>
      void ListenForBroadcastedMessages(object sender, System.EventArgs e)
      {
         var instance = Activator.CreateInstance(e.GetType());

         if (instance is BroadCastEventArgs)
         {
            var re = (BroadCastEventArgs)e;
            switch (re.Topic)
            {
               case BroadCastEventArgs.BroadCastTopics.DisableGrid:
                  GridEnabled = re.State;
                  break;
               case BroadCastEventArgs.BroadCastTopics.GetDeviceInfo:
                  if (re.BroadcastMessage.Contains("Serial Number"))
                  {
                     if (re.BroadcastMessage.Contains("S23"))
                     {
                        AlignmentFileExtension = "*.S23";
                     }
                     else if (re.BroadcastMessage.Contains("S25"))
                     {
                        AlignmentFileExtension = "*.S25";
                     }
                  }
                  break;
               case BroadCastEventArgs.BroadCastTopics.PopulateZone:
                  if (drawZones != null)
                  {
                     ZoneLabels = drawZones.GetZoneLabelCollection;
                     // Zones is set to null first, so bindings see a different value even if the
                     // same collection comes back.
                     Zones = null;
                     Zones = drawZones.GetZoneCollecion;
                  }
                  break;
               case BroadCastEventArgs.BroadCastTopics.GetMaxCoordinates:
                  if (re.State)
                  {
                     const int xIndex = 0;
                     const int yIndex = 1;
                     const int zIndex = 2;
                     // Expects at least three comma-separated values with X first, as built by
                     // BroadCast_MaxExtents.
                     var maxCoordinates = re.BroadcastMessage.Split(new [] {','}, StringSplitOptions.RemoveEmptyEntries);

                     MaxX_Coord = maxCoordinates[xIndex];
                     MaxY_Coord = maxCoordinates[yIndex];
                     MaxZ_Coord = maxCoordinates[zIndex];
                  }
                  break;
               case BroadCastEventArgs.BroadCastTopics.Error:
                  break;
               case BroadCastEventArgs.BroadCastTopics.AlignmentZoneSelectionChanged:
                  if (drawZones != null)
                  {
                     // In file-order mode map clicks are ignored here, because SaveZone advances
                     // through the zones itself.
                     if (!UserDecisionForOriginFirstForAlignments)
                     {
                        ActiveZoneIdx = drawZones.ActiveZone;
                        Start();
                     }
                  }
                  break;
            }
         }
      }
   }

}

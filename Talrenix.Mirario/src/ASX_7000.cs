/*
 * Wraps an ASX_7x00 driver object (p7x00_DLL) behind a public instrument facade. Nearly every
 * property reads or writes fields of the driver's instSpecific or events members, so this class
 * keeps little state of its own. A constructor or Open builds the driver through initialize_DLL.
 * InitializeDevice waits for the serial link, then runs a fixed series of blocking queries that
 * fill the instrument state the getters read. Commands go out through
 * InstCommand.processUserDesignatedCommand, either blocking for up to 30 s (SendCommandAndBlock)
 * or queued (SendQueuedCommand). Close shuts the driver down and nulls it, after which the send
 * methods report rejection.
 */
#region chattel
using System;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.RS232Comm;
using TALRENIX.Mirario.Positioning;
using TALRENIX.Mirario.lineTestSpace;
using TALRENIX.Mirario.WatchdogTimer;
using TALRENIX.Mirario.Extensibles;
using TALRENIX.Mirario.segmentedVersionNo_Space;
using TALRENIX.Mirario.ASX7x00CommandSet;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.ASX7x00;
using TALRENIX.Mirario.ASX7x00.Scaling;
#endregion

namespace Talrenix.Mirario
{
  public class ASX_7000
  {
    #region Declarations

      /// <summary>
      /// Axis indices as used by the AXES_* getters: X=0, Y=1, Z=2, W=3. Count is 4, one past the
      /// last axis, and invalid (-1) marks no axis.
      /// </summary>
      public enum AXES
        :  int {invalid=-1, X=0, Y, Z, W, Count=4}
      /// <summary>
      /// Reply text the instrument sends when a command succeeds, carriage return included.
      /// </summary>
      public const string StdOKResponse = "OK:\r";

      /// <summary>
      /// Signature every logger must match. The parameter name records that the logged object may
      /// hold embedded newlines.
      /// </summary>
      public delegate void StringLogger (Object stgToBeLogged_MayContainEmbeddedSlashNs,
                                           EventArgs e);
      public enum SETSPD_RetentionOptions
        :  int {discard=0, retain }
      public enum ErrorDump_LogOptions
        :  int {retain=0, erase}
      public enum txAlertIdx
        :  int {internalUseOnly=0, cmdAsTransmitted, successful}

      /// <summary>
      /// Transmit-alert signature. Arguments are passed positionally, and txAlertIdx names the
      /// slots: 0 internal use, 1 the command as transmitted, 2 the success flag.
      /// </summary>
      public delegate void TransmitNotificationFunction (params Object[] txAlertArgs_a1_is_bool);
      /// <summary>
      /// Receives the current comm-link state: true when the link is up, false when it is down.
      /// triggerSequesteredSeveranceAlert calls it this way.
      /// </summary>
      public delegate void SerialSeveranceHndlr (Boolean x);
      public delegate void MsgDisplayRequest (Object sender, Object[] args);
      
      /// <summary>
      /// Position-report callback taking the sender and the reply split into strings.
      /// </summary>
      internal delegate void PositionReport (Object sender, String [] x);

      /// <summary>
      /// Ten-slot scratch array (see viaticumLength) that callers fill and read by index. It is
      /// allocated only when a non-demo constructor or Open runs, so it is null after the
      /// parameterless constructor.
      /// </summary>
      internal Object[] Viaticum;
      /// <summary>
      /// Boxed and returned by RetrieveFromViaticum when an index is out of range. A caller cannot
      /// tell it apart from a stored Int32 of the same value.
      /// </summary>
      internal Int32 viaticumErrIndication = -39;

      /// <summary>
      /// Per-command expiration delays. SendCommandAndBlock overrides them temporarily and pops
      /// them again, and the two public delay methods read and pop them.
      /// </summary>
      internal CmdExpiration  cmdExecutionTimes;
      /// <summary>
      /// The driver object behind almost every member. It is null after the parameterless
      /// constructor, in demo mode and after Close, and every delegating getter needs it to be
      /// non-null.
      /// </summary>
      internal ASX_7x00 p7x00_DLL { get; set; }
      /// <summary>
      /// Thread parked in awaitCommLink_Established. CommLinkEstablished_Handler interrupts it to
      /// end the sleep early.
      /// </summary>
      private Thread threadToBeInterrupted;

      /// <summary>
      /// Copied from the driver in InitializeDevice. awaitCommLink_Established reads link state
      /// through it, so it must be set first.
      /// </summary>
      internal CommHandler pComm;

      public SerialLineTest pSerialLineTest  {get; set;}

      internal  PositionReport     positionReportEvent;
      internal  Delegation         events;

      /// <summary>
      /// A connection address containing this text makes the venue constructor skip all
      /// initialization.
      /// </summary>
      protected const String DEMO_MODE_FLAG = "DEMO";

      /// <summary>
      /// Fixed query arrays sent during InitializeDevice. Element 0 is the mnemonic and later
      /// elements are its arguments.
      /// </summary>
      private readonly String[] dvcExtentsCmd             = {"MAX"};
      private readonly String[] reportCurrentPosition     = {"GETPOS"};
      private readonly String[] GetSpeedsCmd              = {"GETSPD"};
      private readonly String[] acquire_HW_Config         = {"GETDEVICEPARAM", "HW_Configuration"};
      private readonly String[] injectorCnt               = {"GETDEVICEPARAM", "injectorCount"};
      /// <summary>
      /// Element 2 is a placeholder that InitializeDevice overwrites with each injector index
      /// before sending. readonly only fixes the array reference, so the contents still change.
      /// </summary>
      private readonly String[] rdInjectorPosition        = {"GETDEVICEPARAM", "injectorPosition", String.Empty};
      private readonly String[] acquireInstrumentPlatform = {"GETDEVICESTRPARAM", "Platform"};
      private readonly String[] acquireInstrumentModel    = {"GETDEVICESTRPARAM", "dvcType"};
      private readonly String[] acquireTALRENIX_SerNo        = {"GETDEVICESTRPARAM", "TALRENIX_SerNo"};
      private readonly String[] acquireUSER_SerNo         = {"SN"};

      /// <summary>
      /// Outbound user messages, selected by position, so inserting or reordering entries shifts
      /// what every index refers to.
      /// </summary>
      internal static String[] messagesOutbound = {
                        "Exception thrown while attempting to log item...\n",
                        "Exception thrown AFTER successfully opening COMM\n",
                        "FAILED to open COMM on port: ",
                        "FAILED to open COMM ... bad Comm Params.",
                        "Command Failed to Complete in ",
                        "message from command set",
                        ":  Command FAILED. SEE LOG. ",
                        "Error opening designated Comm port.\nPortReport: ",
                        "DEBUG:  In Comm.ReceivedDataEventHandler\n        Command Sequence numbers do not match!",
                        "Exception thrown in User's ResponseAnalysis function - see log",
                        "At end of procedure, HOL SequenceNo does not match pCommand SequenceNo.",
                        "Instrument has failed to respond in the allotted time\nIs the instrument powered ?\nIs the RS-232 cable in place ?",
                        "DEBUG: SerialPort is closed",
                        "Failed to properly open the FTDI chip",
                        "No FTDI devices detected",
                        "COLOR cmd response indicates failure: \n",
                        "Relative Move metacommand FAILED. See log for details.",
                        "Message from ASX_7K_DLL: " };

      /// <summary>
      /// Gives this class's error-log index the same value as the shared logIDX constant, so both
      /// name the same slot.
      /// </summary>
      internal enum LogMsgIndx { unsuccessfulCmdExecution = logIDX.logCmdErrIndicator }

      /// <summary>
      /// Log message fragments, also selected by position. Some entries are opening and closing
      /// halves that get concatenated around a value, such as "RECV: \"" and "\"".
      /// </summary>
      internal static String[] loggerMessages = {
                        "Device Response to ABS_Meta command (",
                        ") indicated an error",
                        ": indicates error condition -> ",
                        "Device Response to HRABS command (",
                        "MsgForm_DisplayEventHandler received bad operands - failed to display messageForm.",
                        "Exception: ",
                        "from MessageHandler... ",
                        "Exception Message: ",
                        "Exception Stack: ",
                        "Exception thrown from TX_Alert handler...\n",
                        "Exception thrown from SerialSeverance handler...\n",
                        "\nComm Configuration =>  ",
                        "Exception thrown AFTER successfully opening COMM port on port: ",
                        "Error detected in ABS arguments",
                        "Error detected in HRABS arguments",
                        "CmdSets.cs: Unrecognized command mnemonic encountered: ",
                        ":  command (seqNo: ",
                        ") ready for transmission",
                        "\nUNSOLICITED RESPONSE: line (or segment) read in: ",
                        "\nLine presented to ProcessingBody: ",
                        "RECV: \"",
                        "\"",
                        "; (command as transmitted: \"",
                        "serialPort_DataReceived\n",
                        "COMM:  Unrecognized response from ",
                        "Unsolicited Response: ",
                        "\nCOMM: Shutdown In Progress\n",
                        "\nDEBUG:  pCommand error during serial port write\n",
                        "XMIT: Sent \"",
                        "\"    (cmd seq no: ",
                        "Cmd: Inserted ",
                        "  (",
                        ")  PRIOR cmd cnt: ",
                        "\nUser exception during Transmission_Alert ...",
                        "\nCommand Name: ",
                        "\nException Msg: ",
                        "\nUser exception during Completion_Alert ...",
                        "\nException Msg: ",
                        "\nChainedCommand Sequence Error",
                        "\nHeadOfList DEFECTION:  HeadOfList not found in Comm Buffer",
                        "\nInstPosition AS REPORTED TO USER: " };
      
      /// <summary>
      /// Passes straight through to the driver's events object, so it needs p7x00_DLL to be set.
      /// </summary>
      internal  ASX_7x00.DissociatedString  unsolicitedResponse {
                                        get { return p7x00_DLL.events.unsolicitedResponse; }
                                        set { p7x00_DLL.events.unsolicitedResponse = value; } }
      
      /// <summary>
      /// A new case-insensitive Regex is built on every read. It matches either an error reply or a
      /// VER banner (model, version, date, build number and a second date), each followed by a
      /// carriage return. It is virtual so that device-specific subclasses can supply their own
      /// banner.
      /// </summary>
      public virtual Regex dvcSpecific_VER_Regex {
        get {
          String versionBannerPattern = "TALRENIX Technologies (MVX|ASX)-7\\d{3}(HR)? (.*\\s)?V \\d+\\.\\d+\\.\\d+ (\\w )?" +
                           "(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4})" +
                           ", Build \\d+,(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4})";
          return new Regex (String.Format (@"({0}|{1})\r", ERROR_PATTERN, versionBannerPattern),
                            RegexOptions.IgnoreCase);
        }
      }

      /// <summary>
      /// Appended to the VERSS pattern so that a match also takes in whatever text follows the
      /// date.
      /// </summary>
      private const String ADDITIONAL_CHARACTERS = ".*";  // need to consume train of dictation during Parse

      public const String MODEL_GROUP_NAME         = "model";
      public const String VER_NUM_GROUP_NAME       = "version";
      /// <summary>
      /// Matches "Error:", one or more digits, a space and the rest of the line. "Error:12 bad arg"
      /// matches, and "Error: 12" does not.
      /// </summary>
      protected const String ERROR_PATTERN         = @"Error:\d+ .*";
      /// <summary>
      /// Accepts day-month-year with -, / or whitespace separators and a numeric or three-letter
      /// month, or a form of three uppercase letters, day and year, such as "5-Jan-2015" or "JAN 5
      /// 2015".
      /// </summary>
      protected const String DATE_PATTERN          = @"(\d{1,2}[-/\s](\d{1,2}|[A-Za-z]{3})[-/\s]\d{2,4}|[A-Z]{3}\s+\d{1,2}\s+\d{2,4})";
      /// <summary>
      /// The doubled braces in {{3}} escape String.Format, so the regex receives \d{3}. The model
      /// group keeps its trailing space. For "TALRENIX Technologies ASX-7100HR V 1.2.5 ", model is
      /// "ASX-7100HR " and version is "1.2.5".
      /// </summary>
      private   static readonly String ASX_7000_VERSS_PATTERN = String.Format (  @"TALRENIX Technologies (?<{0}>(MVX|ASX)-7\d{{3}}(HR)? (.*\s)?)V (?<{1}>\d+\.\d+\.\d+) (\w )?",
                                                                          MODEL_GROUP_NAME, VER_NUM_GROUP_NAME) +
                                                                          DATE_PATTERN +
                                                                          ADDITIONAL_CHARACTERS;

      /// <summary>
      /// Like dvcSpecific_VER_Regex but built on the VERSS pattern with its named model and version
      /// groups, and with no trailing carriage return required.
      /// </summary>
      public virtual Regex dvcSpecific_VERSS_Regex {
        get { return new Regex (String.Format (@"({0}|{1})", ERROR_PATTERN, ASX_7000_VERSS_PATTERN),
                                RegexOptions.IgnoreCase);
        }
     }

      /// <summary>
      /// Static and rebuilt on each read. It detects an error reply anywhere in the input, since
      /// the pattern is not anchored.
      /// </summary>
      public  static Regex ErrorResponseDetector
        {
          get { return  new Regex (String.Format (@"{0}", ERROR_PATTERN), RegexOptions.IgnoreCase); }
        }
      /// <summary>
      /// Recognises an instrument by its VERSS banner, which here must end in a carriage return.
      /// </summary>
      public  static Regex InstrumentDetector
        {
          get { return new Regex (String.Format (@"{0}\r", ASX_7000_VERSS_PATTERN), RegexOptions.IgnoreCase); }
        }

      /// <summary>
      /// Baud rate, data bits, parity and stop bits in the usual order: 9600 baud, 8 data bits, no
      /// parity, 1 stop bit.
      /// </summary>
      public static   String DefaultSerialParameters
        {
          get { return "9600, 8, N, 1"; }
        }
      /// <summary>
      /// The getter returns the driver's current logger. The setter does not store value itself; it
      /// passes this instance to the AssignUserLoggerHandler extension method on the delegate.
      /// </summary>
      public          StringLogger logger {
        get
          {
            return p7x00_DLL.events.logger;
          }
        set
          {
            value.AssignUserLoggerHandler (this);

          }          
      }
      
      public TransmitNotificationFunction TransmissionAlert {
        get { return p7x00_DLL.events.transmissionAlert; }
        set { p7x00_DLL.events.transmissionAlert = value; }
      }

      public MsgDisplayRequest messenger
        { 
          get 
            { 
              return  p7x00_DLL.events.messageDisplayRequest; 
            }
          set 
            { 
              p7x00_DLL.events.messageDisplayRequest = value; 
            }
        }

      /// <summary>
      /// Assigning a subscriber at once calls it with the current link state, so a late subscriber
      /// still learns whether the link is up.
      /// </summary>
      public SerialSeveranceHndlr severanceAlert 
        {
          get 
            { 
              return p7x00_DLL.events.serialSeveranceSubscriber;  
            }
          set 
            {
              p7x00_DLL.events.serialSeveranceSubscriber = value;
              triggerSequesteredSeveranceAlert();
            }  
        }

      /// <summary>
      /// Each read wraps the driver's default message handler in a new delegate instance.
      /// </summary>
      public MsgDisplayRequest defaultMessagingHandler
        {
          get { return new MsgDisplayRequest (p7x00_DLL.events.default_MessagingEventHandler); }
        }
      public Position machineExtents
        { get { return p7x00_DLL.instSpecific.fullExtent;}  }

      public Position instPosition
        { get { return p7x00_DLL.instSpecific.instPosition; } }

      /// <summary>
      /// Computed by instSpecific on every read rather than cached here.
      /// </summary>
      public Double[] currentPositionInMM
            {
               get { return p7x00_DLL.instSpecific.currentPositionInMM();}
            }     
      
      public int injectorCount
        { get { return p7x00_DLL.instSpecific.injectorCount; } }

      public Position  injectorPortPosition
        { get { return p7x00_DLL.instSpecific.injectorPortPosition; } }
      public Position[]  ArrayOfInjectorPositions
        { get { return p7x00_DLL.instSpecific.arrayOfInjectorPositions; } }

      public String FirmwareVersionNo
        { get { return p7x00_DLL.instSpecific.VER_FirmwareVersionNo; } }
      public String RAW_FirmwareVersionNo
        { get { return p7x00_DLL.instSpecific.VER_RAWstring; } }
      public String ExtendedFirmwareVersionNo
        { get { return p7x00_DLL.instSpecific.VERSS_FirmwareVersionNo; } }
      public String RAW_ExtendedFirmwareVersionNo
        { get { return p7x00_DLL.instSpecific.VERSS_RAWstring; } }

      public Boolean W_axis_installed
        {get; internal set;}

      public Boolean GripperOrIOcardAboard
        {get; internal set;}

      public Boolean Is_NMR_7600
        {get; internal set;}

      public Boolean Is_AUX_PUMP
        {get; internal set;}

      public Boolean Is_VELVIVEL_BOD
        {get; internal set;}

      public Boolean Is_XY_ONLY
        {get; internal set;}

      public Boolean Is_HOME_ON_RESET
        {get; internal set;}

      public Boolean Is_OBRINIX_7100
        {get; internal set;}

      /// <summary>
      /// Maps the numeric last error code to its text through the OEM_ErrCodes table.
      /// </summary>
      public String lastErrorReported_as_string
        {
        get 
          { 
            return common.OEM_ErrCodes [p7x00_DLL.instSpecific.lastErrorCode];
          }
        }

      public String [] ErrDumpStrings
        { get { return  p7x00_DLL.instSpecific.ErrDumpStrings;}  }

      /// <summary>
      /// Forwards to the driver and returns its Boolean for whether the command buffer emptied
      /// within the given number of milliseconds.
      /// </summary>
      public Boolean await_EmptyCmdBuffer_UpTo (int delay_IN_MS)
        { return p7x00_DLL.await_EmptyCmdBuffer_UpTo (delay_IN_MS); }

      public String PrevCmdSuccessful
        { get { return p7x00_DLL.instSpecific.PrevCmdSuccessful; } }

      /// <summary>
      /// These mnemonic getters return enum member names, so renaming an enum member changes the
      /// text sent to the device.
      /// </summary>
      public String GetDvcParam_Mnemonic_injectorCnt
        { get { return GETDVCPARAM.function.injectorCount.ToString(); } }

      public String GetDvcParam_Mnemonic_injectorPos
        { get { return GETDVCPARAM.function.injectorPosition.ToString(); } }

      public String GetDvcParam_Mnemonic_HW_Config
        { get { return GETDVCPARAM.function.HW_Configuration.ToString(); } }
        
      public String SetDvcParam_Mnemonic_SetInjPos
        { get { return SETDVCPARAM.function.SetInjOffset.ToString(); } }

      public Object   HandlerAssociatedWith (String portName )
      { return CommRegistry.HandlerAssociatedWith (portName); }

      public int IN_cmd_Port1
        { get { return 1; } }
      public int IN_cmd_Port2
        { get { return 2; } }
      public int IN_cmd_Port3
        { get { return 3; } }
      public int IN_cmd_Port4
        { get { return 4; } }
      public int AXES_X
        { get { return (int) AXES.X; } }
      public int AXES_Y
        { get { return (int) AXES.Y; } }
      public int AXES_Z
        { get { return (int) AXES.Z; } }
      public int AXES_W
        { get { return (int) AXES.W; } }

      public int XYspeed
        { get { return p7x00_DLL.instSpecific.XYspdInEffect; } }
      public int ZWspeed
        { get { return p7x00_DLL.instSpecific.ZWspdInEffect; } }

      public int gripperState_Open
        { get { return (int) GripperState.ClosedOrOpened.Open; } }
      public int gripperState_Close
        { get { return (int) GripperState.ClosedOrOpened.Close; } }

      public int fracCollectorState_On
        { get { return (int) FracCollectorState.OnOrOff.On; } }
      public int fracCollectorState_Off
        { get { return (int) FracCollectorState.OnOrOff.Off; } }

      /// <summary>
      /// Has the same body as comm_LinkEstablished below; both read the comm handler's link flag.
      /// </summary>
      public Boolean functionalConnectionState
        { get { return p7x00_DLL.Core_DLL.grantDirectAccessToCommHandler.CommLink_Established; } }
      public Boolean comm_LinkEstablished
        { get { return p7x00_DLL.Core_DLL.grantDirectAccessToCommHandler.CommLink_Established; } }

      /// <summary>
      /// Number of commands currently held in the comm handler's buffer.
      /// </summary>
      public int CommandsBufferedCount
        { get { return p7x00_DLL.Core_DLL.pComm.BufferedCmdsCount; } }

      /// <summary>
      /// True only when all four axes, W included, read exactly zero in the cached position.
      /// </summary>
      public Boolean IsHomePosition
        {
          get 
            { 
              Position delta = p7x00_DLL.instSpecific.instPosition;
              return (delta.X == 0 && delta.Y == 0 && delta.Z == 0 && delta.W == 0);
            }
        }

      /// <summary>
      /// Set from initialize_DLL's result by the venue constructor and by Open. It stays false in
      /// demo mode and with the parameterless constructor.
      /// </summary>
      public Boolean openedProperly {get; private set;}

      /// <summary>
      /// Leaves the object unopened. Open must be called before any member that uses p7x00_DLL or
      /// Viaticum.
      /// </summary>
      public ASX_7000 ()
        {
          p7x00_DLL                   = null;
          designatedCommVenue         = null;
          cmdExecutionTimes           = null;
          openedProperly              = false;
      
          pComm                       = null;
          events                      = null;
          Viaticum                    = null;
        }
      public ASX_7000 (ConnectionParams venue)
        {
          // In demo mode every field keeps its default, so p7x00_DLL stays null and openedProperly
          // stays false.
          if (!venue.address.Contains (DEMO_MODE_FLAG))
            {
              p7x00_DLL                   = null;         
              designatedCommVenue         = venue;
              cmdExecutionTimes           = new CmdExpiration (this);
              Viaticum                    = new Object[viaticumLength];

              openedProperly              = initialize_DLL (venue);
            }
        }



      /// <summary>
      /// Unlike the venue constructor, Open does no demo-address check, and it allocates a fresh
      /// Viaticum and CmdExpiration on every call.
      /// </summary>
      public virtual Boolean Open (ConnectionParams venue)
        {
          designatedCommVenue         = venue;
          cmdExecutionTimes           = new CmdExpiration (this);
          Viaticum                    = new Object[viaticumLength];
      
          return openedProperly     = initialize_DLL (venue);
        }
      /// <summary>
      /// Does nothing when no driver is present, so calling it twice is harmless.
      /// </summary>
      public void Close ()
        {
          if ( p7x00_DLL != null)
            {
              // The subscriber is removed before shutdown begins, so the shutdown itself does not
              // fire a severance alert to the user.
              p7x00_DLL.events.serialSeveranceSubscriber = null;   // no Mas
              p7x00_DLL.ShutDownInProgress ();
              p7x00_DLL = null;
            }
        }

      /// <summary>
      /// Sends cmd and waits for it to finish. It returns cmdRejected when no driver exists or the
      /// command is not accepted, timeout when the wait runs out, and otherwise the reply mapped by
      /// common.ToReturnType. A positive TEMPORARY_cmdExpirationDelay overrides the command's
      /// expiration time for this send only.
      /// </summary>
      public virtual returnTypes SendCommandAndBlock (Generic_ASX_7000_Command cmd, 
                                                      int TEMPORARY_cmdExpirationDelay = 0)
        {
          returnTypes     result =  returnTypes.cmdRejected;
          InstCommand     pSignalCmd = null;

          if (p7x00_DLL != null)
            {
              String[]        CommandStrings = cmd.GetCommandStrings ();
              TransmitNotificationFunction    TX_AlertToBeUsed = cmd.cmdSpecific_TX_Alert;
                  
        
              // The override is applied only if CmdExpiration accepts the value. A rejected value
              // is logged, and the send still goes ahead with the normal delay.
              if (TEMPORARY_cmdExpirationDelay > 0)
                {
                  if (cmdExecutionTimes.viableCmdTimerValue_IN_SECS (TEMPORARY_cmdExpirationDelay))
                    {
                      cmdExecutionTimes.setCmdTimerTemporaryValue (CommandStrings [0], TEMPORARY_cmdExpirationDelay);
                    }
                  else
                    {
                      if (logger != null)
                        p7x00_DLL.events.sequesterCallToLogger ("\nArgument ERROR: User's command-expiration delay value is invalid.\n\n");
                    }
                }
                      //The InstCommand will add itself to the buffer if it is  okay to do so, 
                      //else it will error out and return a pCommand which reflects the error
              if ((pSignalCmd = InstCommand.processUserDesignatedCommand (this, CommandStrings, TX_AlertToBeUsed, null, true)) != null)
                {
                  // A command whose analysis has already finished is not waited on. Otherwise the
                  // wait is capped at 30 seconds.
                  if (!pSignalCmd.AnalysisCompleted && !pSignalCmd.WaitForCommandCompletion (common.seconds_30_in_MS))
                    {
                      result = returnTypes.timeout;
                    }
                  // On a timeout, cmd keeps its earlier state and strings; only a completed
                  // command has its transmitted text and reply copied back.
                  if (result != returnTypes.timeout)
                    {
                      cmd.commandState         = cmdStates.completed;
                      cmd.commandAsTransmitted = pSignalCmd.CommandAsTransmitted;
                      cmd.responseAsReceived   = pSignalCmd.ResponseAsReceived;
                      result                   = common.ToReturnType (pSignalCmd.ResponseAsReceived);
                    }
                }
              else
                {
                  // When no command object was created, the temporary delay pushed above is popped
                  // here, keyed by the upper-cased mnemonic.
                  if (TEMPORARY_cmdExpirationDelay > 0)
                    PopCmdRelatedExpirationDelay (CommandStrings [0].ToUpper());
                }
            }

          return result;
        }

      /// <summary>
      /// Same flow as the other overload, without the delay override, and it also returns the raw
      /// reply text.
      /// </summary>
      public virtual returnTypes SendCommandAndBlock (Generic_ASX_7000_Command cmd, 
                                                      out string autosamplerResponse)
        {
          returnTypes     result =  returnTypes.cmdRejected;
          InstCommand     pSignalCmd = null;

          if (p7x00_DLL != null)
            {
              String[]        CommandStrings = cmd.GetCommandStrings ();
              TransmitNotificationFunction    TX_AlertToBeUsed = cmd.cmdSpecific_TX_Alert;
               
                      // The InstCommand object will add itself to the buffer if it is okay to do so, 
                      // else it will error out and return a pCommand which reflects the error
              if ((pSignalCmd = InstCommand.processUserDesignatedCommand (this, CommandStrings, TX_AlertToBeUsed, null, true)) != null)
                {
                  if (!pSignalCmd.AnalysisCompleted && !pSignalCmd.WaitForCommandCompletion (common.seconds_30_in_MS))
                    {
                      result = returnTypes.timeout;
                    }
                  if (result != returnTypes.timeout)
                    {
                      cmd.commandState         = cmdStates.completed;
                      cmd.commandAsTransmitted = pSignalCmd.CommandAsTransmitted;
                      cmd.responseAsReceived   = pSignalCmd.ResponseAsReceived;
                      result                   = common.ToReturnType (pSignalCmd.ResponseAsReceived);
                    }
                }
            }
          // Empty when no command object was created. After a timeout it holds whatever
          // ResponseAsReceived contained at that moment.
          autosamplerResponse = (pSignalCmd == null) ? String.Empty : pSignalCmd.ResponseAsReceived;
          return result;
        }

      /// <summary>
      /// Queues cmd without waiting. It returns true once a command object exists; completion, if
      /// wanted, is reported through toBeCalledUponCompletion.
      /// </summary>
      public virtual Boolean SendQueuedCommand (Generic_ASX_7000_Command cmd,
                                                CommCompliantClass.CommandCompletionCallback
                                                toBeCalledUponCompletion = null)
        {
          Boolean result = false;
          if (p7x00_DLL != null)
            {
              String[] CommandStrings = cmd.GetCommandStrings ();
              // A cmd-specific alert that is not a TransmitNotificationFunction becomes null here,
              // so the command is queued with no transmit alert.
              TransmitNotificationFunction alert =  ToASX_7K_TransmitAlertHandler (cmd.cmdSpecific_TX_Alert); 
                  
                  // If the pCommand is completely acceptable to the current pComm, true is returned. If this
                  // pCommand is NOT acceptable, a pCmd object is created explictly to house the appropriate
                  // error response contingent to it. In either case, this pCommand will be transmitted sometime
                  // in the near future. The user is w/o knowledge of the actual pCommand objects creation
              if (InstCommand.processUserDesignatedCommand (this, CommandStrings,
                                                           alert, toBeCalledUponCompletion, true) != null)
                {
                  result = true;
                }
            }
         return result;
        }

      /// <summary>
      /// Name of the absolute-move meta command. It is virtual so that subclasses can substitute
      /// another mnemonic.
      /// </summary>
      internal virtual String MetaCmdName
        { get { return "HRABS"; } }
      internal virtual int[] dvcSpecificMetaMotionScaling
        { get { return p7x00_DLL.Scaling.mmTO_verNoCompliantHRABS; } }
      /// <summary>
      /// Updates the cached X, Y and Z position from the text of an absolute-move command that was
      /// actually transmitted. W is left unchanged.
      /// </summary>
      internal virtual void MetaABS_InstPosition (InstCommand pCmd)
        {
          String [] tokens = common.CmdToTokens.Split (pCmd.CommandAsTransmitted);
          
          // Too few tokens leaves the cached position as it was. Tokens 1 to 3 are taken as X, Y
          // and Z, and a non-integer token makes Int32.Parse throw.
          if (tokens.Length >= ABS_Meta.ParameterCount)
            {
              // Each axis value is the integer token multiplied by the fixed scalar: a token of
              // "1500" becomes 1500 times MUL_for_eMinus5_To_eMinus6_scalar.
              p7x00_DLL.instSpecific.instPosition.Set_X (Int32.Parse (tokens [1]) * scaling.MUL_for_eMinus5_To_eMinus6_scalar);
              p7x00_DLL.instSpecific.instPosition.Set_Y (Int32.Parse (tokens [2]) * scaling.MUL_for_eMinus5_To_eMinus6_scalar);
              p7x00_DLL.instSpecific.instPosition.Set_Z (Int32.Parse (tokens [3]) * scaling.MUL_for_eMinus5_To_eMinus6_scalar);
            }
        }

      /// <summary>
      /// The loop walks every integer from AuxIOType_0 to Obrinix7100_7, and the switch ignores
      /// values with no case. The AuxIOType_0 case assigns rather than appends, so it must stay the
      /// first value visited.
      /// </summary>
      public virtual String HardwareConfigurationString ()
        {
          String description = String.Empty;
          String rawValue    = String.Empty;

          for (GETDVCPARAM.parameterIndex idx = GETDVCPARAM.parameterIndex.AuxIOType_0;
               idx <= GETDVCPARAM.parameterIndex.Obrinix7100_7; idx++)
            {
              switch (idx)
                {
                  case GETDVCPARAM.parameterIndex.AuxIOType_0:
                    // The raw value is converted to its AuxIO_ReturnValue name with Enum.Parse,
                    // which throws if the text is neither a member name nor a number. A missing
                    // key prints two question marks instead.
                    if (p7x00_DLL.instSpecific.HW_Configuration.TryGetValue (idx.ToString(), out rawValue))
                      description = idx.ToString() + ": " +
                                    ((GETDVCPARAM.AuxIO_ReturnValue) Enum.Parse (typeof (GETDVCPARAM.AuxIO_ReturnValue), rawValue)).ToString() +
                                    "\n\n";
                    else
                      description = idx.ToString() + ":  " + common.QuestionMark + common.QuestionMark + "\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.NMR7600_1:
                    description = description + idx.ToString() + ": " + (Is_NMR_7600 ? "true" : "false") + "\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.AuxPump_2:
                    description = description + idx.ToString() + ": " + (Is_AUX_PUMP ? "true" : "false") + "\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.VelviVelBOD_3:
                    description = description + idx.ToString() + ": " + (Is_VELVIVEL_BOD ? "true" : "false") + "\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.XY_ONLY_Autosampler_4:
                    description = description + idx.ToString() + ": " + (Is_XY_ONLY ? "true" : "false") + "\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.HomeOnReset_5:
                    description = description + idx.ToString() + ": " + (Is_HOME_ON_RESET ? "true" : "false") + "\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.ErrorLevel_6:
                    description = description + idx.ToString() + ": unimplemented.\n\n";
                    break;
                  case GETDVCPARAM.parameterIndex.Obrinix7100_7:
                    description = description + idx.ToString() + ": " + (Is_OBRINIX_7100 ? "true" : "false") + "\n\n";
                    break;
                }
            }
          // The extents are in micrometres. W is printed without the " uM" suffix, and as N/A when
          // no W axis is installed.
          description = description + "W axis present: " + (W_axis_installed ? "true" : "false") + "\n\n";
          description = description + "Extents:\tX .. " + common.Prettify (p7x00_DLL.instSpecific.fullExtent.X) +
                                      " uM\n\tY .. "     + common.Prettify (p7x00_DLL.instSpecific.fullExtent.Y) +
                                      " uM\n\tZ .. "     + common.Prettify (p7x00_DLL.instSpecific.fullExtent.Z) +
                                      " uM\n\tW .. "     + (W_axis_installed ? common.Prettify (p7x00_DLL.instSpecific.fullExtent.W, false) : "N/A");
          return description;
        }

      /// <summary>
      /// Builds the text logged by initialize_DLL. It reads model, serial numbers and firmware
      /// version from the driver, so it shows whatever those fields hold at that moment.
      /// </summary>
      private String platformSummary ()
        {
          return "\nPlatform descriptor ...\nDevice:  " + deviceModel +
                 "\nTALRENIX SerNo:  "             + TALRENIX_SerialNo +
                 "\nUser SerNo:  "              + USER_SerialNo +
                 "\nFirmware VerNo:  "          + dottedVersionNo +
                 "\nASX 7K DLL Assy Number: "   + DLL_AssemblyVersionNumber +
                 "\nVenue:  "                   + CommVenue + "\n\n";
        }
    #endregion

      #region Makeshift area
      /// <summary>
      /// Runs the start-up queries in a fixed order and returns true only if the comm link came up
      /// and every checked query completed within 5 s. A query that yields no command object is
      /// skipped without counting as a failure.
      /// </summary>
      internal virtual Boolean InitializeDevice()
        {
        pComm=p7x00_DLL.pComm;  
        // Creates the periodic serial line test, built on the VER command, with the driver's
        // handler.
        pSerialLineTest  = new SerialLineTest( SerialLineTest.defaultOneMinuteDelay, SLT_Candidate.VER,
                                              p7x00_DLL.serialLineTestHandler,
                                              this);
        // The first query is VER followed by a TestInProgress query; VERSS then fetches the
        // extended version.
        String[] iniQuery = {"VER", "TestInProgress"};
        String[] iniSpecialQuery = {"VERSS"};

  
        InstCommand pCmd;
        // Null means no failure has been seen yet. Any timeout sets it to false, and the end of
        // the method turns a remaining null into true.
        Boolean? overallSuccess = null;
        ASX_7x00 _p7x00_DLL = p7x00_DLL;
        

        // If the link is not up within 5 s, every query is skipped and the method returns false,
        // since GetValueOrDefault of null is false.
        if (awaitCommLink_Established (common.seconds_5_in_MS, Thread.CurrentThread))
          {
                     //Step 1  
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, iniQuery, null, null, true)) != null)   // AUTO query of vital signs
              { 
                if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                  {
                  }
                else
                  {
                    overallSuccess = false;
                    if (_p7x00_DLL.events.logger != null)
                        _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                  }
              }
                     //Step 2
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, iniSpecialQuery, null, null, true)) != null)
            {
              if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
              {
              }
              else
              {
                overallSuccess = false;
                if (_p7x00_DLL.events.logger != null)
                  _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
              }
            }

            // Must run after the VER and VERSS replies, because the scaling object is chosen from
            // the firmware version they report, and it is set before the moves and position
            // queries that follow.
            if (!SegmentedVerNo.IsFirmwareVerNo_1p2p5_orMoreRecent (_p7x00_DLL.instSpecific.VER_FirmwareVersionNo))
              {
                Scaling = new PreFirmwareVerNo_1p2p5();
              }
            else
              {
                Scaling = new PostFirmwareVerNo_1p2p4();
              }


                     //Step 3:  need axis extent limits prior to "MOVABS" attempt
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, dvcExtentsCmd, null, null, true)) != null)
              { 
                if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                  {
                  }
                else
                  {
                    overallSuccess = false;
                    if (_p7x00_DLL.events.logger != null)
                        _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                  }
              }

            // Queries the current position; unlike the other steps, a timeout here goes to the
            // logger delegate directly.
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, reportCurrentPosition, null, null, true)) != null)
              { 
                if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                  {
                  }
                else
                  {
                    overallSuccess = false;
                    if (_p7x00_DLL.events.logger != null)
                      _p7x00_DLL.events.logger (pCmd.CmdName + " failed to complete in allotted time", new EventArgs());
                  }
              }
            
                   // Step 5
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, acquire_HW_Config, null, null, true)) != null)
              { 
                if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                  {
                  }
                else
                  {
                    overallSuccess = false;
                    if (_p7x00_DLL.events.logger != null)
                        _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                  }
              }
             //Step 6
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, injectorCnt, null, null, true)) != null)
              { 
                if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                  {
                  }
                else
                  {
                    overallSuccess = false;
                    if (_p7x00_DLL.events.logger != null)
                        _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                  }
              }
            try
              {
                
              // Waits again on the injectorCount command. The injector table is read only if that
              // count reply arrived; otherwise the loop is skipped.
              if ((pCmd != null) && pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))   // "injectorCount" reply in ?
                {
                  TALRENIX.Mirario.InstrumentSpecific.InstrumentSpecific specifics = _p7x00_DLL.instSpecific;

                  // The array is sized from the reported count, so a count of 0 gives an empty
                  // array and no injector queries.
                  specifics.arrayOfInjectorPositions = new Position[p7x00_DLL.instSpecific.injectorCount];

                  for (int injIdx = 0; injIdx < p7x00_DLL.instSpecific.injectorCount; injIdx++) 
                    {
                      // Puts the injector index into the shared query array before each send. The
                      // index 2 gives ["GETDEVICEPARAM", "injectorPosition", "2"].
                      rdInjectorPosition [2] = injIdx.ToString();
                      if ((pCmd = InstCommand.processUserDesignatedCommand (this, rdInjectorPosition, null, null, true)) != null)
                        {
                          // Each completed reply is taken from injectorPortPosition into its slot.
                          // An injector query that times out is logged but does not set
                          // overallSuccess to false.
                          if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                            specifics.arrayOfInjectorPositions [injIdx] = specifics.injectorPortPosition; 
                          else
                            if (_p7x00_DLL.events.logger != null)
                              _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                        }
                    }
                }
                  
                  if ((pCmd = InstCommand.processUserDesignatedCommand (this, acquireInstrumentPlatform, null, null, true)) != null)   
                    { 
                      if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                        {
                        }
                      else
                        {
                          overallSuccess = false;
                          if (_p7x00_DLL.events.logger != null)
                              _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                        }
                    }

                  if ((pCmd = InstCommand.processUserDesignatedCommand (this, acquireInstrumentModel, null, null, true)) != null)  
                    { 
                      if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                        {
                        }
                      else
                        {
                          overallSuccess = false;
                          if (_p7x00_DLL.events.logger != null)
                              _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                        }
                    }
                  if ((pCmd = InstCommand.processUserDesignatedCommand (this, acquireTALRENIX_SerNo, null, null, true)) != null)  
                    { 
                      if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                        {
                        }
                      else
                        {
                          overallSuccess = false;
                          if (_p7x00_DLL.events.logger != null)
                              _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                        }
                    }

                    
                  if ((pCmd = InstCommand.processUserDesignatedCommand (this, acquireUSER_SerNo, null, null, true)) != null)   { 
                      if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                        {
                        }
                      else
                        {
                          overallSuccess = false;
                          if (_p7x00_DLL.events.logger != null)
                              _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                        }
                    }
              }
              catch (Exception ex)
                {
                  // An exception from the injector, platform, model or serial-number steps skips
                  // the rest of this block and marks the whole start-up as failed, but the GETSPD
                  // query below still runs.
                  overallSuccess = false;
                  _p7x00_DLL.events.sequesterCallToLogger ("Exception thrown in InitializeDevice: " + ex.Message + ex.StackTrace);
                }

                   // Step 4
            if ((pCmd = InstCommand.processUserDesignatedCommand (this, GetSpeedsCmd, null, null, true)) != null)
              { 
                if (pCmd.WaitForCommandCompletion (common.seconds_5_in_MS))
                  {
                  }
                else
                  {
                    overallSuccess = false;
                    if (_p7x00_DLL.events.logger != null)
                        _p7x00_DLL.events.sequesterCallToLogger (pCmd.CmdName + " failed to complete in allotted time");
                  }
              }

            // Reached only when the link came up. With no recorded failure, the result becomes
            // true.
            if (overallSuccess == null)   // default = null
              overallSuccess = true;

          } // awaitCommLink_Established()

        return overallSuccess.GetValueOrDefault();
        }

      #endregion


      #region Surrogates area

      /// <summary>
      /// Returns a shallow copy of the array, so changing the copy's slots leaves Viaticum alone
      /// but shares the objects stored in them.
      /// </summary>
      public Object[]  RetrieveViaticumCOPY {get { return (Object[]) Viaticum.Clone(); }}

      /// <summary>
      /// Forwards to the driver's scaling object; InitializeDevice replaces it according to the
      /// firmware version.
      /// </summary>
      internal scaling Scaling
        {
          get { return p7x00_DLL.Scaling;}
          set { p7x00_DLL.Scaling = value;}
        }

      /// <summary>
      /// Logs through the driver's sequestered logger call rather than by calling the user's
      /// delegate directly.
      /// </summary>
      public void protectedLoggerCall (String stgToBeLogged)
        { p7x00_DLL.events.sequesterCallToLogger (stgToBeLogged); }

      public static int MUL_for_eMinus5_To_eMinus6
        { get { return scaling.MUL_for_eMinus5_To_eMinus6_scalar; } }
      public static int MUL_for_eMinus4_To_eMinus6
        { get { return scaling.MUL_for_eMinus4_To_eMinus6_scalar; } }
      public static int MUL_for_eMinus3_To_eMinus6
        { get { return scaling.MUL_for_eMinus3_To_eMinus6_scalar; } }
      public static int MUL_for_eMinus3_To_eMinus5
        { get { return scaling.MUL_for_eMinus3_To_eMinus5_scalar; } }
      public static int MUL_for_eMinus4_To_eMinus5
        { get { return scaling.MUL_for_eMinus4_To_eMinus5_scalar; } }
      /// <summary>
      /// Returns the fixed value 100000 and does not depend on the driver's scaling object.
      /// </summary>
      public static int toRelativeMotionScaling_eMinus5
        { get { return 100000; } }

      /// <summary>
      /// Returns the user's logger, or a new delegate around the driver's default logger when none
      /// is set.
      /// </summary>
      public StringLogger loggingFunction ()
        {
          if (logger == null)
            return new StringLogger (p7x00_DLL.pLogger.default_StringLoggerEventHandler);
          return logger;
        }
      #endregion


      #region MebberFunctions

      /// <summary>
      /// Event-handler form of a thread wake-up: the sender must be the Thread to interrupt, or the
      /// cast throws.
      /// </summary>
      internal void InterruptWaitingThread (Object sender, EventArgs e)
        {
          Thread thread = (Thread) sender;
          if (thread != null)
            thread.Interrupt ();
        }

      /// <summary>
      /// Acts only when the link reports as established. It interrupts the parked thread once and
      /// clears the field, so later calls do nothing.
      /// </summary>
      private void CommLinkEstablished_Handler (Boolean copyOfCommLink_Established)
        {
          if (copyOfCommLink_Established)
            {
              if (threadToBeInterrupted != null)
                {
                  threadToBeInterrupted.Interrupt ();
                  threadToBeInterrupted = null;
                }
            }
        }
      
      /// <summary>
      /// Blocks the calling thread for up to the given milliseconds, waiting for the link to come
      /// up. It returns the link state at the end, and returns at once if the link is already
      /// established.
      /// </summary>
      private Boolean awaitCommLink_Established (int delayGtrThan50ms_InMS, Thread threadToBeAwakened)
        {
          if (!pComm.CommLink_Established)
            {         
              try
                {
                  // The field and the driver's handler are set before sleeping, so a link-up
                  // notification that arrives during the sleep can find the thread.
                  threadToBeInterrupted = Thread.CurrentThread;
                  p7x00_DLL.pSerialSeveranceHndlr = new ASX_7x00.DLL_PrivateSerialSeverance (CommLinkEstablished_Handler); 

                  new WatchDogTimer (null, null, delayGtrThan50ms_InMS);
                  // A link-up notification interrupts this sleep, which throws
                  // ThreadInterruptedException; the empty catch absorbs it and the method goes on
                  // to report the link state.
                  Thread.Sleep (delayGtrThan50ms_InMS);
                }
              catch (Exception)
                {
                  //fyi - expected behavior if pCommand succeeded
                }
              // Both hooks are cleared whether the sleep ended early or ran out, so no later
              // notification interrupts this thread.
              threadToBeInterrupted = null;
              p7x00_DLL.pSerialSeveranceHndlr = null;
            }
          return pComm.CommLink_Established;
        } // awaitCommLink_Established() 

      /// <summary>
      /// Chains a GETPOS query after pCmd, so the position is re-read once that command finishes.
      /// The follow-on's transmitted text is set in advance to "GETPOS\r".
      /// </summary>
      internal virtual void FollowOn_Procedure (InstCommand pCmd, out InstCommand followOn, String[] GETPOS_tokens)
        {
          followOn = new GETPOS (this, GETPOS_tokens);
          pCmd.chainTo (followOn);
          followOn.CommandAsTransmitted = "GETPOS\r";
        }

      /// <summary>
      /// Builds the driver from the venue, passing the user's delegate overrides when the venue has
      /// them and nulls when it does not, with this instance as the user interface in both cases.
      /// It then logs the platform summary and the active handlers.
      /// </summary>
      private Boolean initialize_DLL (ConnectionParams venue)
        {
          DelegateList overrides = null;

          CommVenue = venue.address;
          if ((overrides = venue.pDelegateOverrides) != null)
            {
              p7x00_DLL = new ASX_7x00 (venue, overrides.logger, overrides.messageDisplayRequest, null,
                                        overrides.transmissionAlert, overrides.serialSeveranceSubscriber, null,
                                        venue.UserIntfc = this);
            }
          else
            {
              p7x00_DLL = new ASX_7x00 (venue, null, null, null, null, null, null, venue.UserIntfc = this);
            }
          p7x00_DLL.events.sequesterCallToLogger (platformSummary ());
          p7x00_DLL.events.sequesterCallToLogger ("\n\nHandlers in effect at ASX_7K Construction ...\n" +
                                                  p7x00_DLL.events.handlersCurrentlyInEffect () + "\n");
          // The venue must be a COMPort, or these casts throw. The VER firmware number held by the
          // driver is copied onto the port object.
          venue.UserIntfc = this;
          ((COMPort) venue).UI           = this;
          ((COMPort) venue).VER_response = p7x00_DLL.instSpecific.VER_FirmwareVersionNo;
          // Success is whatever the driver reports after its own construction.
          return p7x00_DLL.openedProperly;
        }

      /// <summary>
      /// Returns x itself as a TransmitNotificationFunction, so every entry of its invocation list
      /// is kept, static methods included. Anything that is not a TransmitNotificationFunction, null
      /// included, yields null, and the command is then queued with no transmit alert.
      /// </summary>
      internal TransmitNotificationFunction ToASX_7K_TransmitAlertHandler (Delegate x)
        {
          TransmitNotificationFunction alert = null;
          if (x is TransmitNotificationFunction)
            {
              alert = (TransmitNotificationFunction) x;
            }
          return alert;
        }

      /// <summary>
      /// One axis per line with Prettify formatting. W is printed only when a W axis is installed.
      /// </summary>
      public String return_4Axis_Position_as_String (Position toBeStringized)
        {
          return "X: "   + common.Prettify (toBeStringized.X) +
                 "\nY: " + common.Prettify (toBeStringized.Y) +
                 "\nZ: " + common.Prettify (toBeStringized.Z) + "\n" +
                 (W_axis_installed ? "W: " + common.Prettify (toBeStringized.W) : "W: N/A");
        }

      /// <summary>
      /// Calls the severance subscriber with the current link state. Any exception, including the
      /// one from invoking a null subscriber, is caught and logged when a logger is set.
      /// </summary>
      internal void triggerSequesteredSeveranceAlert ()
        {
          try
            {
              severanceAlert (p7x00_DLL.pComm.CommLink_Established);
            }
          catch (Exception ex)
            {
              if (logger != null)
                p7x00_DLL.events.sequesterCallToLogger ("\nException caught by SequesteredSeveranceAlert: " + ex.Message + "\n\n");
            }
        }

     #endregion


      #region  Hybrid area  *** note: no longer portable across ASX/MVX

      /// <summary>
      /// These hybrid members delegate to instSpecific and its extents object, so they need the
      /// driver to be present.
      /// </summary>
      public Int32 extentsDefined { get { return p7x00_DLL.instSpecific.extentsDefined; } }

      public Int32[] extentsInMicrometers
        {
          get { return p7x00_DLL.instSpecific.extents_IN_MicroMeters;}
        }
      public Double[] extentsInMM
        {
          get { return p7x00_DLL.instSpecific.extents_In_MM;}
        }
      public Int32 extentOf_Axis_In_Micrometers (String singleLetter_X_Y_Z_W)
        { return p7x00_DLL.instSpecific.pExtents.retrieveExtent (singleLetter_X_Y_Z_W);  }

      /// <summary>
      /// Peek reads the delay currently tied to the command name and leaves it in place; Pop below
      /// removes it and reports whether that worked.
      /// </summary>
      public Int32 cmdRelatedExpirationDelayInTUs (String cmdName)
        { return cmdExecutionTimes.Peek_CurrentTimerDelayAssociatedWith (cmdName);}

      public Boolean PopCmdRelatedExpirationDelay (String cmdName)
        { return cmdExecutionTimes.POP_CurrentTimerDelayAssociatedWith (cmdName);}

      /// <summary>
      /// Returns a copy of the port-state array from instSpecific.
      /// </summary>
      public Int32[] IO_PortStates
        {
          get { return p7x00_DLL.instSpecific.copyOfPortStates ();}
        }
      public static Boolean RegistryContainsKey (String COMn)
        {
          return CommRegistry.RegistryContainsKey (COMn);
        }
        public int remainderOfTimeSlice
          {get { return common.remainderOfTimeSlice; }}

      public String         CommVenue         {get; private set;}
        public ConnectionParams designatedCommVenue {get; private set;}
        
      /// <summary>
      /// Version of the assembly that contains this class, read through reflection.
      /// </summary>
      public static String DLL_AssemblyVersionNumber   
        {
          get { return Assembly.GetExecutingAssembly().GetName().Version.ToString();}
        }
      public String dottedVersionNo
      {
        get
          {

            // Extracts the dotted version with a regex. A FirmwareVersionNo that does not match
            // gives an empty string.
            return common.dottedVersionNo.Match (FirmwareVersionNo).Value;
            
          }
      }

      /// <summary>
      /// The setter is internal, so only code in this assembly can overwrite the cached model
      /// string.
      /// </summary>
      public String deviceModel
        { get { return p7x00_DLL.instSpecific.DeviceModel; }
          internal set { p7x00_DLL.instSpecific.DeviceModel = value; }
        }

      public String platformDescriptor
        { get { return p7x00_DLL.instSpecific.PlatformDescriptor; } }

      public String TALRENIX_SerialNo
        { get { return p7x00_DLL.instSpecific.TALRENIX_SerNo; }  }

      public String USER_SerialNo
        { get { return p7x00_DLL.instSpecific.USER_SerNo; } }

      #endregion
      #region ViaticumRelatedStuff

        /// <summary>
        /// A fixed size, used by the constructor and Open when they allocate Viaticum.
        /// </summary>
        public Int32 viaticumLength  {get {return 10;}}

        /// <summary>
        /// Stores item only when idx is within 0 to Length-1. With 10 slots, idx 9 is accepted and
        /// idx 10 or -1 returns false with nothing stored.
        /// </summary>
        public Boolean AddToViaticum (Object item, int idx)
        {
          if (common.inRange (idx, 0, Viaticum.Length - 1))
            {
              Viaticum [idx] = item;
              return true;
            }
          return false;
        }
        public Object RetrieveFromViaticum (int idx)
        {
          if (common.inRange (idx, 0, Viaticum.Length - 1))
            {
              return Viaticum [idx];
            }
          // Out-of-range reads return the boxed error value instead of throwing.
          return viaticumErrIndication;
        }

      #endregion

    }
}

/*
 * Gathers small extension helpers and the ASX_7x00 core that owns a connection. The helpers cover
 * inclusive range checks, per-axis physical extents for W, X, Y and Z, detection of backslash
 * pass-through tokens, conversion of mm and um entries to scaled machine units, and translation of
 * stop-bit and parity settings to FTDI constants. The ASX_7x00 constructor wires logging and
 * callbacks into a Delegation, opens a CommHandler on the venue, subscribes the serial-line test
 * and unsolicited-response handlers, and then initializes the device. ShutDownInProgress and
 * await_EmptyCmdBuffer_UpTo act on the CommHandler created there.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Management;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

using FTD2XX_NET;

using Talrenix.Mirario.MessageForm;

using TALRENIX.Mirario.ASX7x00;
using TALRENIX.Mirario.ASX7x00CommandSet;
using TALRENIX.Mirario.InstrumentSpecific;
using TALRENIX.Mirario.Logging;
using TALRENIX.Mirario.RS232Comm;

using notational;

namespace segmentedExtensions {
  public static class extensions {
    /// <summary>
    /// Inclusive at both ends and accepts the bounds in either order, so 5.InRange(10, 0) is true.
    /// </summary>
    public static bool InRange (this int x, int a, int b) {
      if (a > b)
        return (b <= x && x <= a);
      else
        return (a <= x && x <= b);
    }
  }
}

namespace extensionSpace {
  public static class extensions {

    /// <summary>
    /// Swaps bounds into order, so lower ends as the smaller. Example:
    /// 3.inRange(10, 0) is true.
    /// </summary>
    public static bool inRange (this int x, int lo, int hi)
    {
      var lower = lo;
      var upper = hi;

      if (lower > upper)
      {
        var tmp = upper;
        upper = lower;
        lower = tmp;
      }

      return (x >= lower && x <= upper);
    }
  }
}
/*********/
namespace extentsSpace {
  using System.Text.RegularExpressions;
  using System;
  using System.Collections.Generic;

  public class physicalExtents {
    Dictionary<string, int> physExtents;
    private Regex filter = new Regex("^[WXYZ]$");

    internal physicalExtents () { physExtents = new Dictionary<string, int>(); }

    /// <summary>
    /// Accepts a value only for a single W, X, Y or Z that is not already present, and only when
    /// the value is zero or more. Duplicates and negative values return false. The cached array is
    /// dropped even when a value is rejected, so the next retrieveExtents rebuilds it.
    /// </summary>
    internal bool AddToExtents (string axisID, int value) {
      var result = false;

      if (filter.IsMatch (axisID))
        if (!physExtents.ContainsKey (axisID))
          if (value >= 0)
          {
            physExtents.Add (axisID, value);
            result = true;
          }
      extentsArray = null;
      return result; }

    internal int retrieveExtent (string singleCharKey_WXYZ) {
      // Any key other than a single W, X, Y or Z gives -1. A valid letter that was never added
      // makes the dictionary indexer throw KeyNotFoundException.
      return (filter.IsMatch (singleCharKey_WXYZ)
             ?      physExtents[singleCharKey_WXYZ]
             :      -1
             ); }

    private const string defaultRetrievalOrder = "XYZW";
    /// <summary>
    /// Returns four extents in the order named by a string of four W, X, Y or Z letters, with -1
    /// for axes that are unset. The cache is rebuilt only when it was cleared or the order changed,
    /// and callers always get a fresh copy. Example: with X=100 and Y=50, the default "XYZW" gives
    /// [100, 50, -1, -1] and "YXWZ" gives [50, 100, -1, -1]. Letters may repeat, so "XXXX" gives
    /// four 100s.
    /// </summary>
    public int[] retrieveExtents (string OPTIONAL_retrievalOrder = defaultRetrievalOrder) {
      bool usingDefaultOrdering = OPTIONAL_retrievalOrder.Equals(defaultRetrievalOrder);
      string retrievalKey;

      // Created before the order check, so an unacceptable order still returns [-1, -1, -1, -1].
      CopyOfExtentsArray         =  new int[] { -1, -1, -1, -1 };
      if ( usingDefaultOrdering
        || (!usingDefaultOrdering && acceptableOrderingString.IsMatch(OPTIONAL_retrievalOrder))
         )
      {
        if (extentsArray == null || !OPTIONAL_retrievalOrder.Equals(extentsArrayOrder))
        {
          extentsArray = new int[] { -1, -1, -1, -1 };
          for (int idx = 0; idx < 4; idx++)
            if (physExtents.ContainsKey(retrievalKey = OPTIONAL_retrievalOrder[idx].ToString()))
              physExtents.TryGetValue (retrievalKey, out extentsArray[idx]);
          extentsArrayOrder = OPTIONAL_retrievalOrder;
        }
        extentsArray.CopyTo (CopyOfExtentsArray, 0);
      }
      return CopyOfExtentsArray;
    }

    internal int extentsDefined {
      get { return physExtents.Count; }
    }

    internal void ClearAllExtents () {
      physExtents.Clear();
      // Nulling the cache forces the next retrieveExtents to rebuild it. CopyOfExtentsArray is
      // replaced on every call anyway.
      extentsArray        =
      CopyOfExtentsArray  = null;
    }

  /******/
  private Regex acceptableOrderingString
                                        = new Regex("^[WXYZ]{4}$");
  int[]   extentsArray                  = new int[] {-1, -1, -1, -1};
  string  extentsArrayOrder;
  int[]   CopyOfExtentsArray;

  /// <summary>
  /// Returns the stored value, or -1 when the key is not a single W, X, Y or Z or was never added.
  /// Unlike retrieveExtent, it does not throw for a missing axis.
  /// </summary>
  internal int this [string WXYZ]       {
                                        get {
                                            tmp = -1;
                                            return (  filter.IsMatch(WXYZ)
                                                      && physExtents.ContainsKey (WXYZ)
                                                      ?       physExtents.TryGetValue(WXYZ, out tmp)
                                                              ?   tmp
                                                              :   tmp
                                                      :   tmp
                                                   ); }
                                        }
                                        int tmp;
  }
}
/******/

namespace passThruSpace {
  using System.Text.RegularExpressions;
  using System;

  public class PassThruInstance {
    internal bool PassThru { get; set; }


    internal bool Piped { get; set; }

    /// <summary>
    /// Matches a literal pipe symbol, so Piped is true when the last pass-through token contains
    /// one.
    /// </summary>
    private Regex pipeSymbol = new Regex ( "\\|" );

    /// <summary>
    /// A first token starting with a backslash marks pass-through. The backslash is stripped in the
    /// caller's own array, and only then is Piped tested on the last token. An empty array leaves
    /// both flags false. Example: {"\\ABC", "x|y"} becomes {"ABC", "x|y"}, with both flags true.
    /// </summary>
    internal PassThruInstance (string[] tokens) {
      PassThru = Piped = false;
      var passThruPrefixLength = 1;

      if (tokens.Length > 0)
      {
        if (PassThru = tokens[0].StartsWith ( "\\" ))
        {
          tokens[0] = tokens[0].Substring ( passThruPrefixLength );
          Piped = pipeSymbol.IsMatch ( tokens[tokens.Length - 1] );
        }
      }
    }
  }
}
/******/

namespace notational {
  using TALRENIX.Mirario.ASX7x00Common;

  public static class Extensions {
    internal static string eMinusNotation { get { return "e-"; } }

    /******/
    private static double RenderRescaledEntry ( this double x, int scalar ) {
      return x * Math.Pow ( 10, scalar );
    }

    /// <summary>
    /// Converts an entry such as "2.5 mm" or "7 um" to a number scaled to 10^desiredScaling,
    /// followed by " e" and that exponent. An entry that fails the pattern, or a scaling that
    /// common.inRange rejects against -6 and 0, comes back unchanged.
    /// </summary>
    internal static string notationalEntryToMachineUnits ( this string entry, int desiredScaling ) {
      string machineScaledQuantity = string.Copy ( entry );
      // Accepts an optional sign, an optional decimal part, at most one whitespace character, and
      // then mm or um at the end of the string.
      Regex unitsDesignator = new Regex ( @"^(?<number>[+-]?(\d*\.)?\d+)\s?(mm\b|um\b)$" );

      if (common.inRange ( desiredScaling, -6, 0 ))
      {
        int microMeter = -6;
        int milliMeter = -3;
        int machineScalingFactor;

        var entryMatch = unitsDesignator.Match ( entry );
        if (entryMatch.Success)
        {
          // The shift is the unit's exponent minus the target. For "2.5 mm" at -6 it is -3 - (-6)
          // = 3, so 2.5 x 10^3 renders as "2500 e-6".
          if (entry.Contains ( "mm" ))
            machineScalingFactor = milliMeter - desiredScaling;
          else
            machineScalingFactor = microMeter - desiredScaling;
        }
        else
          return machineScaledQuantity;

        var magnitude = entryMatch.Groups["number"].Value;
        if (magnitude.Contains('.'))
        {
          var notationalValue = double.Parse (magnitude);
          machineScaledQuantity = (notationalValue.RenderRescaledEntry (machineScalingFactor)).ToString();
        }
        else
        {
          // Integer path rescales as double; "7 um" at -3 gives 7 x 10^-3, so "0.007 e-3".
          var notationalValue = int.Parse (magnitude);
          machineScaledQuantity = (((double)notationalValue).RenderRescaledEntry (machineScalingFactor)).ToString();
        }
        machineScaledQuantity += " e" + desiredScaling.ToString();
      }
      return machineScaledQuantity;
    }
  }
}
/******/

/******/
namespace extensibles {
  using System.Linq;
  using System;

  public static class extensioners
  {
    /// <summary>
    /// Unlike the other range helpers, this one does not swap its bounds, so lo greater than hi
    /// always gives false.
    /// </summary>
    internal static bool inRange (this int x, int lo, int hi) {
      return (x >= lo && x <= hi);
    }
    internal static byte ToFTDI_StopBits (this byte x) {
      // Only 1 maps to one stop bit; every other value, including 0, maps to two.
      return (x == 1) ? FTDI.FT_STOP_BITS.FT_STOP_BITS_1 : FTDI.FT_STOP_BITS.FT_STOP_BITS_2;
    }

    internal static byte ToFTDI_Parity (this string x) {
      byte xlate = 0;

      // Matches single-letter codes without regard to case. Anything else, including "n" or a full
      // word such as "even", gives no parity.
      switch (x.ToLower())
      {
        case "e"    : xlate = FTDI.FT_PARITY.FT_PARITY_EVEN;     break;
        case "m"    : xlate = FTDI.FT_PARITY.FT_PARITY_MARK;     break;
        case "o"    : xlate = FTDI.FT_PARITY.FT_PARITY_ODD;      break;
        case "s"    : xlate = FTDI.FT_PARITY.FT_PARITY_SPACE;    break;
        default     : xlate = FTDI.FT_PARITY.FT_PARITY_NONE;     break;
      }
      return xlate;
    }
  }
}

/******/
namespace Talrenix.Mirario
{
using TALRENIX.Mirario.ASX7x00;
using TALRENIX.Mirario.ASX7x00.Scaling;

internal class ASX_7x00
{
  internal delegate void DLL_PrivateSerialSeverance (bool copyOfCommLinkEstablished);
  public   delegate void DissociatedString (object sender, EventArgs e);
  internal delegate void TransmitNotificationFunction (object[] txAlertArgs_a1_is_bool);
  public   delegate void timerSupport_delegate (object sender, TimerSupportArgs evtReason);

  /******/
  private ASX_7000 Autosampler;

  internal scaling                        Scaling;
  /// <summary>
  /// Always refers to this instance; it is the first thing the constructor sets.
  /// </summary>
  internal ASX_7x00                       Core_DLL            { get; private set; }
  internal DLL_PrivateSerialSeverance     pSerialSeveranceHndlr;

  /// <summary>
  /// Assigned only when the constructor builds its own Logger because no preferred logging handler
  /// was given. ShutDownInProgress closes it only in that case.
  /// </summary>
  internal Logger                         pLogger             { get; set; }
  internal Delegation                     events;
  internal CommHandler                    pComm;

  internal InstrumentSpecific             instSpecific        { get; private set; }

  internal bool                           openedProperly      { get; private set; }

  internal CommHandler                    grantDirectAccessToCommHandler
                                          {
                                            get { return pComm; }
                                          }
  /******/
  private readonly string[] SLT =                                 { "VER", "TestInProgress" };
  private readonly string[] conventional_VER_Cmd =                { "VER" };

  /****************************
   * 1. Establish logging control and exception handling
   * 2. Establishes access to address of COM Port
   * 3. Subscribe to the serial line test and initialize the device
   */
  internal ASX_7x00   (ConnectionParams venue,                      ASX_7000.StringLogger             null_OR_PreferredLoggingHandler,
                                                                    ASX_7000.MsgDisplayRequest        null_OR_messagingHandler,
                                                                    ASX_7x00.DissociatedString        null_OR_unsolicitedRspns,
                                                                    ASX_7000.TransmitNotificationFunction null_OR_TransmissionAlert,
                                                                    ASX_7000.SerialSeveranceHndlr     null_OR_serialSeveranceHandler,
                                                                    ASX_7000.PositionReport           null_OR_positionReportHandler,
                                                                    ASX_7000                          UI_layer) {
    var session = false;

    Core_DLL          = this;
    instSpecific      = new InstrumentSpecific();
    pSerialSeveranceHndlr     = null;
    Autosampler               = UI_layer;
    // Delegation's default messaging handler reaches back through the sender's p7x00_DLL to log.
    // This link is therefore set before any message can be raised.
    Autosampler.p7x00_DLL     = this;

    // When no logger is given, one is created here and kept in pLogger. Passing the resulting
    // handler on means Delegation never builds its own default logger.
    null_OR_PreferredLoggingHandler = (null_OR_PreferredLoggingHandler != null
                                            ? null_OR_PreferredLoggingHandler
                                            : new ASX_7000.StringLogger((pLogger = new Logger(UI_layer)).default_StringLoggerEventHandler));

    events            =   new Delegation(null_OR_PreferredLoggingHandler,
                                          null_OR_messagingHandler,
                                          null_OR_unsolicitedRspns,
                                          null_OR_TransmissionAlert,
                                          null_OR_serialSeveranceHandler,
                                          null_OR_positionReportHandler,
                                          UI_layer);

    Autosampler.events = events;

    if (CommHandler.IsControlChar('x'))
      pComm = null;

    // A venue whose constructedProperly flag is false skips the CommHandler entirely; the
    // constructor only shows and logs messagesOutbound[3].
    if (venue.constructedProperly)
    {
      openedProperly = false;

      if ((pComm = new CommHandler(venue, CommHandler.connectedToDvc.ASX_7x00, Autosampler)).constructedSatisfactorily)
      {
        try
        {
          if (events.logger != null)
            events.sequesterCallToLogger (ASX_7000.loggerMessages[11] + pComm.CommConfiguration + "\n");

          // Both subscriptions are made before InitializeDevice, so events raised during
          // initialization find their handlers.
          pComm.serialLineTest += new CommHandler.SerialLineTest( serialLineTestHandler );
          // Lines that answer no command go to the unsolicited-response handler held in events.
          pComm.unsolicitedResponse += (sender, e) => events.unsolicitedResponse?.Invoke(sender, e);

          // session stays false when the venue did not open, which keeps openedProperly false.
          if (pComm.venueOpen)
            session = Autosampler.InitializeDevice();

          // True only when the link is established and InitializeDevice also returned true.
          openedProperly = pComm.CommLink_Established & session;
        }
        catch (Exception ill)
        {
          // An exception here leaves openedProperly false. A message is shown on a separate thread
          // and the venue address is logged.
          events.sequesterMessageDisplayRequest (new object[]{ ASX_7000.messagesOutbound[1] + ill.Message + "\n" + ill.StackTrace,
                                                     "E R R O R  msg" });
          if (events.logger != null)
            events.sequesterCallToLogger (ASX_7000.loggerMessages[12] + venue.address);
        }
      }
      else
      {
        events.sequesterMessageDisplayRequest (new object[]{ ASX_7000.messagesOutbound[2] + venue.address,
                                                   "E R R O R  msg" });
        if (events.logger != null)
        {
          // On this path the logger is called directly on the constructing thread before
          // returning.
          events.logger (ASX_7000.messagesOutbound[2] + venue.address, new EventArgs());
          return;
        }
      }
    }
    else
    {
      events.sequesterMessageDisplayRequest (new object[]{ ASX_7000.messagesOutbound[3] , "E R R O R  msg" });
      if (events.logger != null)
        events.sequesterCallToLogger (ASX_7000.messagesOutbound[3] + venue.address);
    }
  }

  /************************************
   * Calling invocation for cleanup and finalize tasks
   */
  internal void ShutDownInProgress() {
    // The comm handler is shut down first, then the message forms and the serial line test. The
    // owned logger, if any, is closed last.
    pComm.ShutDownInProgress();
    MessageForm.MessageForm.shutdownInProgress();
    Autosampler.pSerialLineTest.shutdown();

    if (pLogger != null)
      pLogger.closeLogger();
  }

  /// <summary>
  /// Waits up to MaxDelay_In_MS milliseconds for the command buffer to drain and returns whether it
  /// drained. With nothing buffered it returns true without waiting. Otherwise the current thread
  /// is registered, and the buffer-empty event is wired to Autosampler.InterruptWaitingThread. An
  /// interrupt ends the Sleep early through ThreadInterruptedException, and that counts as success.
  /// </summary>
  internal bool await_EmptyCmdBuffer_UpTo (int MaxDelay_In_MS) {
    bool commandBufferEmptied = false;

    if (pComm.BufferedCmdsCount <= 0)
      commandBufferEmptied = true;
    else
    {
      pComm.transmissibles.threadAwaitingEmptyCmdBuffer =  Thread.CurrentThread;

      pComm.transmissibles.CommandBufferEmptyEvent
        += new commBuffer.CommandBufferEmpty (Autosampler.InterruptWaitingThread);

      try
      {
        Thread.Sleep( MaxDelay_In_MS );
      }
      catch (ThreadInterruptedException)
      {
        commandBufferEmptied = true;
      }
      // Removing a newly built delegate detaches the one added above, because delegates compare
      // equal by target and method.
      pComm.transmissibles.CommandBufferEmptyEvent
        -= new commBuffer.CommandBufferEmpty (Autosampler.InterruptWaitingThread);

      pComm.transmissibles.threadAwaitingEmptyCmdBuffer = null;

      // On timeout, a message naming the delay is shown with 30 as its display-time element, and
      // the method returns false.
      if (!commandBufferEmptied)
        events.sequesterMessageDisplayRequest( new object[] { ASX_7000.messagesOutbound[4] + MaxDelay_In_MS.ToString() + " MS",
                                                     "msg From ASX_7x00",
                                                     30 } );
    }
    return commandBufferEmptied;
  }

  internal void serialLineTestHandler (object sender, EventArgs e) {
    // The sender is the validated test command string itself. It is paired with "TestInProgress",
    // and when a command is built this thread waits up to 5000 ms for the buffer to empty.
    string validatedTest = (string)sender;
    InstCommand newInstCommand;
    string[] SLtestCommand = { validatedTest, SLT[1] };

    // processUserDesignatedCommand submits the command itself, with the given transmission alert.
    if ((newInstCommand = InstCommand.processUserDesignatedCommand(Autosampler, SLtestCommand, events.transmissionAlert)) != null)
    {
      await_EmptyCmdBuffer_UpTo(5000);
    }
  }
}
}

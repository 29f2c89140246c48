/*
 * Builds, validates and sends the autosampler's model-specific serial commands, and turns the
 * replies into shared instrument state. Most classes pair a static validCommandElements check on
 * the caller's tokens with a constructor that keeps the arguments it needs. SubmitForTransmission
 * then builds CommandAsTransmitted, ending in a carriage return, and hands the command to
 * pComm.insertNewCmd. Where a class overrides AnalyzeInstrumentResponse, it reads
 * ResponseAsReceived, updates p7x00_DLL.instSpecific or logs the reply, sets AnalysisCompleted and
 * returns the base class's result. Motion commands chain a GETPOS query before they are queued.
 */
using System;
using System.Linq;
using Talrenix.Mirario;
using TALRENIX.Mirario.RS232Comm;
using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.Positioning;
using TALRENIX.Mirario.lineTestSpace;
using TALRENIX.Mirario.segmentedVersionNo_Space;
using System.Text.RegularExpressions;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
  /// <summary>
  /// X, Y, Z and W index the per-axis arrays used below, such as scaling tables, extents and
  /// positions; Count gives the size of a four-axis buffer.
  /// </summary>
  enum AXES
  {
    invalid=-1,
    X=0,
    Y=1,
    Z=2,
    W=3,
    Count=4
  }

  public class SETDVCSTRPARAM : InstCommand
  {
    internal const string ALIAS = "SETDEVICESTRPARAM";
		internal enum function { SetTALRENIX_SerialNo, count };   // The argumentString "SetTALRENIX_SerialNo is
                                                  // specific to the ASX-7000.

    internal static string SerNoAsString = "3";

    /// <summary>
    /// Token positions in the caller's list; count (3) is both the required token count and the
    /// size of the argument array.
    /// </summary>
    internal enum parameter { name, function, serNoString, count };

    internal static int ParameterCount
    { get { return (int)parameter.count; } }

    string[] argument = new string[(int)parameter.count];
    internal SETDVCSTRPARAM(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      // Only a three-token list fills the arguments; with any other count the entries stay null.
      if (tokens.Length == ParameterCount)
      {
        // The transmitted keyword is DEVICESTRPARAM, whatever name token was given.
        argument[(int)parameter.name] = "DEVICESTRPARAM";
        argument[(int)parameter.function] = tokens[(int)parameter.function];
        argument[(int)parameter.serNoString] = tokens[(int)parameter.serNoString];
      }
      queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
    }

    internal static bool validCommandElements(ASX_7000 autosampler, string[] tokens)
    {
      bool validCommandElements_tokens = false;
      // The function token must equal SerNoAsString ("3").
      if (tokens.Length == ParameterCount && tokens[(int)parameter.function].Equals(SerNoAsString))
      {
        string escapedSerNo;
        // Each '-' becomes "/_" because '-' separates fields in the transmitted text, and the
        // escaped form may be at most 16 characters: "AB-12" becomes "AB/_12" (6). The token array
        // is changed in place, so the constructor receives the escaped serial number.
        if ((escapedSerNo = tokens[(int)parameter.serNoString].Replace("-", "/_")).Length <= 16)
        {
          tokens[(int)parameter.serNoString] = escapedSerNo;
          validCommandElements_tokens = true;
        }
      }

      return validCommandElements_tokens;
    }

    internal override void SubmitForTransmission()
    {

      // With function "3" and serial "AB/_12" this gives "DEVICESTRPARAM=3-AB/_12\r".
      CommandAsTransmitted = argument[(int)parameter.name] + "=" + argument[(int)parameter.function]
                             + "-" + argument[(int)parameter.serNoString] + "\r";
      queueForTransmission(this);
    }

    protected override string AnalyzeInstrumentResponse()
    {
      Match match;
      string response = string.Empty;

      // A coded error is turned into the text of its code's table; an uncoded one is logged with its
      // carriage returns removed.
      if (common.rgxErrorResponse.IsMatch(ResponseAsReceived))
      {
        if ((match = common.errCodeCapture.Match(ResponseAsReceived)).Success)
        {
          response = common.ErrorText(match);
        }
        else
          response = common.CR_digraph.Replace(ResponseAsReceived, string.Empty);

        // The error text is only logged; whatever the reply, the base class's result is returned
        // below.
        Autosampler.p7x00_DLL.events.sequesterCallToLogger("\nInstrument reports a DEVICESTRPARAM error ...\n\""
                            + response + "\"");
      }

      AnalysisCompleted = true;
      return instanceAppropriate_SerialPortResponse();
    }
  }

  public class SETINJO : InstCommand
  {
    internal const string ALIAS = "SETINJO";
    /// <summary>
    /// Five tokens: name, injector port, then X, Y and Z in micrometres.
    /// </summary>
    internal static int ParameterCount { get { return 5; } }

    string injectorPort { get; set; }
    string[] argument;

    /// <summary>
    /// Axis labels in token order, used to look up each coordinate's extent.
    /// </summary>
    static internal string[] designatedCoordinate = { "X", "Y", "Z" };

    internal SETINJO(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {
      // Each micrometre value is divided by its axis's InjectorPortScaling entry with integer
      // division, so any remainder is dropped; with a divisor of 10, 12345 is sent as 1234.
      argument = new string[] { (int.Parse(tokens[2]) / scaling.InjectorPortScaling[0]).ToString(),
                                (int.Parse(tokens[3]) / scaling.InjectorPortScaling[1]).ToString(),
                                (int.Parse(tokens[4]) / scaling.InjectorPortScaling[2]).ToString() };
      // The port token is sent as given; validCommandElements has already checked it.
      injectorPort = tokens[1];
      queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
    }

    internal override void SubmitForTransmission()
    {

      CommandAsTransmitted = CmdName + "=" +
                              injectorPort + "-" +
                              argument[0] + "-" + argument[1] + "-" + argument[2] + "\r";
      queueForTransmission(this);
    }

    internal static bool validCommandElements(ASX_7000 autosampler, string[] tokens)
    {
      bool isValidCommmandElement = false;
      int injectorCount = autosampler.injectorCount;
      int tokIdx = 2;
      int fieldIdx = 0;

      // The port must be one digit within the range 0 to injectorCount, and an instrument
      // reporting no injectors rejects the command outright.
      if (tokens.Length == ParameterCount &&
         injectorCount > 0 &&
         common.valid_Single_Digit.IsMatch(tokens[1]) &&
         common.inRange(int.Parse(tokens[1]), 0, injectorCount))
      {
        // Tokens 2, 3 and 4 are checked against the X, Y and Z extents in turn; fieldIdx moves in
        // step with tokIdx.
        for (tokIdx = 2; tokIdx < tokens.Length; ++tokIdx)
        {
          if (!common.one_to_ten_digits.IsMatch(tokens[tokIdx]))
            break;

          if (!common.inRange(int.Parse(tokens[tokIdx]), 0,
                              autosampler.extentOf_Axis_In_Micrometers(designatedCoordinate[fieldIdx++])))
            break;
        }
        // A break leaves tokIdx short of the token count, so the command is valid only if every
        // coordinate passed.
        isValidCommmandElement = (tokIdx == tokens.Length);
      }
      return isValidCommmandElement;
    }

    protected override string AnalyzeInstrumentResponse()
    {
      int[] ReportedIJ_Position = new int[argument.Length];
      int[] injPortScaling = scaling.InjectorPortScaling;

      // The stored position is rebuilt from the sent arguments, not read from the reply, so it
      // keeps the truncation: 12345 sent as 1234 with a divisor of 10 is recorded as 12340.
      if (!ASX_7x00ResponseIndicates_ERROR())
      {
        ReportedIJ_Position[(int)AXES.X] = (int.Parse(argument[(int)AXES.X]) * injPortScaling[(int)AXES.X]);
        ReportedIJ_Position[(int)AXES.Y] = (int.Parse(argument[(int)AXES.Y]) * injPortScaling[(int)AXES.Y]);
        ReportedIJ_Position[(int)AXES.Z] = (int.Parse(argument[(int)AXES.Z]) * injPortScaling[(int)AXES.Z]);
        Autosampler.p7x00_DLL.instSpecific.injectorPortPosition = new Position(ReportedIJ_Position);
      }

      AnalysisCompleted = true;
      return instanceAppropriate_SerialPortResponse();
    }
  }

  public class SETSPD : InstCommand
  {
    internal const string ALIAS = "SETSPD";
    /// <summary>
    /// Token positions: name, XY speed, ZW speed, then the retain/discard flag; count is 4.
    /// </summary>
    enum parameter { name, xySpd, zwSpd, newDefault, count };
    internal enum retentionState { discard, retain };

    /// <summary>
    /// truth accepts exactly "1" or "t"; the long form accepts exactly "retain".
    /// </summary>
    static Regex truth = new Regex(@"^[1t]$"),
                 retain_LongForm = new Regex(@"^retain$");
    /// <summary>
    /// Firmware below this version is checked with a different single-digit speed range; see
    /// validCommandElements.
    /// </summary>
    static SegmentedVerNo threshold = new SegmentedVerNo("1.3.0");

    /// <summary>
    /// Indexed by the parameter enum, so slot 0 (name) is never filled and only the two speed slots
    /// are used.
    /// </summary>
    string[] segments = new string[(int)parameter.count - 1];
    int tmpDefault;

    internal const int modeLowerLimit = 0, modeUpperLimit = 4;

    internal static int requiredParameterCount { get { return (int)parameter.count; } }
    internal bool constructedProperly;

    parameter spdIdx;

    // The retain or not retain setting is new to ASX-7500-2; the ASX-7x00 command sets follow-on parameter
    // type will vary [yet be acceptable] depending upon which version of the firmware revision number appears on
    // the box.  The SETSPD class's command syntax parsing is thus open to two types AND retain,discard are synonyms ...
    public SETSPD(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      // Stays false unless the flag token has one of the two accepted lengths.
      constructedProperly = false;
      
      // Copies the trimmed XY and ZW speed tokens into segments[1] and segments[2].
      for (spdIdx = parameter.xySpd; spdIdx <= parameter.zwSpd; ++spdIdx)
        segments[(int)spdIdx] = tokens[(int)spdIdx].Trim();

      string NewDefault;

      // A one-character flag retains only for "1" or "t"; any other single character discards.
      if ((NewDefault=tokens[(int)parameter.newDefault]).ToLower().Length == 1)
      {
        tmpDefault = truth.IsMatch(NewDefault) ? (int)retentionState.retain : (int)retentionState.discard;
        constructedProperly = true;
      }
      else
        if (NewDefault.Length >= 5 && NewDefault.Length <= 6)
        {
          tmpDefault = retain_LongForm.IsMatch(NewDefault) ? (int)retentionState.retain : (int)retentionState.discard;
          constructedProperly = true;
        }
        else
        {/* This SHOULD be an unreachable piece of code - throw assert */
          // For any other length, all tokens are joined with spaces and logged, and tmpDefault is
          // left unset.
          NewDefault = string.Empty;

          foreach (string sourceToken in tokens)
            NewDefault += sourceToken + " ";

          UI_ptr.protectedLoggerCall("\n\nSETSPD OPERAND FAILURE: \"" + NewDefault + "\"\n\n");
        }
    }

    internal static bool validCommandElements(ASX_7000 UI_ptr, string[] tokens)
    {
      bool validCommandElements_tokens = false;
      string NewDefault, token;
      parameter overallIdx;

      // The instrument's dotted firmware version decides which single-digit range the speed tokens
      // must match.
      Regex validModalityRgx = (new SegmentedVerNo(UI_ptr.dottedVersionNo) < threshold) ?
                               common.validSingleDigit_LIMITED_1_6 : common.validSingleDigit_LIMITED_0_4;

      if (tokens.Length == (int)parameter.count)
      {
        for (overallIdx = parameter.xySpd; overallIdx <= parameter.zwSpd; ++overallIdx)
        {
          token = tokens[(int)overallIdx].Trim();
          // Only one-character speed tokens are tested against the range pattern here.
          if (token.Length == 1 && !validModalityRgx.IsMatch(token))
            break;
        }

        // When the loop runs to the end, overallIdx moves one past zwSpd onto newDefault, so this
        // test means no speed token failed.
        if (overallIdx.Equals(parameter.newDefault))
        {
          // Flags that are neither one character nor five to six characters long leave the result
          // false.
          if ((NewDefault = tokens[(int)parameter.newDefault]).ToLower().Length == 1)
            validCommandElements_tokens = common.validSingleCharBool.IsMatch(NewDefault);
          else if (NewDefault.Length >= 5 && NewDefault.Length <= 6)
            validCommandElements_tokens = common.firmwareRetention.IsMatch(NewDefault);
        }
      }
      /* else { A KNOWN TOKEN-COUNT DEFICIENCY }     */
      return validCommandElements_tokens;
    }

    internal override void SubmitForTransmission()
    {
      // Fields are joined with '-' right after the name, and the flag goes out as its numeric
      // retention value: speeds 3 and 2 with "retain" give "SETSPD-3-2-1\r".
      CommandAsTransmitted = CmdName + "-" + segments[(int)parameter.xySpd] + "-" +
                              segments[(int)parameter.zwSpd] + "-" + tmpDefault + "\r";
      Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
    }
  }

  public class SetPassThruTimeOut : InstCommand
  {
    internal const string ALIAS = "SETTIMEOUT";
    enum parameter { name, delayTime, count };

    internal static int ParameterCount { get { return (int)parameter.count; } }

    /// <summary>
    /// The accepted delay range is 1 to 255.
    /// </summary>
    internal static int delayTimeRange_LoLimit { get { return 1; } }
    internal static int delayTimeRange_HiLimit { get { return 255; } }

    string delayTime;
    internal SetPassThruTimeOut(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      delayTime = tokens[(int)parameter.delayTime];
    }

    internal static bool validCommandElements(string[] tokens)
    {
      bool validCommandElements_Tokens = false;

      if (tokens.Length == ParameterCount && common.one_to_ten_digits.IsMatch(tokens[(int)parameter.delayTime]) &&
          common.inRange(int.Parse(tokens[(int)parameter.delayTime]), delayTimeRange_LoLimit, delayTimeRange_HiLimit))
      {
        validCommandElements_Tokens = true;
      }
      return validCommandElements_Tokens;
    }

    internal override void SubmitForTransmission()
    {
      // A name token of SETTIMEOUT and a delay of 30 give "SETTIMEOUT=30\r".
      CommandAsTransmitted = CmdName + "=" + delayTime + "\r";
      Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
    }
  }

  public class SN : InstCommand
  {
    internal const string ALIAS = "SN";
    /// <summary>
    /// Set form: name, the constant "1", serial number; a lone name token is the query form.
    /// </summary>
    enum parameter { name, constant1, serNo, count };
    internal static int ParameterCount { get { return (int)parameter.count; } }

    static string constant1 = "1", escapedUnderscore = "/_";
    static int serNoCharCntLimit = 16;

    string argument;

    internal SN(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      if (tokens.Length == 1)// ONLY true when the query variant (command name + the trailing <CR>) is issued
        argument = string.Empty;
      else
        argument = "=" + constant1 + "-" + tokens[(int)parameter.serNo].Replace("-", escapedUnderscore);

      queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
    }

    internal static bool validCommandElements(string[] cmdTokens)
    {
      bool validCommandElements_Tokens = false;
      MatchCollection dashMatches;

      Regex dashMatcher = new Regex(@"-");

      if (cmdTokens.Length == 1)
      {
        validCommandElements_Tokens = true;
      }
      else
        if (cmdTokens.Length == (int)parameter.count &&
            cmdTokens[(int)parameter.constant1].Equals(constant1))
        {
          dashMatches = dashMatcher.Matches(cmdTokens[(int)parameter.serNo]);
          // The length plus the number of dashes equals the escaped length, because each '-' grows
          // by one character: "AB-12" counts 5 + 1 = 6, which must lie between 1 and 16.
          if (common.inRange(cmdTokens[(int)parameter.serNo].Length + dashMatches.Count, 1, serNoCharCntLimit))
          {
            // A serial that already contains "/_" is refused, so every "/_" sent stands for an
            // escaped dash.
            validCommandElements_Tokens = !cmdTokens[(int)parameter.serNo].Contains(escapedUnderscore);
          }
        }

      return validCommandElements_Tokens;
    }


    internal override void SubmitForTransmission()
    {

      // The query form sends just "SN\r".
      CommandAsTransmitted = CmdName + argument + "\r";

      queueForTransmission(this);
    }

    protected override string AnalyzeInstrumentResponse()
    {
      if (ResponseAsReceived.StartsWith("Error:"))
      {
        Autosampler.p7x00_DLL.events.sequesterCallToLogger("\nInstrument reports a SET_SerNo error ... (" + ResponseAsReceived + ": " + CommandAsTransmitted + "\n");
      }
      else
      {//strip the trailing <cr> ...
		 
        // Any reply not starting with "Error:" is stored as the user serial number, minus its
        // final character.
        Autosampler.p7x00_DLL.instSpecific.USER_SerNo = ResponseAsReceived.Substring(0, ResponseAsReceived.Length - 1); //USER_SerNo is a 7500-2 exclusive
		}

      AnalysisCompleted = true;
      return instanceAppropriate_SerialPortResponse();
    }
  }


  public class SET_VALVE : InstCommand
  {
    internal const string ALIAS = "INJ_SET";
    enum parameter { name, valveNo, valvePos, count };

    internal static int ParameterCount { get { return (int)parameter.count; } }

    string valveNo;
    string valvePos;

    internal SET_VALVE(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      valveNo = tokens[(int)parameter.valveNo];
      valvePos = tokens[(int)parameter.valvePos];
      
      queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
    }

    internal static bool validCommandElements(string[] cmdTokens)
    {
      bool isValidCommandElement = false;
      int valveNo;

      // The valve number must parse as 1 to 4, and the position must match the single 0-or-1
      // pattern.
      if (cmdTokens.Length == ParameterCount && 
          int.TryParse(cmdTokens[(int)parameter.valveNo], out valveNo) &&
          common.inRange(valveNo, 1, 4) &&
          common.either_Digit_0_OR_1.IsMatch(cmdTokens[(int)parameter.valvePos]))
      {
        isValidCommandElement = true;
      }
      return isValidCommandElement;
    }

    internal override void SubmitForTransmission()
    {

      // Valve 2 at position 1 gives "INJ_SET=2-1\r" when the name token is INJ_SET.
      CommandAsTransmitted = CmdName + "="
                              + valveNo + "-"
                              + valvePos + "\r";
      queueForTransmission(this);
    }

    protected override string AnalyzeInstrumentResponse()
    {
      // The instrument's reply is replaced with "OK:\r" before the base class handles it, so this
      // command never reports an instrument error.
      ResponseAsReceived = "OK:\r";
      AnalysisCompleted = true;
      return instanceAppropriate_SerialPortResponse();
    }

  }

  public class STATUS : InstCommand  /* GUI STATUS BAR */
  {
    internal const string ALIAS = "STATUS";
    private string status_7K //possible overkill ...
    {
      get;
      set;
    }

    /// <summary>
    /// These three texts are the only values this class writes to PrevCmdSuccessful.
    /// </summary>
    const string InProgress = "Operation In Progress";
    const string cmdFailed = "FAILED";
    const string cmdSuccessful = "Successful";

    internal static int ParameterCount { get { return 1; } }

    internal STATUS(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {// it's an "in-process" indicator until such point as the task is actually finished ...
      // The status reads as in progress from construction until a reply is analysed.
      Autosampler.p7x00_DLL.instSpecific.PrevCmdSuccessful = InProgress;
    }

    protected override string AnalyzeInstrumentResponse()
    {
      // resultCode==(0|1) ? 0=Operation in Progress 1=prev_cmd_successful;
      if (!ASX_7x00ResponseIndicates_ERROR())
      {
        // Only the reply's first character is read: '1' means success, 'E' means failure and '0'
        // means still in progress; any other character leaves the status unchanged.
        switch ((status_7K = ResponseAsReceived[0].ToString())[0])
        {
          case '1':
            Autosampler.p7x00_DLL.instSpecific.PrevCmdSuccessful = cmdSuccessful;
            break;
          case 'E':
            Autosampler.p7x00_DLL.instSpecific.PrevCmdSuccessful = cmdFailed;
            break;
          case '0':
            Autosampler.p7x00_DLL.instSpecific.PrevCmdSuccessful = InProgress;
            break;
        }
      }
      AnalysisCompleted = true;
      return instanceAppropriate_SerialPortResponse();
    }
  }




  public class UP : InstCommand
  {
    internal enum parameter { name, count };
    /// <summary>
    /// Hides the base class's ParameterCount; count is 1, so only the bare command name is
    /// accepted.
    /// </summary>
    new internal static int ParameterCount { get { return (int)parameter.count; } }

    internal const string FORMAL_NAME = "UP",
                          W_VARIANT = "WUP", ALIAS = FORMAL_NAME;

    /// <summary>
    /// Kept so that SubmitForTransmission can call FollowOn_Procedure on the instrument object.
    /// </summary>
    Talrenix.Mirario.ASX_7000 dvcSpecific;

    internal UP(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      dvcSpecific = UI_ptr;
    }

    internal static bool validCommandElements(string[] tokens)
    {
      bool validCommand = false;

      if (tokens.Length == (int)parameter.count)
        validCommand = true;

      return validCommand;
    }

    internal override void SubmitForTransmission() // UP or WUP (w.r.t. W-favorability) ...
    {
      // WUP is sent only when a W axis is installed; otherwise, or for any other name, nothing is
      // queued.
      if (CmdName.Equals(FORMAL_NAME) || (CmdName.Equals(W_VARIANT) && Autosampler.W_axis_installed))
      {
        CommandAsTransmitted = CmdName + "\r";

        InstCommand followOn;

        // The follow-on procedure runs before this command is queued.
        dvcSpecific.FollowOn_Procedure(this, out followOn, GETPOS_tokens);

        Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
      }
    }
  }

  public class DNZ : InstCommand
  {
    /// <summary>
    /// DNZ validates all four names, and CommandFactory builds a separate class for each one.
    /// </summary>
    internal const string ALIAS = "DNZ", HR_NAME = "HRDNZ", UP_NAME = "UPZ", HR_UP_NAME = "HRUPZ";
    enum parameter { name, distance, count };
    new internal static int ParameterCount { get { return (int)parameter.count; } }

    static int Z_axis = (int)AXES.Z;
    /// <summary>
    /// A name starting with this prefix selects the high-resolution scaling multiplier.
    /// </summary>
    static string Hi_Rez_command = "HR";

    string displacement;

    internal DNZ(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;

      displacement = tokens[(int)parameter.distance];
    }

    /* Instantiate the correct object ... */
    internal static InstCommand CommandFactory(ASX_7000 UI_ptr, string[] tokens)
    {
      InstCommand theFactoredCommand = null;

      if (tokens[(int)parameter.name].Equals("UPZ"))     // Default inject surface height
        theFactoredCommand = new UPZ(UI_ptr, tokens);
      else
        if (tokens[(int)parameter.name].Equals("DNZ"))   // Default swap surface height
          theFactoredCommand = new DNZ(UI_ptr, tokens);
        else
          if (tokens[(int)parameter.name].Equals("HRUPZ"))   // Hi Resolution Inject
            theFactoredCommand = new HRUPZ(UI_ptr, tokens);
          else
            if (tokens[(int)parameter.name].Equals("HRDNZ"))   // Hi Resolution Swap
              theFactoredCommand = new HRDNZ(UI_ptr, tokens);

      return theFactoredCommand;
    }


    internal static bool validCommandElements(ASX_7000 UsrIntfc, string[] tokens, ASX_7000 UI_ptr)
    {
      bool validCommandElements_tokens = false;
      int scalar;
      Match tokenMatch;
      if (tokens.Count() == ParameterCount)
      {
        /*
        * The ASX-7x00 will report its extents along the three canonical axes [XYZ]
        * the ASX-7500 will return a 5-element vector which extrapolates the extents of the W axis as well ..
        */
        int[] extents = UsrIntfc.p7x00_DLL.instSpecific.extents_IN_MicroMeters;
        // Upward moves reduce Z, so their distance is negated.
        bool isUpwardMove = tokens[0].Equals("UPZ") || tokens[0].Equals("HRUPZ");

        scalar = tokens[(int)parameter.name].StartsWith(Hi_Rez_command) ? scaling.MUL_for_eMinus5_To_eMinus6_scalar : scaling.MUL_for_eMinus3_To_eMinus6_scalar;

        if ((tokenMatch = common.one_to_ten_digits.Match(tokens[(int)parameter.distance])).Success)
        {
          int z_delta = (isUpwardMove ? -int.Parse(tokenMatch.Value) : int.Parse(tokenMatch.Value));
          // The target Z (current Z plus the signed distance times the scalar) must stay within 0
          // and the Z extent; with a scalar of 1000, UPZ 3 from Z 5000 targets 2000.
          if (common.inRange(z_delta * scalar + UsrIntfc.p7x00_DLL.instSpecific.instPosition[Z_axis], 0, extents[Z_axis]))
            validCommandElements_tokens = true;
        }
        /* else { same, shared return code }      */
      }
      /* else { A KNOWN DEFICIENCY }     */
      return validCommandElements_tokens;
    }

    internal override void SubmitForTransmission()
    {
      // The distance follows a '-', for example "DNZ-3\r".
      CommandAsTransmitted = CmdName + "-" + displacement + "\r";
      GETPOS chained;

      // A GETPOS is chained with its text set explicitly, so the position is queried after the
      // move; chaining happens before this command is queued.
      chainTo(chained = new GETPOS(Autosampler, GETPOS_tokens));
      chained.CommandAsTransmitted = GETPOS_cmd + "\r";
      queueForTransmission(this);
    }
  }



  /// <summary>
  /// Built only through DNZ.CommandFactory; its tokens are checked by DNZ.validCommandElements,
  /// which recognises this name as a downward high-resolution move.
  /// </summary>
  public class HRDNZ : InstCommand
  {
    internal string displacement;

    internal HRDNZ(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {
      displacement = tokens[1];
    }

    internal override void SubmitForTransmission()
    {
      CommandAsTransmitted = CmdName + "-" + displacement + "\r";
      GETPOS chained;

      chainTo(chained = new GETPOS(Autosampler, GETPOS_tokens));
      chained.CommandAsTransmitted = GETPOS_cmd + "\r";
      Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
    }
  }


  /// <summary>
  /// Built only through DNZ.CommandFactory; DNZ.validCommandElements treats this name as an upward
  /// move, so its distance lowers Z.
  /// </summary>
  public class UPZ : InstCommand
  {
    internal string displacement;

    internal UPZ(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {
      displacement = tokens[1];
    }

    internal override void SubmitForTransmission()
    {
      CommandAsTransmitted = CmdName + "-" + displacement + "\r";

      GETPOS chained;

      chainTo(chained = new GETPOS(Autosampler, GETPOS_tokens));
      chained.CommandAsTransmitted = GETPOS_cmd + "\r";

      Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
    }
  }

  /// <summary>
  /// Built only through DNZ.CommandFactory; DNZ.validCommandElements treats this name as both
  /// upward and high resolution.
  /// </summary>
  public class HRUPZ : InstCommand
  {
    internal string displacement;

    internal HRUPZ(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {
      displacement = tokens[1];
    }

    internal override void SubmitForTransmission()
    {
      CommandAsTransmitted = CmdName + "-" + displacement + "\r";

      GETPOS chained;

      chainTo(chained = new GETPOS(Autosampler, GETPOS_tokens));
      chained.CommandAsTransmitted = GETPOS_cmd + "\r";

      Autosampler.p7x00_DLL.pComm.insertNewCmd(this); 
    }
  }

  public class VER : InstCommand
  {
    internal const string ALIAS = "VER";
    static int requiredParameterCount = 1;

    internal static int ParameterCount { get { return requiredParameterCount; } }

    /// <summary>
    /// Captures, case-insensitively, everything after the vendor phrase up to the first carriage
    /// return; VERSS reuses it.
    /// </summary>
    internal static Regex firmwareVersion = new Regex(@"TALRENIX Technologies (?<firmwareVerno>[^\r]+)", RegexOptions.IgnoreCase);
    MatchCollection firmware;
    bool testInProgress;

    internal VER(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {
      // True only if a second token equals "TestInProgress"; with a single token the && stops
      // before tokens[1] is read.
      testInProgress = tokens.Count() != requiredParameterCount &&
                       tokens[1].Equals("TestInProgress");

      // Takes the device-specific VER pattern from the instrument object as the terminating regex.
      terminatingRegex = UI_ptr.dvcSpecific_VER_Regex;
    }

    protected override string AnalyzeInstrumentResponse()
    {
      string verNO;

      firmware = firmwareVersion.Matches(ResponseAsReceived);

      // The firmware version is set on every reply, to "(N/A)" when the vendor phrase is missing.
      Autosampler.p7x00_DLL.instSpecific.VER_FirmwareVersionNo = verNO = firmware.Count > 0 ? firmware[0].Groups["firmwareVerno"].Value : "(N/A)";

      if (firmware.Count > 0)
      {
        if (firmware[0].Groups["firmwareVerno"].Success)
        {
          // The raw reply is kept only when a version was captured.
          Autosampler.p7x00_DLL.instSpecific.VER_RAWstring = ResponseAsReceived;
        }
      }
      else
        if (Autosampler.p7x00_DLL.events.logger != null)
          Autosampler.p7x00_DLL.events.sequesterCallToLogger("VER Cmd: :  command (seqNo: " + SequenceNumber + ")" + (lineTestInProgress ? "(LineTest)" : "(! LineTest)") + "Failed to find Firmware Version No.");

      AnalysisCompleted = true;

      // The whole raw reply is also passed to the logger when one is attached.
      if (Autosampler.p7x00_DLL.events.logger!= null)
        Autosampler.p7x00_DLL.events.logger(ResponseAsReceived, new EventArgs());
     
      return instanceAppropriate_SerialPortResponse();
    }
  }

  public class VERSS : InstCommand
  {
    internal const string ALIAS = "VERSS";
    static int requiredParameterCount = 1;

    internal static int ParameterCount { get { return requiredParameterCount; } }

    MatchCollection firmware;
    bool testInProgress;

    internal VERSS(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[0], UI_ptr)
    {
      testInProgress = tokens.Count() != requiredParameterCount &&
                       tokens[1].Equals("TestInProgress");

      terminatingRegex = UI_ptr.dvcSpecific_VERSS_Regex;
    }

    protected override string AnalyzeInstrumentResponse()
    {
      string verNO;

      // Unlike VER, a reply without a version leaves VERSS_FirmwareVersionNo unchanged, and the
      // failure goes to the logger directly.
      firmware = VER.firmwareVersion.Matches(ResponseAsReceived);

      if (firmware.Count > 0)
      {
        if (firmware[0].Groups["firmwareVerno"].Success)
        {
          Autosampler.p7x00_DLL.instSpecific.VERSS_FirmwareVersionNo = verNO = firmware[0].Groups["firmwareVerno"].Value;
          Autosampler.p7x00_DLL.instSpecific.VERSS_RAWstring = ResponseAsReceived;
        }
      }
      else
        if (Autosampler.p7x00_DLL.events.logger != null)
          Autosampler.p7x00_DLL.events.logger(CmdName + ": " + " command (seqNo: " + SequenceNumber + ")" + (lineTestInProgress ? "(LineTest)" : "(! LineTest)") + "Failed to find Firmware Version No.", new EventArgs());

      AnalysisCompleted = true;

      if (Autosampler.p7x00_DLL.events.logger != null)
        Autosampler.p7x00_DLL.events.logger(ResponseAsReceived, new EventArgs());

      return instanceAppropriate_SerialPortResponse();
    }
  }


  public class VIALPLACE : InstCommand
  {
    internal const string ALIAS = "VIALPLACE";
    enum parameter { name, tubeno, count };

    /// <summary>
    /// Two tokens mean the tube-number form; three mean the X-Y coordinate form.
    /// </summary>
    static int requiredParameterCount = 2;

    string tubeno;

    public static int ParameterCount
    { get { return requiredParameterCount; } }

    string[] destinationXY_Stgs = new string[2];

    internal VIALPLACE(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      // Tube form keeps tokens[1]; otherwise tokens 1 and 2 are taken as the X and Y strings.
      if (tokens.Length == requiredParameterCount)
        tubeno = tokens[(int)parameter.tubeno];
      else
      {/* X-Y coordinate calling form ... */
        tubeno = string.Empty;

        destinationXY_Stgs[(int)AXES.X] = tokens[(int)AXES.X + 1];
        destinationXY_Stgs[(int)AXES.Y] = tokens[(int)AXES.Y + 1];
      }
    }

    internal static bool validCommandElements(string[] tokens, ASX_7000 UserIntfc)
    {
      bool validCommandElements_Tokens = false;

      /* Dispatch accordingly ... */
      if (UserIntfc.Is_NMR_7600 && tokens.Length == requiredParameterCount)
      {
        if (common.correctTubeNoFormat.IsMatch(tokens[(int)parameter.tubeno]))
          validCommandElements_Tokens = true;
      }
      else
        if (tokens.Length == requiredParameterCount + 1)
        {
          int tokIdx = 1;
          /* So far so good ... */
          int[] unitCoords = new int[(int)AXES.Count];

          // Each coordinate must be one to ten digits and is scaled into unitCoords; Z and W stay
          // 0 for the extent check.
          for (; tokIdx < tokens.Length; ++tokIdx)
          {
            if (!common.one_to_ten_digits.IsMatch(tokens[tokIdx]))
              break;
            unitCoords[tokIdx - 1] = int.Parse(tokens[tokIdx]) *
                                     scaling.MUL_for_eMinus4_To_eMinus6_scalar;  // Conversion 'scalar'
          }

          // Valid only if both coordinates parsed and the scaled point passes the instrument's
          // extent comparison.
          if (tokIdx == tokens.Length && unitCoords.comparesFavorablyToExtents(UserIntfc))
          {
            validCommandElements_Tokens = true;
          }
        }
      /* else { shared return code }     */
      return validCommandElements_Tokens;
    }

    internal override void SubmitForTransmission()
    {
      // Tube 12 gives "VIALPLACE=12\r"; coordinates 100 and 200 give "VIALPLACE=100-200\r".
      string destinationCoordString = !string.IsNullOrEmpty(tubeno) ?
        tubeno : destinationXY_Stgs[(int)AXES.X] + "-" + destinationXY_Stgs[(int)AXES.Y];

      CommandAsTransmitted = CmdName + "=" + destinationCoordString + "\r";

      // tubeno is cleared after the command text is built.
      tubeno = string.Empty;

      InstCommand getPosChained;
      // A GETPOS is chained so the position is read back after the vial move.
      chainTo(getPosChained = new GETPOS(Autosampler, GETPOS_tokens));
      getPosChained.CommandAsTransmitted = GETPOS_cmd + "\r";

      Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
    }
  }


  public class VIALPICK : InstCommand
  {
    internal const string ALIAS = "VIALPICK";
    enum parameter { name, tubeno, count };

    internal static int ParameterCount
    { get { return (int)parameter.count; } }

    string tubeno;
    string[] destinationXY_Stgs = new string[2];

    internal VIALPICK(ASX_7000 UI_ptr, string[] tokens)
      : base(tokens[(int)parameter.name], UI_ptr)
    {
      // Two tokens mean the tube-number form; otherwise tokens 1 and 2 are the X and Y strings.
      if (tokens.Length == ParameterCount)
        tubeno = tokens[(int)parameter.tubeno];
      else
      {/* X-Y coordinate calling form ... */
        tubeno = string.Empty;

        destinationXY_Stgs[(int)AXES.X] = tokens[(int)AXES.X + 1];
        destinationXY_Stgs[(int)AXES.Y] = tokens[(int)AXES.Y + 1];
      }
    }

    internal static bool validCommandElements(string[] tokens, ASX_7000 UserIntfc)
    {
      bool validCommandElements_Tokens = false;

      /* Dispatch accordingly ... */
      if (UserIntfc.Is_NMR_7600 && tokens.Length == ParameterCount)
      {
        if (common.correctTubeNoFormat.IsMatch(tokens[(int)parameter.tubeno]))
          validCommandElements_Tokens = true;
      }
      else
        if (tokens.Length == ParameterCount + 1)
        {
          int tokIdx;
          /* So far so good ... */
          int[] unitCoords = new int[(int)AXES.Count];

          for (tokIdx = 1; tokIdx < tokens.Length; ++tokIdx)
          {
            if (!common.one_to_ten_digits.IsMatch(tokens[tokIdx]))
              break;
            // Each coordinate is scaled the same way as in VIALPLACE before the extent check.
            unitCoords[tokIdx - 1] = int.Parse(tokens[tokIdx]) * scaling.MUL_for_eMinus4_To_eMinus6_scalar;
          }

          if (tokIdx == tokens.Length && unitCoords.comparesFavorablyToExtents(UserIntfc))
          {
            validCommandElements_Tokens = true;
          }
        }
      /* else { known and accounted-for return code }      */
      return validCommandElements_Tokens;
    }

    internal override void SubmitForTransmission()
    {
      // The chained GETPOS is built from a one-element token array holding GETPOS_cmd, not from
      // GETPOS_tokens.
      string[] gpc = { GETPOS_cmd };
      string destinationCoordString;

      destinationCoordString = !string.IsNullOrEmpty(tubeno) ? 
        tubeno : destinationXY_Stgs[(int)AXES.X] + "-" + destinationXY_Stgs[(int)AXES.Y];

      // Tube 12 gives "VIALPICK=12\r"; coordinates 100 and 200 give "VIALPICK=100-200\r".
      CommandAsTransmitted = CmdName + "=" + destinationCoordString + "\r";

      tubeno = string.Empty;

      InstCommand getPosChained;
      chainTo(getPosChained = new GETPOS(Autosampler, gpc));
      getPosChained.CommandAsTransmitted = GETPOS_cmd + "\r";

      Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
    }
  }
}

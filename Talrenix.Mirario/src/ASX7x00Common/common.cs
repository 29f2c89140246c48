/*
 * Gathers the text and timing constants shared across the ASX7x00 code into one static class. It
 * also holds the regular expressions that check outbound command syntax and pick values out of
 * device replies, plus string, char and number extension helpers. Reply text is handled by the
 * Regex fields and by helpers such as ResponseStringIndicates_ERROR, ToReturnType and the
 * errCodeCapture/ErrorText pair, which map numeric codes onto the extendedErrInternalCode and
 * OEM_ErrCodes tables through internalError and OEM_Error. Each static Regex field is built once,
 * at type initialization, and then reused. The only other shared state is a few mutable static
 * fields such as primaryCommPkg and TIMER_interval.
 */
namespace TALRENIX.Mirario.ASX7x00Common {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Management;
    using System.Media;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;

    public static class common {

        internal const string spacerReplace = @"[=,-]";    /* used to eliminate spacers from outbound "dotted" responses ..., */
        /* ... e.g., HOMEY-63 --> HOMEY 63 */

        internal const string nl_OR_cr = @"[\n\r]";

        internal const string GreedySpaces = @"\s+";
        /// <summary>
        /// Two alternatives: whitespace right before a CR, as in "12  \r", or an "OK:"
        /// acknowledgement with optional spaces and its CR, as in "OK: \r".
        /// </summary>
        internal const string TerminatingSpacesAndCR = @"(\s+\r)|(OK:\s*\r)";
        /// <summary>
        /// ResponseStringIndicates_ERROR and ToReturnType test this with StartsWith, so only
        /// replies that begin with "Error:" count; "Error=nn" forms are left to errCodeCapture.
        /// </summary>
        internal const string ErrorResponseInitialChars = @"Error:";
		/// <summary>
		/// Same text as OEM_ErrCodes[1].
		/// </summary>
		internal const string IllegalArguments = @"Error:001 Illegal or missing parameter";


		/// <summary>
		/// None of the argument-list patterns below is anchored, so each finds a parenthesized list
		/// anywhere in the string; this one accepts "()" or "(   )".
		/// </summary>
		internal const string devoidOfArguments = @"\(\s*\)";

		/// <summary>
		/// Exactly three unsigned integers with spaces allowed around each, e.g. "( 10, 20 ,30 )";
		/// a sign or a decimal point makes it fail.
		/// </summary>
		internal const string numericArgs_3 = @"\(\s*\d+\s*,\s*\d+\s*,\s*\d+\s*\)";

        internal const string numericArgs_2 = @"\(\s*\d+\s*,\s*\d+\s*\)";

		/// <summary>
		/// Unlike the two- and three-argument forms, spaces are allowed only before the digits: "(
		/// 5)" matches, "(5 )" does not.
		/// </summary>
		internal const string numericArgs_1 = @"\(\s*\d+\)";

        /// <summary>
        /// A single digit 0, 1 or 2 in parentheses, with optional spaces.
        /// </summary>
        internal const string validSingleDigit_Range_0_2 = @"\(\s*[0-2]\s*\)";


        /// <summary>
        /// An 8.3 file name in parentheses: one to eight word characters, a dot, then one to three
        /// more, e.g. "(LOG_01.TXT)"; \w already covers digits and the underscore.
        /// </summary>
        internal const string validFAT_16 = @"\(\s*[\d\w]{1,8}\.[\d\w]{1,3}\s*\)";

        /// <summary>
        /// Any parenthesized text that contains no ")", including "()".
        /// </summary>
        internal const string argumentsOPTIONAL = @"\([^\)]*\)";

        /// <summary>
        /// One run of word characters in parentheses, with optional spaces, e.g. "( ON )".
        /// </summary>
        internal const string single_ENUM_argument = @"\(\s*[\w_]+\s*\)";



        /*—————————————————————————————*
         *       GENERAL  CONSTANTS    *
         *—————————————————————————————*/

        internal const string CompanyName = "TALRENIX";
        internal const string stdPortCharacteristics = @"8, n, 1";
        internal const string intoLines = "\r";

        internal const string AT_SIGN = "@";
        internal const string CR = "\r";
        internal const string NL = "\n";
        internal const string HYPHEN = "-";
        internal const string AMPERSAND = "&";
        internal const string MinusSign = "-";

        internal const string COMMA = ",";
        internal const string COMMA_SPACE = ", ";


        internal const string closingDoubleQuotes = "\"";


        internal const string singleSpace = " ";
        internal const string EQUAL_SIGN = "=";

		internal const string openParen = "(";
		internal const string closeParen = ")";

        internal const string COLON = ":";

        internal const string DOT = ".";

        internal const string HTAB = "\t";

        internal const string response_Proceed = "Response: Proceed";


        internal const string response_HALT = "Response: HALT!";


        internal const string response_FORMAT_proceed = "Response: FORMAT_ERR";


        internal const string response_DEBUG_HALT = "response_DEBUG_HALT";

        internal const string response_WAIT = "Response: awaitResponse";
        internal const string response_Remove_Chained_Cmds = "RemoveChained";

        internal const string OKresponse = "OK:";

        /*—————————————————————————————*
         *      COMMAND NAME CONSTANTS *
         *—————————————————————————————*/
        internal const string ABS_Name = "ABS";
        internal const string HRABS_Name = "HRABS";
        internal const string VER_Name = "VER";
        internal const string VERSS_Name = "VERSS";
        internal const string MAX_Name = "MAX";
        internal const string HOME_Name = "HOME";
        internal const string WAIT_Name = "WAIT";
        internal const string PMP_Name = "PMP";
        internal const string PMPSPD_Name = "PMPSPD";
        internal const string GETPOS_Name = "GETPOS";
        internal const string Color_Name = "COLOR";
        internal const string RELX_Name = "RELX";
        internal const string RELY_Name = "RELY";
        internal const string RELZ_Name = "RELZ";
        internal const string FC_SOL_Name = "FC_SOL";
        internal const string ErrorDump_Name = "ERRORDUMP";


        internal const string Talrenix                     = "TALRENIX";
        internal const string FYI                       = "FYI ...";
 
        internal const string ON = "ON";
        internal const string OFF = "OFF";

        internal const string MnemonicErr = "instruction mnemonic err";
        internal const string mnemonicText = "Invalid instruction mnemonic parameter detected: ";
        internal const string PMPSPD_paramErr = "PMPSPD:  Unacceptable speed value";
        internal const int MsgForm_SELF_DESTRUCT_in_15_Secs = 15;


        internal const int CmdExecutionArgs_4 = 4;


        internal const string SLT_MethodName = "launchSerialLineTest";

        internal const int serialLineTestArgs_3 = 3;


        internal const int serialLineTestInitiated = 0;


        internal const int serialLineTestTerminated = 1;

        internal const string completionFailure = " failed to complete in allotted time";

        internal const string Z_home = "0";

        internal const string timerExpirationFunctionName = "timerExpirationServiceFunction";

        /*—————————————————————————————*
         *     WARNING MESSAGE TEXT    *
         *—————————————————————————————*/

        internal const string pCommand_NULL =
            "DEBUG:   In COMM.serialPort_DataReceived\n" +
            "         The current instrument command pointer is null\n" +
            "         Has the instrument just powered-up ?";



        internal const string CommLink_FAILURE_announcement = @"Apparent comm-link FAILURE - Continuing testing comm-link viability ...";
        internal const string CommLink_Re_established = @"Comm Link appears to have been re-established: Testing now.";

        internal const string ErrorCaption = @"E R R O R  msg";


        internal const string RS232_Fault = @"RS-232 Connection fault";
        internal const int insertionRequest = 0;
        internal const int removalRequest = 1;
        internal const int acquireIntervalRequest = 2;

        internal const string TestInProgressIndicator = @"TestInProgress";
        internal const string VER_SLT_cmd = @"VER TestInProgress";


        /// <summary>
        /// The same request as VER_SLT_cmd, but in parenthesized form and ending in CR; it passes
        /// IsCmdFormat as "VER" + "(TestInProgress)" + "\r".
        /// </summary>
        internal const string ASX_Format_VER_SLT_cmd = @"VER(TestInProgress)" + CR;


        internal const string AXGETSTATUS_Axis_X = "AXGETSTATUS X";
        internal const string AXGETSTATUS_Axis_Y = "AXGETSTATUS Y";
        internal const string AXGETSTATUS_Axis_Z = "AXGETSTATUS Z";
        internal const string AXGETSTATUS_Axis_W = "AXGETSTATUS W";




        internal const string ErrorDumpCmdName = @"ERRORDUMP";
        internal const string CueNextLineTransfer = @">" + CR;
        internal const string PassThruSymbol = @"\";
        internal const string PipedCmdSysmbol = "|";
        internal const string CR_as_String = CR;
        internal const int commandNameOnly_Count = 1;
	    internal const int command_Arg1_IDX = 1;
	    internal const int CmdName_IDX = 0;
        internal const int cmdSansArguments = 0;
        internal const string retainFaultMemory = "0";
        internal const string clearFaultMemory = "1";

        internal const bool AutoSubmit_TRUE = true;
        internal const bool AutoSubmit_FALSE = false;

        internal const bool ShutdownInProgress = false;


        internal const string Faux_VER_Response = "TALRENIX Technologies ASX-7100 Test V 1.2.5b 26-July-2012, Build 2040,Oct 23 2012" + CR;
        internal const string Faux_GETPOS_Response = "185500,126500,0" + CR;


        internal const double defaultTimerInterval = 100;
	    internal const int secondsToMS = 1000;
	    internal const int MUL_forSecondsToTUs = 10;
	    /// <summary>
	    /// Works out to 1000 / 10 = 100, the same as defaultTimerInterval. A count from the
	    /// *_in_TIMER_Resolution properties times this gives milliseconds:
	    /// seconds_10_in_TIMER_Resolution is 100, and 100 × 100 = 10,000 ms.
	    /// </summary>
	    internal const int MUL_for_TUs_to_MS = secondsToMS / MUL_forSecondsToTUs;

	    /// <summary>
	    /// These constants use seconds_60_IN_SECS before its declaration, which C# allows for
	    /// constants. minute_1_IN_SECS is 60, so minute_30_IN_SECS is 1,800 and MinuteToMS is 60 ×
	    /// 1000 = 60,000.
	    /// </summary>
	    internal const int minute_1_IN_SECS = 1 * seconds_60_IN_SECS;
	    internal const int MinuteToMS = minute_1_IN_SECS * seconds_1_IN_MS;
	    internal const int minute_30_IN_SECS = 30 * minute_1_IN_SECS;
	    internal const int minute_15_IN_SECS = 15 * minute_1_IN_SECS;
	    internal const int minute_10_IN_SECS = 10 * minute_1_IN_SECS;
	    internal const int minute_5_IN_SECS = 5 * minute_1_IN_SECS;

	    internal const int seconds_60_IN_SECS = 60;
	    internal const int seconds_30_IN_SECS = 30;
	    internal const int seconds_15_IN_SECS = 15;
	    internal const int seconds_10_IN_SECS = 10;
	    internal const int seconds_5_IN_SECS = 5;
	    internal const int seconds_1_IN_MS = 1000;
	    internal const int seconds_5_inMS = seconds_5_IN_SECS * seconds_1_IN_MS;

	    /// <summary>
	    /// These are public, unlike the internal constants around them, so code outside this
	    /// assembly can use them; seconds_20_in_MS is built as (10 × 2) × 1000 = 20,000.
	    /// </summary>
	    public const int seconds_60_in_MS = seconds_60_IN_SECS * seconds_1_IN_MS;
	    public const int seconds_30_in_MS = seconds_30_IN_SECS * seconds_1_IN_MS;
	    public const int seconds_20_in_MS = (seconds_10_IN_SECS * 2) * seconds_1_IN_MS;
	    public const int seconds_15_in_MS = seconds_15_IN_SECS * seconds_1_IN_MS;
	    public const int seconds_10_in_MS = seconds_10_IN_SECS * seconds_1_IN_MS;
	    public const int seconds_5_in_MS = seconds_5_IN_SECS * seconds_1_IN_MS;
	    public const int seconds_3_in_MS = 3 * seconds_1_IN_MS;
	    /// <summary>
	    /// These are properties, not constants; each multiplies seconds by MUL_forSecondsToTUs
	    /// (10), so 10, 15 and 20 seconds become 100, 150 and 200.
	    /// </summary>
	    internal static int seconds_10_in_TIMER_Resolution {
	        get { return seconds_10_IN_SECS * MUL_forSecondsToTUs; }
	    }
	    internal static int seconds_15_in_TIMER_Resolution {
	        get { return seconds_15_IN_SECS * MUL_forSecondsToTUs; }
	    }
	    internal static int seconds_20_in_TIMER_Resolution {
	        get { return (seconds_10_IN_SECS * 2) * MUL_forSecondsToTUs; }
	    }
	    /// <summary>
	    /// Mutable statics shared by every caller in the process; TIMER_interval starts at 100, the
	    /// same as defaultTimerInterval, and any change to it is seen by every reader.
	    /// </summary>
	    internal static int TIMER_interval = 100;
	    internal static int remainderOfTimeSlice = 0;

        internal const int Max_XYZW_Speed = 5;
        internal const int Max_PUMP_Speed = 10;
        internal const int Max_PUMP_Speed_VALUE = 1000;
        /// <summary>
        /// DeselectAll and invalidSelection share the value -1.
        /// </summary>
        internal const int DeselectAll = -1;


        internal const int invalidSpeed = 0;
        internal const int invalidSelection = -1;
        internal const int Color_BLACK_Signature = 3;

        internal const int PmpSpdSelect_IDX = 0;
	    internal const int XYspeedSelect_IDX = 1;
	    internal const int ZspeedSelect_IDX = 2;
        internal const int WspeedSelect_IDX = 3;

	    internal const int one = 1;
	    internal const int five = 5;
	    internal const int ten = 10;
	    /// <summary>
	    /// 100e6 is a double literal cast to int, giving 100,000,000; hunnerdMillTenK gives
	    /// 100,010,000, ten thousand more. Both fit well inside int, whose maximum PANIC takes.
	    /// </summary>
	    internal const int hunnerdMill = (int)100e6;
	    internal const int hunnerdMillTenK = (int)100.010e6;
	    internal const int PANIC = int.MaxValue;

	    /// <summary>
	    /// Inclusive at both ends: 5.inRange(0, 5) is true and 6.inRange(0, 5) is false. If lo &gt;
	    /// hi, no value is in range. OEM_Error calls this as a plain static method.
	    /// </summary>
	    public static bool inRange(this int x, int lo, int hi) {
	        return ( (x >= lo) && (x <= hi) );
	    }

	    /// <summary>
	    /// Same inclusive test for doubles; a NaN x fails both comparisons, so it is never in
	    /// range.
	    /// </summary>
	    public static bool inRange(this double x, double lo, double hi) {
	        return ((x >= lo) && (x <= hi));
	    }

	    /// <summary>
	    /// Delegates to ints_n_reals, which is not anchored, so the result is true whenever x
	    /// contains a digit run anywhere, e.g. "v12".
	    /// </summary>
	    public static bool validFloatOrIntFormat(this string x) {
            return ints_n_reals.IsMatch(x);
        }

        /// <summary>
        /// Also an unanchored search: one digit anywhere in x makes it true, and the {1,10} bound
        /// does not limit the length of x.
        /// </summary>
        public static bool validIntFormat(this string x) {
            return Regex.IsMatch(x, @"\d{1,10}");
        }

        /// <summary>
        /// Removes only CR; LF stays, so "12\r\n" becomes "12\n".
        /// </summary>
        internal static string remove_CRs(this string x) {
            return x.Replace(common.CR, string.Empty);
        }

        /// <summary>
        /// True only for exactly "0", "1" or "2", since Axis_Numeric is anchored at both ends.
        /// </summary>
        internal static bool validAxisNumericFormat(this string x) {
            return Axis_Numeric.IsMatch(x);
        }

        /// <summary>
        /// ASCIIEncoding replaces each character above 127 with "?" (byte 63), so such characters
        /// do not survive the conversion.
        /// </summary>
        public static byte[] ToByteArray(this string x) {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(x);
        }

        /// <summary>
        /// On a tie both values are equal, so either is returned; SpdRange uses this pair to order
        /// its bounds.
        /// </summary>
        public static int LESSER_OF(int b, int c) {
            return b > c ? c : b;
        }

        public static int GREATER_OF(int b, int c) {
            return b > c ? b : c;
        }
        /// <summary>
        /// Shared mutable strings, empty until some caller assigns them; every thread and caller
        /// sees the same values.
        /// </summary>
        internal static string primaryCommPkg = string.Empty;
        internal static string passThrough_1 = string.Empty;
        internal static string passThrough_2 = string.Empty;

        /// <summary>
        /// Appends each character's code as lowercase hex with no separator, so "A\r" gives "410d".
        /// A code above 127 is set off as " &gt;xx&lt; ", so "é" (233) gives " &gt;e9&lt; ". "x2"
        /// sets a minimum width, so codes above 255 print more digits.
        /// </summary>
        public static string ToHex(this string x) {
            StringBuilder sb = new StringBuilder();
            short temp;
            for (int i = 0; i < x.Length; i++)
            {
                sb.Append((temp = (short)x[i]) <= 127 ? temp.ToString("x2") : " >" + temp.ToString("x2") + "< ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stops at the first hit: tab, LF and CR pass, while anything IsControlChar or
        /// IsExtendedCharCode flags does not. "ABS\r" is false; a string holding a BEL (7) is true.
        /// </summary>
        internal static bool suspiciousCharPresent(this string x) {
            bool suspicious = false;
            for (int i = 0; i < x.Length; i++) {
                if (IsExtendedCharCode(x[i]) || IsControlChar(x[i])) {
                    suspicious = true;
                    break;
                }
            }
            return suspicious;
        }

        internal static bool IsExtendedCharCode(this char x) {
            return (short)x > 127;
        }

        /// <summary>
        /// Flags DEL (127) and codes 0–31, except tab (9), LF (10) and CR (13).
        /// </summary>
        internal static bool IsControlChar(this char x) {
            short charCode = (short)x;
            return charCode == 127 || (charCode < 32 && charCode != 9 && charCode != 10 && charCode != 13);
        }

        /// <summary>
        /// Case-sensitive test of the start only: "Error:001 ..." is true, while "  Error:001" and
        /// "error:001" are false.
        /// </summary>
        internal static bool ResponseStringIndicates_ERROR(this string ResponseString) {
            return ResponseString.StartsWith(ErrorResponseInitialChars);
        }

        /// <summary>
        /// One character, 0 to 3; the {1} adds nothing beyond the anchors.
        /// </summary>
        internal static Regex acceptable_7K_PortNos = new Regex("^[0123]{1}$");

        internal static Regex Axis_Numeric = new Regex("^[012]$");

        /// <summary>
        /// One axis letter, in either case.
        /// </summary>
        internal static Regex Axis_Text = new Regex(@"^[XxYyZzWw]$");

        internal static Regex Dir_Numeric = new Regex("^[01]$");

        /// <summary>
        /// The four direction words are separate anchored, case-sensitive patterns, so "in" or
        /// "Out" matches none of them.
        /// </summary>
        internal static Regex Dir_Text_in = new Regex("^IN$");

        internal static Regex Dir_Text_inward = new Regex("^INWARD$");

        internal static Regex Dir_Text_out = new Regex("^OUT$");

        internal static Regex Dir_Text_outward = new Regex("^OUTWARD$");

        /// <summary>
        /// Anchored digit counts with no sign: StepsCnt allows 0–99999 and SpeedCnt allows 0–9999.
        /// </summary>
        internal static Regex StepsCnt = new Regex("^\\d{1,5}$");

        internal static Regex SpeedCnt = new Regex("^\\d{1,4}$");

        /// <summary>
        /// The named group holds the status character together with its CR, e.g. "1\r", so a reader
        /// of the group gets two characters.
        /// </summary>
        internal static Regex STATUS_response = new Regex(@"(?<captcha>[01E]" + CR + ")");

        /// <summary>
        /// Captures the first digit run found anywhere in the string.
        /// </summary>
        internal static Regex captchaInteger = new Regex(@"(?<captcha>\d+)");

        /// <summary>
        /// Case-sensitive and unanchored, and it requires the colon, unlike rgxErrorResponse below.
        /// </summary>
        internal static Regex ErrorResponse = new Regex("Error:");

        internal static Regex CR_digraph = new Regex("\r");

        /// <summary>
        /// Captures the code of either error form: "Error=" with one or two digits (the internal
        /// codes) or "Error:nnn" (the codes of OEM_ErrCodes). ErrorText decodes either.
        /// </summary>
        internal static Regex errCodeCapture = new Regex(@"Error(=(?<errorCode>\d{1,2})|:(?<oemCode>\d{1,3}))");

        /// <summary>
        /// Text of a code captured by errCodeCapture, from the table of its form.
        /// </summary>
        internal static string ErrorText(Match code) => code.Groups["oemCode"].Success
            ? OEM_Error(int.Parse(code.Groups["oemCode"].Value))
            : internalError(int.Parse(code.Groups["errorCode"].Value));

        /// <summary>
        /// Each match is one axis letter, "=", and one to five digits, so "X=100 Y=250" yields two
        /// matches.
        /// </summary>
        internal static Regex AxesExtents = new Regex(@"[XYZW]=\d{1,5}");

        /// <summary>
        /// Anchored, with no colon: "COM1" through "COM9999". ExtractComPortName instead expects a
        /// colon and at most three digits.
        /// </summary>
        internal static Regex CommPortCandidate = new Regex(@"^COM\d{1,4}$");

        /// <summary>
        /// Requires a decimal point but allows no digits after it, so "12." and "-0.5" match; a
        /// plain "12" needs FloatDisguisedAsInt below.
        /// </summary>
        internal static Regex ConventionalFloatFormat = new Regex(@"^[+-]?\d{1,10}\.\d{0,15}$");

        internal static Regex FloatDisguisedAsInt = new Regex(@"^[+-]?\d{1,10}$");


        /// <summary>
        /// Splits on "-" or "="; Regex.Split with this pattern turns "HOMEY-63" into "HOMEY" and
        /// "63".
        /// </summary>
        internal static Regex CmdToTokens = new Regex(@"[-=]");
        /// <summary>
        /// Each match is one value of up to six digits that ends in a comma or CR:
        /// Faux_GETPOS_Response, "185500,126500,0\r", yields 185500, 126500 and 0 in turn.
        /// </summary>
        internal static Regex GetPosResult = new Regex(@"(\s*(?<numericVal>\d{1,6})[,\r])");

        /// <summary>
        /// firmwareRetention and retain_OR_erase accept the same two lowercase words; the \b
        /// markers in the latter add nothing inside the anchors.
        /// </summary>
        internal static Regex firmwareRetention = new Regex(@"^(retain|erase)$");

        /// <summary>
        /// Unanchored, so any string containing 0, 1, t or f matches, e.g. "false" or "10".
        /// </summary>
        internal static Regex validSingleCharBool = new Regex(@"[01tf]");

        internal static Regex validSingleDigit_LIMITED_1_6 = new Regex("^[1-6]$");

        internal static Regex validSingleDigit_LIMITED_0_4 = new Regex("^[0-4]$");

        internal static Regex either_Digit_0_OR_1 = new Regex("^[01]$");

        internal static Regex valid_Single_Digit = new Regex("^\\d$");

        /// <summary>
        /// One to ten digits with no sign; a ten-digit value can exceed int.MaxValue, so int.Parse
        /// on a match can still overflow.
        /// </summary>
        internal static Regex one_to_ten_digits = new Regex("^\\d{1,10}$");



        /// <summary>
        /// Digits with optional spaces around them, then CR: " 42 \r" gives numeric "42", and a
        /// reply without the CR does not match.
        /// </summary>
        internal static Regex numericMachineResponse = new Regex(@"\s*(?<numeric>\d+)\s*" + CR);

        /// <summary>
        /// Captures the first 0 or 1 found anywhere in the string.
        /// </summary>
        internal static Regex captureSingleDigit_0_OR_1 = new Regex(@"(?<singleDigit>[01])");

        /// <summary>
        /// ToReturnType takes the first match.
        /// </summary>
        internal static Regex multipleNumerics = new Regex(@"\d+");

        /// <summary>
        /// A closing parenthesis followed by "!" or "?", then either a real CR or the literal text
        /// "(CR)", so ")!\r" and ")?(CR)" both match.
        /// </summary>
        internal static Regex ResponseString = new Regex(@"\)[!?](\(CR\)|" + CR + ")");

        /// <summary>
        /// Only the "?" form, with optional spaces and a real CR; ")?(CR)" does not match.
        /// </summary>
        internal static Regex CmdFailureIndication = new Regex(@"\)\s*\?\s*\r");
        internal static Regex InjectorCount = new Regex("=\\s*7" + CR);
        internal static Regex InjectorPosition = new Regex(@"=\s*8-\d" + CR);
        internal static Regex HardwareConfig = new Regex(@"[=-]\s*1" + CR);
        /// <summary>
        /// Two shapes: a parenthesized count such as "( 25 )", or a minus-signed count such as "
        /// -25 "; a plain "25" matches neither.
        /// </summary>
        internal static Regex NegativeRelativeMotion = new Regex(@"(^\(\s*\d+\s*\)$|^\s*-\d+\s*$)");
        /// <summary>
        /// Anchored to one whole name from the list, so "SX" passes and "SX 1" fails.
        /// AcceptableHome_RelatedNames has no anchors and finds HOME, HOMEX, HOMEY or HOMEZ
        /// anywhere, e.g. inside "HOMEY-63".
        /// </summary>
        internal static Regex Acceptable_AUX_IO_names = new Regex(@"^(\bSX\b|\bSET AUX\b|\bRX\b|\bRESET AUX\b)$");
        internal static Regex AcceptablePumpOnOffNames = new Regex(@"^(\bPN\b|\bPMP ON\b|\bPF\b|\bPMP OFF\b)$");
        internal static Regex AcceptableHome_RelatedNames = new Regex(@"(\bHOME\b|\bHOMEX\b|\bHOMEY\b|\bHOMEZ\b)");

        /// <summary>
        /// Case-insensitive, with the colon optional: "Error:", "ERROR" and "error=12" all match.
        /// </summary>
        internal static Regex rgxErrorResponse = new Regex(@"Error:?", RegexOptions.IgnoreCase);
        /// <summary>
        /// One integer with optional whitespace around it.
        /// </summary>
        internal static Regex correctTubeNoFormat = new Regex(@"^\s*\d+\s*$");
        internal static Regex retain_OR_erase = new Regex(@"^(\bretain\b|\berase\b)$");
        internal static Regex RGX_fracCollectorSolenoidState = new Regex(@"^(\bOFF\b|\bON\b)$");
        internal static char[] NL_and_CR = new char[] { '\n', '\r' };

        internal static string QuestionMark = "?";
        internal static string Exclamation = "!";
        internal static string FaultyCmdString = "?" + CR;
        internal static string XML_ReadErr = "Exception caught while reading XML file: ";
        internal static string XML_WriteErr = "Exception caught while writing XML file: ";
        internal static int fiftyMilliseconds = 50;
        internal static int hundredMilliseconds = 100;
        /// <summary>
        /// Indexed by the one- or two-digit code of an "Error=nn" reply captured by errCodeCapture;
        /// it is read only through internalError, which bounds-checks the index. Index 0 is "No
        /// Error".
        /// </summary>
        private static string[] extendedErrInternalCode = new string[] {
																	"No Error",
																	"Unknown error",
																	"L6470 Speed out of range",
																	"L6470 Invalid direction",
																	"L6470 Invalid device",
																	"L6470 Unimplemented function",
																	"L6470 Max steps=4194304",
																	"L6470 Invalid action",
																	"L6470 Invalid pin state",
																	"L6470 Invalid register",
																	"L6470 Position out of range",
																	"L6470 Axis is busy",
																	"L6470 Acceleration out of range",
																	"L6470 Deceleration out of range",
																	"L6470 Min speed out of range",
																	"L6470 Max speed out of range",
																	"L6470 Full step speed out of range",
																	"L6470 Invalid step mode",
																	"L6470 KvHold out of range",
																	"L6470 KvRun out of range",
																	"L6470 KvAcc out of range",
																	"L6470 KvDec out of range",
																	"L6470 OCDthresh out of range",
																	"L6470 StallThresh  out of range",
																	"L6470 Can't set alarm while busy",
																	"L6470 Value writable during Hi-Z only",
																	"L6470 Value writable only while stopped",
																	"L6470 Wait for not busy timed out",
																	"L6470 Invalid Slew Rate",
																	"L6470 Invalid PWM rate",
																	"CmdPrs invalid command",
																	"CmdPrs invalid character",
																	"CmdPrs too many params",
																	"CmdPrs too few params",
																	"CmdPrs invalid parameter",
																	"SysTime unimplemented function",
																	"SysTime time config failed",
																	"SysTime value out of range",
																	"Motion unimplemented function",
																	"Motion X value out of range",
																	"Motion Y value out of range",
																	"Motion Z value out of range",
																	"Motion W value out of range",
																	"Motion Z movement error",
																	"Motion Z value <0",
																	"Motion out of range",
																	"Motion home movement required",
																	"Motion Z sensor stuck on",
																	"Motion W value < 0",
																	"Pump speed out of range",
																	"Pump unimplemented function",
																	"I2C Timeout.",
																	"Illegal user command.",
																	"Passthrough timeout.",
																	"Checksum error."		};

        /// <summary>
        /// Matches digit runs, optionally preceded by dotted groups and followed by an exponent,
        /// e.g. "3", "12.5", "1.2.5" or "6.02E+23". An exponent needs its sign and one or two
        /// digits, and a leading minus falls outside the match.
        /// </summary>
        public static Regex ints_n_reals = new Regex(@"(?<numerix>(\d+\.)*\d+([Ee][\+-]\d{1,2})?)");
        /// <summary>
        /// Dotted versions with at least one dot and an optional letter suffix; in
        /// Faux_VER_Response it finds "1.2.5b". The pattern is compiled and case-insensitive.
        /// </summary>
        internal static Regex dottedVersionNo = new Regex(@"\b(\d+\.)+\d+[a-z]*\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);


        /*—————————————————————————————*
         *     OEM-Defined Codes as     *
         *        superset of           *
         *    internally-defined codes   *
         *—————————————————————————————*/

        internal static string[] OEM_ErrCodes = {
														    "Error:000 No error Detected", 
														    "Error:001 Illegal or missing parameter",
														    "Error:002 X-axis out of range",
														    "Error:003 Y-axis out of range",
														    "Error:004 Z-axis out of range",
														    "Error:005 Illegal command. Can occur if an I/O command is issued when no I/O card is present.",
														    "Error:006 Internal Error",
														    "Error:007 Movement Error",
														    "Error:008 PLACE-HOLDER - no error detected",
														    "Error:009 PLACE-HOLDER - no error detected",
														    "Error:010 Serial time-out",
														    "Error:011 Maximum W down exceeded (on units with 2 vertical drives)",
														    "Error:012 Maximum Z down exceeded",
														    "Error:013 Maximum Y position exceeded",
														    "Error:014 Maximum X position exceeded",
														    "Error:015 Moving Z-Axis To Home Position",
														    "Error:016 Home movement required",
														    "Error:017 Error moving home",
														    "Error:018 Passthrough command pending",
														    "Error:019 No passthrough command pending",
														    "Error:020 Vial detected in gripper (for models with vial detection)",
														    "Error:021 No vial detected in gripper (for models with vial detection)",
														    "Error:022 PLACE-HOLDER - no error detected",
														    "Error:023 Checksum verify failed",
														    "Error:024 Minimum Z position=0"
													    };

        /// <summary>
        /// internalError(2) returns "L6470 Speed out of range"; a negative or too-large index
        /// returns "pgm Err: bad index: " plus the number instead of throwing.
        /// </summary>
        public static string internalError(int x) {
            return x >= 0 && x < extendedErrInternalCode.Length ? extendedErrInternalCode[x] : "pgm Err: bad index: " + x.ToString();
        }

        /// <summary>
        /// The index equals the three-digit number in each entry, so OEM_Error(7) gives "Error:007
        /// Movement Error"; an index out of range gives an empty string, not an exception.
        /// </summary>
        public static string OEM_Error(int x) {
            return inRange(x, 0, OEM_ErrCodes.Length - 1) ? OEM_ErrCodes[x] : string.Empty;
        }


        /// <summary>
        /// Takes the first three digit runs separated by non-digits, so "ABS(100, 200, 0)" gives {
        /// "100", "200", "0" }. Fewer than three runs gives an empty array, and signs are dropped,
        /// so "-5" reads as "5".
        /// </summary>
        internal static string[] gather_XYZ_arguments(this string cmdStg) {
            string[] xyzArgs = new string[0];
            Regex xyzCapture = new Regex(@"(?<x>\d+)[^\d]+(?<y>\d+)[^\d]+(?<z>\d+)");
            Match query = xyzCapture.Match(cmdStg);
            if (query.Captures.Count > 0) {
                xyzArgs = new string[] { string.Empty, string.Empty, string.Empty };
                xyzArgs[0] = query.Groups["x"].Value;
                xyzArgs[1] = query.Groups["y"].Value;
                xyzArgs[2] = query.Groups["z"].Value;
            }
            return xyzArgs;
        }

        /// <summary>
        /// Two accepted shapes, each ending in exactly one CR. The first is "NAME(args)\r" with any
        /// args, even "()". The second is "NAME(args) word_d\r" with non-empty args and a word
        /// ending in an underscore and one digit, e.g. "ABS(1,2,3) X_1\r". Null or empty gives
        /// false.
        /// </summary>
        internal static bool IsCmdFormat(this string x) {
            bool wellFormed = false;
            Regex plainCmd = new Regex(@"^\s*[A-Za-z0-9_]+\s*\([^\)]*\)\r$");
            Regex suffixedCmd = new Regex(@"^\s*[A-Za-z0-9_]+\s*\([^\)]+\)\s*\w+_\d\r$");
            if (!string.IsNullOrEmpty(x)) {
                wellFormed = plainCmd.IsMatch(x) || suffixedCmd.IsMatch(x);
            }
            return wellFormed;
        }

        /// <summary>
        /// A 25-character string keeps its characters 5 to 24; a string of 20 or fewer characters
        /// comes back unchanged.
        /// </summary>
        internal static string OrLast20Chars(this string x) {
            string tail = x;
            if (tail.Length > 20) {
                tail = x.Substring(tail.Length - 20);
            }
            return tail;
        }

        /// <summary>
        /// Shows each tab as the four characters "(\t)", since the verbatim string keeps the
        /// backslash.
        /// </summary>
        internal static string renderTABsVisible(this string x) {
            return x.Replace(HTAB, @"(\t)");
        }

        /// <summary>
        /// "COM3: data" gives "COM3"; the name must start the string and be followed directly by a
        /// colon, otherwise the result is empty.
        /// </summary>
        internal static string ExtractComPortName(this string x) {
            var comPortPrefix = new Regex(@"^(?<portname>COM\d{1,3}):");
            Match query;
            if ((query = comPortPrefix.Match(x)).Success == false)
            {
                return string.Empty;
            }
            return query.Groups["portname"].Value;
        }

        /// <summary>
        /// Takes the first opening tag's name and looks for "&lt;/name" anywhere, so
        /// "&lt;cfg&gt;&lt;a/&gt;" stays false until "&lt;/cfg" arrives. If there is no opening
        /// tag, the key is empty and any "&lt;/" makes the result true.
        /// </summary>
        internal static bool XML_BlockComplete(this string sourceStg) {
            Regex CaptureXML_Key = new Regex(@"\<(?<key>\w+)");
            return Regex.IsMatch(sourceStg, @"\</" + CaptureXML_Key.Match(sourceStg).Groups["key"].Value);
        }

        /// <summary>
        /// Only replies starting with "Error:" change the result. The first digit run goes to
        /// Enum.Parse, which reads a numeric string as the underlying value, so "Error:007 Movement
        /// Error" yields returnTypes value 7. With no digits the result stays no_error.
        /// </summary>
        internal static global::Talrenix.Mirario.returnTypes ToReturnType(this string x) {
            global::Talrenix.Mirario.returnTypes _returnType = global::Talrenix.Mirario.returnTypes.no_error;
            if (x.StartsWith(ErrorResponseInitialChars)) {
                // match on captured syntax confirms return-value is a recognized return-type, or assume no-error
                Match t;
                if ((t = multipleNumerics.Match(x)).Success) {
                    _returnType = (global::Talrenix.Mirario.returnTypes)Enum.Parse(typeof(global::Talrenix.Mirario.returnTypes), t.Groups[0].Value);
                }
            }
            return _returnType;
        }


        /// <summary>
        /// Joins the tokens with ", ", so { "ABS", "10", "20" } gives "ABS, 10, 20"; an empty array
        /// gives "Empty tokens array".
        /// </summary>
        internal static string ToFailedCommandString(this string[] x) {
            string failedCmd_tokenAssampble = string.Empty;
            if (x.Length == 0) { failedCmd_tokenAssampble = "Empty tokens array"; }

            /* comma-space interlace for cmds that detail sequential commands */
            else {
                int k;
                for (k = 0; k < x.Length - 1; k++) {
                    failedCmd_tokenAssampble += x[k] + COMMA_SPACE;
                }
                failedCmd_tokenAssampble += x[k];
            }
            return failedCmd_tokenAssampble;
        }


        private static int[] NumericConversionbetween_7K_8K = new int[] { 10, 10, 10 };


        /// <summary>
        /// Inserts the current culture's group separator every three digits from the right. 1234567
        /// has length 7, so loopCount starts at 2 and offset at 4, giving "1234,567" and then
        /// "1,234,567". When the length is a multiple of three, one pass is dropped, so 123456 gets
        /// one separator: "123,456".
        /// </summary>
        public static string Prettify(this int x) {
            NumberFormatInfo nfi = Thread.CurrentThread.CurrentCulture.NumberFormat;

            int magnitudeLength = 3;
            StringBuilder insertionMarch = new StringBuilder(x.ToString());
            int offset = insertionMarch.Length - magnitudeLength;
            int loopCount = insertionMarch.Length / magnitudeLength;
            if (insertionMarch.Length % magnitudeLength == 0) {
                loopCount -= 1;
            }

            while (loopCount > 0) {
                insertionMarch = insertionMarch.Insert(offset, nfi.NumberGroupSeparator);
                --loopCount;
                offset -= magnitudeLength;
            }
            return insertionMarch.ToString();
        }

        /// <summary>
        /// Splits the ToString() output on the culture's decimal separator, groups the integer part
        /// as the int overload does, and always emits a fraction. With en-US settings, 1234.5 gives
        /// "1,234.5", and 1500.0, whose ToString has no fraction, gives "1,500.0".
        /// </summary>
        public static string Prettify(this double x) {
            NumberFormatInfo nfi = Thread.CurrentThread.CurrentCulture.NumberFormat; 
            char decimalPoint = nfi.NumberDecimalSeparator[0];

            string[] int_and_FracPortions = x.ToString().Split(decimalPoint);
          
            const int magnitudeLength = 3;

            const int IntegralPortionIndex = 0;
            const int FractionalPortionIndex = 1;

            StringBuilder insertionMarch = new StringBuilder(int_and_FracPortions[IntegralPortionIndex]);
            int offset = insertionMarch.Length - magnitudeLength;

            // store the no. of triplets
            int loopCount = insertionMarch.Length / magnitudeLength;
            if (insertionMarch.Length % magnitudeLength == 0) {
                loopCount -= 1;
            }


            while (loopCount > 0) {
                insertionMarch = insertionMarch.Insert(offset, nfi.NumberGroupSeparator);
                loopCount -= 1;
                offset -= magnitudeLength;
            }
            return insertionMarch.ToString() + nfi.NumberDecimalSeparator +
                (int_and_FracPortions.Length > 1 ? int_and_FracPortions[FractionalPortionIndex] : "0");
        }


        /// <summary>
        /// Accepts only float, double and int, and throws ArgumentException for anything else. For
        /// an int or double called without fracFormatting, C# picks the non-generic overload above,
        /// so this body runs for a float or when the flag is passed. When there is no fraction, no
        /// separator or ".0" is added.
        /// </summary>
        public static string Prettify<T>(this T x, bool fracFormatting = false) where T : struct {
            NumberFormatInfo nfi = Thread.CurrentThread.CurrentCulture.NumberFormat;
            bool haveFractionalPart;

            int magnitudeLength = 3;
            int numeric_IMEs = 0;
            int FracPortionIndex = 1;
            int fixedQuanta = 3;

            if (x is float || x is double || x is int) {
                string[] int_and_FracPortions = x.ToString().Split(nfi.NumberDecimalSeparator[0]);
                haveFractionalPart = int_and_FracPortions.Length > 1;
                string IMEs = int_and_FracPortions[numeric_IMEs];
                string Frac = haveFractionalPart ? int_and_FracPortions[FracPortionIndex] : string.Empty;
                StringBuilder insertionMarch = new StringBuilder(IMEs);
                int offset = insertionMarch.Length - magnitudeLength;
                int loopCount = insertionMarch.Length / magnitudeLength;

                if (insertionMarch.Length % magnitudeLength == 0) {
                    loopCount -= 1;
                }

                while (loopCount > 0) {
                    insertionMarch = insertionMarch.Insert(offset, nfi.NumberGroupSeparator);
                    loopCount -= 1;
                    offset -= magnitudeLength;
                }
                
                // Pads the fraction with zeros to a multiple of three, then puts "_" between the
                // groups: 1234.5 gives Frac "5", then "500", then "1,234.500", and 12.3456 gives
                // "3456", then "345600", then "345_600".
                if ( haveFractionalPart && fracFormatting ) {

                    /* pad with trailing 0's to constitute multiple-of-3 quanta */ 
                        if ((loopCount = Frac.Length % fixedQuanta) > 0) {

                        Frac += "00".Substring(0, fixedQuanta - loopCount); 
                    }
                    int new_frac_length = Frac.Length / fixedQuanta;
                    /* form new fractional part */
                    for (int i = 1; i < new_frac_length; i++) {
                        Frac = Frac.Insert(i * fixedQuanta, "_");
                    }
                        
                    
                }
                return  haveFractionalPart ? insertionMarch + nfi.NumberDecimalSeparator + Frac : insertionMarch.ToString();
            }
            else throw new ArgumentException();
        }
    }
}

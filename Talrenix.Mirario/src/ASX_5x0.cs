using System.Text.RegularExpressions;
using System.Threading;

using TALRENIX.Mirario;
using TALRENIX.Mirario.ASX7x00;
using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.ASX7x00CommandSet;
using TALRENIX.Mirario.Positioning;
using TALRENIX.Mirario.RS232Comm;

using TALRENIX.Mirario.lineTestSpace;

namespace Talrenix.Mirario
{
    public class ASX_5x0 : ASX_7000
    {		
		#region include instrument-specific variables
		private SerialLineTest pSerialLineTest = null;
		#endregion

		private const string ADDITIONAL_CHARACTERS = ".*";


		/// <summary>
        /// instantiate an object to emulate a generic ASX.  This constructor is generally employed to support
        /// testing of component devices such as ASX_7x00_DLL and RS232COMMS_DLL.
        /// The constructor instantiates the same member variables as ASX_7000(venue).
        /// </summary>
		public ASX_5x0() : base()
		{

		}


		/// <summary>
		/// instantiate an object to match the serial-based equipment detected on the comms port specified by 'venue'
		/// </summary>
		/// <param name="venue"></param>
		public ASX_5x0(ConnectionParams venue) : base(venue)
		{			

			// set-up the ASX-depending on whether it's 520-compliant or 560-compliant

			dvcExtentsCmd = new string[] { "MAX" };
			units_Micrometers = " uM\n";

			// Demo connections carry no firmware reply, so the model is only taken from the
			// version string on a real port.
			if (venue.address.Contains("DEMO") == false)
			{
				// The alternation keeps only the first hit: a "5d0-" token plus the rest of its
				// non-space run, or else "std"; with no hit the model and personality stay as the
				// base constructor left them.
				string pattern = "(5\\d0-(?<personality>\\S+)";
				pattern		  += "|std)";
				Regex pRegex = new Regex(pattern);
				Match pMatch = pRegex.Match(venue.FirmwareVersion);

				if (pMatch.Success == true)		// e.g. "ASRom V 4.35   20-Oct-2010, ASX-540-FCFLASH V DY 1.02    19 May 2010"
				{
					deviceModel = venue.dvcPersonality = pMatch.Value; 
				}
			}

			return;
		}///


		private readonly string[] dvcExtentsCmd = new string[] { "MAX" };
		private readonly string units_Micrometers = " uM\n";


		#region REGEX DEVICE MATCHERS

		#region common to all 5x0
		private readonly static string ASX_520_VERSS_PATTERN = string.Format("Talrenix Technologies ASFLASH V (?<{0}>\\d+\\.\\d+) (?<{1}>.*), ", "version", "model") +
																		   "(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4}).*";
		private readonly static string ASX_560_VERSS_PATTERN = string.Format("TALRENIX Technologies (?<{0}>(ASX-(140|280|560)|XLR-860) (.*\\s)?)V (?<{1}>\\d+\\.\\d+\\.\\d+) (\\w )?", "model", "version") +
																			 "(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4}).*";
		#endregion


		#region 520-specific
		/// <summary>For the instrument's VER command, if all goes well, returns something like:
		/// {Talrenix Technologies ASROM V 4.20	6-May-2009}
		/// </summary>
		public override Regex dvcSpecific_VER_Regex
		{
			get
			{
				string asx520Ver = "Talrenix Technologies ASROM V \\d+\\.\\d+\\s+(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4})";
				string asx560var = "TALRENIX Technologies (ASX-(140|280|560)|XLR-8) (.*\\s)?V \\d+\\.\\d+\\.\\d+ (\\w )?(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4}), Build \\d+,(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4})";
				string ecofast = "Talrenix Technologies FCFLASH V DX \\d+\\.\\d+\\s+(\\d{1,2}[-/\\s](\\d{1,2}|[A-Za-z]{3})[-/\\s]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4})";
				// An "Error:" reply also satisfies the pattern, so a completed VER command does
				// not by itself mean a version was read; every alternative must end at a carriage
				// return.
				return new Regex(string.Format("({0}|{1}|{2}|{3})\\r", "Error:\\d+ .*", asx520Ver, asx560var, ecofast), RegexOptions.IgnoreCase);
			}///
		}///


		public override Regex dvcSpecific_VERSS_Regex
		{
			get
			{
				return new Regex(string.Format("({0}|{1}|{2})", "Error:\\d+ .*", ASX_520_VERSS_PATTERN, ASX_560_VERSS_PATTERN), RegexOptions.IgnoreCase);
			}///
		}///


		/// <summary>
		/// parse an asx520 VERSS response that looks like:
		///	[ASFLASH V 4.29 ASX-520, 24-May-2010 24-May-2010 14:57:16]
		/// </summary>
		public static Regex Asx520InstrumentDetector
		{
			get
			{
				return new Regex(string.Format("{0}", ASX_520_VERSS_PATTERN), RegexOptions.IgnoreCase);
			}///
		}///


		/// <summary>
		/// parse an ASX560 (or 560-compliant) VERSS response that looks like:
		///	[TALRENIX Technologies ASX-500 V 1.02.12 ASREF: 09/30/09, Build 299, ECOFAST: 07/15/09, 22-Dec-2009 14:42:46]
		/// </summary>
		public static Regex Asx560InstrumentDetector
		{
			get
			{
				return new Regex(string.Format("{0}\\r", ASX_560_VERSS_PATTERN), RegexOptions.IgnoreCase);
			}///
		}///

		/// <summary>
		/// parse an asx520 VERSS response that looks like:
		///	[ASFLASH V 4.29 ASX-520, 24-May-2010 24-May-2010 14:57:16]
		///	or an ASX560 (or 560-compliant) VERSS response that looks like:
		///	[TALRENIX Technologies ASX-500 V 1.02.12 ASREF: 09/30/09, Build 299, ECOFAST: 07/15/09, 22-Dec-2009 14:42:46]
		/// </summary>
		public static Regex InstrumentDetector
		{
			get
			{
				// Combines both VERSS patterns and, unlike Asx520InstrumentDetector, demands a
				// trailing carriage return.
				return new Regex(string.Format("({0}|{1})\\r", ASX_520_VERSS_PATTERN, ASX_560_VERSS_PATTERN), RegexOptions.IgnoreCase);
			}///
		}///
		#endregion

		#endregion



		#region OVERRIDES FOR COMMON API




		#region specific handling for ABS command

		/// <summary>
		/// Updates the recorded position of the motion platform after a motion command.
		/// </summary>
		/// <param name="pCmd">The completed command; HOME, PARK, UP and DOWN update the recorded position.</param>
		internal override void FollowOn_Procedure(InstCommand pCmd, out InstCommand followOn,
											   string[] GETPOS_tokens)
		{			
			followOn = null;
			
			if (pCmd != null)
			{
				// followOn is still null here, so the command is chained to nothing.
				pCmd.chainTo(followOn);
				switch(pCmd.CmdName.ToUpper())
				{
					case "HOME":
						// HOME and PARK both put the arm at the origin on every axis, so the
						// recorded position is reset whole rather than axis by axis.
						p7x00_DLL.instSpecific.instPosition = new Position(0, 0, 0, 0);
						break;
					case "PARK":
						p7x00_DLL.instSpecific.instPosition = new Position(0, 0, 0, 0);
						break;
					case "UP":
						// UP only lifts the probe, so X and Y keep their recorded values.
						p7x00_DLL.instSpecific.instPosition.Set_Z(0);
						break;
					case "DOWN":
						MatchCollection Zmatches;
						Regex zParamExtractor = new Regex("\\d+");
						Zmatches = zParamExtractor.Matches(pCmd.CommandAsTransmitted);
						if (Zmatches.Count == 1)
						{
							// DOWN carries its depth in units that
							// MUL_for_eMinus3_To_eMinus6_scalar converts to micrometres; the
							// recorded Z changes only when the transmitted text holds exactly one
							// digit run, so a command with no number or several numbers leaves Z
							// as it was.
							p7x00_DLL.instSpecific.instPosition.Set_Z(int.Parse(Zmatches[0].Value) * scaling.MUL_for_eMinus3_To_eMinus6_scalar);
						}
						break;
					case "ABS":
					case "ABSOLUTEMOVE":
						// ABS moves record no position here; MetaABS_InstPosition does that from
						// the transmitted parameters.
						break;
				}
			}

			return;
		}///
		internal override string MetaCmdName
		{
			get
			{
				return "ABS";
			}///
		}///


		internal override int[] dvcSpecificMetaMotionScaling
		{
			get { return p7x00_DLL.Scaling.mmTO_ASX_520CompliantABS; }
		}


		internal override void MetaABS_InstPosition(InstCommand pCmd)
		{
			string[] tokens = common.CmdToTokens.Split(pCmd.CommandAsTransmitted);
			// Tokens 1 to 3 are read as X, Y and Z, so anything shorter than
			// ABS_Meta.ParameterCount leaves the position untouched; a token that is not an
			// integer makes int.Parse throw.
			if (tokens.Length >= ABS_Meta.ParameterCount)
			{
				// X and Y arrive in units that MUL_for_eMinus4_To_eMinus6_scalar converts to
				// micrometres, while Z uses the eMinus3 factor, matching DOWN.
				p7x00_DLL.instSpecific.instPosition.Set_X(int.Parse(tokens[1]) * scaling.MUL_for_eMinus4_To_eMinus6_scalar);
				p7x00_DLL.instSpecific.instPosition.Set_Y(int.Parse(tokens[2]) * scaling.MUL_for_eMinus4_To_eMinus6_scalar);
				p7x00_DLL.instSpecific.instPosition.Set_Z(int.Parse(tokens[3]) * scaling.MUL_for_eMinus3_To_eMinus6_scalar);
			}
			return;
		}
		#endregion



		// This property provides for easy comparison to stability conditions.
		public override string HardwareConfigurationString()
		{
			// Each extent ends with " uM\n", so the string has one line per axis.
			return "Extents:"
				+ "\tX .. " + common.Prettify(p7x00_DLL.instSpecific.fullExtent.X) + units_Micrometers
				+ "\tY .. " + common.Prettify(p7x00_DLL.instSpecific.fullExtent.Y) + units_Micrometers
				+ "\tZ .. " + common.Prettify(p7x00_DLL.instSpecific.fullExtent.Z) + units_Micrometers;
		}///


		internal override bool InitializeDevice()
		{
			string[] startupCmd1 = new string[] { "VER", "TestInProgress" };
			InstCommand pStartupCmd;
			ASX_7x00 dvc = p7x00_DLL;
			bool retVal = true;
			pComm = p7x00_DLL.pComm;
			// The line test sends VER every 60000 ms, as on the 7x00.
			pSerialLineTest = new SerialLineTest(60000, SLT_Candidate.VER, p7x00_DLL.serialLineTestHandler, this);

			// Wait for port to be ready.
			while (!pComm.CommLink_Established)
			{
				Thread.Sleep(common.remainderOfTimeSlice);
			}///

			// Issue VER command.
			pStartupCmd = InstCommand.processUserDesignatedCommand(this, startupCmd1, null, null, true);
			// Each startup command gets 5000 ms; a timeout is logged and makes the result false
			// but does not stop the later steps.
			if (pStartupCmd != null && !pStartupCmd.WaitForCommandCompletion(5000))
			{
				retVal = false;
				if (events.logger != null) { dvc.events.sequesterCallToLogger(pStartupCmd.CmdName + " failed to complete in allotted time"); }
			}///

			// Scaling is set before MAX is sent, so the extents reply is converted with this
			// scaling.
			Scaling = new PostFirmwareVerNo_1p2p4();

			// IF THIS IS AN ASX-560-compliant device, extract X, Y and Z extents for run-time-determined instrument
			pStartupCmd = InstCommand.processUserDesignatedCommand(this, dvcExtentsCmd, null, null, true);
			if (pStartupCmd != null && !pStartupCmd.WaitForCommandCompletion(5000))
			{
				retVal = false;
				if (events.logger != null) { dvc.events.sequesterCallToLogger(pStartupCmd.CmdName + " failed to complete in allotted time"); }
			}///

			return retVal;
		}
		#endregion
	}
}

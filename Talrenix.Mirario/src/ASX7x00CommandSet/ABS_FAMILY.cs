/*
 * Handles single-axis absolute moves (ABSX, ABSY, ABSZ, ABSW) and the two-value ABSXY form.
 * validCommandElements checks each value against the instrument extents. The constructor keeps
 * only the first argument, and SubmitForTransmission sends it with a GETPOS follow-on.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00Common;


namespace TALRENIX.Mirario.ASX7x00CommandSet
{
	public class ABS_FAMILY : InstCommand
	{
		internal const string ABSXY = "ABSXY", X_AXIS = "ABSX", Y_AXIS = "ABSY", Z_AXIS = "ABSZ", W_AXIS = "ABSW";
		internal string[] destinationArgs;

		// Includes count of command NAME
		internal static int ParameterCount
		{
			get { return 2; }
		}


		internal ABS_FAMILY(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens): base(tokens[0], UI_ptr)
		{
			destinationArgs = new string[] {tokens[1]};
		}

		
		internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UserIntfc, string[] tokens)
		{
			bool valid = false;
			bool descriptorPoss_AS5 = false;
			int	 tokensOffset = 1;
		

			// Two tokens (e.g. ABSX 500) pass, or ABSXY with three; the assignment records which
			// form matched.
			if ( (descriptorPoss_AS5 = tokens.Count() == ParameterCount) || ((tokens[0].Equals("ABSXY") && tokens.Count() == ParameterCount + 1)))
			{	Match isNumeric;
				int[] extents = UserIntfc.p7x00_DLL.instSpecific.extents_IN_MicroMeters;
				// The single-axis form takes the axis from the text after the first three
				// characters, so ABSZ parses Z; ABSXY starts at index 0 and advances per value.
				int axis = (descriptorPoss_AS5 ? (int)(AXES)Enum.Parse(typeof(AXES), tokens[0].Substring(3)) : 0);		// Only match X_Y
				int destinationScalar = descriptorPoss_AS5 ? scaling.MUL_for_eMinus5_To_eMinus6_scalar : scaling.MUL_for_eMinus4_To_eMinus6_scalar;

				for (int token=tokensOffset; token < tokens.Count(); token++)
				{	// Confirm the Units of Measure and Magnitudes are valid numerics.
					// A token that does not match as numeric fails the whole command.
					if ((isNumeric = common.multipleNumerics.Match(tokens[token])).Success)
					{	
						// Parses only the matched text and bounds it by the axis extent divided by
						// the form's scalar; any miss stops with false.
						if ( common.inRange(int.Parse(isNumeric.Value), 0, extents[axis++] / destinationScalar))
						{	valid = true;
						}
						else
						{	valid = false;
							break;
						}
					}
					else
					{	valid = false;
						break;
					}
				}
			}
			return valid;
		}

		internal override void SubmitForTransmission()
		{
			// Sends, for example, ABSX-500 and a carriage return.
			CommandAsTransmitted = CmdName + "-" + destinationArgs[0].ToString() + "\r";

			GETPOS call_GETPOS = new GETPOS(Autosampler, GETPOS_tokens);
			chainTo(call_GETPOS);
			call_GETPOS.CommandAsTransmitted = "GETPOS" + "\r";

			Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
		}		
	}
}

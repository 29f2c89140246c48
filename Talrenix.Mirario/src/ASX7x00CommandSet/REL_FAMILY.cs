/*
 * Handles single-axis relative moves named RELX, RELY, RELZ or RELW. Validation records the move's
 * direction in the shared retrogradeMotion flag and finds the axis from the letter after "REL". It
 * then checks that the current position plus the scaled offset stays between 0 and that axis's
 * extent. The constructor reads the same flag to format the offset, and SubmitForTransmission
 * sends the move with a GETPOS chained after it.
 */
using System;
using System.Linq;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class REL_FAMILY : InstCommand
    {
        internal const string X_AXIS = "RELX", Y_AXIS = "RELY", Z_AXIS = "RELZ", W_AXIS = "RELW";
        internal static int ParameterCount { get { return (int)parameter.count; } }

        internal string XY_or_Z;

        internal REL_FAMILY(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            // This relies on validCommandElements having just set retrogradeMotion for this token.
            // When the flag is set, the first character is dropped and the rest is wrapped in
            // parentheses, so "-50" becomes "(50)".
            XY_or_Z = (UI_ptr.p7x00_DLL.instSpecific.retrogradeMotion
                ? "(" + tokens[(int)parameter.REL_Axis].Substring(1) + ")"
                : tokens[(int)parameter.REL_Axis]);
        }

        


        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UsrIntfc, string[] tokens)
        {
            bool conditionsMet = false;
            int i;
            int oneNdxPreceedsArg = 3;
            if (tokens.Count() == ParameterCount)
            {
                // This overwrites the instrument-wide flag that the constructor reads later.
                UsrIntfc.p7x00_DLL.instSpecific.retrogradeMotion = common.NegativeRelativeMotion.IsMatch(tokens[(int)parameter.REL_Axis]);

                System.Text.RegularExpressions.Match rgxMatch;
                int[] upperExtentLimits = UsrIntfc.p7x00_DLL.instSpecific.extents_IN_MicroMeters;

                // Substring(3) of "RELY" is "Y", which Enum.Parse turns into an AXES value. Its
                // integer indexes both the extents and the position.
                i = (int)(AXES)Enum.Parse(typeof(AXES), tokens[(int)parameter.name].Substring(oneNdxPreceedsArg));
                // The numeric part of the offset is parsed without its sign, and the flag supplies
                // the sign.
                if ((rgxMatch = common.multipleNumerics.Match(tokens[(int)parameter.REL_Axis])).Success)
                {
                    // With retrograde motion and digits "50", the test is -50 times the scalar
                    // plus the current axis position, checked by common.inRange against 0 and that
                    // axis's upper extent.
                    if (common.inRange(
                            (UsrIntfc.p7x00_DLL.instSpecific.retrogradeMotion 
                                ?   -Int32.Parse(rgxMatch.Value)
                                :    Int32.Parse(rgxMatch.Value))
                            * TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar
                            + UsrIntfc.p7x00_DLL.instSpecific.instPosition[i],      0, upperExtentLimits[i]))
                        conditionsMet = true;
                }
            }
            return conditionsMet;
        }


        enum parameter
        {
            name,
            REL_Axis,
            count
        }


        internal override void SubmitForTransmission()
        {
           // For example, RELX with "(50)" gives "RELX-(50)\r".
           CommandAsTransmitted = CmdName + "-" + XY_or_Z.ToString() + "\r"; // "REL[XYZ]-ii\r"

            //override Transmission with a followON GETPOS
            InstCommand gpCmd = new GETPOS(Autosampler, GETPOS_tokens);
            chainTo(gpCmd);
            gpCmd.CommandAsTransmitted = "GETPOS\r";
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }

    }
}

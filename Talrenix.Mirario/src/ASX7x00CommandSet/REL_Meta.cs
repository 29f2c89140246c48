/*
 * Moves the instrument by millimetre offsets on up to four axes, as a series of single-axis
 * REL_FAMILY moves. Validation adds each offset to the current position in millimetres, converts
 * the sums to instrument units and checks them against the HRABS extents, returning them as the
 * destination. The constructor converts the offsets alone into per-axis move values.
 * SubmitForTransmission runs one REL_FAMILY move per nonzero axis, waiting for each to finish,
 * then compares the final position with the destination.
 */
using System;
using System.Collections.Generic;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.Positioning;


namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class REL_Meta : InstCommand
    {
        internal const string ALIAS = "RELATIVEMOVE";
        internal static int ParameterCount { get { return (int)parameter.count; } }
        internal static readonly string RelMoveCmdName = "RelativeMove";

        /// <summary>
        /// The order must match the x..w parameters and the xyz_Args indexes, because one index
        /// selects both.
        /// </summary>
        static readonly string[] Axes = new[] {"RELX", "RELY", "RELZ", "RELW", };

        private string[] xyz_Args;
        private int[] relMotionDestination;
        private Talrenix.Mirario.ASX_7000 userIntfc;


        internal REL_Meta(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens, int[] destination)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            List<string> xyz_arglist = new List<string>();
            int mmMultiplier;
            int axisNo = 0;
            // Rounding values and mm-to-unit factors are indexed by axis number, starting at 0 for
            // X.
            var MetaRoundingValues = UI_ptr.p7x00_DLL.Scaling.metaRounding;
            var convertMM_toNumerics = UI_ptr.p7x00_DLL.Scaling.mmTO_verNoCompliantHRABS;

            relMotionDestination = destination;
            userIntfc = UI_ptr;
            for (int i = (int)parameter.x; i < tokens.Length; i++)
            {
                double valueToProcess = Double.Parse(tokens[i]);
                // The rounding takes the sign of the value, and the cast truncates toward zero.
                // With a rounding of 0.005 and a factor of 100, 1.234 gives 123 and -1.234 gives
                // -123.
                mmMultiplier = (int)((valueToProcess + (Math.Sign(valueToProcess) * MetaRoundingValues[axisNo])) * convertMM_toNumerics[axisNo]);
                xyz_arglist.Add(mmMultiplier.ToString());
                axisNo++;
            }
            xyz_Args = xyz_arglist.ToArray();

            terminatingRegex = new System.Text.RegularExpressions.Regex(@"Error:\r|OK:\r");
        }


        internal static bool validCommandElements(string[] tokens, Talrenix.Mirario.ASX_7000 UI_ptr, out int[] destination)
        {
            bool conditionsMet = false;
            string[] RelMoveTokens;
            int res = 0;
            var MetaRoundingValues = UI_ptr.p7x00_DLL.Scaling.metaRounding;
            TALRENIX.Mirario.Positioning.Position currentPosition = UI_ptr.p7x00_DLL.instSpecific.instPosition;
            double[] instPositionInMM = TALRENIX.Mirario.Positioning.PositionRelatedExtensions.PositionInMM(currentPosition);
            var convertMM_toNumerics = UI_ptr.p7x00_DLL.Scaling.mmTO_verNoCompliantHRABS;

            // Allocated before the count check, so the out parameter is assigned even when
            // validation fails.
            destination = new int[4];

            if (tokens.Length == ParameterCount)
            {
                // Five slots in HRABS token layout, with the name slot left empty, so the HRABS
                // extents comparison can check the destination.
                RelMoveTokens = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, };

                for (int i = (int)parameter.x, n = 0; i < tokens.Length; i++, n++)
                {
                    // Unlike the constructor, this adds the rounding without a sign and includes
                    // the current position, so each value is an absolute destination.
                    res = (int)((Double.Parse(tokens[i]) + MetaRoundingValues[n] + instPositionInMM[n]) * convertMM_toNumerics[n]);
                    RelMoveTokens[i] = res.ToString();

                    destination[n] = res;
                }

                conditionsMet = UI_ptr.p7x00_DLL.Scaling.comparesFavorablyTo_HRABS_Extents(RelMoveTokens, UI_ptr);

            }
            return conditionsMet;
        }


        enum parameter
        {
            name,
            x,
            y,
            z,
            w,
            count
        }


        internal override void SubmitForTransmission()
        {
            string relMove;
            InstCommand gpCmd;
            int i = 0;
            for (; i < Axes.Length; i++)
            {
                // Axes whose converted offset is exactly "0" get no move.
                if ((relMove = xyz_Args[i]).Equals("0"))
                    continue;
                // Each single-axis move is validated against the position at that moment, which
                // reflects the earlier axes through their chained GETPOS; a move that fails
                // validation is not sent.
                if (REL_FAMILY.validCommandElements(Autosampler, new[] { Axes[i], relMove }))
                {
                    var rel = new REL_FAMILY(Autosampler, new[] { Axes[i], relMove });
                    rel.chainTo(
                        gpCmd = new GETPOS(Autosampler, GETPOS_tokens));
                    gpCmd.CommandAsTransmitted = "GETPOS\r";
                    rel.SubmitForTransmission();
                    // Waiting here means the next axis is validated against an updated position.
                    rel.WaitForCommandCompletion(rel.CmdExecutionTime);
                }
            }
            // The comparison runs after all axis moves have been waited on.
            successfulMove(userIntfc.p7x00_DLL.instSpecific.instPosition);
            AnalysisCompleted = true;
        }

        private bool successfulMove(Position currentPosition)
        {
            int i;
            string sMsg;
            string errScenario = string.Empty;
            for (i = 0; i < relMotionDestination.Length; i++)
            {
                // The destination is scaled by the same scalar as positions before comparing. The
                // first mismatching axis logs every (requested, actual) pair, shows message 16 and
                // stops the loop.
                if ((relMotionDestination[i] * TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar) != currentPosition[i])
                {
                    for (int j = 0; j < relMotionDestination.Length; j++)
                        errScenario += "\n(" + relMotionDestination[j] + ", " + currentPosition[j] + ")";

                    sMsg = "\nRelative Move metacommand FAILED. Destination (requested, actual) " + errScenario;

                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(sMsg);

                    userIntfc.events.sequesterMessageDisplayRequest(
                        new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[16], "Application Error", common.MsgForm_SELF_DESTRUCT_in_15_Secs });

                    break;
                }
            }
            // True only when every axis matched, because the loop then runs to its end.
            return i == relMotionDestination.Length;
        }
    }
    
    
}

/*
 * Reads the instrument's current position and turns the reply into stored axis values. The reply
 * must have one numeric value per axis, four when the W axis is installed and three otherwise.
 * Each value is scaled into instPosition, which then feeds the position report event and the
 * logger. An error reply or a wrong value count is logged instead, and the stored position stays
 * as it was. PositionAvailableArgs carries one Position as event data.
 */
using System;
using System.Text.RegularExpressions;
using Parallel = System.Threading.Tasks.Parallel;
using System.Timers;
using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.RS232Comm;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    internal class PositionAvailableArgs : EventArgs
    {
        internal Positioning.Position machinePosition;
        internal PositionAvailableArgs(Positioning.Position x)
        {
            machinePosition = x;
        }
    }

    public class GETPOS : InstCommand
    {
        internal const string ALIAS = "GETPOS";
        /// <summary>
        /// GETPOS takes no argument, so its only token is the command name.
        /// </summary>
        static private int requiredParameterCount = 1;
        internal static int ParameterCount { get { return GETPOS.requiredParameterCount; } }

        private enum parameter { name, count }

        internal GETPOS(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            return;
        }

        protected override string AnalyzeInstrumentResponse()
        {
            MatchCollection capturedValue;
            Match errCodePresent;
            string ErrorMsg = String.Empty;
            int posQueryTokenCnt;
            if (ASX7x00Common.common.rgxErrorResponse.IsMatch(this.ResponseAsReceived))
            {
                // When an error code can be captured, it is turned into text. Otherwise the raw
                // reply, with its CR digraphs removed, is logged.
                if ((errCodePresent = ASX7x00Common.common.errCodeCapture.Match(ResponseAsReceived)).Success)
                {
                    ErrorMsg = ASX7x00Common.common.ErrorText(errCodePresent);
                }
                else
                {
                    ErrorMsg = ASX7x00Common.common.CR_digraph.Replace(ResponseAsReceived, string.Empty);
                }
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("\nInstrument reports a GETPOS error ...\n\"" +
                    ErrorMsg + "\"");
            }
            else if ((posQueryTokenCnt = (capturedValue = ASX7x00Common.common.GetPosResult.Matches(ResponseAsReceived)).Count) ==
                ( Autosampler.W_axis_installed ? (int)Specification.DeviceAxes.XYZG_Is_4 : (int)Specification.DeviceAxes.XYZ_Is_3 ))
            {
                // The count has passed its check, so the same variable is reused as the write
                // index, 0 for X through 2 or 3 for the last axis.
                posQueryTokenCnt = 0;
                foreach (Match match in capturedValue)
                {
                    // Each captured integer is multiplied by the scaling scalar, e.g. a value N is
                    // stored as N times MUL_for_eMinus5_To_eMinus6_scalar.
                    Autosampler.p7x00_DLL.instSpecific.instPosition[posQueryTokenCnt] =
                    Int32.Parse(match.Groups["numericVal"].Value) * scaling.MUL_for_eMinus5_To_eMinus6_scalar;
                    posQueryTokenCnt++;
                }

                // The position is reported only when a listener is attached, so no event is queued
                // without one.
                if( Autosampler.p7x00_DLL.events.positionReportEvent != null )
                {
                    Autosampler.p7x00_DLL.events.sequesterPositionReportEvent(
                        Autosampler.p7x00_DLL.instSpecific.instPosition.AsStringArray());
                }

                if (Autosampler.p7x00_DLL.events.logger != null)
                {
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger("GETPOS analysis: instPosition (XYZW): " +
                        Autosampler.p7x00_DLL.instSpecific.instPosition.ToString() + "\n");
                }
            }
            else
            {
                // Here the logged count is the number of values the reply actually had, e.g. 2
                // when 3 or 4 were expected.
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("GETPOS: token cnt failure in response Analysis. TokenCnt: " +
                    posQueryTokenCnt.ToString());
            }
            AnalysisCompleted = true;
            return this.instanceAppropriate_SerialPortResponse();
        }
    }
}

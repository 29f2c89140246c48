/*
 * Asks the instrument for the XY and ZW speeds in effect and stores both on the
 * instrument-specific state. The constructor first sets both to -1, so after analysis a -1 means
 * no valid pair was parsed for this request.
 */
using System;
using System.Text.RegularExpressions;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using ASX7x00Common;
    using RS232Comm;

    public class GETSPD : InstCommand
    {
        internal const string ALIAS = "GETSPD";
        static internal int requiredParameterCount
        {
            get
            {
                return (int)parameter.count;
            }
        }

        private enum parameter { name, count }

        internal GETSPD(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            Autosampler.p7x00_DLL.instSpecific.XYspdInEffect = -1;
            Autosampler.p7x00_DLL.instSpecific.ZWspdInEffect = -1;
        }

        public static bool validCommandElements(string[] tokens)
        {
            // Only the bare command name is accepted; requiredParameterCount gives the same count,
            // 1.
            return tokens.Length == (int)parameter.count;
        }

        protected override string AnalyzeInstrumentResponse()
        {
            MatchCollection capturedValue;
            Match errCodePresent;
            string ErrorMsg = String.Empty;


            // On an error reply the text is logged and both speeds stay at -1.
            if (ASX7x00Common.common.rgxErrorResponse.IsMatch(ResponseAsReceived))
            {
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
            else if ((capturedValue = ASX7x00Common.common.multipleNumerics.Matches(ResponseAsReceived)).Count == 2)
            {
                // Exactly two numbers are required, taken in order as XY then ZW; any other count
                // leaves both at -1.
                Autosampler.p7x00_DLL.instSpecific.XYspdInEffect =
                    Int32.Parse(capturedValue[0].Value);
                Autosampler.p7x00_DLL.instSpecific.ZWspdInEffect =
                    Int32.Parse(capturedValue[1].Value);
            }

            AnalysisCompleted = true;
            // Unlike the other commands here, this returns a fixed reply string whatever the
            // analysis found.
            return "Response: Proceed";
        }
    }
}

/*
 * Asks the instrument to wait a number of seconds. The argument is checked only when the command
 * is submitted: it must be an unsigned integer that passes common.inRange against 0 and 9999. If
 * it passes, "WAIT-n\r" is queued and the expected execution time is set to cover the wait; if
 * not, nothing is queued.
 */
using System;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class WAIT : InstCommand
    {
        internal const string ALIAS = "WAIT";
        internal static int ParameterCount { get { return 2; } }

        private const int overhead_IN_SECS = 5;
        static int[] limits = new[] { 0, 9999 };

        private string argument;

        internal WAIT(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
            argument = tokens[1];

            // SubmitForTransmission queues through this delegate, so it is bound in the
            // constructor.
            queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
        }


        internal override void SubmitForTransmission()
        {
            int waitSeconds;
            if (TALRENIX.Mirario.ASX7x00.Scaling.scaling.unsignedInt.IsMatch(argument))
            {
                if (common.inRange(waitSeconds = Int32.Parse(argument), limits[0], limits[1]))
                {
                    CommandAsTransmitted = CmdName + "-" + argument + "\r"; // "WAIT-n\r"
                    // Five seconds are added to the wait, and the result is in milliseconds; "WAIT
                    // 30" gives 35000.
                    CmdExecutionTime = (overhead_IN_SECS + waitSeconds) * 1000;
                    queueForTransmission(this);
                }
            }
        }


        protected override string AnalyzeInstrumentResponse()
        {
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

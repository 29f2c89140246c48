/*
 * Queries one valve by number and times the round trip. A stopwatch starts when the command is
 * queued and stops when the reply is analyzed, and the elapsed milliseconds are logged.
 */
using System;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using RS232Comm;
    using ASX7x00Common;
    using Talrenix.Mirario;

    public class GET_VALVE : InstCommand
    {
        internal const string ALIAS = "INJ_GET";
        static internal int ParameterCount { get { return 2; } }

        private enum parameter { name, valveNo, count }
        private string argument;

        System.Diagnostics.Stopwatch timer;

        internal GET_VALVE(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            // Parsing and reprinting normalizes the number, so 02 becomes 2.
            this.argument = Int32.Parse(tokens[(int)parameter.valveNo]).ToString();
            queueForTransmission = new transmissionQueueDelegate(Autosampler.p7x00_DLL.pComm.insertNewCmd);
        }

        internal static bool validCommandElements(string[] cmdTokens)
        {
            int userProvidedArg;
            bool retVal = false;
            if ((cmdTokens.Length == (int)parameter.count) &&
                (Int32.TryParse(cmdTokens[(int)parameter.valveNo], out userProvidedArg)))
            {
                // The value is shifted up by one before the range test against 0 and 3, so an
                // argument of -1 is tested as 0 and 2 as 3.
                if ( common.inRange( userProvidedArg + 1, 0, 3 ) )
                {
                    retVal = true;
                }
            }
            return retVal ;
        }

        internal override void SubmitForTransmission()
        {
            this.CommandAsTransmitted = CmdName + "=" + argument + "\r";

            timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            queueForTransmission(this);
        }

        protected override string AnalyzeInstrumentResponse()
        {
            // This relies on SubmitForTransmission having created timer; without a prior submit
            // there is no stopwatch to stop.
            timer.Stop();
            Autosampler.p7x00_DLL.events.sequesterCallToLogger(CmdName + ": elapsed MS => " + timer.ElapsedMilliseconds.ToString());
            AnalysisCompleted = true;
            return this.instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Sends a single 0 or 1 argument to the instrument as NAME=value followed by a carriage return.
 * validCommandElements checks the token shape, the constructor copies the token and binds the
 * queue, and SubmitForTransmission feeds that queue.
 */
using System;
using System.Linq;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using RS232Comm;
    using Talrenix.Mirario;
    using ASX7x00Common;

    public class FcSolCmd : InstCommand
    {
        internal const string ALIAS = "FC_SOL";
        static internal int ParameterCount { get { return 2; } }

        private string argument;

        internal enum fracCollectorSolenoidState { OFF, ON }

        private enum tokensExpected { Name, bool_On, count };

        internal FcSolCmd(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)tokensExpected.Name], UI_ptr)
        {
            // There is no check here, and the argument is sent exactly as given, so it depends on
            // validCommandElements having accepted it.
            argument = tokens[(int)tokensExpected.bool_On];

            queueForTransmission = new transmissionQueueDelegate(Autosampler.p7x00_DLL.pComm.insertNewCmd);
        }

        internal static bool validCommandElements(string[] tokens)
        {
            bool result = false;
            if (tokens.Count() == ParameterCount)
            {
                if (common.either_Digit_0_OR_1.IsMatch(
                    tokens[(int)tokensExpected.bool_On]))
                {
                    result = true;
                }
            }
            return result;
        }

        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "=" + argument + "\r";
            queueForTransmission(this);
        }
    }
}

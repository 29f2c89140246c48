/*
 * Sets the pump speed. Validation needs two tokens, with the second made of digits and passing
 * common.inRange against 0 and 100. The constructor keeps that value and binds
 * queueForTransmission to the communications queue. SubmitForTransmission sends "PMPSPD=n\r"
 * through that delegate.
 */
using System;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class PmpSpdCmd : InstCommand
    {
        internal const string ALIAS = "PMPSPD";
        internal static int ParameterCount { get { return 2; } }

        private string argument = string.Empty;
        private const string sPMPSPD = "PMPSPD";

        readonly Regex rgxPMPSPD_RESPONSE = new Regex(@"^OK:\r$");

        internal PmpSpdCmd(Talrenix.Mirario.ASX_7000 UI_ptr, string[] cmdTokens)
            : base(cmdTokens[0], UI_ptr)
        {
            // The speed is kept as text and sent exactly as typed.
            argument = cmdTokens[1];

            // SubmitForTransmission queues through this delegate, so it must be bound before
            // submission.
            queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
        }

        internal static bool validCommandElements(string[] tokens)
        {
            bool conditionsMet = false;
            // The digit pattern is checked before Int32.Parse sees the token.
            if ((tokens.Length == ParameterCount) &&
                common.one_to_ten_digits.IsMatch(tokens[1]))
            {
                if (common.inRange(Int32.Parse(tokens[1]), 0, 100))
                    conditionsMet = true;   
            }
            return conditionsMet;
        }

        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "="; // "PMPSPD="
            // For example, a speed of 40 gives "PMPSPD=40\r".
            CommandAsTransmitted += argument + "\r";
            queueForTransmission(this);

        }
    }
    
    
    
}

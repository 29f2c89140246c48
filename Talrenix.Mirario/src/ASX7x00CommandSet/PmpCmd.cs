/*
 * Accepts pump on and off commands as one token that must match AcceptablePumpOnOffNames. The
 * class defines no transmission or reply handling of its own.
 */
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class PmpCmd : InstCommand
    {
        internal const string ALIAS = "PMP", PARAM_ON = "PN", PARAM_OFF = "PF";
        internal static int ParameterCount { get { return 1; } }

        private const string sPMP_FORMAT = "PMP {0}\r";

        internal PmpCmd(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {     
        }


        internal static bool validCommandElements(string[] tokens)
        {
            bool conditionsMet = false;
            // The command name is the whole command, so exactly one token is allowed.
            if (tokens.Length == ParameterCount)
            {
                if (common.AcceptablePumpOnOffNames.IsMatch(tokens[0]))
                    conditionsMet = true;
            }
            return conditionsMet;
        }
    }
}

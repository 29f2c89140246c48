/*
 * Builds a command whose command string is PF, the same as the PF class, with no parameters.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PUMP_OFF : Generic_ASX_7000_Command
    {
        public PUMP_OFF()
        {
            commandString = "PF";
            parameters = new List<object>();
        }
    }
}

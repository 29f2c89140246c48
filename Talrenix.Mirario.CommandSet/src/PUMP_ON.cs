/*
 * Builds a command whose command string is PN, the same as the PN class, with no parameters.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PUMP_ON : Generic_ASX_7000_Command
    {
        public PUMP_ON()
        {
            commandString = "PN";
            parameters = new List<object>();
        }
    }
}

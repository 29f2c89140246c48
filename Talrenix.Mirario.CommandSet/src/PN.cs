/*
 * Builds the PN command with no parameters; PUMP_ON yields the same command string.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PN:Generic_ASX_7000_Command
    {
        public PN()
        {
            commandString = "PN";
            parameters = new List<object>();
        }
    }
}

/*
 * Builds the PF command with no parameters; PUMP_OFF produces the same command string.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PF : Generic_ASX_7000_Command
    {
        public PF()
        {
            commandString = "PF";
            parameters = new List<object>();
        }
    }

}

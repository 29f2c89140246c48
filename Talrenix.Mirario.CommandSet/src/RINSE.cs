/*
 * Builds the RINSE command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RINSE : Generic_ASX_7000_Command
    {
        public RINSE()
        {
            commandString = "RINSE";
            parameters = new List<object>();
        }
    }
}

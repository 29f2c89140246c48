/*
 * Builds the PARK command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PARK : Generic_ASX_7000_Command
    {
        public PARK()
        {
            commandString = "PARK";
            parameters = new List<object>();
        }
    }
}

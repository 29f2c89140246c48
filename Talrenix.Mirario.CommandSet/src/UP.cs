/*
 * Builds the UP command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class UP : Generic_ASX_7000_Command
    {
        public UP()
        {
            commandString = "UP";
            parameters = new List<object>();
        }
    }

}

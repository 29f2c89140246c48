/*
 * Builds the WUP command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class WUP : Generic_ASX_7000_Command
    {
        public WUP()
        {
            commandString = "WUP";
            parameters = new List<object>();
        }
    }

}

/*
 * Builds the STATUS command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class STATUS : Generic_ASX_7000_Command
    {
        public STATUS()
        {
            commandString = "STATUS";
            parameters = new List<object>();
        }
    }
}

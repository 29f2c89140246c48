/*
 * Builds the MAX command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class MAX : Generic_ASX_7000_Command
    {
        public MAX()
        {
            commandString = "MAX";
            parameters = new List<object>();
        }
    }

}

/*
 * Builds the HOME command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HOME : Generic_ASX_7000_Command
    {
        public HOME()
        {
            commandString = "HOME";
            parameters = new List<object>();
        }
    }
}

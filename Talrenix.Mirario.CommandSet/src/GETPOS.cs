/*
 * Builds the GETPOS command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class GETPOS : Generic_ASX_7000_Command
    {
        public GETPOS()
        {
            commandString = "GETPOS";
            parameters = new List<object>();
        }
    }
}

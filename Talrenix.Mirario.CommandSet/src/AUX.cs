/*
 * Builds the AUX command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class AUX : Generic_ASX_7000_Command
    {
        public AUX()
        {
            commandString = "AUX";
            parameters = new List<object>();
        }
    }

}

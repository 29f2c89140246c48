/*
 * Builds the HOMEX command with no parameters, leaving an empty parameter list for the base type.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HOMEX : Generic_ASX_7000_Command
    {
        public HOMEX()
        {
            commandString = "HOMEX";
            parameters = new List<object>();
        }
    }

}

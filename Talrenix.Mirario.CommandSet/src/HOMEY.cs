/*
 * Builds the HOMEY command with no parameters, leaving an empty parameter list for the base type.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HOMEY : Generic_ASX_7000_Command
    {
        public HOMEY()
        {
            commandString = "HOMEY";
            parameters = new List<object>();
        }
    }

}

/*
 * Builds the HOMEZ command with no parameters, leaving an empty parameter list for the base type.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HOMEZ : Generic_ASX_7000_Command
    {
        public HOMEZ()
        {
            commandString = "HOMEZ";
            parameters = new List<object>();
        }
    }
}

/*
 * Builds the HOMEW command with no parameters, leaving an empty parameter list for the base type.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HOMEW : Generic_ASX_7000_Command
    {
        public HOMEW()
        {
            commandString = "HOMEW";
            parameters = new List<object>();
        }
    }
}

/*
 * Builds the SETTIMEOUT command with one integer timeout in seconds, stored as an int rather than
 * turned into a string.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class SETTIMEOUT : Generic_ASX_7000_Command
    {
        public SETTIMEOUT(int PassThruTimeout_IN_SECS)
        {
            commandString = "SETTIMEOUT";
            parameters = new List<object>();
            parameters.Add(PassThruTimeout_IN_SECS);
        }
    }
}

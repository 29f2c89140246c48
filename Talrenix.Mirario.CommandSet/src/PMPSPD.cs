/*
 * Builds the PMPSPD command with one speed value turned into a string; values outside 0 to 100 are
 * not rejected.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PMPSPD : Generic_ASX_7000_Command
    {
        public PMPSPD(int range_0_100)
        {
            commandString = "PMPSPD";
            parameters = new List<object>();
            parameters.Add(range_0_100.ToString());
        }
    }
}

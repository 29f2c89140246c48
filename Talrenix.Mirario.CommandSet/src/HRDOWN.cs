/*
 * Builds the HRDOWN command with one descent value, turned into a string before it is added to the
 * parameter list.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HRDOWN : Generic_ASX_7000_Command
    {
        public HRDOWN(int descent_IN_pt01MM)
        {
            commandString = "HRDOWN";
            parameters = new List<object>();
            parameters.Add(descent_IN_pt01MM.ToString());
        }
    }
}

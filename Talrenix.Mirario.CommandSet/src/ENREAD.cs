/*
 * Builds the ENREAD command with one integer axis selector, stored as an int with no range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ENREAD : Generic_ASX_7000_Command
    {
        public ENREAD(int Axis_range_0_3)
        {
            commandString = "ENREAD";
            parameters = new List<object>();
            parameters.Add(Axis_range_0_3);
        }
    }
}

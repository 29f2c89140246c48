/*
 * Builds the GRP command with one integer state, stored as given; the constructor does not
 * restrict it to 0 or 1.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class GRP : Generic_ASX_7000_Command
    {
        public GRP(int State_0_Open__1_Closed)
        {
            commandString = "GRP";
            parameters = new List<object>();
            parameters.Add(State_0_Open__1_Closed);
        }
    }
}

/*
 * Builds the RELX command with one integer X offset, stored as an int without a range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RELX : Generic_ASX_7000_Command
    {
        public RELX(int x_in_pt01mm)
        {
            commandString = "RELX";
            parameters = new List<object>();
            parameters.Add(x_in_pt01mm);
        }
    }
}

/*
 * Builds the RELZ command with one integer Z offset, stored as an int without a range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RELZ : Generic_ASX_7000_Command
    {
        public RELZ(int z_in_pt01mm)
        {
            commandString = "RELZ";
            parameters = new List<object>();
            parameters.Add(z_in_pt01mm);
        }
    }
}

/*
 * Builds the ABSY command with one integer Y position, stored unchanged and with no range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ABSY : Generic_ASX_7000_Command
    {
        public ABSY(int Ypos_0p1mm)
        {
            commandString = "ABSY";
            parameters = new List<object>();
            parameters.Add(Ypos_0p1mm);
        }
    }
}

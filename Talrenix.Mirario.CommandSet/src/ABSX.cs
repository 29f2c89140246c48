/*
 * Builds the ABSX command with one integer X position, stored unchanged and with no range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ABSX : Generic_ASX_7000_Command
    {
        public ABSX(int Xpos_0p01mm)
        {
            commandString = "ABSX";
            parameters = new List<object>();
            parameters.Add(Xpos_0p01mm);
        }
    }
}

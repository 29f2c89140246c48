/*
 * Builds the ABSW command with one integer W position, stored unchanged and with no range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ABSW : Generic_ASX_7000_Command
    {
        public ABSW(int Wpos_0p1mm)
        {
            commandString = "ABSW";
            parameters = new List<object>();
            parameters.Add(Wpos_0p1mm);
        }
    }
}

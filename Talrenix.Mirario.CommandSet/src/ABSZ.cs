/*
 * Builds the ABSZ command with one integer Z position, stored unchanged and with no range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ABSZ : Generic_ASX_7000_Command
    {
        public ABSZ(int Zpos_0p1mm)
        {
            commandString = "ABSZ";
            parameters = new List<object>();
            parameters.Add(Zpos_0p1mm);
        }
    }
}

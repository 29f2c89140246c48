/*
 * Builds the HRDNZ command with one descent value, turned into a string before it is added to the
 * parameter list.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HRDNZ : Generic_ASX_7000_Command
    {
        public HRDNZ(int Descend_Units_p01mm)
        {
            commandString = "HRDNZ";
            parameters = new List<object>();
            parameters.Add(Descend_Units_p01mm.ToString());
        }
    }
}

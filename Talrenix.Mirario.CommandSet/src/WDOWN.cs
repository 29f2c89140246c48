/*
 * Builds the WDOWN command with one descent value, turned into a string before it is added to the
 * parameter list.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class WDOWN : Generic_ASX_7000_Command
    {
        public WDOWN(int Descend_Units_mm)
        {
            commandString = "WDOWN";
            parameters = new List<object>();
            parameters.Add(Descend_Units_mm.ToString());
        }
    }
}

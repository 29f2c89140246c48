/*
 * Builds the ABSXY command with two integer parameters, X first and then Y, both stored unchanged
 * without range checks.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ABSXY : Generic_ASX_7000_Command
    {
        public ABSXY(int Xpos_0p1mm, int Ypos_0p1mm)
        {
            commandString = "ABSXY";
            parameters = new List<object>();
            parameters.Add(Xpos_0p1mm);
            parameters.Add(Ypos_0p1mm);
        }
    }
}

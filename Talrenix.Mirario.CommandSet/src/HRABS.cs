/*
 * Builds the HRABS command with four integer parameters in X, Y, Z, W order, the same layout as
 * ABS; W defaults to 0 when omitted.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class HRABS : Generic_ASX_7000_Command
    {
        public HRABS(int x_in_pt01_mm, int y_in_pt01_mm, int z_in_pt01mm, int w_in_pt01mm = 0)
        {
            commandString = "HRABS";
            parameters = new List<object>();
            parameters.Add(x_in_pt01_mm);
            parameters.Add(y_in_pt01_mm);
            parameters.Add(z_in_pt01mm);
            parameters.Add(w_in_pt01mm);
        }
    }
}

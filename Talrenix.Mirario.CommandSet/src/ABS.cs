/*
 * Builds the ABS command with four integer parameters in X, Y, Z, W order; W defaults to 0 when
 * only three are passed.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ABS : Generic_ASX_7000_Command
    {
        public ABS(int x_in_pt1_mm, int y_in_pt1_mm, int z_in_mm, int w_in_mm = 0)
        {
            commandString = "ABS";
            parameters = new List<object>();
            parameters.Add(x_in_pt1_mm);
            parameters.Add(y_in_pt1_mm);
            parameters.Add(z_in_mm);
            parameters.Add(w_in_mm);
        }
    }
}

/*
 * Builds the AbsoluteMove command with four parameters in X, Y, Z, W order, kept as doubles rather
 * than integers; W defaults to 0 when omitted.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class AbsoluteMove : Generic_ASX_7000_Command
    {
        public AbsoluteMove(double x_inMM, double y_inMM, double z_inMM, double w_inMM = 0)
        {
            commandString = "AbsoluteMove";
            parameters = new List<object>();
            parameters.Add(x_inMM);
            parameters.Add(y_inMM);
            parameters.Add(z_inMM);
            parameters.Add(w_inMM);
        }
    }
}

/*
 * Builds the SETINJO command with four integers in port, X, Y, Z order; all four are required and
 * stored unchanged without range checks.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class SETINJO : Generic_ASX_7000_Command
    {
        public SETINJO(int portNo, int X_in_pt01mm, int Y_in_pt01mm, int Z_in_pt01mm)
        {
            commandString = "SETINJO";
            parameters = new List<object>();
            parameters.Add(portNo);
            parameters.Add(X_in_pt01mm);
            parameters.Add(Y_in_pt01mm);
            parameters.Add(Z_in_pt01mm);
        }

    }
}

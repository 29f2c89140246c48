/*
 * Builds the MOV_INJ command with two integers, port number first and then the Z value, stored as
 * ints without range checks.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class MOV_INJ : Generic_ASX_7000_Command
    {
        public MOV_INJ(int portNo_range_1_4, int Z_in_1mm)
        {
            commandString = "MOV_INJ";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
            parameters.Add(Z_in_1mm);
        }
    }
}

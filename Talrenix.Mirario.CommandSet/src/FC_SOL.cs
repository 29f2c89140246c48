/*
 * Builds the FC_SOL command with one integer solenoid state, stored unchanged; values other than 0
 * or 1 are not rejected.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class FC_SOL : Generic_ASX_7000_Command
    {
        public FC_SOL(int solenoidState_0_or_1)
        {
            commandString = "FC_SOL";
            parameters = new List<object>();
            parameters.Add(solenoidState_0_or_1);
        }
    }
}

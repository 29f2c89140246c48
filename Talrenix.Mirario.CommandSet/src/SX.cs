/*
 * Declares SET_AUX and SX, whose constructors both build the SX command with one integer port
 * number, so either class gives an identical result; no range check is made.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class SET_AUX : Generic_ASX_7000_Command
    {
        public SET_AUX(int portNo_range_1_4)
        {
            commandString = "SX";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
        }
    }

    public class SX : Generic_ASX_7000_Command
    {
        public SX(int portNo_range_1_4)
        {
            commandString = "SX";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
        }
    }
}

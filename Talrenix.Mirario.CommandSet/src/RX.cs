/*
 * Declares RES_AUX and RX, whose constructors both build the RX command with one integer port
 * number, so either class gives an identical result; no range check is made.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RES_AUX : Generic_ASX_7000_Command
    {
        public RES_AUX(int portNo_range_1_4)
        {
            commandString = "RX";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
        }
    }

    public class RX : Generic_ASX_7000_Command
    {
        public RX(int portNo_range_1_4)
        {
            commandString = "RX";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
        }
    }
}

/*
 * Builds the INJ_SET command with two integers, port number first and position second, both stored
 * unchanged without range checks.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class INJ_SET : Generic_ASX_7000_Command
    {
        public INJ_SET(int portNo_range_1_4, int position_0_or_1)
        {
            commandString = "INJ_SET";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
            parameters.Add(position_0_or_1);
        }
    }
}

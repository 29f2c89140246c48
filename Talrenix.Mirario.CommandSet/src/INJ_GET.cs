/*
 * Builds the INJ_GET command with one integer port number, stored as an int without any range
 * check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class INJ_GET : Generic_ASX_7000_Command
    {
        public INJ_GET(int portNo_range_1_4)
        {
            commandString = "INJ_GET";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
        }
    }
}

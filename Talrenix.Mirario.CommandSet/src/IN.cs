/*
 * Builds the IN command with one integer port number, stored as an int without any range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class IN : Generic_ASX_7000_Command
    {
        public IN(int portNo_range_1_to_4)
        {
            commandString = "IN";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_to_4);
        }
    }
}

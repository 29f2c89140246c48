/*
 * Builds the GETINJO command with one integer port number, stored as an int with no range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class GETINJO : Generic_ASX_7000_Command
    {
        public GETINJO(int portNo_range_1_4)
        {
            commandString = "GETINJO";
            parameters = new List<object>();
            parameters.Add(portNo_range_1_4);
        }
    }
}

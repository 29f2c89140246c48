/*
 * Builds a command whose command string contains a space, SET DOWN, with the descent value stored
 * as a string.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class SETDOWN : Generic_ASX_7000_Command
    {
        public SETDOWN(int descent_IN_MM)
        {
            commandString = "SET DOWN";
            parameters = new List<object>();
            parameters.Add(descent_IN_MM.ToString());
        }
    }
}

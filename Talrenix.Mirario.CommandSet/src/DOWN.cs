/*
 * Builds the DOWN command with one descent value, turned into its string form before it is stored.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class DOWN : Generic_ASX_7000_Command
    {
        public DOWN(int descent_IN_MM)
        {
            commandString = "DOWN";
            parameters = new List<object>();
            parameters.Add(descent_IN_MM.ToString());
        }
    }
}

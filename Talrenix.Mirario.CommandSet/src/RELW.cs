/*
 * Builds the RELW command with one integer W offset, stored as an int and not turned into a
 * string.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RELW : Generic_ASX_7000_Command
    {
        public RELW(int w_in_pt01mm)
        {
            commandString = "RELW"; //Relative 
            parameters = new List<object>();
            parameters.Add(w_in_pt01mm);
        }
    }
}

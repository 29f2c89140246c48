/*
 * Builds the VERSS command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class VERSS : Generic_ASX_7000_Command
    {
        public VERSS()
        {
            commandString = "VERSS";
            parameters = new List<object>();
        }
    }

}

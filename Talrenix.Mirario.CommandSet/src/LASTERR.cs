/*
 * Builds the LASTERR command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class LASTERR : Generic_ASX_7000_Command
    {
        public LASTERR()
        {
            commandString = "LASTERR";
            parameters = new List<object>();
        }
    }
}

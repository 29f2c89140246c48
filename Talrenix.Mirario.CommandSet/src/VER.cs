/*
 * Builds the VER command, which takes no parameters, so its parameter list stays empty.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class VER : Generic_ASX_7000_Command
    {
        public VER()
        {
            commandString = "VER";
            parameters = new List<object>();
        }
    }
}

/*
 * Declares RES_ALL and RA, whose constructors both build the same parameterless RA command, so
 * either class gives an identical result.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RES_ALL : Generic_ASX_7000_Command
    {
        public RES_ALL()
        {
            commandString = "RA";
            parameters = new List<object>();
        }
    }
    public class RA : Generic_ASX_7000_Command
    {
        public RA()
        {
            commandString = "RA";
            parameters = new List<object>();
        }
    }
}

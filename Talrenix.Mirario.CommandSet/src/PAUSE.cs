/*
 * Builds a command whose command string is WAIT, not PAUSE, with the interval in seconds turned
 * into a string parameter.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class PAUSE : Generic_ASX_7000_Command
    {
        /// <remarks>
        /// //Equiv to WAIT
        /// </remarks>
        public PAUSE(int interval_IN_SECONDS)
        {
            commandString = "WAIT";
            parameters = new List<object>();
            parameters.Add(interval_IN_SECONDS.ToString());
        }
    }
}

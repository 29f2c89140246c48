/*
 * Builds the RELY command with one integer Y offset, stored as an int without a range check.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class RELY : Generic_ASX_7000_Command
    {
        public RELY(int y_in_pt01mm)
        {
            commandString = "RELY";
            parameters = new List<object>();
            parameters.Add(y_in_pt01mm);
        }
    }
}

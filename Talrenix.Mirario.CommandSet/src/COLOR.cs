/*
 * Builds the COLOR command with red, green and blue integers in that order; values are not clamped
 * to 0 to 255.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class COLOR : Generic_ASX_7000_Command
    {

        public COLOR(int red_0_255, int grn_0_255, int blu_0_255)
        {
            commandString = "COLOR";
            parameters = new List<object>();
            parameters.Add(red_0_255);
            parameters.Add(grn_0_255);
            parameters.Add(blu_0_255);
        }
    }
}

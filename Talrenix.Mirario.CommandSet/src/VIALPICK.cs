/*
 * Builds the VIALPICK command in one of two forms, a single tube number or an X, Y position pair,
 * with every value turned into a string.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class VIALPICK : Generic_ASX_7000_Command
    {

        public VIALPICK(int tube_number)
        {
            commandString = "VIALPICK";
            parameters = new List<object>();
            parameters.Add(tube_number.ToString());
        }


        /// <summary>
        /// This form is told apart from the tube-number form only by having two parameters instead
        /// of one.
        /// </summary>
        public VIALPICK(int xPos_in_pt1mm, int yPos_in_pt1mm)
        {
            commandString = "VIALPICK";
            parameters = new List<object>();
            parameters.Add(xPos_in_pt1mm.ToString());
            parameters.Add(yPos_in_pt1mm.ToString());
        }
    }
}

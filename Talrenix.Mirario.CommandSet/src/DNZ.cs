using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    /// <summary>
    /// DESCEND Z-Axis to a MM input (not pt1mm)
    /// </summary>
    public class DNZ : Generic_ASX_7000_Command
    {
        /// <summary>
        /// The millimetre value is sent as a string, so 5 becomes "5".
        /// </summary>
        public DNZ(int Descend_Units_mm)
        {
            commandString = "DNZ";
            parameters = new List<object>();
            parameters.Add(Descend_Units_mm.ToString());
        }
    }
}

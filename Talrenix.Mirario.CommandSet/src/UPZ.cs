using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    /// <summary>
    /// The millimetre value is sent as a string.
    /// </summary>
    public class UPZ : Generic_ASX_7000_Command
    {
        public UPZ(int Ascend_Units_mm)
        {
            commandString = "UPZ";
            parameters = new List<object>();
            parameters.Add(Ascend_Units_mm.ToString());
        }
    }
}

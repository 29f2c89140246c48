using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    /// <summary>
    /// The millimetre value is sent as a string; the parameter name says Descend but this is the
    /// UPZ command.
    /// </summary>
    public class UPZ : Generic_ASX_7000_Command
    {
        public UPZ(int Descend_Units_mm)
        {
            commandString = "UPZ";
            parameters = new List<object>();
            parameters.Add(Descend_Units_mm.ToString());
        }
    }
}

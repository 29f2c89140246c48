using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    /// <summary>
    /// The value is sent as a string; the name says mm but the HR commands take 0.01 mm.
    /// </summary>
    public class HRUPZ : Generic_ASX_7000_Command
    {
        public HRUPZ(int Descend_Units_mm)
        {
            commandString = "HRUPZ";
            parameters = new List<object>();
            parameters.Add(Descend_Units_mm.ToString());
        }
    }
}

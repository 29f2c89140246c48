using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    /// <summary>
    /// The value is sent as a string, in 0.01 mm as the HR commands take it.
    /// </summary>
    public class HRUPZ : Generic_ASX_7000_Command
    {
        public HRUPZ(int Ascend_Units_p01mm)
        {
            commandString = "HRUPZ";
            parameters = new List<object>();
            parameters.Add(Ascend_Units_p01mm.ToString());
        }
    }
}

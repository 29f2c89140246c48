/*
 * Builds a command whose command string is GETDEVICESTRPARAM, not the class name, carrying the
 * requested item string as its only parameter.
 */
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class GETDVCSTRPRM : Generic_ASX_7000_Command
    {
        public GETDVCSTRPRM(string requestedItem)
        {
            commandString = "GETDEVICESTRPARAM";
            this.parameters = new List<object>() { requestedItem };
        }
    }
}

using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    /// <summary>
    /// Intended for use with a command that does not have a strictly typed version
    /// E.g. DOWN, Command Name = DOWN, parameterList <int, percent, continuous>
    /// </summary>
    public class CustomCommand : Generic_ASX_7000_Command
    {
        /// <summary>
        /// Leaves commandString and parameters unset.
        /// </summary>
        public CustomCommand()
        {

        }

        /// <summary>
        /// The real command name is sent as the first parameter under the CUSTOMCMD name.
        /// </summary>
        public CustomCommand(string command, List<object> parameterList)
        {
            commandString = "CUSTOMCMD";
            this.parameters = parameterList;
            // This modifies the caller's list, since it is stored rather than copied, and throws
            // when parameterList is null.
            this.parameters.Insert(0, command);
        }
    }
}

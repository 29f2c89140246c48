/*
 * Defines the @DPMP_ON command, which defaults to the Advance type. Unlike DPMP_OFF, its messages
 * are raised to user priority.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class DPMP_ON : Command
    {
        public override string Name { get { return "@DPMP_ON"; } }

        public override string Description { get { return Resources.CmdDef_DPMP_ON; } }

        public DPMP_ON(CommandType cmdType = CommandType.Advance) : base(cmdType)
        {
            // Overrides the log priority that the Command constructor sets.
            MessagePriority = MsgPriority.user;
        }

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;

            // Same split as DPMP_OFF: Action replies go through the error check, and other types
            // must trim to exactly ">".
            return (CmdType == CommandType.Action)
                        ? ResponseSuccess = ResponseErrorCheck(response, out msg)
                        : base.ReviewCmdResponse(response, out msg);
        }
    }
}

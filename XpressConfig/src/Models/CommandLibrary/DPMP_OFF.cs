/*
 * Defines the @DPMP_OFF command, which defaults to the Advance type. Its reply is judged
 * differently for Action and non-Action instances.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class DPMP_OFF : Command
    {
        public override string Name { get { return "@DPMP_OFF"; } }

        public override string Description { get { return Resources.CmdDef_DPMP_OFF; } }

        public DPMP_OFF(CommandType cmdType = CommandType.Advance) : base(cmdType)
        {
        }

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;

            // Action instances pass when the reply is not blank and has no "Error:<digits> " text.
            // Other types need exactly ">" after trimming.
            return (CmdType == CommandType.Action)
                        ? ResponseSuccess = ResponseErrorCheck(response, out msg)
                        : base.ReviewCmdResponse(response, out msg);
        }
    }
}

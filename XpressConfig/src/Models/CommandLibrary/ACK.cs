/*
 * Defines the @ACK command, which defaults to the Advance type. How its reply is judged depends on
 * the type it was built with.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class ACK : Command
    {
        public override string Name { get { return "@ACK"; } }

        public override string Description { get { return Resources.CmdDef_ACK; } }

        public ACK(CommandType cmdType = CommandType.Advance) : base(cmdType) { }

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = String.Empty;

            // An Action instance passes when the reply is not blank and has no "Error:<digits> "
            // text. Any other type passes only when the trimmed reply is exactly ">".
            return (CmdType == CommandType.Action)
                        ? ResponseSuccess = ResponseErrorCheck(response, out msg)
                        : base.ReviewCmdResponse(response, out msg);
        }
    }
}

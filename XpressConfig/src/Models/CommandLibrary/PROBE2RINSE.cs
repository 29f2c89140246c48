/*
 * Sends the probe-to-rinse move at user priority. It defaults to Advance, so the base review
 * applies unless the command is built as an Action, which then uses ResponseErrorCheck only.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class PROBE2RINSE : Command
    {
        public override string Name => "@PROBE2RINSE";
        public override string Description => Resources.CmdDef_PROBE2RINSE;
        public PROBE2RINSE(CommandType cmdType = CommandType.Advance) : base(cmdType) { 
            MessagePriority = MsgPriority.user;
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            if (CmdType == CommandType.Action)
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

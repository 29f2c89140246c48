/*
 * Sends the pump-off command at user priority. When it is built as an Action, ResponseErrorCheck
 * alone decides success; any other CommandType hands the reply to the base Command review.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class PPMP_OFF : Command
    {
        #region Command Definition
        public override string Name => "@PPMP_OFF";
        public override string Description => Resources.CmdDef_PPMP_OFF;
        #endregion Command Definition
        public PPMP_OFF(CommandType cmdType = CommandType.Action) : base(cmdType) {
            MessagePriority = MsgPriority.user;
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            if (CmdType == CommandType.Action)
            {
                // Assigning inside the return keeps ResponseSuccess equal to the value that is
                // returned.
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            }
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

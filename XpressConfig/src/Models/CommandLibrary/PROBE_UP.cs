/*
 * Sends "@PROBE_UP" with no argument and without setting MessagePriority. An Action instance is
 * judged only by ResponseErrorCheck, while the default Advance instance uses the base Command
 * review.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class PROBE_UP : Command
    {
        #region Command Definition
        public override string Name => "@PROBE_UP";
        public override string Description => Resources.CmdDef_PROBE_UP;
        #endregion Command Definition
        public PROBE_UP(CommandType cmdType = CommandType.Advance) : base(cmdType) { }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            if (CmdType == CommandType.Action)
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

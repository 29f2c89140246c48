/*
 * Defines the @WAIT4SYR command; its type defaults to Advance unless CommandFactory passes the
 * type its template entry names.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class WAIT4SYR : Command
    {
        #region Command Definition
        public override string Name => "@WAIT4SYR";
        public override string Description => Resources.CmdDef_WAIT4SYR;
        #endregion Command Definition
        public WAIT4SYR(CommandType cmdType = CommandType.Advance) : base(cmdType) { }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            // The assignment keeps the error check's verdict in ResponseSuccess, and msg carries
            // the check's message back to the caller.
            if (CmdType == CommandType.Action)
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

/*
 * Defines the @VLV2INJECT command; CommandFactory passes it the type its template entry names, and
 * the Advance default applies only when no type is given.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class VLV2INJECT : Command
    {
        #region Command Definition
        public override string Name => "@VLV2INJECT";
        public override string Description => Resources.CmdDef_VLV2INJECT;
        #endregion Command Definition
        public VLV2INJECT(CommandType cmdType = CommandType.Advance) : base(cmdType) { }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            // An Action command's reply is judged by the error check, whose verdict is stored in
            // ResponseSuccess and returned.
            if (CmdType == CommandType.Action)
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

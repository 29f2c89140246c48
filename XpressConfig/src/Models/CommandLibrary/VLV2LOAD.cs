/*
 * Defines the @VLV2LOAD command, which works like VLV2INJECT: Advance by default, with its reply
 * error-checked only when it is an Action command.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class VLV2LOAD : Command
    {
        #region Command Definition
        public override string Name => "@VLV2LOAD";
        public override string Description => Resources.CmdDef_VLV2LOAD;
        #endregion Command Definition
        public VLV2LOAD(CommandType cmdType = CommandType.Advance) : base(cmdType) { }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            // Any other type, Advance included, is left to the base Command's review.
            if (CmdType == CommandType.Action)
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

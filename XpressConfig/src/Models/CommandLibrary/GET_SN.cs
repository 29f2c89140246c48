/*
 * Sends the serial-number query at service message priority and accepts any reply that contains
 * visible text.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class GET_SN : Command
    {
        #region Command Definition
        public override string Name => "@GET_SN";
        public override string Description => Resources.CmdDef_GET_SN;
        #endregion Command Definition

        public GET_SN(CommandType cmdType = CommandType.Informative) : base(cmdType) {
            MessagePriority = MsgPriority.service;
        }

        #region Protected methods
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            // A non-blank reply is all that success needs; ResponseErrorCheck is not run here, so
            // an error reply that has text still counts as success.
            ResponseSuccess = (!string.IsNullOrWhiteSpace(response));

            return ResponseSuccess;
        }
        #endregion Protected methods
    }
}

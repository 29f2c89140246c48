/*
 * Builds a probe-down command with the fixed argument "143", giving "@PROBE_DOWN-143". As with the
 * other probe moves, only the Action type judges replies by ResponseErrorCheck, while the default
 * Advance type uses the base review.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
	public class PROBE_DOWN : Command
	{
        #region Command Definition
        public override string Name => "@PROBE_DOWN";
        public override string Description => Resources.CmdDef_PROBE_DOWN;
        public override bool HasArgs => true;
        #endregion Command Definition

        /// <summary>
        /// The text is appended unchanged after the dash.
        /// </summary>
        private const string Z_DOWN = "143";

        public PROBE_DOWN(CommandType cmdType = CommandType.Advance) : base(cmdType) {
            FullCmdName = Name + "-" + Z_DOWN;
        }

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            if (CmdType == CommandType.Action)
            {
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            }
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

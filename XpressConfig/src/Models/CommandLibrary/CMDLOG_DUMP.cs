/*
 * Defines the @CMDLOG_DUMP informative command. It is logged at service priority, its reply ends
 * at a double carriage return, and any reply is accepted.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class CMDLOG_DUMP : Command
    {
        /// <summary>
        /// Replaces the single carriage return that Command uses as its Terminator.
        /// </summary>
        private const string TERMINATOR = "\r\r";

        public override string Name { get { return "@CMDLOG_DUMP"; } }

        public override string Description { get { return Resources.CmdDef_CMDLOG_DUMP; } }

        public override string Terminator { get { return TERMINATOR; } }

        public CMDLOG_DUMP(CommandType cmdType = CommandType.Informative) : base(cmdType)
        {
            MessagePriority = MsgPriority.service;
        }

        /// <summary>
        /// Every reply, even an empty one, counts as success, and no message is built.
        /// </summary>
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            ResponseSuccess = true;
            return ResponseSuccess;
        }
    }
}

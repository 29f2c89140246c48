/*
 * Wraps raw syringe and autosampler command text at user priority. The caller supplies the whole
 * FullCmdName, and each reply review returns true without reading the reply or setting
 * ResponseSuccess.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class SyringePassThrough : Command
    {
        private string fullCmdName;
        /// <summary>
        /// This prefix is the same one that PULL_SAMPLE and PULL_VELOCITY build into their syringe
        /// command text.
        /// </summary>
        public override string Name => "@\\/";
        public override string Description => "Passthrough for syringe commands";
        public SyringePassThrough(string fullCommandName, CommandType cmdType = CommandType.Pass) : base(cmdType)
        {
            MessagePriority = MsgPriority.user;
            FullCmdName = fullCommandName;
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;

            return true;
        }
    }

    public class ASXPassThrough : Command
    {
        private string fullCmdName;
        /// <summary>
        /// This class differs from the syringe form only in this prefix and in its Description.
        /// </summary>
        public override string Name => "@/";
        public override string Description => "Passthrough for Autosampler commands";
        public ASXPassThrough(string fullCommandName, CommandType cmdType = CommandType.Pass) : base(cmdType)
        {
            MessagePriority = MsgPriority.user;
            FullCmdName = fullCommandName;
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;

            return true;
        }
    }
}

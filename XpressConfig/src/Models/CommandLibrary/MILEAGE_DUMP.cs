/*
 * Sends the mileage dump request at service priority. Its review returns true for every reply,
 * including an empty or null one, and it leaves ResponseSuccess untouched.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class MILEAGE_DUMP : Command
    {
        public override string Name => "@MILEAGE_DUMP";
        public override string Description => Resources.CmdDef_MILEAGE_DUMP;
        public MILEAGE_DUMP(CommandType cmdType = CommandType.Informative) : base(cmdType) {
            MessagePriority = MsgPriority.service;
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;

            return true;
        }
    }
}

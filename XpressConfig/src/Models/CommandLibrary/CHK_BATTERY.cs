/*
 * Defines the @CHK_BATTERY informative command. It passes only when the device's trimmed reply is
 * exactly "1". Any other reply that clears the error check becomes a user-priority message asking
 * to charge the battery.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class CHK_BATTERY : Command
    {
        private const string BATTERY_IS_GOOD = "1"; 

        public override string Name { get { return "@CHK_BATTERY"; } }

        public override string Description { get { return Resources.CmdDef_CHK_BATTERY; } }

        public CHK_BATTERY(CommandType cmdType = CommandType.Informative) : base(cmdType) { }

        internal override bool ReviewCmdResponse(string returnValue, out string msg)
        {
            var value = returnValue.Trim();
            msg = String.Empty;

            // An error or blank reply skips the battery test. msg then holds the error-check text,
            // and ResponseSuccess keeps whatever value it had before.
            if (ResponseErrorCheck(returnValue, out msg))
            {
                // For example, " 1\r" trims to "1" and passes, while "0" fails.
                ResponseSuccess = value.Equals(BATTERY_IS_GOOD);
                if (!ResponseSuccess)
                {
                    MessagePriority = MsgPriority.user;
                    msg = Resources.Msg_CHG_BATTERY;
                }
            }      

            return ResponseSuccess;
        }
    }
}

/*
 * Defines the @GET_PERS command, Informative by default. Reviewing its reply maps the device's
 * hardware personality description to its UI description, makes that the current personality, and
 * reports success with an empty message.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class GET_PERS : Command
    {
        #region Command Definition
        public override string Name => "@GET_PERS";
        public override string Description => Resources.CmdDef_GET_PERS;
        #endregion Command Definition
        public GET_PERS(CommandType cmdType = CommandType.Informative) : base(cmdType) { }

        #region Protected methods
        internal override bool ReviewCmdResponse(string returnValue, out string msg)
        {
            msg = string.Empty;
            // The reply is trimmed before the hardware description is mapped to the UI
            // personality.
            Personalities.CurrentPersonality = Personalities.GetUIDescFromHWDesc(returnValue.Trim());
            // Success is set whatever value the mapping returns.
            ResponseSuccess = true;

            return ResponseSuccess;
        }
        #endregion
    }
}

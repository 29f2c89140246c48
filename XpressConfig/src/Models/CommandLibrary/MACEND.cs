/*
 * Defines an Action command whose Name is empty and whose reply is judged only by
 * ResponseErrorCheck.
 */
using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class MACEND : Command
    {
        public override string Name => "";
        public override string Description => Resources.CmdDef_MACEND;
        public MACEND(CommandType cmdType = CommandType.Action) : base(cmdType) { }

        internal override bool ReviewCmdResponse(string returnValue, out string msg)
        {
            msg = string.Empty;

            // The check's result is both stored in ResponseSuccess and returned, and the check's
            // message replaces the empty one.
            return ResponseSuccess = ResponseErrorCheck(returnValue, out msg);
        }
    }
}

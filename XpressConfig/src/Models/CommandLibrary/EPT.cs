using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class EPT : Command
    {
        public override string Name { get { return "@EPT"; } }

        public override string Description { get { return Resources.CmdDef_EPT; } }

        // @EPT-1 prints the current E, P, and T values. @EPT prints the current
        // E, P, and T values, but adds a \n every 10 characters.

        // Command Argument- @EPT-“TargetElement”
        // where TargetElement = 1 (concatenated on one line)
        public override bool HasArgs { get { return true; } }
        public override string FullCmdName { get { return Name + Command.DELIM + OutPutString; } }

        public static string OutPutString { get; set; }

        public EPT(CommandType cmdType = CommandType.Action) : base(cmdType) { }

        /// <summary>
        /// EPT returns data, so any reply that is not blank and not an error counts as success.
        /// </summary>
        internal override bool ReviewCmdResponse(string returnValue, out string msg)
        {
            msg = string.Empty;
            return ResponseSuccess = ResponseErrorCheck(returnValue, out msg);
        }
    }
}

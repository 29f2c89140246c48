/*
 * Defines the @GET_PARAMS command, Informative by default, with its description read from the
 * resources. Reviewing its reply copies the reply into DeviceParams and raises NewDeviceParamsSet,
 * leaving the message empty.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class GET_PARAMS : Command
    {
        #region Command Definition
        public override string Name => "@GET_PARAMS";
        public override string Description => Resources.CmdDef_GET_PARAMS;
        #endregion Command Definition
        public GET_PARAMS(CommandType cmdType = CommandType.Informative) : base(cmdType) { }
        
        #region Protected methods
        internal override bool ReviewCmdResponse(string returnValue, out string msg)
        {
            msg = string.Empty;
            // Any reply, even empty, is taken as the new device parameters and reported as
            // success.
            NewDeviceParamsSet = true;
            // The raw reply is kept without trimming, so any surrounding whitespace stays in
            // DeviceParams.
            DeviceParams = returnValue;
            ResponseSuccess = true;

            return ResponseSuccess;
        }
        #endregion Protected methods
    }
}

using System;
using System.Linq;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class GET_DPTO : Command
    {
        #region Command Definition
        public override string Name => "@GET_DPTO";
        public override string Description => Resources.CmdDef_GET_DPTO;
        #endregion Command Definition

        /// <summary>
        /// The rinse station refill value in seconds
        /// </summary>
        public static int RinseStationRefill { get; set; } = 0;
        /// <summary>
        /// The Syringe Pump Timeout value, in milliseconds.
        /// </summary>
        public static int PumpTimeOut { get; set; } = 0;
        /// <summary>
        /// When the syringe or ASX receives an @VAC command, the
        /// pump timeout needs to be disabled. This property is used 
        /// as a workaround to tell the syringe and ASX that for any 
        /// commands with an @VAC embedded, not to send the pump timeout.
        /// </summary>
        public static bool EnableVacASXPumpTimeout { get; set; } = false;
        public GET_DPTO(CommandType cmdType = CommandType.Informative) : base(cmdType) { }

        internal override bool ReviewCmdResponse(string returnValue, out string msg)
        {
            msg = string.Empty;
            // Starts as failed so an error reply leaves ResponseSuccess false and skips parsing.
            ResponseSuccess = false;

            if (ResponseErrorCheck(returnValue, out msg))
            {
                ResponseSuccess = true;
                // The reply is expected as "timeout,refill"; any other field count leaves both
                // stored values unchanged.
                string[] vals = returnValue.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Count() == 2)
                {
                    // A field that does not parse as an integer is stored as 0 rather than failing
                    // the command.
                    PumpTimeOut = int.TryParse(vals[0], out int tmpVal) ? tmpVal : 0;
                    RinseStationRefill = int.TryParse(vals[1], out tmpVal) ? tmpVal : 0;
                }
            }

            return ResponseSuccess;
        }
    }
}

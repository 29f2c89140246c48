using System;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class SET_PARAMS : Command
    {
        #region Command Definition
        public override string Name => "@SET_PARAMS";
        public override string Description => Resources.CmdDef_SET_PARAMS;
        public override bool HasArgs => true;
        #endregion Command Definition

        /// <summary>
        /// Sends back the fields of the unit's last GET_PARAMS reply in their order. The fields the
        /// method settings hold are written the way MethodSettingsData reads them: times in
        /// thousandths of a second, the extra loop rinse as 1 or 0. The others go back as read.
        /// </summary>
        public SET_PARAMS(MethodSettingsData methodData, CommandType cmdType = CommandType.Action) : base(cmdType)
        {
            var fields = DeviceParams.Trim().Split(',');
            fields[0] = Milliseconds(methodData.LoopLoadValue);
            fields[1] = Milliseconds(methodData.ProbeRinseValue);
            fields[2] = Milliseconds(methodData.LoopEvacuationDelayValue);
            fields[4] = methodData.ExtraLoopRinse ? "1" : "0";
            fields[5] = Milliseconds(methodData.RinseStationFillValue);
            fields[8] = Milliseconds(methodData.StirDelayValue);
            fields[9] = Milliseconds(methodData.EqualizationDelayValue);
            fields[10] = Milliseconds(methodData.TimeToEvacProbeValue);
            fields[11] = Milliseconds(methodData.RinseEvacuationDelayValue);
            FullCmdName = Name + DELIM + string.Join(DELIM, fields);
        }

        private static string Milliseconds(decimal seconds) => ((int)Math.Round(seconds * 1000)).ToString();

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            // Only Action commands judge the reply with the error check, as PPMP_ON does.
            if (CmdType == CommandType.Action)
            {
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            }
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

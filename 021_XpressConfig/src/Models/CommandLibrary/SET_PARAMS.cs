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

        private const string VACUUM_OPS_ENABLED = "1";
        private const string NO_MACRO = "0";

        public SET_PARAMS(MethodSettingsData methodData, CommandType cmdType = CommandType.Action) : base(cmdType)
        {
            // The twelve fields in the order of the GET_PARAMS reply that MethodSettingsData reads:
            // times in thousandths of a second, flags as 1 or 0, and the macro mode in field 7.
            var m = methodData;
            var fields = new[]
            {
                Ms(m.LoopLoadValue), Ms(m.ProbeRinseValue), Ms(m.LoopEvacuationDelayValue),
                Flag(m.EnableVacuumMacro), Flag(m.ExtraLoopRinse), Ms(m.RinseStationFillValue),
                Flag(m.ReturnProbeToPreviousSample),
                m.EnableSyringeMacro ? m.PARTICLE_SIZE_OPS_ENABLED : m.EnableVacuumMacro ? VACUUM_OPS_ENABLED : NO_MACRO,
                Ms(m.StirDelayValue), Ms(m.EqualizationDelayValue), Ms(m.TimeToEvacProbeValue), Ms(m.RinseEvacuationDelayValue)
            };
            FullCmdName = Name + DELIM + string.Join(",", fields);
        }

        private static string Ms(decimal seconds) => ((int)(seconds * 1000)).ToString();
        private static string Flag(bool value) => value ? "1" : "0";

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            if (CmdType == CommandType.Action)
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

/*
 * Builds "@PPMP_ON-" plus one timing value, picked by index from rinse settings scaled by 1000, at
 * user priority. The text is fixed in the constructor, so later changes to the settings are not
 * seen. Action replies use ResponseErrorCheck; other types use the base review.
 */
using System;
using System.Linq;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class PPMP_ON : Command
    {
        #region Command Definition
        public override string Name => "@PPMP_ON";
        public override string Description => Resources.CmdDef_PPMP_ON;
        public override bool HasArgs => true;
        #endregion Command Definition
        /// <summary>
        /// The time in milliseconds that the system should wait
        /// between evacuation and turning the syringe back on
        /// </summary>
        private const int WAIT_TIME = 1500;

        /// <summary>
        /// The pump lives on when whole volume is set to zero, 
        /// which defeats the object of the volume rinse number.
        /// </summary>
        private const string STAY_ON = "0";

        private MethodSettingsData _methodData;
        /// <summary>
        /// Position in the value list. A negative index sends "-0", and an index past the end is
        /// reset to 0.
        /// </summary>
        private int _pmpIndex;

        public PPMP_ON(MethodSettingsData methodData, int pmpIndex, CommandType cmdType = CommandType.Advance) : base(cmdType)
        {
            _methodData = methodData;
            _pmpIndex = pmpIndex;
            MessagePriority = MsgPriority.user;
            FormatCommand();
        }
        public PPMP_ON(MethodSettingsData methodData, CommandType cmdType = CommandType.Action) : this(methodData, -1, cmdType) { }

        private void FormatCommand()
        {
            decimal[] vals;
            // With ExtraLoopRinse, a delay of 2 and a fill of 3 give {3500, 0, 3000}: the delay
            // times 1000 plus WAIT_TIME, then zero, then the fill. Without it the list is {0,
            // 3000}. Decimal scale carries into the text, so a fill of 1.5 becomes "1500.0".
            if (_methodData.ExtraLoopRinse)
                vals = new decimal[] { _methodData.RinseEvacuationDelayValue * 1000 + WAIT_TIME, 0, _methodData.RinseStationFillValue * 1000 };
            else
                vals = new decimal[] { 0 , _methodData.RinseStationFillValue * 1000 };
            if (_pmpIndex > vals.Count() - 1)
                _pmpIndex = 0;
            else if (_pmpIndex < 0)
            {
                FullCmdName = Name + "-" + 0;
                return;
            }
            FullCmdName = Name + "-" + vals[_pmpIndex];

        }

        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            if (CmdType == CommandType.Action)
            {
                return ResponseSuccess = ResponseErrorCheck(response, out msg);
            }
            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

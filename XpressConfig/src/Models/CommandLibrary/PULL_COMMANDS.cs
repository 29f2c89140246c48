/*
 * Turns method and syringe settings into raw syringe pass-through text at log priority. Both
 * classes compute a plunger step count for the pull volume and a velocity from the pull time.
 * PULL_SAMPLE sends the velocity followed by the step count, while PULL_VELOCITY sends only the
 * velocity. The text is fixed at construction, and both reviews defer to the base Command.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class PULL_SAMPLE : Command
    {
        private MethodSettingsData _methodSettingsData;
        private SyringeSettingsData _syringeDataSettings;

        #region Command Definition
        public override string Name => "@PULL_SAMPLE";
        public override string Description => Resources.CmdDef_PULL_SAMPLE;
        #endregion Command Definition
        public PULL_SAMPLE(MethodSettingsData methodData, SyringeSettingsData syringeData, CommandType cmdtype = CommandType.Informative) : base(cmdtype) {
            _methodSettingsData = methodData;
            _syringeDataSettings = syringeData;
            MessagePriority = MsgPriority.log;
            FormatCommand();
        }

        private void FormatCommand()
        {
            int address = _syringeDataSettings.SyringeParams.Address;
            decimal syringeSize = _syringeDataSettings.SyringeParams.SyringeSize_mcl;
            decimal plungerRes = _syringeDataSettings.SyringeParams.PlungerResolution;
            decimal totalVol = _methodSettingsData.SyringeTotalSamplePullVolume;
            // For example, a resolution of 3000, a syringe size of 1000 and a volume of 0.5 give
            // 3000 × 500 / 1000 = 1500 steps; the cast drops any fraction.
            int stepVol = (int)((plungerRes * (totalVol * 1000)) / syringeSize);

            // A speed of 0 makes the decimal division below throw DivideByZeroException.
            decimal speed = _methodSettingsData.SyringeSpeed;
            // Speed is divided by 60, so with speed 6 and volume 0.5 the pull takes 5 seconds; a
            // result under one second truncates and is held at 1 for the next division.
            int speedSeconds = System.Math.Max(1, (int)(totalVol / (speed / 60)));
            // Continuing the example, 5 seconds gives (1500 / 5) × 2 = 600. The integer division
            // truncates before the doubling, so 1501 steps also give 600.
            int pullVelocity = (stepVol / speedSeconds) * 2;

            // With address 1, the example produces the text @\/1V600IA1500R.
            FullCmdName = "@\\/" + address + "V" + pullVelocity + "IA" + stepVol + "R";
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;

            return base.ReviewCmdResponse(response, out msg);
        }
    }

    public class PULL_VELOCITY : Command
    {
        private MethodSettingsData _methodSettingsData;
        private SyringeSettingsData _syringeSettingsData;
        #region Command Definition
        public override string Name => "@PULL_SAMPLE_VELOCITY";
        public override string Description => Resources.CmdDef_PULL_VELOCITY;
        #endregion Command Definition


        /// <summary>
        /// Uses the same arithmetic as PULL_SAMPLE, so identical settings yield the same velocity;
        /// it defaults to Pass rather than Informative.
        /// </summary>
        public PULL_VELOCITY(MethodSettingsData methodData, SyringeSettingsData syringeData, CommandType commandType = CommandType.Pass) : base(commandType)
        {
            _methodSettingsData = methodData;
            _syringeSettingsData = syringeData;
            MessagePriority = MsgPriority.log;
            FormatCommand();
        }

        private void FormatCommand()
        {
            int address = _syringeSettingsData.SyringeParams.Address;
            decimal syringeSize = _syringeSettingsData.SyringeParams.SyringeSize_mcl;
            decimal plungerRes = _syringeSettingsData.SyringeParams.PlungerResolution;
            decimal totalVol = _methodSettingsData.SyringeTotalSamplePullVolume;
            decimal speed = _methodSettingsData.SyringeSpeed;

            // This equation gives the velocity that matches
            // the speed available in the software.
            int stepVol = (int)((plungerRes * (totalVol * 1000)) / syringeSize);
            // The same truncation as the sample pull applies; a pull shorter than one second counts
            // as one second for the next line.
            int speedSeconds = System.Math.Max(1, (int)(totalVol / (speed / 60)));
            int pullVelocity = (stepVol / speedSeconds) * 2;
            // Only the velocity is sent, so the example settings give @\/1V600R with no step
            // count.
            FullCmdName = "@\\/" + address + "V" + pullVelocity + "R";
        }
        internal override bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;


            return base.ReviewCmdResponse(response, out msg);
        }
    }
}

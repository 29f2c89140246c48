/*
 * Maps the dual rinse flag and time to and from the GETDR and SETDR commands.
 */
namespace ASX_Config.Models
{
    internal class DR : ASXGetSetCommand
    {
        
        public override string Description => "Dual Rinse";
        public override string GetCommand => "GETDR";
        public override string SetCommand => "SETDR";

        public DR() : base(new object[0], true) { }

        public override void GetData(string[] values, ref ASXData data)
        {
            // The reply is the flag as 1 or 0, then the time. A value that fails to parse reads as
            // false or 0.
            int.TryParse(values[0], out int dr);
            data.DualRinseEnabled = dr == 1;
            int.TryParse(values[1], out data.DualRinseTime);
        }

        public override object[] SetParameters(ref ASXData data)
        {
            // Sends four values, and the last two are fixed at zero.
            return new object[] { data.DualRinseEnabled ? 1 : 0, data.DualRinseTime, 0, 0 };
        }
    }
}

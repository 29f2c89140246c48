/*
 * Maps the StandardRackAvoidance flag to the GETSA and SETSA commands as 1 or 0.
 */
namespace ASX_Config.Models
{
    internal class SA : ASXGetSetCommand
    {
        public override string Description => "Sample Avoidance";
        public override string GetCommand => "GETSA";
        public override string SetCommand => "SETSA";

        public SA() : base(new object[0], true) { }

        public override void GetData(string[] values, ref ASXData data)
        {
            // Only an exact 1 enables it. Any other number, or a value that fails to parse, reads
            // as false.
            int.TryParse(values[0], out int sa);
            data.StandardRackAvoidance = sa == 1;
        }

        public override object[] SetParameters(ref ASXData data)
        {
            return new object[] { data.StandardRackAvoidance ? 1 : 0 };
        }
    }
}

/*
 * Converts the pump timeout between the device's raw value and ASXData's value in units of 60,
 * where zero on the device means disabled.
 */
namespace ASX_Config.Models
{
    internal class PTO : ASXGetSetCommand
    {

        public override string Description => "Pump Timeout";
        public override string GetCommand => "GETPTO";
        public override string SetCommand => "SETPTO";

        public PTO(bool ignoreError = false) : base(new object[0], ignoreError) { }

        public override void GetData(string[] values, ref ASXData data)
        {
            int.TryParse(values[0], out data.PumpTimeout);
            // A positive value enables the timeout and is divided by 60 with truncation, so 150
            // becomes 2. Values from 1 to 59 become 1.
            if (data.PumpTimeout > 0)
            {
                data.PumpTimeoutEnabled = true;
                if (data.PumpTimeout >= 60)
                {
                    data.PumpTimeout = data.PumpTimeout / 60;
                }
                else
                {
                    data.PumpTimeout = 1;
                }
            }
            else
            {
                // A zero, negative or unparsable value disables the timeout but still leaves 1 as
                // the stored value.
                data.PumpTimeout = 1;
                data.PumpTimeoutEnabled = false;
            }
        }
        public override object[] SetParameters(ref ASXData data)
        {
            // Disabled sends 0. Enabled multiplies back, so a raw 150 read earlier is written as
            // 120.
            return new object[] { data.PumpTimeoutEnabled ? data.PumpTimeout * 60 : 0 };
        }
    }
}

/*
 * Pump message payload whose device type is the pump resource name.
 */
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class PumpMessageEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_Pump;
    }
}

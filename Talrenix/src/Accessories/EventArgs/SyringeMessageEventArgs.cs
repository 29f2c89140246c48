/*
 * Syringe message payload whose device type is the syringe resource name.
 */
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class SyringeMessageEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_Syringe;
    }
}

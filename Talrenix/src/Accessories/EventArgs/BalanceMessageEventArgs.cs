/*
 * Balance message payload whose device type is the balance resource name.
 */
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class BalanceMessageEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_Balance;
    }
}

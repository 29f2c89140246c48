/*
 * Flex fluidics message payload whose device type is its resource name.
 */
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class FlexFluidicsMessageEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_FlexFluidics;
    }
}

/*
 * Autosampler message payload with the autosampler resource name and a vortexer depth string.
 */
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class AutosamplerMessageEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_ASX;
        public string DepthAtVortexer { get; set; }
    }
}

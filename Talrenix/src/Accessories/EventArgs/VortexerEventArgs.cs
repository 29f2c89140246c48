/*
 * Vortexer message payload; Vortexer builds one per command and passes it to DriveMessage.
 */
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class VortexerEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_Vortexer;
    }
}

/*
 * Gripper message payload with the gripper resource name and depth strings for the scale and the
 * vortexer.
 */
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories.EventArgs
{
    public class GripperMessageEventArgs : AccessoryMessageEventArgs
    {
        public override string DeviceType => Resource.STR_DeviceName_Gripper;
        public string DepthAtScale { get; set; }
        public string DepthAtVortexer { get; set; }
    }
}

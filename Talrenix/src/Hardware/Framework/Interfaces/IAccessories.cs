/*
 * Groups the seven accessory objects behind read-only properties so hardware code reaches each
 * device through one interface.
 */
using Talrenix.Accessories;

namespace Talrenix.Hardware.Framework.Interfaces
{
    interface IAccessories
    {
        Autosampler Autosampler { get; }

        Pump Pump { get; }

        Syringe Syringe { get; }

        FlexFluidics FlexFluidics { get; }

        Gripper Gripper { get; }

        Balance Balance { get; }

        Vortexer Vortexer { get; }
    }
}

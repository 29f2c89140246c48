using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface IGripper
    {
        string DeviceId { get; }
        /// <summary>
        /// Opens the gripper when Probe has lift position
        /// </summary>
        Task<bool> OpenGripper();

        /// <summary>
        /// Closes the gripper when Probe has lift position
        /// </summary>
        Task<bool> CloseGripper();
        /// <summary>
        /// Command sent to start process to grab an empty location on the racks
        /// </summary>
        /// <param name="X_0x1mm"></param>
        /// <param name="Y_0x1mm"></param>
        Task<bool> PickVial(string X_0x1mm, string Y_0x1mm);

        /// <summary>
        /// Command to start process to place item to specific location  on the vortexer
        /// </summary>
        /// <param name="X_0x1mm"></param>
        /// <param name="Y_0x1mm"></param>
        Task<bool> PlaceVial(string X_0x1mm, string Y_0x1mm);
    }
}

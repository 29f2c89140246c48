using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface IFlexFluidics
    {
        string DeviceId { get; }
        Task<bool> HomeSyringe();
        /// <summary>
        /// Moves syringe to an Absolute position at specified speed..
        /// </summary>
        /// <param name="vol_uL"></param>
        /// <returns></returns>
        Task<bool> Respire_ABS_Wait(string vol_uL);

        /// <summary>
        /// Moves syringe to Relative position at specified speed..
        /// </summary>
        /// <param name="vol_uL"></param>
        /// <returns></returns>
        Task<bool> Respire_REL_Wait(string vol_uL);

        Task<double> GetSpeed();
        Task<string> SetSpeed(string speed);
        Task<double> GetPosition();
        Task<int> GetStatus();
        /// <summary>
        /// Moves syringe to an absolute position and does not wait for the move to complete.
        /// </summary>
        /// <param name="vol_uL"></param>
        /// <returns></returns>
        Task<bool> Respire_ABS_NoWait(string vol_uL);

        /// <summary>
        /// Moves syringe to a relative position and does not wait for the move to complete.
        /// </summary>
        /// <param name="vol_uL"></param>
        /// <returns></returns>
        Task<bool> Respire_REL_NoWait(double vol_uL);

        /// <summary> 
        /// Used with ASYNC commands to cancel a pending move.
        /// </summary>
        /// <returns></returns>
        Task<bool> StopSyringe();

        /// <summary>
        /// Gets the present position of the syringe in uL
        /// 0 is plunger at end of syringe..
        /// 1000 uL is maximum syringe extension, with a 1ml to 250uL conical reducer.
        /// </summary>
        /// <returns></returns>
        Task<string> GetPosition_uL();
    }
}

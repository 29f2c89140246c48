using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface ISyringe
    {
        string DeviceId { get; }
        /// <summary>
        /// Initialize the syringe to left and waits for success on statuschar.
        /// </summary>
        /// <param name="address"> Selected available syringe address: 30 = 1 Syringe, 31 = 2 Syringe, 32 = 3 Syringe</param>
        Task<bool> InitializeToLeftAndWait(string address);

        /// <summary>
        /// Initialize the syringe to the right and waits for success on statuschar.
        /// </summary>
        /// <param name="address"> Selected available syringe address: 30 = 1 Syringe, 31 = 2 Syringe, 32 = 3 Syringe</param>
        Task<bool> InitializeToRightAndWait(string address);

        /// <summary>
        /// Primes the selected syringe and waits for success on statuschar.
        /// </summary>
        /// <param name="address"> Selected available syringe address: 30 = 1 Syringe, 31 = 2 Syringe, 32 = 3 Syringe</param>
        /// <param name="cycleCnt"> Number of times the syringe primes itself. If absent 1 assumed.</param>
        /// <param name="fullStroke"> In or out until syringe is at its max volume.  This defaults to false.</param>
        Task<bool> PrimeSyringeAndWait(string address, int cycleCnt = 1, bool fullStroke = false);

        /// <summary>
        /// Primes the selected syringe and waits for success on statuschar.
        /// </summary>
        /// <param name="address"> Selected available syringe address: 30 = 1 Syringe, 31 = 2 Syringe, 32 = 3 Syringe</param>
        Task<bool> WaitForSyringe(string address);

        /// <summary>
        /// Empty the selected syringe and waits for success on statuschar.
        /// </summary>
        /// <param name="address"> Selected available syringe address: 30 = 1 Syringe, 31 = 2 Syringe, 32 = 3 Syringe</param>
        Task<bool> EmptySyringeAndWait(string address);

        /// <summary>
        /// Empty the selected syringe to half full and waits for success on statuschar.
        /// </summary>
        /// <param name="address"> Selected available syringe address: 30 = 1 Syringe, 31 = 2 Syringe, 32 = 3 Syringe</param>
        Task<bool> BarrelToHalfAndWait(string address);

        /// <summary>
        /// Aspirates the selected syringe to given volume
        /// </summary>
        /// <param name="address"></param>
        /// <param name="volume_ml"></param>
        /// <returns></returns>
        Task<bool> AspirateSyringe_V1400(string address, decimal volume_ml);
    }
}

/*
 * Balance contract: weight and tare-weight queries return numbers asynchronously, while tare,
 * re-zero, calibration, display on/off and buffer reset return success flags.
 */
using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface IBalance
    {
        string DeviceId { get; }
        Task<double> QueryWeight_Stabilized();

        Task<double> QueryWeight_Immediate();

        Task<double> QueryWeight_ContinuousResponse();

        Task<bool> Cancel_WeightQuery();

        Task<bool> Calibrate_Internally();

        Task<bool> TurnBalance_ON();

        Task<bool> TurnBalance_OFF();

        Task<bool> TareBalance();

        Task<string> TareBalance_Weight();

        Task<bool> ReZeroBalance();

        Task<double> GetTareWeight();

        Task<bool> Reset_Buffers();
    }
}

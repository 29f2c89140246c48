/*
 * Vortexer contract; the Vortexer class returns false without sending for speeds outside 500–3000
 * rpm or ramp times outside 1–200 ms.
 */
using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface IVortexer
    {
        string DeviceId { get; }
        Task<bool> SetVortexerSpeed(int rpm500_3000);
        Task<int> GetVortexerSpeed();
        Task<bool> VortexerON();
        Task<bool> VortexerOFF();
        Task<int> GetVortexEnabledState();
        Task<int> GetVortexRampTime();
        Task<bool> SetVortexRampTime(int rampTime_1_200ms);
    }
}

using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface IPump
    {
        string DeviceId { get; }
        /// <summary>
        /// Methode pump ON
        /// </summary>
        /// <param name="pumpIndex"></param>
        Task<bool> PumpOn(int pumpIndex);

        /// <summary>
        /// Methode pump OFF
        /// </summary>
        /// <param name="pumpIndex"></param>
        Task<bool> PumpOff(int pumpIndex);

        /// <summary>
        /// Set speed to DC power to pump
        /// </summary>
        /// <param name="pumpIndex">
        /// PumpIndex -> currently not used
        /// </param>
        /// <param name="speed0_100">
        /// Speed -> value 0 -100   0=don't change, Save Powersupply setting to EEPROM, Echo.
        /// </param>
        /// <param name="persistent">0: no change in EEprom  1: store value in EEprom together with PumpOn"1"</param><returns></returns>
        Task<bool> SetPumpSpeed(int pumpIndex, int speed0_100, int persistent);

        Task<int> GetPumpSpeed();
        Task<int[]> GetPumpBayRunTimeHours();
        void ClearPumpRunTimeHours(int bayIndex);
    }
}

using System.Collections.Generic;
using System.Linq;

namespace Talrenix.Accessories.Data
{
    public class PumpData
    {
        /// <summary>
        /// Static, so every instance shares one set of bay flags and the last parse wins.
        /// </summary>
        public static bool PumpInBay1 { get; private set; } = false;
        public static bool PumpInBay2 { get; private set; } = false;
        public static bool PumpInBay3 { get; private set; } = false;

        /// <summary>
        /// Gets the number of pumps connected to LC-Probe currently.
        /// </summary>
        public int DetectedPumpCount => (PumpInBay1 ? 0 + 1 : 0) + (PumpInBay2 ? 0 + 1 : 0) + (PumpInBay3 ? 0 + 1 : 0);

        internal PumpData()
        {
        }

        /// <summary>
        /// Set the pump slot data based on parsed hardware data from the LC-Probe.
        /// </summary>
        /// <param name="pumpList"></param>
        internal void SetPumpData(List<char> pumpList)
        {
            // Only the first three entries are used; a shorter list leaves the other bays
            // unchanged.
            for (int i = 0; i < pumpList.Count; i++)
            {
                // Only '1' means present; any other char means empty.
                bool slotState = pumpList[i].Equals('1');
                switch (i)
                {
                    case 0:
                        PumpInBay1 = slotState;
                        break;
                    case 1:
                        PumpInBay2 = slotState;
                        break;
                    case 2:
                        PumpInBay3 = slotState;
                        break;
                }
            }
        }
    }
}

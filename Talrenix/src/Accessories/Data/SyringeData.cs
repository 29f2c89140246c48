/*
 * Records which of three syringe bays hold a syringe, from a list of characters such as
 * AccessoryData.SyringeData. The bay flags are static, so all instances share them, the last
 * SetSyringeData call wins, and every instance reports the same count.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talrenix.Accessories.Data
{
    public class SyringeData
    {
        public static bool SyringeInBay1 { get; private set; } = false;
        public static bool SyringeInBay2 { get; private set; } = false;
        public static bool SyringeInBay3 { get; private set; } = false;

        /// <summary>
        /// Gets the number of syringes connected to LC-Probe currently.
        /// </summary>
        public int DetectedSyringeCount => (SyringeInBay1 ? 0 + 1 : 0) + (SyringeInBay2 ? 0 + 1 : 0) + (SyringeInBay3 ? 0 + 1 : 0);

        internal SyringeData()
        {
        }

        /// <summary>
        /// Split syringe data from accessory node.
        /// </summary>
        /// <param name="syringeList"></param>
        internal void SetSyringeData(List<char> syringeList)
        {
            // Only indexes 0 to 2 set a bay, so extra characters are ignored and a short list
            // leaves later bays unchanged.
            for (int i = 0; i < syringeList.Count; i++)
            {
                // Any character but '1' means empty, so ['1','0','1'] sets bays 1 and 3 and gives
                // a count of 2.
                bool slotState = syringeList[i].Equals('1');
                switch (i)
                {
                    case 0:
                        SyringeInBay1 = slotState;
                        break;
                    case 1:
                        SyringeInBay2 = slotState;
                        break;
                    case 2:
                        SyringeInBay3 = slotState;
                        break;
                }
            }
        }
    }
}

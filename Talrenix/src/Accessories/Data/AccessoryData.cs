using System.Collections.Generic;
using System.Linq;

namespace Talrenix.Accessories.Data
{
    /// <summary>
    /// Splits the accessory status string into fixed 4-char chunks: five rack chunks, then two
    /// chunks of pump, syringe, valve and barcode data.
    /// </summary>
    public class AccessoryData
    {
        public List<string> RackData;
        public List<char> PumpData;
        public List<char> SyringeData;
        public char ValveData;
        public char BarcodeData;

        /// <summary>
        /// Reads the status string from the accessories node.
        /// </summary>
        /// <param name="systemStatus"></param> Status string from device.
        internal void SetAccessoryData(string systemStatus)
        {
            // A trailing part shorter than four chars is dropped, e.g. 30 chars give 7 chunks.
            int chunkSize = 4;
            List<string> splitStr = Enumerable.Range(0, systemStatus.Length / chunkSize)
                                     .Select(n => systemStatus.Substring(n * chunkSize, chunkSize))
                                     .ToList();
            // Fewer than 7 chunks leaves all fields as they were, null before the first valid
            // status.
            if (splitStr.Count >= 7)
            {
                SetRackData(splitStr);
                SetPumpData(splitStr);
                SetSyringeData(splitStr);
                SetValveData(splitStr);
                SetBarcodeData(splitStr);
            }
        }

        /// <summary>
        /// Split the rack data from the accessories node.
        /// </summary>
        /// <param name="data"></param>
        private void SetRackData(List<string> data)
        {
            // Chunks 0 to 4, one per rack position.
            RackData = data.GetRange(0, 5);
        }

        /// <summary>
        /// Split pump data from accessory node.
        /// </summary>
        /// <param name="data"></param>
        private void SetPumpData(List<string> data)
        {
            string pumpDataStr = data[5];
            var pumpData_arr = pumpDataStr.ToCharArray();

            var pumpData = new List<char>();
            // The first three chars of chunk 5 are the pump bays.
            for (int i = 0; i < 3; i++)
            {
                pumpData.Add(pumpDataStr[i]);
            }
            PumpData = pumpData;
        }

        /// <summary>
        /// Split the syringe data from accessory node.
        /// </summary>
        /// <param name="data"></param>
        private void SetSyringeData(List<string> data)
        {
            string syringeData_left = data[5];
            string syringeData_right = data[6];

            // Chunks 5 and 6 are joined into 8 chars: 0-2 pumps, 3-5 syringes, 6 valve, 7 barcode.
            var syringeDataStr = syringeData_left + syringeData_right;
            var syringeData_arr = syringeDataStr.ToCharArray();

            var syringeData = new List<char>();
            // Chars 3 to 5, spanning the end of chunk 5 into chunk 6.
            for (int i = 3; i < 6; i++)
            {
                syringeData.Add(syringeDataStr[i]);
            }
            SyringeData = syringeData;
        }

        /// <summary>
        /// Split the valve data from the accessory node.
        /// </summary>
        /// <param name="data"></param>
        private void SetValveData(List<string> data)
        {
            string valveData_left = data[5];
            string valveData_right = data[6];

            var valveDataStr = valveData_left + valveData_right;
            var valveData_arr = valveDataStr.ToCharArray();
            // Char 6 of the joined 8 chars, i.e. the third char of chunk 6.
            ValveData = valveData_arr[6];
        }

        /// <summary>
        /// Split the barcode on/off data from the accessory node.
        /// </summary>
        /// <param name="data"></param>
        private void SetBarcodeData(List<string> data)
        {
            string barcodeData_left = data[5];
            string barcodeData_right = data[6];

            var barcodeDataStr = barcodeData_left + barcodeData_right;
            var barcodeData_arr = barcodeDataStr.ToCharArray();
            // Char 7, the last char of chunk 6.
            BarcodeData = barcodeData_arr[7];
        }
    }
}

/*
 * Reads and writes pump speeds through GETPSPD and SETPSPD. Without an index it handles pump 1.
 * With an index it handles pump 1 or 2, which is also passed to the base as an argument. Both
 * forms send a flash flag as 1 or 0 when setting.
 */
using System;

namespace ASX_Config.Models
{
    internal class PSPD : ASXGetSetCommand
    {

        public override string Description => "Pump Speeds";
        public override string GetCommand => "GETPSPD";
        public override string SetCommand => "SETPSPD";

        private bool WriteToFlash;
        private int Index;
        /// <summary>
        /// True only in the index-less mode. There Index stays 0 and pump 1 is used.
        /// </summary>
        private bool NoIndex;

        public PSPD(bool writeToFlash) : base(new object[0])
        {
            WriteToFlash = writeToFlash;
            NoIndex = true;
        }
        public PSPD(bool writeToFlash, int index) : base(new object[] { index })
        {
            WriteToFlash = writeToFlash;
            Index = index;
        }

        public override void GetData(string[] values, ref ASXData data)
        {
            // Only the first reply value is read. Index 1 or the index-less mode fills PumpSpeed1,
            // index 2 fills PumpSpeed2, and any other index throws.
            if (Index == 1 || NoIndex)
            {
                int.TryParse(values[0], out data.PumpSpeed1);
            }
            else if (Index == 2)
            {
                int.TryParse(values[0], out data.PumpSpeed2);
            }
            else
            {
                throw new Exception("Pump index out of range!");
            }
        }

        public override object[] SetParameters(ref ASXData data)
        {
            if (NoIndex)
            {
                // Speed then flag; for example, speed 300 with flash on gives {300, 1}.
                return new object[] { data.PumpSpeed1, WriteToFlash ? 1 : 0 };
            }
            // The index goes last; for example, pump 2 at 150 without flash gives {150, 0, 2} once
            // slot 0 is filled below.
            object[] d = new object[] { 0, WriteToFlash ? 1 : 0, Index };
            if (Index == 1)
            {
                d[0] = data.PumpSpeed1;
            }
            else if (Index == 2)
            {
                d[0] = data.PumpSpeed2;
            }
            else
            {
                throw new Exception("Pump index out of range!");
            }
            return d;
        }
    }
}

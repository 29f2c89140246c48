/*
 * Holds one set of device settings as a mutable struct. Command classes parse reply strings into
 * its fields and read them back to build set parameters, always taking it by ref so changes reach
 * the caller's copy.
 */
namespace ASX_Config.Models
{
    public struct ASXData
    {
        public bool SmartStirEnabled;
        public bool SmartStirStandards;
        public int ProbeSpacing;

        public int MinY;
        public int MaxY;
        public int CutoffY;
        public int StirDuration;
        public int RinseDuration;
        public int AxisSpeedXY;
        public int AxisSpeedZW;

        public int RinseStirSpeed;
        public int StandardStirSpeed;
        public int SampleStirSpeed;

        public int PumpSpeed1;
        public int PumpSpeed2;
        public bool PumpTimeoutEnabled;
        /// <summary>
        /// Kept in units of 60 of the device's raw value. PTO divides on read and multiplies on
        /// write, and never leaves it below 1.
        /// </summary>
        public int PumpTimeout;

        public bool StandardRackAvoidance;
        public bool DualRinseEnabled;
        public int DualRinseTime;
    }
}

/*
 * Holds the configuration for a dual-channel device: for channels A and B, flags for high current,
 * FIFO modes and fast serial plus a driver type each, and a USB version override. It is a plain
 * serializable class, not a marshaled layout, and is filled either with defaults or from a
 * ProgramData record.
 */
using System;

namespace Talrenix.USB.D2XX
{
    [Serializable]
    public class EEPROM_2232 : EEPROM
    {
        public bool USBVersionEnable;
        public ushort USBVersion;
        public bool AIsHighCurrent;
        public bool AIsFifo;
        public bool AIsFifoTar;
        public bool AIsFastSer;
        public DriverType ADriverType;
        public bool BIsHighCurrent;
        public bool BIsFifo;
        public bool BIsFifoTar;
        public bool BIsFastSer;
        public DriverType BDriverType;

        public EEPROM_2232()
        {
            PID = FTDI.PID_2232;
            USBVersionEnable = true;
            USBVersion = FTDI.USB2;
            ADriverType = DriverType.VCP;
            BDriverType = DriverType.VCP;
        }

        /// <summary>
        /// The base constructor runs first, then the fields suffixed 5 are copied. PullDownEnable
        /// and SerNumEnable are assigned afterward, so they replace anything base(data) set.
        /// </summary>
        public EEPROM_2232(ProgramData data)
            : base(data)
        {
            PullDownEnable = data.PullDownEnable5;
            SerNumEnable = data.SerNumEnable5;
            USBVersionEnable = data.USBVersionEnable5;
            USBVersion = data.USBVersion5;
            AIsHighCurrent = data.AIsHighCurrent;
            BIsHighCurrent = data.BIsHighCurrent;
            AIsFifo = data.AIsFifo;
            AIsFifoTar = data.AIsFifoTar;
            AIsFastSer = data.AIsFastSer;
            ADriverType = data.ADriverType;
            BIsFifo = data.BIsFifo;
            BIsFifoTar = data.BIsFifoTar;
            BIsFastSer = data.BIsFastSer;
            BDriverType = data.BDriverType;
        }
    }
}

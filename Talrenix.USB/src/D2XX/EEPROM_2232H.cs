/*
 * Holds the configuration for a dual-channel device whose channels are each split into low and
 * high pin groups. Each group has slew rate, Schmitt input and drive current settings, and each
 * channel has FIFO and fast serial flags and a driver type. A power-save flag is also included. A
 * new instance gets the device PID and VCP drivers, while one built from ProgramData takes its
 * values from the fields suffixed 7.
 */
using System;

namespace Talrenix.USB.D2XX
{
    [Serializable]
    public class EEPROM_2232H : EEPROM
    {
        public bool ALSlowSlew;
        public bool ALSchmittInput;
        public DriveCurrent ALDriveCurrent;
        public bool AHSlowSlew;
        public bool AHSchmittInput;
        public DriveCurrent AHDriveCurrent;
        public bool AIsFifo;
        public bool AIsFifoTar;
        public bool AIsFastSer;
        public DriverType ADriverType;
        public bool BLSlowSlew;
        public bool BLSchmittInput;
        public DriveCurrent BLDriveCurrent;
        public bool BHSlowSlew;
        public bool BHSchmittInput;
        public DriveCurrent BHDriveCurrent;
        public bool BIsFifo;
        public bool BIsFifoTar;
        public bool BIsFastSer;
        public DriverType BDriverType;
        public bool PowerSaveEnable;

        /// <summary>
        /// Fields not set here keep their defaults: false for the flags and the zero value of
        /// DriveCurrent.
        /// </summary>
        public EEPROM_2232H()
        {
            PID = FTDI.PID_2232;
            ADriverType = DriverType.VCP;
            BDriverType = DriverType.VCP;
        }

        /// <summary>
        /// The base constructor runs before these assignments, so PullDownEnable and SerNumEnable
        /// here override whatever it set. PowerSaveEnable is copied from an unsuffixed ProgramData
        /// field, unlike the others.
        /// </summary>
        public EEPROM_2232H( ProgramData data )
            : base( data )
        {
            PullDownEnable = data.PullDownEnable7;
            SerNumEnable   = data.SerNumEnable7;

            ALSlowSlew = data.ALSlowSlew;
            ALSchmittInput = data.ALSchmittInput;
            ALDriveCurrent = data.ALDriveCurrent;
            AHSlowSlew = data.AHSlowSlew;
            AHSchmittInput = data.AHSchmittInput;
            AHDriveCurrent = data.AHDriveCurrent;
           
            BLSlowSlew = data.BLSlowSlew;
            BLSchmittInput = data.BLSchmittInput;
            BLDriveCurrent = data.BLDriveCurrent;
            BHSlowSlew = data.BHSlowSlew;
            BHSchmittInput = data.BHSchmittInput;
            BHDriveCurrent = data.BHDriveCurrent;
            
            AIsFifo = data.AIsFifo7;
            AIsFifoTar = data.AIsFifoTar7;
            AIsFastSer = data.AIsFastSer7;
            ADriverType = data.ADriverType7;
            
            BIsFifo = data.BIsFifo7;
            BIsFifoTar = data.BIsFifoTar7;
            BIsFastSer = data.BIsFastSer7;
            BDriverType = data.BDriverType7;
            
            PowerSaveEnable = data.PowerSaveEnable;
        }
    }
}

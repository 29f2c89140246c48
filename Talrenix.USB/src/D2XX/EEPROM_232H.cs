/*
 * Holds the configuration for a single-channel device with ten CBUS pins, AC and AD pin-group
 * drive settings, FIFO, fast serial and FT1248 flags, and a driver type. Instances either start
 * with the device PID and the VCP driver or are filled from the ProgramData fields suffixed H.
 */
using System;

namespace Talrenix.USB.D2XX
{
    [Serializable]
    public class EEPROM_232H : EEPROM
    {
        /// <summary>
        /// The numbering differs from the other CBUS enums in these files. For example, TXDEN is 9
        /// here but 0 in EEPROM_232R.CBUS, so values cannot be cast between them. Value 11 has no
        /// name here.
        /// </summary>
        public enum CBUS : byte
        {
            TRISTATE = 0,
            RXLED = 1,
            TXLED = 2,
            TXRXLED = 3,
            PWREN = 4,
            SLEEP = 5,
            DRIVE_0 = 6,
            DRIVE_1 = 7,
            IOMODE = 8,
            TXDEN = 9,
            CLK30 = 10,
            CLK7_5 = 12
        }
        public bool ACSlowSlew;
        public bool ACSchmittInput;
        public DriveCurrent ACDriveCurrent;
        public bool ADSlowSlew;
        public bool ADSchmittInput;
        public DriveCurrent ADDriveCurrent;
        public CBUS Cbus0;
        public CBUS Cbus1;
        public CBUS Cbus2;
        public CBUS Cbus3;
        public CBUS Cbus4;
        public CBUS Cbus5;
        public CBUS Cbus6;
        public CBUS Cbus7;
        public CBUS Cbus8;
        public CBUS Cbus9;
        public bool IsFifo;
        public bool IsFifoTar;
        public bool IsFastSer;
        public bool IsFT1248;
        public bool FT1248Cpol;
        public bool FT1248Lsb;
        public bool FT1248FlowControl;
        public DriverType DriverType;
        public bool PowerSaveEnable;

        /// <summary>
        /// Cbus0 through Cbus9 are left at 0, which is TRISTATE in this enum. The interface flags
        /// all start false.
        /// </summary>
        public EEPROM_232H()
        {
            PID = FTDI.PID_232H;
            DriverType = Talrenix.USB.D2XX.DriverType.VCP;
        }

        /// <summary>
        /// Every field is copied after base(data) returns, so PullDownEnable and SerNumEnable from
        /// the H fields replace anything the base set.
        /// </summary>
        public EEPROM_232H(ProgramData data)
            : base(data)
        {
            PullDownEnable = data.PullDownEnableH;
            SerNumEnable = data.SerNumEnableH;
            ACSlowSlew = data.ACSlowSlewH;
            ACSchmittInput = data.ACSchmittInputH;
            ACDriveCurrent = data.ACDriveCurrentH;
            ADSlowSlew = data.ADSlowSlewH;
            ADSchmittInput = data.ADSchmittInputH;
            ADDriveCurrent = data.ADDriveCurrentH;
            Cbus0 = data.Cbus0H;
            Cbus1 = data.Cbus1H;
            Cbus2 = data.Cbus2H;
            Cbus3 = data.Cbus3H;
            Cbus4 = data.Cbus4H;
            Cbus5 = data.Cbus5H;
            Cbus6 = data.Cbus6H;
            Cbus7 = data.Cbus7H;
            Cbus8 = data.Cbus8H;
            Cbus9 = data.Cbus9H;
            IsFifo = data.IsFifoH;
            IsFifoTar = data.IsFifoTarH;
            IsFastSer = data.IsFastSerH;
            IsFT1248 = data.IsFT1248H;
            FT1248Cpol = data.FT1248CpolH;
            FT1248Lsb = data.FT1248LsbH;
            FT1248FlowControl = data.FT1248FlowControlH;
            DriverType = data.DriverTypeH;
            PowerSaveEnable = data.PowerSaveEnableH;
        }
    }
}

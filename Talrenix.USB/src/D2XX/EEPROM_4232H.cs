/*
 * Holds the configuration for a four-channel device, A through D. Each channel has slew rate,
 * Schmitt input, drive current, a flag for using its RI pin as TXDEN, and a driver type. The
 * default constructor sets the device PID and the VCP driver on all four channels, and the
 * ProgramData constructor copies the per-channel fields.
 */
using System;

namespace Talrenix.USB.D2XX
{
    [Serializable]
    public class EEPROM_4232H : EEPROM
    {
        public bool ASlowSlew;
        public bool ASchmittInput;
        public DriveCurrent ADriveCurrent;
        public bool ARIIsTXDEN;
        public DriverType ADriverType;
        public bool BSlowSlew;
        public bool BSchmittInput;
        public DriveCurrent BDriveCurrent;
        public bool BRIIsTXDEN;
        public DriverType BDriverType;
        public bool CSlowSlew;
        public bool CSchmittInput;
        public DriveCurrent CDriveCurrent;
        public bool CRIIsTXDEN;
        public DriverType CDriverType;
        public bool DSlowSlew;
        public bool DSchmittInput;
        public DriveCurrent DDriveCurrent;
        public bool DRIIsTXDEN;
        public DriverType DDriverType;

        public EEPROM_4232H()
        {
            PID = FTDI.PID_4232H;
            ADriverType = DriverType.VCP;
            BDriverType = DriverType.VCP;
            CDriverType = DriverType.VCP;
            DDriverType = DriverType.VCP;
        }

        /// <summary>
        /// The base constructor runs first, then every field is assigned, so PullDownEnable and
        /// SerNumEnable from the 8-suffixed fields replace any base value. Driver types also come
        /// from fields suffixed 8, while the pin settings and RI flags use unsuffixed ProgramData
        /// fields.
        /// </summary>
        public EEPROM_4232H( ProgramData data )
            : base( data )
        {
            PullDownEnable = data.PullDownEnable8;
            SerNumEnable = data.SerNumEnable8;
            ASlowSlew = data.ASlowSlew;
            ASchmittInput = data.ASchmittInput;
            ADriveCurrent = data.ADriveCurrent;
            BSlowSlew = data.BSlowSlew;
            BSchmittInput = data.BSchmittInput;
            BDriveCurrent = data.BDriveCurrent;
            CSlowSlew = data.CSlowSlew;
            CSchmittInput = data.CSchmittInput;
            CDriveCurrent = data.CDriveCurrent;
            DSlowSlew = data.DSlowSlew;
            DSchmittInput = data.DSchmittInput;
            DDriveCurrent = data.DDriveCurrent;
            ARIIsTXDEN = data.ARIIsTXDEN;
            BRIIsTXDEN = data.BRIIsTXDEN;
            CRIIsTXDEN = data.CRIIsTXDEN;
            DRIIsTXDEN = data.DRIIsTXDEN;
            ADriverType = data.ADriverType8;
            BDriverType = data.BDriverType8;
            CDriverType = data.CDriverType8;
            DDriverType = data.DDriverType8;
        }
    }
}

/*
 * Holds the configuration for a single-channel device: external oscillator and high-current flags,
 * endpoint size, eight serial-line inversion flags, five CBUS pin functions and a driver type. The
 * default constructor sets endpoint size 64, every CBUS pin to SLEEP and the VCP driver, and the
 * ProgramData constructor copies the matching ProgramData fields instead.
 */
using System;

namespace Talrenix.USB.D2XX
{
    [Serializable]
    public class EEPROM_232R : EEPROM
    {
        /// <summary>
        /// Here 0 means TXDEN rather than TRISTATE, so a CbusN field that was never assigned means
        /// TXDEN. The default constructor sets SLEEP (5) explicitly.
        /// </summary>
        public enum CBUS : byte
        {
            TXDEN = 0,
            PWREN = 1,
            RXLED = 2,
            TXLED = 3,
            TXRXLED = 4,
            SLEEP = 5,
            CLK48 = 6,
            CLK24 = 7,
            CLK12 = 8,
            CLK6 = 9,
            IOMODE = 10,
            BITBANG_WR = 11,
            BITBANG_RD = 12
        }
        public bool UseExtOsc;
        public bool IsHighCurrent;
        public byte EndpointSize;
        public bool InvertTXD;
        public bool InvertRXD;
        public bool InvertRTS;
        public bool InvertCTS;
        public bool InvertDTR;
        public bool InvertDSR;
        public bool InvertDCD;
        public bool InvertRI;
        public CBUS Cbus0;
        public CBUS Cbus1;
        public CBUS Cbus2;
        public CBUS Cbus3;
        public CBUS Cbus4;
        public DriverType DriverType;

        /// <summary>
        /// Unlike the other constructors in these files, this one does not assign PID, so PID stays
        /// as the base constructor left it.
        /// </summary>
        public EEPROM_232R()
        {
            EndpointSize = 64;
            Cbus0 = CBUS.SLEEP;
            Cbus1 = CBUS.SLEEP;
            Cbus2 = CBUS.SLEEP;
            Cbus3 = CBUS.SLEEP;
            Cbus4 = CBUS.SLEEP;
            DriverType = Talrenix.USB.D2XX.DriverType.VCP;
        }

        /// <summary>
        /// DriverType comes from RDriverType, and PullDownEnable and SerNumEnable come from the
        /// R-suffixed fields. These override whatever base(data) set.
        /// </summary>
        public EEPROM_232R( ProgramData data )
            : base( data )
        {
            UseExtOsc = data.UseExtOsc;
            IsHighCurrent = data.IsHighCurrent;
            EndpointSize = data.EndpointSize;
            PullDownEnable = data.PullDownEnableR;
            SerNumEnable = data.SerNumEnableR;
            InvertTXD = data.InvertTXD;
            InvertRXD = data.InvertRXD;
            InvertRTS = data.InvertRTS;
            InvertCTS = data.InvertCTS;
            InvertDTR = data.InvertDTR;
            InvertDSR = data.InvertDSR;
            InvertDCD = data.InvertDCD;
            InvertRI = data.InvertRI;
            Cbus0 = data.Cbus0;
            Cbus1 = data.Cbus1;
            Cbus2 = data.Cbus2;
            Cbus3 = data.Cbus3;
            Cbus4 = data.Cbus4;
            DriverType = data.RDriverType;
        }
    }
}

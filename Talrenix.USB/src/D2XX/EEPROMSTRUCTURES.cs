/*
 * Defines the byte layout of a device configuration block for marshaling to unmanaged code: a
 * shared header with USB identity and power settings, and an extended layout that adds pin, CBUS,
 * line inversion, charging, I2C and FT1248 options. Both classes use sequential layout with 4-byte
 * packing, and the header fields come first because EEPROM_XSERIES derives from EEPROM_HEADER.
 * Field order, field types and the MarshalAs attributes together fix the offsets that unmanaged
 * code reads.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrenix.USB.D2XX
{
    /// <summary>
    /// With Pack = 4, a ushort is aligned to 2 bytes and a uint to 4, so adding or reordering a
    /// field can shift every later offset.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class EEPROM_HEADER
    {
        public DeviceType  DeviceType;
        public ushort VID;
        public ushort PID;

        /// <summary>
        /// UnmanagedType.U1 marshals the bool as one byte rather than the default four-byte BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnable;  

        public ushort MaxPower;

        [MarshalAs(UnmanagedType.U1)]
        public bool SelfPowered;

        [MarshalAs(UnmanagedType.U1)]
        public bool RemoteWakeup;

        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnable;

        /// <summary>
        /// Only derived classes can create a header. The flags it leaves unset, SelfPowered,
        /// RemoteWakeup and PullDownEnable, stay false.
        /// </summary>
        protected EEPROM_HEADER()
        {
            DeviceType = DeviceType.Unknown;
            VID = FTDI.DEFAULT_VID;
            PID = FTDI.DEFAULT_PID;
            SerNumEnable = true;
            MaxPower = 500;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class EEPROM_XSERIES : EEPROM_HEADER
    {
        /// <summary>
        /// The enum is backed by byte, so each CbusN field takes one byte in the layout. The stored
        /// numbers are what unmanaged code sees, so renumbering a member changes its meaning.
        /// </summary>
        public enum CBUS : byte
        {
            TRISTATE       = 0,
            RXLED          = 1,
            TXLED          = 2,
            TXRXLED        = 3,
            PWREN          = 4,
            SLEEP          = 5,
            Drive_0        = 6,
            Drive_1        = 7,
            GPIO           = 8, // IOMODE
            TXDEN          = 9,
            CLK24MHz       = 10,
            CLK12MHz       = 11,
            CLK6MHz        = 12,
            BCD_Charger    = 13,
            BCD_Charger_N  = 14,
            I2C_TXE        = 15,
            I2C_RXF        = 16,
            VBUS_Sense     = 17,
            BitBang_WR     = 18,
            BitBang_RD     = 19,
            Time_Stamp     = 20,
            Keep_Awake     = 21
        }

        [MarshalAs(UnmanagedType.U1)]
        public bool ACSlowSlew;
        [MarshalAs(UnmanagedType.U1)]
        public bool ACSchmittInput; 
        [MarshalAs(UnmanagedType.U1)]
        public bool ACDriveCurrent; 
        [MarshalAs(UnmanagedType.U1)]
        public bool ADSlowSlew;     
        [MarshalAs(UnmanagedType.U1)]
        public bool ADSchmittInput; 
        [MarshalAs(UnmanagedType.U1)]
        public bool ADDriveCurrent;
        public CBUS Cbus0;
        public CBUS Cbus1;
        public CBUS Cbus2;
        public CBUS Cbus3;
        public CBUS Cbus4;
        public CBUS Cbus5;
        public CBUS Cbus6;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertTXD;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertRXD;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertRTS;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertCTS;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertDTR;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertDSR;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertDCD;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertRI;
        [MarshalAs(UnmanagedType.U1)]
        public bool BCDEnable;        
        [MarshalAs(UnmanagedType.U1)]
        public bool BCDForceCbusPWREN;
        [MarshalAs(UnmanagedType.U1)]
        public bool BCDDisableSleep; 
        public ushort I2CSlaveAddress;
        public uint I2CDeviceID;
        [MarshalAs(UnmanagedType.U1)]
        public bool I2CDisableSchmitt;
        [MarshalAs(UnmanagedType.U1)]
        public bool FT1248Cpol;
        [MarshalAs(UnmanagedType.U1)]
        public bool FT1248Lsb; 
        [MarshalAs(UnmanagedType.U1)]
        public bool FT1248FlowControl;
        [MarshalAs(UnmanagedType.U1)]
        public bool RS485EchoSuppress;
        [MarshalAs(UnmanagedType.U1)]
        public bool PowerSaveEnable;
        /// <summary>
        /// U1 marshals DriverType as one byte, whatever the enum's underlying type is.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public DriverType DriverType; 

        /// <summary>
        /// The protected base constructor runs first, so DeviceType and PID set here replace its
        /// defaults while VID, SerNumEnable and MaxPower keep them. Every CbusN stays 0, which is
        /// TRISTATE.
        /// </summary>
        public EEPROM_XSERIES()
        {
            DeviceType = DeviceType.XSeries;
            PID = FTDI.PID_XSERIES;
            DriverType = DriverType.VCP;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Talrenix.USB.D2XX
{
    #region  Structures 

    /// <summary>
    /// This is the native driver's program-data layout. Field order, types, U1 marshalling and Pack
    /// = 4 must stay as they are, or the driver reads fields at the wrong offsets. Every
    /// constructor allocates unmanaged buffers, which Dispose must free.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ProgramData : IDisposable
    {
        // header section
        public UInt32 Signature1;              // Header - must be 0x00000000 
        public UInt32 Signature2;              // Header - must be 0xffffffff
        /// <summary>
        /// Version tells the driver which extension blocks below are valid. The constructors set 0
        /// through 5 to match their chip type.
        /// </summary>
        public UInt32 Version;               // header - FT_PROGRAM_DATA version
        // 0 = original
        // 1 = FT2232C extensions
        // 2 = FT232R extensions
        // 3 = FT2232H extensions
        // 4 = FT4232H extensions
        // 5 = FT232H extensions
        public UInt16 VID;                // 0x0403
        public UInt16 PID;                // 0x6001 

        /// <summary>
        /// These pointers are owned by this struct. They are allocated in the base constructor and
        /// released only by Dispose.
        /// </summary>
        public IntPtr ManufacturerPtr;         // char *
        public IntPtr ManufacturerIDPtr;       // char *
        public IntPtr DescriptionPtr;          // char *
        public IntPtr SerialNumberPtr;         // char *

        public UInt16 MaxPower;           // >0 for current, >=0 for Voltage 
        public UInt16 PnP;                // 0 - disable, 1 - enable 
        public UInt16 SelfPowered;        // 0 - bus powered, 1 - selfpowered
        public UInt16 RemoteWakeup;       // 0 - not capable, 1 - wakeup capable
        /// <summary>
        /// U1 marshals each bool as one byte. Without it, bools default to four bytes and shift
        /// every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool Rev4;                 // non-zero if Rev4 chip, zero otherwise 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsoIn;                // non-zero if in endpoint is isochronous 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsoOut;               // non-zero if out endpoint is isochronous 
        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnable;       // non-zero if pull down enabled 
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnable;         // non-zero if serial number to be used 
        [MarshalAs(UnmanagedType.U1)]
        public bool USBVersionEnable;     // non-zero if chip uses USBVersion 
        public UInt16 USBVersion;         // BCD (0x0200 => USB2) 

        // FT2232C extensions (Version = 1, 2)
        [MarshalAs(UnmanagedType.U1)]
        public bool Rev5;                 // non-zero if Rev5 chip, zero otherwise 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsoInA;               // non-zero if in endpoint is isochronous 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsoInB;               // non-zero if in endpoint is isochronous 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsoOutA;              // non-zero if out endpoint is isochronous 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsoOutB;              // non-zero if out endpoint is isochronous 
        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnable5;      // non-zero if pull down enabled 
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnable5;        // non-zero if serial number to be used
        [MarshalAs(UnmanagedType.U1)]
        public bool USBVersionEnable5;    // non-zero if chip uses USBVersion
        public UInt16 USBVersion5;        // BCD (0x0200 => USB2) 
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsHighCurrent;       // non-zero if interface is high current 
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsHighCurrent;       // non-zero if interface is high current
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsFifo;              // non-zero if interface is 245 FIFO 
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsFifoTar;           // non-zero if interface is 245 FIFO CPU target 
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsFastSer;           // non-zero if interface is Fast serial 
        /// <summary>
        /// The DriverType and CBUS enums are marshalled as a single byte. Their values must fit in
        /// one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public DriverType ADriverType;    // Driver type for channel A (USE DriverType enum)
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsFifo;              // non-zero if interface is 245 FIFO
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsFifoTar;           // non-zero if interface is 245 FIFO CPU target
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsFastSer;           // non-zero if interface is Fast serial
        [MarshalAs(UnmanagedType.U1)]
        public DriverType BDriverType;    // Driver type for channel B (USE DriverType enum)

        // FT232R extensions (Version = 2)
        [MarshalAs(UnmanagedType.U1)]
        public bool UseExtOsc;            // Use External Oscillator 
        [MarshalAs(UnmanagedType.U1)]
        public bool IsHighCurrent;        // non-zero if interface is high current 
        public byte EndpointSize;         // the endpoint size should be 64.
        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnableR;      // non-zero if pull down enabled 
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnableR;        // non-zero if serial number to be used 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertTXD;               // non-zero if invert TXD 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertRXD;               // non-zero if invert RXD 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertRTS;               // non-zero if invert RTS 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertCTS;               // non-zero if invert CTS 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertDTR;               // non-zero if invert DTR 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertDSR;               // non-zero if invert DSR 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertDCD;               // non-zero if invert DCD 
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertRI;                // non-zero if invert RI 
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232R.CBUS Cbus0;    // Cbus Mux control 
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232R.CBUS Cbus1;    // Cbus Mux control 
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232R.CBUS Cbus2;    // Cbus Mux control 
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232R.CBUS Cbus3;    // Cbus Mux control 
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232R.CBUS Cbus4;    // Cbus Mux control 
        [MarshalAs(UnmanagedType.U1)]
        public DriverType RDriverType;    // Driver type (OEM config only)

        // FT2232H Extensions (Version = 3)
        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnable7;       // non-zero if pull down enabled 
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnable7;         // non-zero if serial number to be used 
        [MarshalAs(UnmanagedType.U1)]
        public bool ALSlowSlew;            // non-zero if AL slow slew 
        [MarshalAs(UnmanagedType.U1)]
        public bool ALSchmittInput;            // non-zero if AL Scmitt Input 
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent ALDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA 
        [MarshalAs(UnmanagedType.U1)]
        public bool AHSlowSlew;            // non-zero if AH slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool AHSchmittInput;            // non-zero if AH Scmitt Input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent AHDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA
        [MarshalAs(UnmanagedType.U1)]
        public bool BLSlowSlew;            // non-zero if BL slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool BLSchmittInput;            // non-zero if BL Scmitt Input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent BLDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA
        [MarshalAs(UnmanagedType.U1)]
        public bool BHSlowSlew;            // non-zero if BH slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool BHSchmittInput;            // non-zero if BH Scmitt Input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent BHDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsFifo7;              // non-zero if interface is 245 FIFO  
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsFifoTar7;           // non-zero if interface is 245 FIFO CPU target 
        [MarshalAs(UnmanagedType.U1)]
        public bool AIsFastSer7;           // non-zero if interface is Fast serial 
        [MarshalAs(UnmanagedType.U1)]
        public DriverType ADriverType7;    // Driver type for group A (USE DriverType enum)
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsFifo7;              // non-zero if interface is 245 FIFO  
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsFifoTar7;           // non-zero if interface is 245 FIFO CPU target 
        [MarshalAs(UnmanagedType.U1)]
        public bool BIsFastSer7;           // non-zero if interface is Fast serial 
        [MarshalAs(UnmanagedType.U1)]
        public DriverType BDriverType7;    // Driver type for group B (USE DriverType enum)
        [MarshalAs(UnmanagedType.U1)]
        public bool PowerSaveEnable;      // Power Save Enable, Value is 1 if enabled 

        // FT4232H Extensions (Version = 4)
        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnable8;       // non-zero if pull down enabled 
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnable8;         // non-zero if serial number to be used 
        [MarshalAs(UnmanagedType.U1)]
        public bool ASlowSlew;            // non-zero if A slow slew 
        [MarshalAs(UnmanagedType.U1)]
        public bool ASchmittInput;            // non-zero if A Scmitt Input 
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent ADriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA 
        [MarshalAs(UnmanagedType.U1)]
        public bool BSlowSlew;            // non-zero if B slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool BSchmittInput;            // non-zero if B Scmitt Input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent BDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA
        [MarshalAs(UnmanagedType.U1)]
        public bool CSlowSlew;            // non-zero if C slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool CSchmittInput;            // non-zero if C Scmitt Input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent CDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA
        [MarshalAs(UnmanagedType.U1)]
        public bool DSlowSlew;            // non-zero if D slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool DSchmittInput;            // non-zero if D Scmitt Input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent DDriveCurrent;   // valid values are 4mA, 8mA, 12mA, 16mA
        [MarshalAs(UnmanagedType.U1)]
        public bool ARIIsTXDEN;
        [MarshalAs(UnmanagedType.U1)]
        public bool BRIIsTXDEN;
        [MarshalAs(UnmanagedType.U1)]
        public bool CRIIsTXDEN;
        [MarshalAs(UnmanagedType.U1)]
        public bool DRIIsTXDEN;
        [MarshalAs(UnmanagedType.U1)]
        public DriverType ADriverType8;    // Driver type for port A (USE DriverType enum)
        [MarshalAs(UnmanagedType.U1)]
        public DriverType BDriverType8;    // Driver type for port B (USE DriverType enum)
        [MarshalAs(UnmanagedType.U1)]
        public DriverType CDriverType8;    // Driver type for port C (USE DriverType enum)
        [MarshalAs(UnmanagedType.U1)]
        public DriverType DDriverType8;    // Driver type for port D (USE DriverType enum)

        // FT232H Extensions (Version = 5)
        [MarshalAs(UnmanagedType.U1)]
        public bool PullDownEnableH;      // non-zero if pull down enabled 
        [MarshalAs(UnmanagedType.U1)]
        public bool SerNumEnableH;        // non-zero if serial number to be used 

        [MarshalAs(UnmanagedType.U1)]
        public bool ACSlowSlewH;          // non-zero if AC pins have slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool ACSchmittInputH;      // non-zero if AC pins are Schmitt input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent ACDriveCurrentH;      // valid values are 4, 8, 12, 16 mA
        [MarshalAs(UnmanagedType.U1)]
        public bool ADSlowSlewH;          // non-zero if AD pins have slow slew
        [MarshalAs(UnmanagedType.U1)]
        public bool ADSchmittInputH;      // non-zero if AD pins are Schmitt input
        [MarshalAs(UnmanagedType.U1)]
        public DriveCurrent ADDriveCurrentH;      // valid values are 4, 8, 12, 16 mA
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus0H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus1H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus2H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus3H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus4H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus5H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus6H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus7H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus8H;       // Cbus Mux control
        [MarshalAs(UnmanagedType.U1)]
        public EEPROM_232H.CBUS Cbus9H;       // Cbus Mux control

        [MarshalAs(UnmanagedType.U1)]
        public bool IsFifoH;              // non-zero if interface is 245 FIFO
        [MarshalAs(UnmanagedType.U1)]
        public bool IsFifoTarH;           // non-zero if interface is 245 FIFO CPU target
        [MarshalAs(UnmanagedType.U1)]
        public bool IsFastSerH;           // non-zero if interface is Fast serial
        [MarshalAs(UnmanagedType.U1)]
        public bool IsFT1248H;            // non-zero if interface is FT1248
        [MarshalAs(UnmanagedType.U1)]
        public bool FT1248CpolH;          // FT1248 clock polarity: 1 - clock idle high, 0 - clock idle low
        [MarshalAs(UnmanagedType.U1)]
        public bool FT1248LsbH;           // FT1248 data is LSB (1), or MSB (0)
        [MarshalAs(UnmanagedType.U1)]
        public bool FT1248FlowControlH;    // FT1248 enable flow control: 1 - on, 0 - off
        [MarshalAs(UnmanagedType.U1)]
        public DriverType DriverTypeH;        // Channel H driver type (OEM config only)

        [MarshalAs(UnmanagedType.U1)]
        public bool PowerSaveEnableH;     // Power Save Enable, Value is 1 if enabled 

        /// <summary>
        /// This frees the four unmanaged string buffers and sets each pointer to zero, so calling
        /// Dispose again does nothing. ProgramData is a struct, so every copy shares the same
        /// pointers. After one copy is disposed, the others hold freed addresses. Only one copy
        /// should be disposed.
        /// </summary>
        public void Dispose()
        {
            if (ManufacturerPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ManufacturerPtr);
                ManufacturerPtr = IntPtr.Zero;
            }
            if (ManufacturerIDPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ManufacturerIDPtr);
                ManufacturerIDPtr = IntPtr.Zero;
            }
            if (DescriptionPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(DescriptionPtr);
                DescriptionPtr = IntPtr.Zero;
            }
            if (SerialNumberPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(SerialNumberPtr);
                SerialNumberPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// This is the common base for every chip-specific constructor. It fills the header, the
        /// IDs, the strings and the power settings. Each public overload then sets Version and its
        /// own extension block.
        /// </summary>
        private ProgramData(EEPROM eeprom)
        {
            // This clears every field first. The fields that belong to chip versions this instance
            // does not describe are then zero or false in the layout the driver reads.
            this = new ProgramData();

            // The driver requires these header values: 0x00000000 and 0xffffffff.
            Signature1 = 0x00000000;
            Signature2 = 0xffffffff;

            // These sizes must stay equal to the length passed by each property setter plus one.
            // Shrinking a buffer makes CopyString write past its end.
            ManufacturerPtr = Marshal.AllocHGlobal(40);
            ManufacturerIDPtr = Marshal.AllocHGlobal(3);
            DescriptionPtr = Marshal.AllocHGlobal(40);
            SerialNumberPtr = Marshal.AllocHGlobal(16);

            VID = eeprom.VID;
            PID = eeprom.PID;
            // The strings are shortened in place on the caller's object before they are copied.
            // The setters then truncate again to fit the fixed buffers.
            FTDI.TruncateStrings(ref eeprom.Manufacturer, ref eeprom.Description, ref eeprom.SerialNumber);
            // This must come after the pointers are allocated above, because the setter writes
            // straight into ManufacturerPtr.
            Manufacturer = eeprom.Manufacturer;
            Description = eeprom.Description;
            // This setter also fills ManufacturerID, so ManufacturerID is never assigned
            // separately here.
            SerialNumber = eeprom.SerialNumber;
            MaxPower = eeprom.MaxPower;
            // PnP is always enabled, whatever the input object holds.
            PnP = Convert.ToUInt16(true);
            SelfPowered = Convert.ToUInt16(eeprom.SelfPowered);
            RemoteWakeup = Convert.ToUInt16(eeprom.RemoteWakeup);
        }

        /// <summary>
        /// Version stays 0 for this chip, as cleared by the base constructor. The isochronous
        /// endpoints are always off.
        /// </summary>
        public ProgramData(EEPROM_232B eeprom) : this((EEPROM)eeprom)
        {
            Rev4 = true;
            IsoIn = false;
            IsoOut = false;
            PullDownEnable = eeprom.PullDownEnable;
            SerNumEnable = eeprom.SerNumEnable;
            USBVersionEnable = eeprom.USBVersionEnable;
            USBVersion = eeprom.USBVersion;
        }

        /// <summary>
        /// This sets Version 1. Only the FT2232C extension fields are filled in.
        /// </summary>
        public ProgramData(EEPROM_2232 eeprom) : this((EEPROM)eeprom)
        {
            Version = 1;
            // Rev5 is always set and the isochronous flags are always cleared, whatever the input
            // object holds.
            Rev5 = true;
            IsoInA = false;
            IsoInB = false;
            IsoOutA = false;
            IsoOutB = false;
            PullDownEnable5 = eeprom.PullDownEnable;
            SerNumEnable5 = eeprom.SerNumEnable;
            USBVersionEnable5 = eeprom.USBVersionEnable;
            USBVersion5 = eeprom.USBVersion;
            AIsHighCurrent = eeprom.AIsHighCurrent;
            BIsHighCurrent = eeprom.BIsHighCurrent;
            AIsFifo = eeprom.AIsFifo;
            AIsFifoTar = eeprom.AIsFifoTar;
            AIsFastSer = eeprom.AIsFastSer;
            ADriverType = eeprom.ADriverType;
            BIsFifo = eeprom.BIsFifo;
            BIsFifoTar = eeprom.BIsFifoTar;
            BIsFastSer = eeprom.BIsFastSer;
            BDriverType = eeprom.BDriverType;
        }

        /// <summary>
        /// This sets Version 2 and fills the FT232R block. EndpointSize is copied unchecked.
        /// </summary>
        public ProgramData(EEPROM_232R eeprom) : this((EEPROM)eeprom)
        {
            Version = 2;
            UseExtOsc = eeprom.UseExtOsc;
            IsHighCurrent = eeprom.IsHighCurrent;
            EndpointSize = eeprom.EndpointSize;
            PullDownEnableR = eeprom.PullDownEnable;
            SerNumEnableR = eeprom.SerNumEnable;
            InvertTXD = eeprom.InvertTXD;
            InvertRXD = eeprom.InvertRXD;
            InvertRTS = eeprom.InvertRTS;
            InvertCTS = eeprom.InvertCTS;
            InvertDTR = eeprom.InvertDTR;
            InvertDSR = eeprom.InvertDSR;
            InvertDCD = eeprom.InvertDCD;
            InvertRI = eeprom.InvertRI;
            Cbus0 = eeprom.Cbus0;
            Cbus1 = eeprom.Cbus1;
            Cbus2 = eeprom.Cbus2;
            Cbus3 = eeprom.Cbus3;
            Cbus4 = eeprom.Cbus4;
            RDriverType = eeprom.DriverType;
        }

        /// <summary>
        /// This sets Version 3 and fills the FT2232H block.
        /// </summary>
        public ProgramData(EEPROM_2232H eeprom) : this((EEPROM)eeprom)
        {
            Version = 3;
            PullDownEnable7 = eeprom.PullDownEnable;
            SerNumEnable7 = eeprom.SerNumEnable;
            ALSlowSlew = eeprom.ALSlowSlew;
            ALSchmittInput = eeprom.ALSchmittInput;
            ALDriveCurrent = eeprom.ALDriveCurrent;
            AHSlowSlew = eeprom.AHSlowSlew;
            AHSchmittInput = eeprom.AHSchmittInput;
            AHDriveCurrent = eeprom.AHDriveCurrent;
            BLSlowSlew = eeprom.BLSlowSlew;
            BLSchmittInput = eeprom.BLSchmittInput;
            BLDriveCurrent = eeprom.BLDriveCurrent;
            BHSlowSlew = eeprom.BHSlowSlew;
            BHSchmittInput = eeprom.BHSchmittInput;
            BHDriveCurrent = eeprom.BHDriveCurrent;
            AIsFifo7 = eeprom.AIsFifo;
            AIsFifoTar7 = eeprom.AIsFifoTar;
            AIsFastSer7 = eeprom.AIsFastSer;
            ADriverType7 = eeprom.ADriverType;
            BIsFifo7 = eeprom.BIsFifo;
            BIsFifoTar7 = eeprom.BIsFifoTar;
            BIsFastSer7 = eeprom.BIsFastSer;
            BDriverType7 = eeprom.BDriverType;
            PowerSaveEnable = eeprom.PowerSaveEnable;
        }

        /// <summary>
        /// This sets Version 4 and fills the FT4232H block.
        /// </summary>
        public ProgramData(EEPROM_4232H eeprom) : this((EEPROM)eeprom)
        {
            Version = 4;
            PullDownEnable8 = eeprom.PullDownEnable;
            SerNumEnable8 = eeprom.SerNumEnable;
            ASlowSlew = eeprom.ASlowSlew;
            ASchmittInput = eeprom.ASchmittInput;
            ADriveCurrent = eeprom.ADriveCurrent;
            BSlowSlew = eeprom.BSlowSlew;
            BSchmittInput = eeprom.BSchmittInput;
            BDriveCurrent = eeprom.BDriveCurrent;
            CSlowSlew = eeprom.CSlowSlew;
            CSchmittInput = eeprom.CSchmittInput;
            CDriveCurrent = eeprom.CDriveCurrent;
            DSlowSlew = eeprom.DSlowSlew;
            DSchmittInput = eeprom.DSchmittInput;
            DDriveCurrent = eeprom.DDriveCurrent;
            ARIIsTXDEN = eeprom.ARIIsTXDEN;
            BRIIsTXDEN = eeprom.BRIIsTXDEN;
            CRIIsTXDEN = eeprom.CRIIsTXDEN;
            DRIIsTXDEN = eeprom.DRIIsTXDEN;
            ADriverType8 = eeprom.ADriverType;
            BDriverType8 = eeprom.BDriverType;
            CDriverType8 = eeprom.CDriverType;
            DDriverType8 = eeprom.DDriverType;
        }

        /// <summary>
        /// This sets Version 5 and fills the FT232H block. It includes ten CBUS slots and the
        /// FT1248 settings.
        /// </summary>
        public ProgramData(EEPROM_232H eeprom) : this((EEPROM)eeprom)
        {
            Version = 5;
            PullDownEnableH = eeprom.PullDownEnable;
            SerNumEnableH = eeprom.SerNumEnable;
            ACSlowSlewH = eeprom.ACSlowSlew;
            ACSchmittInputH = eeprom.ACSchmittInput;
            ACDriveCurrentH = eeprom.ACDriveCurrent;
            ADSlowSlewH = eeprom.ADSlowSlew;
            ADSchmittInputH = eeprom.ADSchmittInput;
            ADDriveCurrentH = eeprom.ADDriveCurrent;
            Cbus0H = eeprom.Cbus0;
            Cbus1H = eeprom.Cbus1;
            Cbus2H = eeprom.Cbus2;
            Cbus3H = eeprom.Cbus3;
            Cbus4H = eeprom.Cbus4;
            Cbus5H = eeprom.Cbus5;
            Cbus6H = eeprom.Cbus6;
            Cbus7H = eeprom.Cbus7;
            Cbus8H = eeprom.Cbus8;
            Cbus9H = eeprom.Cbus9;
            IsFifoH = eeprom.IsFifo;
            IsFifoTarH = eeprom.IsFifoTar;
            IsFastSerH = eeprom.IsFastSer;
            IsFT1248H = eeprom.IsFT1248;
            FT1248CpolH = eeprom.FT1248Cpol;
            FT1248LsbH = eeprom.FT1248Lsb;
            FT1248FlowControlH = eeprom.FT1248FlowControl;
            DriverTypeH = eeprom.DriverType;
            PowerSaveEnableH = eeprom.PowerSaveEnable;
        }

        private static void CopyString(IntPtr dest, string src, int length)
        {
            // Characters outside ASCII become '?', so each output byte matches one input
            // character. A null value throws here. The buffer has been filled before the
            // exception, so no field ends up partly written.
            var bytes = Encoding.ASCII.GetBytes(src);
            // The extra byte stays zero and becomes the NUL terminator. That is why the buffers
            // are allocated one byte larger than the length passed in. For example, 40 bytes
            // allocated gives 39 characters plus the terminator.
            var str = new byte[length + 1];
            // This uses src.Length, not bytes.Length. That only agrees because ASCII gives one
            // byte per character. A longer string is cut to length characters, and a shorter one
            // leaves zero padding after it.
            Array.Copy(bytes, 0, str, 0, Math.Min(length, src.Length));
            // The whole length + 1 bytes are always written. dest must therefore hold at least
            // that many bytes, or the write runs past the allocation.
            Marshal.Copy(str, 0, dest, str.Length);
        }

        public string Manufacturer
        {
            // This reads up to the first NUL byte. It relies on CopyString always writing a
            // terminator inside the buffer.
            get { return Marshal.PtrToStringAnsi(ManufacturerPtr); }
            // The length of 39 plus the terminator fills the 40-byte block allocated for
            // ManufacturerPtr.
            set { CopyString(ManufacturerPtr, value, FTDI.MANUFACTURER_LENGTH); }
        }

        public string ManufacturerID
        {
            get { return Marshal.PtrToStringAnsi(ManufacturerIDPtr); }
            // The length of 2 plus the terminator fills the whole 3-byte block allocated for
            // ManufacturerIDPtr.
            set { CopyString(ManufacturerIDPtr, value, FTDI.MANUFACTURER_ID_LENGTH); }
        }

        public string Description
        {
            get { return Marshal.PtrToStringAnsi(DescriptionPtr); }
            // The length of 39 plus the terminator fills the 40-byte block allocated for
            // DescriptionPtr.
            set { CopyString(DescriptionPtr, value, FTDI.DESCRIPTION_LENGTH); }
        }

        public string SerialNumber
        {
            // The length of 15 plus the terminator fills the 16-byte block allocated for
            // SerialNumberPtr.
            get { return Marshal.PtrToStringAnsi(SerialNumberPtr); }
            // The manufacturer ID buffer is also filled from the serial number. With a length of
            // 2, it receives the first two characters of the serial number. Any value set on
            // ManufacturerID before SerialNumber is replaced.
            set { CopyString(SerialNumberPtr, value, FTDI.SERIAL_LENGTH); ManufacturerID = value; }
        }
    }
    #endregion

    /// <summary>
    /// These map System.IO.Ports settings and raw chip codes onto this library's D2XX values.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Only 7 and 8 data bits are accepted. Any other count, such as 5 or 6, throws
        /// ArgumentException.
        /// </summary>
        public static DataBits ToD2XX(this int bits)
        {
            switch (bits)
            {
                case 7:
                    return DataBits.Seven;
                case 8:
                    return DataBits.Eight;
                default:
                    throw new ArgumentException(string.Format("Invalid D2XX data bits: {0}", bits));
            }
        }

        /// <summary>
        /// Only One and Two are mapped. None and OnePointFive throw ArgumentException.
        /// </summary>
        public static StopBits ToD2XX(this System.IO.Ports.StopBits bits)
        {
            switch (bits)
            {
                case System.IO.Ports.StopBits.One:
                    return StopBits.One;
                case System.IO.Ports.StopBits.Two:
                    return StopBits.Two;
                default:
                    throw new ArgumentException(string.Format("Invalid D2XX stop bits: {0}", bits));
            }
        }

        /// <summary>
        /// All five System.IO.Ports parity values map one to one. Any other value, such as a cast
        /// integer, throws.
        /// </summary>
        public static Parity ToD2XX(this System.IO.Ports.Parity parity)
        {
            switch (parity)
            {
                case System.IO.Ports.Parity.None:
                    return Parity.None;
                case System.IO.Ports.Parity.Odd:
                    return Parity.Odd;
                case System.IO.Ports.Parity.Even:
                    return Parity.Even;
                case System.IO.Ports.Parity.Mark:
                    return Parity.Mark;
                case System.IO.Ports.Parity.Space:
                    return Parity.Space;
                default:
                    throw new ArgumentException(string.Format("Invalid D2XX parity: {0}", parity));
            }
        }

        /// <summary>
        /// Unlike the other mappings, this never throws. An unrecognised raw code becomes
        /// DeviceType.Unknown, so callers must check for Unknown.
        /// </summary>
        internal static DeviceType ToDeviceType(this RawDeviceType type)
        {
            switch (type)
            {
                case RawDeviceType.FT232BM:
                    return DeviceType.FT232BM;
                case RawDeviceType.FT232AM:
                    return DeviceType.FT232AM;
                case RawDeviceType.FT100AX:
                    return DeviceType.FT100AX;
                case RawDeviceType.FT2232:
                    return DeviceType.FT2232;
                case RawDeviceType.FT232R:
                    return DeviceType.FT232R;
                case RawDeviceType.FT2232H:
                    return DeviceType.FT2232H;
                case RawDeviceType.FT4232H:
                    return DeviceType.FT4232H;
                case RawDeviceType.FT232H:
                    return DeviceType.FT232H;
                case RawDeviceType.XSeries:
                    return DeviceType.XSeries;
                case RawDeviceType.FT4222H_0:
                    return DeviceType.FT4222H_0;
                case RawDeviceType.FT4222H_1_2:
                    return DeviceType.FT4222H_1_2;
                case RawDeviceType.FT4222H_3:
                    return DeviceType.FT4222H_3;
                case RawDeviceType.FT4222H_PROG:
                    return DeviceType.FT4222H_PROG;
                case RawDeviceType.FT90X:
                    return DeviceType.FT90X;
                case RawDeviceType.FT93X:
                    return DeviceType.FT93X;
                case RawDeviceType.UMFTPD3A:
                    return DeviceType.UMFTPD3A;
                default:
                    return DeviceType.Unknown;
            }
        }
    }
}

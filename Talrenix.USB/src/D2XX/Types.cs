/*
 * Gives the D2XX driver's status, line, event and device codes C# names, each member set to the
 * number the driver passes or returns, so the enums cross the native boundary unchanged. It also
 * lays out the device-list node the driver fills in.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrenix.USB.D2XX
{
    /// <summary>
    /// FT_STATUS
    /// </summary>
    public enum Status : uint
    {
        OK = 0,
        InvalidHandle = 1,
        DeviceNotFound = 2,
        DeviceNotOpened = 3,
        IOError = 4,
        InsufficientResources = 5,
        InvalidParameter = 6,
        InvalidBaudrate = 7,
        DeviceNotOpenedForErase = 8,
        DeviceNotOpenedForWrite = 9,
        FailedToWriteDevice = 10,
        EEPROM_ReadFailed = 11,
        EEPROM_WriteFailed = 12,
        EEPROM_EraseFailed = 13,
        EEPROM_NotPresent = 14,
        EEPROM_NotProgrammed = 15,
        InvalidArguments = 16,
        NotSupported = 17,
        OtherError = 18
    }

    public enum DataBits : byte { Seven = 7, Eight = 8 }

    /// <summary>
    /// Values follow the driver's encoding, so one stop bit is 0, not 1.
    /// </summary>
    public enum StopBits : byte { One = 0, Two = 2 }

    public enum Parity : byte { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 }

    public enum FlowControl : ushort { None = 0x0000 }

    public enum BitMode : byte { Reset = 0x00 }

    /// <summary>
    /// Flags, so RX | TX (3) clears both buffers, which is what IFTDI.Purge does by default.
    /// </summary>
    [Flags]
    public enum PurgeMask : uint { RX = 1, TX = 2 }

    /// <summary>
    /// FT_SetEventNotification / FT_GetStatus event bits
    /// </summary>
    [Flags]
    public enum EventNotification : uint { RXCHAR = 1, MODEMSTATUS = 2, LINESTATUS = 4 }

    /// <summary>
    /// FT_W32_SetCommMask / FT_W32_WaitCommEvent bits (EV_*)
    /// </summary>
    [Flags]
    public enum EventMask : uint
    {
        RXCHAR = 0x0001,
        CTS = 0x0008,
        DSR = 0x0010,
        DCD = 0x0020,
        BREAK = 0x0040,
        ERR = 0x0080,
        RING = 0x0100
    }

    /// <summary>
    /// FT_GetModemStatus: modem lines in the low byte, line status in the next one.
    /// </summary>
    [Flags]
    public enum ModemStatus : uint
    {
        CTS = 0x10,
        DSR = 0x20,
        RING = 0x40,
        DCD = 0x80,
        /// <summary>
        /// 0x10 &lt;&lt; 8 is 0x1000: the same bit as CTS, but in the line-status byte.
        /// </summary>
        Break = 0x10 << 8
    }

    /// <summary>
    /// FT_DEVICE, as FT_GetDeviceInfoDetail and the EEPROM header carry it.
    /// </summary>
    public enum DeviceType : uint
    {
        FT232BM = 0,
        FT232AM = 1,
        FT100AX = 2,
        Unknown = 3,
        FT2232 = 4,
        FT232R = 5,
        FT2232H = 6,
        FT4232H = 7,
        FT232H = 8,
        XSeries = 9,
        FT4222H_0 = 10,
        FT4222H_1_2 = 11,
        FT4222H_3 = 12,
        FT4222H_PROG = 13,
        FT90X = 14,
        FT93X = 15,
        UMFTPD3A = 16
    }

    /// <summary>
    /// FT_DEVICE as the driver reports it in FT_DEVICE_LIST_INFO_NODE; ToDeviceType maps it.
    /// </summary>
    public enum RawDeviceType : uint
    {
        FT232BM = 0,
        FT232AM = 1,
        FT100AX = 2,
        /// <summary>
        /// No member here is named for 3, where DeviceType has Unknown; all the other values match
        /// DeviceType.
        /// </summary>
        FT2232 = 4,
        FT232R = 5,
        FT2232H = 6,
        FT4232H = 7,
        FT232H = 8,
        XSeries = 9,
        FT4222H_0 = 10,
        FT4222H_1_2 = 11,
        FT4222H_3 = 12,
        FT4222H_PROG = 13,
        FT90X = 14,
        FT93X = 15,
        UMFTPD3A = 16
    }

    public enum DriverType : byte { D2XX = 0, VCP = 1 }

    /// <summary>
    /// Each member's value is its current in milliamps.
    /// </summary>
    public enum DriveCurrent : byte { mA4 = 4, mA8 = 8, mA12 = 12, mA16 = 16 }

    /// <summary>
    /// FT_DEVICE_LIST_INFO_NODE
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FT_DEVICE_LIST_INFO_NODE
    {
        /// <summary>
        /// Sequential layout keeps the fields in the driver's order. Handle, as an IntPtr, is 4 or
        /// 8 bytes depending on the process, so the struct's size differs between 32-bit and
        /// 64-bit.
        /// </summary>
        public uint Flags;
        public RawDeviceType RawDeviceType;
        public uint ID;
        public uint LocId;
        /// <summary>
        /// ByValTStr reserves an inline buffer of 16 ANSI characters that includes the terminating
        /// null, so at most 15 characters of serial number arrive.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string SerialNumber;
        /// <summary>
        /// Likewise a 64-byte inline buffer, so at most 63 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Description;
        public IntPtr Handle;
    }
}

/*
 * Declares the D2XX driver functions as an interface that AdvancedDLSupport binds at run time,
 * adding the FT_ prefix to each method name, so Open calls FT_Open and W32_SetCommMask calls
 * FT_W32_SetCommMask. Every call except the two W32_ ones reports its outcome as a Status, where
 * OK (0) is success. Most calls take the handle that Open fills in, and that handle is the one
 * Close expects.
 */
using System;
using System.Runtime.InteropServices;
using AdvancedDLSupport;
using Microsoft.Win32.SafeHandles;

namespace Talrenix.USB.D2XX
{
    /// <summary>
    /// The D2XX driver's FT_* exports that FTDI calls, named without their prefix.
    /// </summary>
    [NativeSymbols(Prefix = "FT_")]
    internal interface ID2XX
    {
        Status Open(uint deviceNumber, out IntPtr handle);
        Status Close(IntPtr handle);
        /// <summary>
        /// [Out] makes the marshaller copy the filled bytes back into the managed array. read tells
        /// how many bytes actually arrived, which can be fewer than length when the read timeout
        /// ends the call.
        /// </summary>
        Status Read(IntPtr handle, [Out] byte[] buffer, uint length, out uint read);
        Status Write(IntPtr handle, byte[] buffer, uint length, out uint written);
        Status SetBaudRate(IntPtr handle, uint baudrate);
        Status SetDataCharacteristics(IntPtr handle, DataBits dataBits, StopBits stopBits, Parity parity);
        Status SetFlowControl(IntPtr handle, FlowControl flowControl, byte xon, byte xoff);
        Status SetTimeouts(IntPtr handle, uint readTimeout, uint writeTimeout);
        Status GetBitMode(IntPtr handle, out BitMode mode);
        Status SetBitMode(IntPtr handle, byte mask, BitMode mode);
        Status GetLatencyTimer(IntPtr handle, out byte latency);
        Status SetLatencyTimer(IntPtr handle, byte latency);
        Status SetUSBParameters(IntPtr handle, uint inTransferSize, uint outTransferSize);
        Status SetDeadmanTimeout(IntPtr handle, uint timeout);
        Status SetResetPipeRetryCount(IntPtr handle, uint count);
        Status SetDtr(IntPtr handle);
        Status ClrDtr(IntPtr handle);
        Status SetRts(IntPtr handle);
        Status ClrRts(IntPtr handle);
        Status SetBreakOn(IntPtr handle);
        Status SetBreakOff(IntPtr handle);
        Status GetQueueStatus(IntPtr handle, out uint received);
        Status GetStatus(IntPtr handle, out uint received, out uint transmitting, out EventNotification events);
        Status GetModemStatus(IntPtr handle, out ModemStatus status);
        Status EE_UASize(IntPtr handle, out uint size);
        Status EE_UAWrite(IntPtr handle, byte[] data, uint length);
        Status EE_UARead(IntPtr handle, [Out] byte[] data, uint length, out uint read);
        /// <summary>
        /// ProgramData is passed by ref so that the driver can read it when programming and fill it
        /// in when reading.
        /// </summary>
        Status EE_Program(IntPtr handle, ref ProgramData data);
        Status EE_Read(IntPtr handle, ref ProgramData data);
        /// <summary>
        /// The string arguments are marshalled as ANSI C strings, one byte per character.
        /// </summary>
        Status EEPROM_Program(IntPtr handle, EEPROM_XSERIES eeprom, uint size,
            [MarshalAs(UnmanagedType.LPStr)] string manufacturer, [MarshalAs(UnmanagedType.LPStr)] string manufacturerId,
            [MarshalAs(UnmanagedType.LPStr)] string description, [MarshalAs(UnmanagedType.LPStr)] string serialNumber);
        /// <summary>
        /// The four byte arrays are buffers the caller allocates and the driver writes ANSI strings
        /// into, so each must already be large enough before the call.
        /// </summary>
        Status EEPROM_Read(IntPtr handle, [In, Out] EEPROM_XSERIES eeprom, uint size,
            [Out] byte[] manufacturer, [Out] byte[] manufacturerId, [Out] byte[] description, [Out] byte[] serialNumber);
        Status GetLibraryVersion(out uint version);
        Status GetDriverVersion(IntPtr handle, out uint version);
        Status CreateDeviceInfoList(out uint count);
        /// <summary>
        /// index counts into the list that CreateDeviceInfoList builds, so that call must come
        /// first. The two byte arrays receive ANSI strings.
        /// </summary>
        Status GetDeviceInfoDetail(uint index, out uint flags, out DeviceType type, out uint id, out uint location,
            [Out] byte[] serialNumber, [Out] byte[] description, out IntPtr handle);
        Status Rescan();
        Status ResetDevice(IntPtr handle);
        Status StopInTask(IntPtr handle);
        Status RestartInTask(IntPtr handle);
        Status Purge(IntPtr handle, PurgeMask mask);
        Status ResetPort(IntPtr handle);
        Status CyclePort(IntPtr handle);
        Status SetEventNotification(IntPtr handle, EventNotification mask, SafeWaitHandle eventHandle);
        bool W32_SetCommMask(IntPtr handle, EventMask mask);
        bool W32_WaitCommEvent(IntPtr handle, out EventMask mask, IntPtr overlapped);
    }
}

// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET), which no package registry serves.
// It holds only the members 006 (FTDI_D2xx/ftdi_d2xx.cs, segmentedExtensions/Mirario_7.2_DLL.cs)
// calls, and passes each call to the native ftd2xx driver. Where the driver is not installed the
// first call throws DllNotFoundException.
namespace FTD2XX_NET
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public class FTDI
    {
        public enum FT_STATUS : uint
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        }

        public enum FT_DEVICE : uint
        {
            FT_DEVICE_BM = 0,
            FT_DEVICE_AM,
            FT_DEVICE_100AX,
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_2232,
            FT_DEVICE_232R,
            FT_DEVICE_2232H,
            FT_DEVICE_4232H,
            FT_DEVICE_232H
        }

        public static class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0;
            public const byte FT_STOP_BITS_2 = 2;
        }

        public static class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0;
            public const byte FT_PARITY_ODD = 1;
            public const byte FT_PARITY_EVEN = 2;
            public const byte FT_PARITY_MARK = 3;
            public const byte FT_PARITY_SPACE = 4;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
            public IntPtr ftHandle;
        }

        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        private IntPtr handle = IntPtr.Zero;

        public bool IsOpen
        {
            get { return handle != IntPtr.Zero; }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            return FT_CreateDeviceInfoList(ref devcount);
        }

        /// <summary>Fills each slot of devicelist, up to the driver's device count.</summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            uint count = 0;
            FT_STATUS status = FT_CreateDeviceInfoList(ref count);
            // A devicelist shorter than the driver's count is filled only up to its length, and
            // the status stays FT_OK in this stub; FTD2XX_NET instead throws an FT_EXCEPTION when
            // the array is too small.
            for (uint i = 0; status == FT_STATUS.FT_OK && i < count && i < devicelist.Length; i++)
            {
                FT_DEVICE_INFO_NODE node = new FT_DEVICE_INFO_NODE();
                uint type = 0;
                byte[] serial = new byte[16], description = new byte[64];
                status = FT_GetDeviceInfoDetail(i, ref node.Flags, ref type, ref node.ID, ref node.LocId,
                                                serial, description, ref node.ftHandle);
                node.Type = (FT_DEVICE)type;
                node.SerialNumber = CString(serial);
                node.Description = CString(description);
                devicelist[i] = node;
            }
            return status;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            return Opened(FT_Open(index, ref handle));
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            return Opened(FT_OpenEx(serialnumber, FT_OPEN_BY_SERIAL_NUMBER, ref handle));
        }

        /// <summary>
        /// This setter, the other setters, Read and Write pass even a zero handle on to the driver
        /// in this stub; FTD2XX_NET instead returns FT_OTHER_ERROR without calling the driver when
        /// no device is open.
        /// </summary>
        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            return FT_SetBaudRate(handle, BaudRate);
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            return FT_SetDataCharacteristics(handle, DataBits, StopBits, Parity);
        }

        public FT_STATUS SetFlowControl(ushort FlowControl, byte Xon, byte Xoff)
        {
            return FT_SetFlowControl(handle, FlowControl, Xon, Xoff);
        }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            return FT_SetTimeouts(handle, ReadTimeout, WriteTimeout);
        }

        /// <summary>Reads up to numBytesToRead bytes as ASCII text; numBytesRead is how many came.</summary>
        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            byte[] buffer = new byte[numBytesToRead];
            FT_STATUS status = FT_Read(handle, buffer, numBytesToRead, ref numBytesRead);
            dataBuffer = Encoding.ASCII.GetString(buffer, 0, (int)Math.Min(numBytesRead, numBytesToRead));
            return status;
        }

        public FT_STATUS Write(string dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(dataBuffer);
            return FT_Write(handle, buffer, (uint)numBytesToWrite, ref numBytesWritten);
        }

        public FT_STATUS Close()
        {
            FT_STATUS status = FT_STATUS.FT_OK;
            if (IsOpen)
            {
                status = FT_Close(handle);
                handle = IntPtr.Zero;
            }
            return status;
        }

        private FT_STATUS Opened(FT_STATUS status)
        {
            if (status != FT_STATUS.FT_OK)
                handle = IntPtr.Zero;
            return status;
        }

        private static string CString(byte[] text)
        {
            int end = Array.IndexOf(text, (byte)0);
            return Encoding.ASCII.GetString(text, 0, end < 0 ? text.Length : end);
        }

        private const string Driver = "ftd2xx";
        [DllImport(Driver)] private static extern FT_STATUS FT_CreateDeviceInfoList(ref uint numdevs);
        [DllImport(Driver)] private static extern FT_STATUS FT_GetDeviceInfoDetail(uint index, ref uint flags, ref uint type,
            ref uint id, ref uint locid, byte[] serialnumber, byte[] description, ref IntPtr ftHandle);
        [DllImport(Driver)] private static extern FT_STATUS FT_Open(uint index, ref IntPtr ftHandle);
        [DllImport(Driver)] private static extern FT_STATUS FT_OpenEx(string devstring, uint dwFlags, ref IntPtr ftHandle);
        [DllImport(Driver)] private static extern FT_STATUS FT_SetBaudRate(IntPtr ftHandle, uint dwBaudRate);
        [DllImport(Driver)] private static extern FT_STATUS FT_SetDataCharacteristics(IntPtr ftHandle, byte uWordLength, byte uStopBits, byte uParity);
        [DllImport(Driver)] private static extern FT_STATUS FT_SetFlowControl(IntPtr ftHandle, ushort usFlowControl, byte uXon, byte uXoff);
        [DllImport(Driver)] private static extern FT_STATUS FT_SetTimeouts(IntPtr ftHandle, uint dwReadTimeout, uint dwWriteTimeout);
        [DllImport(Driver)] private static extern FT_STATUS FT_Read(IntPtr ftHandle, byte[] lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);
        [DllImport(Driver)] private static extern FT_STATUS FT_Write(IntPtr ftHandle, byte[] lpBuffer, uint dwBytesToWrite, ref uint lpdwBytesWritten);
        [DllImport(Driver)] private static extern FT_STATUS FT_Close(IntPtr ftHandle);
    }
}

/*
 * Drives a USB device through an FTDI chip, using its bit-bang mask lines for reset and boot-mode
 * selection and a one-byte read for boot status. The constructor copies identity fields from the
 * first info record and the port name from the second. Open must run before Reboot or
 * IsBootComplete, because it opens the handle and puts the chip in reset bit mode. Reboot selects
 * boot mode and pulses reset; IsBootComplete then polls the status bit.
 */
using System;
using Talrenix.USB;
using Talrenix.USB.D2XX;

namespace Talrenix.Mirario
{
    public class FTDIDevice: IUSBDevice
    {
        private Talrenix.USB.IFTDI ftdi;

        private const byte RESET_BIT = (byte)0x10;
        private const byte BOOT_BIT = (byte)0x04;
        private const byte BOOT_COMPLETE_BIT = 0x20;
        /// <summary>
        /// Working copy of the output lines, changed through the byte extension helpers before each
        /// write to ftdi.BitMask.
        /// </summary>
        private byte BitMask;

        public string SerialNumber { get; internal set; } = string.Empty;
        public string Description { get; internal set; } = string.Empty;
        public string InstanceID { get; internal set; } = string.Empty;
        public string DeviceID { get; internal set; } = string.Empty;
        public string PortName { get; internal set; } = string.Empty;
        public ushort VendorID { get; internal set; }
        public ushort ProductID { get; internal set; }
        public int GenerationNumber { get { return 2; } }
        public bool IsUSB { get { return true; } }
        public FTDI.Info Info1 { get; }
        public FTDI.Info Info2 { get; }
        private bool isDisposed = false;

        /// <summary>
        /// Only Info1 feeds the identifiers. Info2 is used just for the port name.
        /// </summary>
        public FTDIDevice(FTDI.Info info1, FTDI.Info info2, Talrenix.USB.IFTDI ftdi)
        {
            this.Info1 = info1;
            this.Info2 = info2;
            this.ftdi = ftdi;
            VendorID = info1.VID;
            ProductID = info1.PID;
            InstanceID = info1.InstanceID;
            // The serial number loses its last character and the description its last two. For
            // example, "AB12X" becomes "AB12". Values no longer than those suffixes leave the
            // properties empty.
            if (Info1.SerialNumber.Length > 1)
            {
                SerialNumber = Info1.SerialNumber.Substring(0, Info1.SerialNumber.Length - 1);
            }
            if (Info1.Description.Length > 2)
            {
                Description = Info1.Description.Substring(0, Info1.Description.Length - 2);
            }
            DeviceID = info1.DeviceID;
            PortName = info2.Port;
        }

        /// <summary>
        /// Uses the manager's shared IFTDI instance, so Dispose on this object disposes that shared
        /// instance.
        /// </summary>
        public FTDIDevice(FTDI.Info info1, FTDI.Info info2) : this(info1,info2,USBDeviceManager.FTDIInstance)
        {
        }

        public void Open()
        {
            ftdi.Open(this.Info1, false);
            ftdi.BitMask = 0;
            ftdi.BitMode = BitMode.Reset;
            //It seems like the drivers for windows make a call to EE_Read, which we can not support directly.
            //Following the example from the user manual for the FTDI SDK, we can fake it out with 
            //a simple 1 byte write (on windows) only after setting bitmode=RESET and bitmask = 0                
            ftdi.Write(new byte[] { 0 });

        }

        public void Close()
        {
            ftdi?.Close();
        }

        /// <summary>
        /// Applies the boot bit according to bootloader, then raises the reset line for 10 ms and
        /// clears it. The final 200 ms sleep gives the device time to start before IsBootComplete
        /// is polled.
        /// </summary>
        public void Reboot(bool bootloader)
        {
            BitMask.ApplyBitmask(BOOT_BIT, bootloader);
            BitMask.SetBitmask(RESET_BIT);
            ftdi.BitMask = BitMask;
            System.Threading.Thread.Sleep(10);
            BitMask.ClearBitmask(RESET_BIT);
            ftdi.BitMask = BitMask;
            System.Threading.Thread.Sleep(200);
        }

        public bool IsBootComplete()
        {
            // The receive buffer is cleared first so the read that follows reflects current pin
            // state rather than stale data.
            ftdi.Purge(PurgeMask.RX);
            return (ftdi.Read() & BOOT_COMPLETE_BIT) == BOOT_COMPLETE_BIT;
        }

        /// <summary>
        /// Standard dispose pattern: the isDisposed flag makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    ftdi?.Dispose();
                }
                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Wraps a serial port, identified only by its port name, as an IUSBDevice whose instance and
 * device IDs both return that name. The open, close, reboot and boot-check operations all throw
 * NotSupportedException, and disposal only sets a flag.
 */
using Talrenix.USB;
using System;

namespace Talrenix.Mirario
{
    public class USBSerialDevice : IUSBDevice
    {
        public ushort VendorID { get; internal set; }
        public ushort ProductID { get; internal set; }
        public string SerialNumber { get; internal set; } = string.Empty;
        public string Description { get; internal set; } = string.Empty;
        /// <summary>
        /// Both IDs read PortName on each access, so setting PortName changes them too.
        /// </summary>
        public string InstanceID => PortName;
        public string DeviceID => PortName;
        public string PortName { get; internal set; }
        public int GenerationNumber => 0;
        public bool IsUSB => false;

        private bool isDisposed = false;

        public USBSerialDevice(string portName)
        {
            PortName = portName;
        }

        public void Open() => throw new System.NotSupportedException();

        public void Close() => throw new System.NotSupportedException();

        public void Reboot(bool bootloader) => throw new System.NotSupportedException();

        public bool IsBootComplete() => throw new System.NotSupportedException();

        /// <summary>
        /// No resources are released here; the flag only makes repeated calls do nothing, whatever
        /// the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                this.isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

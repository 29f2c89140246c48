/*
 * Presents one device record over two sources, either a Mirario USB device or a bare port with
 * optional serial number and description, depending on which constructor ran. The read-only
 * properties route to the generic values when IsGeneric is set and otherwise to the USB device,
 * yielding null if that device is null.
 */
using Talrenix;
using Talrenix.Mirario;
using static Talrenix.USB.FTDI;

namespace ASX_Programming_Utility.Models
{
    public class DeviceInfo
	{
        public string PortName { get { return IsGeneric ? GenericPort : MirarioUSBDevice?.PortName; } }
        public string SerialNumber { get { return IsGeneric ? GenericSerialNumber : MirarioUSBDevice?.SerialNumber; } }
        public string Description { get { return IsGeneric ? GenericDescription : MirarioUSBDevice?.Description; } }
        /// <summary>
        /// For a generic entry the port name doubles as the device ID.
        /// </summary>
        public string DeviceID { get { return IsGeneric ? GenericPort : MirarioUSBDevice?.DeviceID; } }

        public bool IsGeneric { get; }
		public IUSBDevice MirarioUSBDevice { get; }
		public string GenericPort { get; }
		public string GenericSerialNumber { get; }
        public string GenericDescription { get; }

        public DeviceInfo(IUSBDevice usbDevice) { IsGeneric = false; MirarioUSBDevice = usbDevice; }
		public DeviceInfo(string port, string serialNumber = null, string description = null) {
			IsGeneric = true;
			GenericPort = port;
			GenericSerialNumber = serialNumber ?? string.Empty;
			GenericDescription = description ?? string.Empty;
		}

		/// <summary>
		/// Returns GenericPort, which only the port constructor sets.
		/// </summary>
		public static implicit operator string(DeviceInfo proxy) { return proxy.GenericPort; }
		public static implicit operator DeviceInfo(string port) { return new DeviceInfo(port, "RS-232", "Generic"); }
		public static implicit operator DeviceInfo(Info info) { return new DeviceInfo(info.Port, info.SerialNumber, info.Description); }
	}
}

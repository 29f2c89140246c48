using Talrenix.CUP;

namespace Talrenix.Mirario.Programming
{
	/// <summary>
	/// Passed by ref through the programming pipeline: the board, the device opened on it, the
	/// bootloader, the upgrade and the serial number carry from one step to the next.
	/// </summary>
	public struct Context
	{
		public IUSBDevice USBDevice { get; set; }
		public Device Device { get; set; }
		public Bootloader Bootloader { get; set; }
		public CUPFile Upgrade { get; }
		public string SerialNumber { get; }
		public string TestDataFolder { get; set; }
		public bool RebootBeforeConfig { get; set; }

		public Context(IUSBDevice usbDevice, CUPFile upgrade, string serialNumber)
		{
			USBDevice = usbDevice;
			Device = null;
			Bootloader = null;
			Upgrade = upgrade;
			SerialNumber = serialNumber;
			TestDataFolder = null;
			RebootBeforeConfig = false;
		}

		/// <summary>
		/// Releases the bootloader before the device it talks through; a second call does nothing.
		/// </summary>
		public void Cleanup()
		{
			Bootloader?.Dispose();
			Bootloader = null;
			Device?.Dispose();
			Device = null;
		}
	}
}

/*
 * Represents a device found in DFU mode. The constructor parses the vendor and product IDs from
 * the name, then blocks on a DFU "BOOT" info query to fill in the serial number. Open, Close,
 * Reboot and IsBootComplete throw NotSupportedException.
 */
using System;
using System.Text.RegularExpressions;
using Talrenix.USB;

namespace Talrenix.Mirario
{
	public class DFUDevice : IUSBDevice
	{
		private static readonly Regex DFUNameRegex = new Regex("(.*):(.*)");

		public ushort VendorID { get; private set; }
		public ushort ProductID { get; private set; }
		public string SerialNumber { get; private set; }
		public string Description { get { return "Mirario"; } }
		public string InstanceID { get; private set; }
		public string DeviceID => SerialNumber;
		public string PortName => string.Empty;
		public int GenerationNumber => 3;
		public bool IsUSB => true;

		/// <summary>
		/// Expects a "VID:PID" hex name; for example, "05FF:2002" gives VendorID 0x05FF and
		/// ProductID 0x2002. A name with no colon, or with parts that are not hex, throws.
		/// </summary>
		public DFUDevice(string dfuName)
		{
			var names = dfuName.Split(new char[] { ':' });
			VendorID = Convert.ToUInt16(names[0], 16);
			ProductID = Convert.ToUInt16(names[1], 16);
			InstanceID = dfuName;

			UpdateSerialNumber(dfuName);
		}

		private void UpdateSerialNumber(string dfuName)
		{
			var result = DFU.DeviceInfoAsync(dfuName, "BOOT");
			result.ConfigureAwait(false);
			result.Wait();
			var info = result.Result;

			var serial = string.Empty;

			// Uses the SERIAL entry when present, and a fixed constant otherwise.
			if (info.TryGetValue("SERIAL", out serial))
			{
				SerialNumber = serial;
			}
			else
			{
				SerialNumber = "0123456789ABCD";
			}
		}

		public void Close() => throw new NotSupportedException();

		public bool IsBootComplete() => throw new NotSupportedException();

		public void Open() => throw new NotSupportedException();

		public void Reboot(bool bootloader) => throw new NotSupportedException();

		public void Dispose() { }
	}
}

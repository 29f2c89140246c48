/*
 * Common device contract covering identity properties, open/close and reboot; being IDisposable,
 * an instance can be released with a using block.
 */
namespace Talrenix.Mirario
{
	using System;

	public interface IUSBDevice : IDisposable
	{
		ushort VendorID { get; }
		ushort ProductID { get; }
		string SerialNumber { get; }
		string Description { get; }
		string InstanceID { get; }
		string DeviceID { get; }
		string PortName { get; }
		int GenerationNumber { get; }
		bool IsUSB { get; }

		void Open();
		void Close();
		void Reboot(bool bootloader);
		bool IsBootComplete();
	}
}

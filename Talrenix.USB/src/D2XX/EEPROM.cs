/*
 * Holds device EEPROM settings as public fields. They are filled either from fixed defaults or by
 * copying a ProgramData record, and EEPROM_232B adds the USB version fields and the pull-down and
 * serial-number flags on top of the base copy.
 */
using System;
using System.Linq.Expressions;

namespace Talrenix.USB.D2XX
{
	[Serializable]
	public class EEPROM
	{
		public ushort VID;
		public ushort PID;
		public string Manufacturer;
		public string Description;
		public string SerialNumber;
		public ushort MaxPower;
		public bool SelfPowered;
		public bool RemoteWakeup;
		public bool PullDownEnable;
		public bool SerNumEnable;

		protected EEPROM()
		{
			// Device defaults
			this.VID = FTDI.DEFAULT_VID;
			this.PID = FTDI.DEFAULT_PID;
			this.Manufacturer = "FTDI";
			this.Description = "USB-Serial Converter";
			this.SerialNumber = "FT000000";
			this.MaxPower = 500;
			this.SerNumEnable = true;
		}

		/// <summary>
		/// Copies only the common fields, and any nonzero byte flag becomes true. PullDownEnable
		/// and SerNumEnable stay false here unless a subclass copies them.
		/// </summary>
		public EEPROM(ProgramData data)
		{
			this.VID = data.VID;
			this.PID = data.PID;
			this.Manufacturer = data.Manufacturer;
			this.Description = data.Description;
			this.SerialNumber = data.SerialNumber;
			this.MaxPower = data.MaxPower;
			this.SelfPowered = data.SelfPowered != 0;
			this.RemoteWakeup = data.RemoteWakeup != 0;
		}
	}

	[Serializable]
	public class EEPROM_232B : EEPROM
	{
		public bool USBVersionEnable;
		public ushort USBVersion;

		public EEPROM_232B() : base()
		{
			// Device defaults
			this.USBVersionEnable = true;
			this.USBVersion = FTDI.USB2;
		}

		public EEPROM_232B(ProgramData data) : base(data)
		{
			this.PullDownEnable = data.PullDownEnable;
			this.SerNumEnable = data.SerNumEnable;
			this.USBVersionEnable = data.USBVersionEnable;
			this.USBVersion = data.USBVersion;
		}
	}
}

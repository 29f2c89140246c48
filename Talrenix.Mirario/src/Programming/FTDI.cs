using System;
using Talrenix.USB;
using Talrenix.USB.D2XX;

namespace Talrenix.Mirario.Programming
{
	/// <summary>
	/// Programs the USB chip of an FTDI board from a package's FTDI section.
	/// </summary>
	public static class FTDI
	{
		/// <summary>
		/// Reads the chip's EEPROM, so its other settings stay as they are, and writes it back with
		/// the section's description and manufacturer and the given serial number. The new names
		/// show once the board is plugged in again.
		/// </summary>
		public static void Program(Talrenix.USB.FTDI.Info info, Talrenix.CUP.FTDI section, string serialNumber, IFTDI ftdi)
		{
			ftdi.Open(info, false);
			try
			{
				var eeprom = Read(info.DeviceType, ftdi);
				eeprom.Manufacturer = section.Manufacturer;
				eeprom.Description = section.Description;
				eeprom.SerialNumber = serialNumber;
				eeprom.SerNumEnable = true;
				ftdi.ProgramEEPROM(eeprom);
			}
			finally
			{
				ftdi.Close();
			}
		}

		private static EEPROM Read(DeviceType type, IFTDI ftdi)
		{
			switch (type)
			{
				case DeviceType.FT232BM:
					return Read<EEPROM_232B>(ftdi);
				case DeviceType.FT2232:
					return Read<EEPROM_2232>(ftdi);
				case DeviceType.FT232R:
					return Read<EEPROM_232R>(ftdi);
				case DeviceType.FT2232H:
					return Read<EEPROM_2232H>(ftdi);
				case DeviceType.FT4232H:
					return Read<EEPROM_4232H>(ftdi);
				case DeviceType.FT232H:
					return Read<EEPROM_232H>(ftdi);
				default:
					throw new NotSupportedException("No EEPROM layout for " + type);
			}
		}

		private static EEPROM Read<T>(IFTDI ftdi) where T : EEPROM
		{
			ftdi.ReadEEPROM(out T eeprom);
			return eeprom;
		}
	}
}

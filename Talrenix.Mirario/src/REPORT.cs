/*
 * REPORT values select which feature report a request targets, while STAT names the bits of the
 * status byte QueryFeature returns.
 */
namespace Talrenix.Mirario
{
	using System;

	public enum REPORT : byte
	{
		Status      = 0x01,
		Control     = 0x02,
		Version     = 0x03,
		Color       = 0x04,
		Brightness  = 0x05,
		LEDActive   = 0x06,
		LEDAddress  = 0x07,
		LEDData     = 0x08,
	}

	/// <summary>
	/// Several status bits can be set at once, so test each with &amp; or HasFlag.
	/// </summary>
	[Flags]
	public enum STAT : byte
	{
		Power       = 0b00000001,
		Boot        = 0b00000010,
		Error       = 0b00000100,
		Request     = 0b00001000,
		USB         = 0b00010000,
		Baudrate    = 0b00100000,
		Bypass      = 0b01000000,
		HasReset    = 0b10000000,
	}
}

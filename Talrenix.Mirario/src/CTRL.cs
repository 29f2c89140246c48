/*
 * Single-bit control flags, combinable with |, passed as the controlMask argument of
 * IHIDDevice.SendFeature.
 */
namespace Talrenix.Mirario
{
	using System;

	[Flags]
	public enum CTRL : byte
	{
		SystemReset = 0b00000001,
		Erase       = 0b00000010,
		Break       = 0b00000100,
		Unused1     = 0b00001000,
		USBReset    = 0b00010000,
		DFU         = 0b00100000,
		Bypass      = 0b01000000,
		Unused2     = 0b10000000,
	}
}

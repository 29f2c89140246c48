/*
 * Carries the state shared by the programming steps for an FTDI-identified device: the port info,
 * upgrade file and serial number, plus the bootloader and serial device opened along the way,
 * which Cleanup disposes and clears.
 */
using Talrenix;
using Talrenix.CUP;
using Talrenix.Mirario;
using Talrenix.Mirario.Programming;
using Talrenix.Serial;
using System;
using static Talrenix.USB.FTDI;

namespace ASX_Programming_Utility.Models
{
    public struct TECContext
    {
        internal Info Info { get; set; }
		internal Bootloader Bootloader { get; set; }
		internal ISerialDevice Device { get; set; }
		internal CUPFile Upgrade { get; }
		internal string SerialNumber { get; }

		public TECContext(Info info, CUPFile upgrade, string serialNumber)
		{
			Info = info;
			Bootloader = null;
			Device = null;
			Upgrade = upgrade;
			SerialNumber = serialNumber;
        }

		public void Cleanup()
		{
			Bootloader?.Dispose();
			Bootloader = null;
			(Device as IDisposable)?.Dispose();
			Device = null;
		}
	}
}

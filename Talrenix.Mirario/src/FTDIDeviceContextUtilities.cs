/*
 * Picks the FTDI access object for a device context. It uses the generator stored under
 * "IFTDI_GEN" if there is one; otherwise it uses a default that builds an FTDI, returns null if
 * that constructor throws, and stores that default in the tags.
 */
using System;
using Talrenix.USB;

namespace Talrenix.Mirario
{
	public static class FTDIDeviceContextUtilities
	{
		private static Func<IFTDI> DefaultFTDIGenerator = () =>
		{
			IFTDI unit = null;
			try
			{
				unit = new FTDI();
			}
			catch { }
			;
			return unit;
		};

		public static IFTDI GetFTDI(DeviceContext deviceContext)
		{
			if (deviceContext == null)
			{
				return DefaultFTDIGenerator();
			}

			Func<IFTDI> generator = null;

			if (deviceContext.Tags.ContainsKey("IFTDI_GEN"))
			{
				generator = deviceContext.Tags["IFTDI_GEN"] as Func<IFTDI>;
			}
			else
			{
				generator = DefaultFTDIGenerator;
				deviceContext.Tags.Add("IFTDI_GEN", DefaultFTDIGenerator);
			}

			return generator();
		}
	}
}

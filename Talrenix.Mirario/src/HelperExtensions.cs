/*
 * Ref extensions that change a byte in place; for example, 0x0F with mask 0x03 and set false gives
 * 0x0C, and set true leaves 0x0F.
 */
using System.Runtime.CompilerServices;

namespace Talrenix.Mirario
{
	public static class HelperExtensions
	{
		public static void ApplyBitmask(ref this byte data, byte mask, bool set)
		{
			if (set)
			{
				data.SetBitmask(mask);
			}
			else
			{
				data.ClearBitmask(mask);
			}
		}

		public static void SetBitmask(ref this byte data, byte mask)
		{
			data |= mask;
		}

		public static void ClearBitmask(ref this byte data, byte mask)
		{
			data &= (byte)(~mask);
		}
	}
}

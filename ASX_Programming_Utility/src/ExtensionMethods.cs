/*
 * Helpers for linear interpolation used to ease animated values, checks for whether a device
 * reports the factory-default USB identity, and wildcard matching of strings against one or
 * several patterns.
 */
using Talrenix.CUP;
using Talrenix.Mirario;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace ASX_Programming_Utility
{
	using Models;

	public static class ExtensionMethods
	{
		/// <summary>
		/// Default fraction of the remaining gap covered per call; for example, going from 0 toward
		/// 100 gives 7.5, then 7.5 + 0.075 × 92.5 = 14.4375.
		/// </summary>
		private const double LerpRate = 0.075;
		public static double Lerp(this double value, double target, double percent = LerpRate) => value + percent * (target - value);
		public static float Lerp(this float value, float target, float percent = (float)LerpRate) => value + percent * (target - value);

		public static bool IsFactoryDirect(this DeviceInfo info) => info.IsGeneric || info?.MirarioUSBDevice?.IsFactoryDirect() == true;
		public static bool IsFactoryDirect(this IUSBDevice device) => device.Description == "Mirario" && device.SerialNumber == "0123456789ABCD";
		public static bool IsFactoryDirect(this Talrenix.USB.FTDI.Info info) => info.Description == "FT232R USB UART";

		public static bool IsLike(this string source, string like)
		{
			// Blank or null input on either side never matches, so IsLikeAny skips blank patterns.
			if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(like))
				return false;
			// After escaping, "?" stands for any single character and "*" for any run; the leading
			// and trailing ".*?" let the pattern match anywhere, so "A?C" matches "xxABCyy".
			like = Regex.Escape(like).Replace("\\?", ".").Replace("\\*", ".*");
			return Regex.IsMatch(source, "^.*?" + like + ".*?$");
		}

		/// <summary>
		/// True as soon as any one pattern matches; an empty array gives false.
		/// </summary>
		public static bool IsLikeAny(this string source, string[] like) => like.Where(x => source.IsLike(x)).Any();
	}
}

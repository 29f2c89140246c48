/*
 * Supplies fixed file locations for the parameter list, the recent ports file and the desktop,
 * built once at type initialization from the machine-wide application data folder and the user's
 * desktop.
 */
using System;

namespace ASX_Log_Extractor.Models
{
	class FilePathProvider
	{
		public static string ToDeviceParamList = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Teledyne TALRENIX\ASX Dashboard\ASX Log Extractor\ASX_DeviceParams.xml";
		public static string ToRecentlyUsedComs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Teledyne TALRENIX\ASX Dashboard\DashbordPorts.xml";
		public static string ToDeskTop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

	}
}

/*
 * Extends the USB device contract with sending control flags and querying status flags per report.
 */
namespace Talrenix.Mirario
{
	public interface IHIDDevice : IUSBDevice
	{
		void SendFeature(REPORT reportMask, CTRL controlMask);

		STAT QueryFeature(REPORT reportMask);
	}
}

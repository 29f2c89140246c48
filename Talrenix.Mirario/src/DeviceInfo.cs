using System;
using Talrenix.USB;

namespace Talrenix.Mirario
{
	/// <summary>
	/// Information about an Mirario device
	/// </summary>
	public class DeviceInfo
	{
        /// <summary>
        /// The port to use to open the device
        /// </summary>
        public string PortName { get; internal set; }

        /// <summary>
        /// True if USB connected
        /// </summary>
        public bool IsUSB { get; internal set; }

        /// <summary>
        /// The serial number for the device.
        /// </summary>
		public string SerialNumber { get; internal set; }

        /// <summary>
        /// The description for the device
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// The ID for the device
        /// </summary>
        public string DeviceID { get; internal set; }

        /// <summary>
        /// FTDI chip A info (USB only)
        /// </summary>
        public USB.FTDI.Info InfoA { get; internal set; }

        /// <summary>
        /// FTDI chip B info (USB only)
        /// </summary>
        public USB.FTDI.Info InfoB { get; internal set; }

        /// <summary>
        /// USB device
        /// </summary>
		internal DeviceInfo(USB.FTDI.Info infoA, USB.FTDI.Info infoB)
		{
            IsUSB = true;
            InfoA = infoA;
            InfoB = infoB;

            // Serial numbers of one character or less become empty, and the last character is
            // dropped otherwise. For example, a serial "AB12A" (length 5) becomes "AB12", taking
            // Substring(0, 4).
            if (infoA.SerialNumber.Length > 1)
                SerialNumber = infoA.SerialNumber.Substring(0, infoA.SerialNumber.Length - 1);
            else
                SerialNumber = String.Empty;

            // Descriptions of two characters or less become empty, and the last two characters are
            // dropped otherwise. For example, "Board A" (length 7) becomes "Board", taking
            // Substring(0, 5).
            if (infoA.Description.Length > 2)
                Description = infoA.Description.Substring(0, infoA.Description.Length - 2);
            else
                Description = String.Empty;

            DeviceID = infoA.DeviceID;
            // The port to open comes from chip B, while the serial number, description and device
            // ID come from chip A.
            PortName = infoB.Port;
		}

        /// <summary>
        /// Non-USB device
        /// </summary>
        internal DeviceInfo(string port)
		{
            // InfoA and InfoB stay null for non-USB devices, and IsUSB stays false.
            this.PortName = port;
            SerialNumber = String.Empty;
            Description = String.Empty;
            DeviceID = String.Empty;
		}

		internal DeviceInfo()
		{ 
		}
	}
}

/*
 * Finds Mirario devices and wraps each one in an IUSBDevice. FTDI pairs, HID devices and DFU
 * devices are matched against fixed vendor/product ID lists, and OS serial ports are added as
 * RS-232 devices. A DeviceContext carries an optional FTDI generator and an "ID" tag, which the
 * lookup methods set to narrow FTDI enumeration. Lookups enumerate USB devices and return the
 * first match, or null.
 */
using System;
using HidSharp;
using System.Linq;
using System.Collections.Generic;
using Talrenix.USB;
using Talrenix.Serial;

namespace Talrenix.Mirario
{
	public class USBDeviceManager
	{
		private const string TagIDName = "ID";

		public static IEnumerable<USBID> HID_USBIDs = new List<USBID>()
		{
			new USBID(0x05FF, 0x2003),
		};

		public static IEnumerable<USBID> FTDI_USBIDs = new List<USBID>()
		{
			new USBID(FTDI.DEFAULT_VID, FTDI.PID_2232), // FT2232H
		};

		public static IEnumerable<USBID> DFU_USBIDs = new List<USBID>()
		{
			new USBID(0x05FF, 0x2002),
		};

		public static IEnumerable<USBID> ALL_USBIDs = HID_USBIDs
			.Union(FTDI_USBIDs)
			.Union(DFU_USBIDs);

		/// <summary>
		/// Creates the shared FTDI on first read; if the constructor throws, the field stays null
		/// and the next read tries again.
		/// </summary>
		public static IFTDI FTDIInstance
		{
			get
			{
				if (ftdi == null)
				{
					try
					{
						ftdi = new FTDI();
					}
					catch { };
				}

				return ftdi;
			}
		}

		private static IFTDI ftdi = null;

		/// <summary>
		/// Enumerate all known serial devices.
		/// </summary>
		/// <param name="deviceContext">Optional.</param>
		/// <returns>Serial devices of all known types.</returns>
		public static IEnumerable<IUSBDevice> Enumerate(DeviceContext deviceContext = null)
		{
			var usbDevices = EnumerateUSB(deviceContext);
			var serialDevices = EnumerateRS232(deviceContext)
				.Where(x => usbDevices.All(y => x.PortName != y.PortName));
			return serialDevices.Union(usbDevices);
		}

		/// <summary>
		/// Enumerate USB-type serial devices.
		/// </summary>
		public static IEnumerable<IUSBDevice> EnumerateUSB(DeviceContext deviceContext = null)
		{
			var ftdiDevices = EnumerateFTDI(deviceContext);
			var hidDevices = EnumerateHID(deviceContext);
			var dfuDevices = EnumerateDFU(deviceContext);

			return ftdiDevices.Union(hidDevices).Union(dfuDevices);
		}

		/// <summary>
		/// Enumerate USB HID class serial devices.
		/// </summary>
		public static IEnumerable<IUSBDevice> EnumerateHID(DeviceContext deviceContext = null)
		{
			var devices = new List<IUSBDevice>();
			IEnumerable<HidDevice> hidDevices = null;

			foreach (var id in HID_USBIDs)
			{
				// Results for the IDs in HID_USBIDs are merged with Union.
				var current = DeviceList.Local.GetHidDevices(id.VendorID, id.ProductID);

				if (hidDevices == null)
				{
					hidDevices = current;
				}
				else
				{
					hidDevices = hidDevices.Union(current);
				}
			}

			foreach (var hidDevice in hidDevices)
			{
				devices.Add(new HIDDevice(hidDevice));
			}

			return devices;
		}

		/// <summary>
		/// Enumerate USB FTDI class serial devices.
		/// </summary>
		public static IEnumerable<IUSBDevice> EnumerateFTDI(DeviceContext deviceContext = null)
		{
			var ftdi = FTDIDeviceContextUtilities.GetFTDI(deviceContext);
			if (ftdi == null)
			{
				return Enumerable.Empty<IUSBDevice>();
			}

			var detected = default(IEnumerable<IGrouping<string, FTDI.Info>>);
			string desiredID = null;

			// See if a target ID has been set
			if (deviceContext != null && deviceContext.Tags.ContainsKey(TagIDName))
			{
				desiredID = (string)deviceContext.Tags[TagIDName];
			}

			// Build a list of all FTDI-based devices we care about
			foreach (var id in FTDI_USBIDs)
			{
				// Keeps entries whose VID and PID match, grouped into one group per DeviceID
				// value.
				var current = ftdi.Enumerate(desiredID).Where(x => (x.VID == id.VendorID) && (x.PID == id.ProductID)).GroupBy(x => x.DeviceID).Select(dev => dev);

				if (detected == null)
				{
					detected = current;
				}
				else
				{
					detected = detected.Union(current);
				}
			}

			var mirarios = new List<IUSBDevice>();

			for (int i = 0; i < detected.Count(); i++)
			{
				var parentDevice = detected.ElementAt(i);
				// Only a group of exactly two entries forms a device. For example, a group with MI
				// 0 and MI 1 entries becomes one FTDIDevice with the MI 0 entry first, while
				// groups of one or three are skipped.
				if (parentDevice.Count() != 2)
					continue;

				// To create a full device, we need a pair of FTDI devices.
				var devicesOrdered = parentDevice.OrderBy(x => x.MI);

				mirarios.Add(new FTDIDevice(devicesOrdered.ElementAt(0), devicesOrdered.ElementAt(1)));
			}

			return mirarios;
		}

		/// <summary>
		/// Enumerate USB DFU class serial devices.
		/// </summary>
		public static IEnumerable<IUSBDevice> EnumerateDFU(DeviceContext deviceContext = null)
		{
			var interfaces = DFU.List();
			var devices = new List<IUSBDevice>();

			foreach (var id in DFU_USBIDs)
			{
				// X4 gives four upper-case hex digits each, as in "05FF:2002", and a listed name
				// must equal it exactly. Each match constructs a DFUDevice, which queries the
				// device for its serial number.
				var idString = string.Format("{0:X4}:{1:X4}", id.VendorID, id.ProductID);
				var dfus = interfaces.Where(name => name == idString).Select(name => new DFUDevice(name));
				devices.AddRange(dfus);
			}

			return devices;
		}


		/// <summary>
		/// Enumerate RS-232 type serial devices.
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<IUSBDevice> EnumerateRS232(DeviceContext deviceContext = null)
		{
			var devices = new List<IUSBDevice>();

			foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
			{
				// Every port name the OS reports becomes a device, with no ID filtering.
				devices.Add(new USBSerialDevice(port));
			}

			return devices;
		}

		/// <summary>
		/// Retrieve serial device using a unique ID.
		/// </summary>
		public static IUSBDevice FromUnknownID(string id, DeviceContext deviceContext = null)
		{
			if (deviceContext == null)
			{
				deviceContext = new DeviceContext();
			}

			// The ID is written into the caller's context, or into a new one, so FTDI enumeration
			// is narrowed to it; the tag stays set afterwards.
			deviceContext.Tags[TagIDName] = id;
			// A device matches when the ID equals its serial number, DeviceID or InstanceID; null
			// is returned when nothing matches.
			return EnumerateUSB(deviceContext).FirstOrDefault(dev => (dev.SerialNumber == id) || (dev.DeviceID == id) || (dev.InstanceID == id));
		}

		/// <summary>
		/// Retrieve USB serial device using a device ID.
		/// </summary>
		public static IUSBDevice FromID(string deviceID, DeviceContext deviceContext = null)
		{
			// This method sets no ID tag, so only a tag already in the context narrows FTDI
			// enumeration.
			return EnumerateUSB(deviceContext).FirstOrDefault(dev => dev.DeviceID == deviceID);
		}

		/// <summary>
		/// Retrieve serial device using a unique serial number.
		/// </summary>
		public static IUSBDevice FromSerialNumber(string serialNumber, DeviceContext deviceContext = null)
		{
			if (deviceContext == null)
			{
				deviceContext = new DeviceContext();
			}

			// Narrows enumeration the same way as FromUnknownID, but compares only SerialNumber.
			deviceContext.Tags[TagIDName] = serialNumber;
			return EnumerateUSB(deviceContext).FirstOrDefault(dev => dev.SerialNumber == serialNumber);
		}

		public static FTDIDevice GetFTDIDeviceFromID(string deviceId, DeviceContext deviceContext = null)
		{
			var ftdi = FTDIDeviceContextUtilities.GetFTDI(deviceContext);
			if (ftdi == null)
			{
				return null;
			}

			var devs = ftdi.Enumerate(deviceId);

			// Unlike EnumerateFTDI, entries are not filtered by VID/PID or grouped; exactly two
			// entries are required, ordered by MI, or null is returned.
			if (devs.Count() == 2)
			{
				var devicesOrdered = devs.OrderBy(x => x.MI);

				return new FTDIDevice(devicesOrdered.ElementAt(0), devicesOrdered.ElementAt(1));
			}

			return null;
		}
	}
}

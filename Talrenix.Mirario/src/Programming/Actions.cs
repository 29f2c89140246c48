using System;
using System.IO;
using System.Linq;
using System.Threading;
using Talrenix.Pipelines;
using Talrenix.Serial;
using Talrenix.USB;

namespace Talrenix.Mirario.Programming
{
	/// <summary>
	/// The programming steps for a board, each a pipeline run against a shared Context. Generation
	/// 2 boards (FTDI) take their firmware through the UART bootloader, generation 3 boards (HID)
	/// through DFU.
	/// </summary>
	public static class Actions
	{
		public const int Baudrate = 115200;
		public const int FindTimeout = 20000;  // ms for a board to show up again after a restart
		public const string DFUAlt = "BOOT";   // the alternate setting the DFU bootloader names (see DFUDevice)
		public const string TestDataFile = "TestData.bin";

		/// <summary>
		/// Copies the user area of an FTDI board's EEPROM, where the factory test leaves its data,
		/// into the test data folder before the chip is programmed.
		/// </summary>
		public static IPipeAction<Context> CollectTestData()
		{
			var collect = new PipeAction<Context>("Collect", (ref Context c, PipeProgress p) =>
			{
				if (!(c.USBDevice is FTDIDevice device))
				{
					p.Report("No test data on this board");
					return;
				}
				using (var ftdi = new Talrenix.USB.FTDI())
				{
					ftdi.Open(device.Info1, false);
					File.WriteAllBytes(Path.Combine(c.TestDataFolder, TestDataFile), ftdi.UserAreaRead());
				}
			});

			var pipeline = new Pipeline<Context>("Test Data", Cleanup);
			pipeline.Add(collect);
			return pipeline;
		}

		/// <summary>
		/// Writes the package's description and manufacturer and the serial number into an FTDI
		/// board's EEPROM; other boards have no USB chip to program.
		/// </summary>
		public static IPipeAction<Context> ProgramUSBChip()
		{
			var program = new PipeAction<Context>("Program", (ref Context c, PipeProgress p) =>
			{
				if (!(c.USBDevice is FTDIDevice device) || c.Upgrade.FTDI.IsEmpty)
				{
					p.Report("No FTDI chip to program on this board");
					return;
				}
				using (new PipeProgressTimer(p, 2, 100))
				{
					using (IFTDI ftdi = new Talrenix.USB.FTDI())
					{
						FTDI.Program(device.Info1, c.Upgrade.FTDI, c.SerialNumber, ftdi);
					}
				}
			});

			var pipeline = new Pipeline<Context>("FTDI", Cleanup);
			pipeline.Add(program);
			return pipeline;
		}

		/// <summary>
		/// No file in the tree defines how the FPGA image reaches the board, so the step fails and
		/// says so rather than reporting an FPGA it never wrote.
		/// </summary>
		public static IPipeAction<Context> ProgramFPGA()
		{
			var program = new PipeAction<Context>("Program", (ref Context c, PipeProgress p) =>
				throw new NotSupportedException("FPGA programming is not available for this board"));

			var pipeline = new Pipeline<Context>("FPGA", Cleanup, RetryPolicy.None);
			pipeline.Add(program);
			return pipeline;
		}

		/// <summary>
		/// Restarts the board into its bootloader (BOOT line), then unprotects, erases and writes
		/// the flash, and restarts it into the application, waiting for BOOT_COMPLETE.
		/// </summary>
		public static IPipeAction<Context> ProgramGen2Firmware()
		{
			var connect = new PipeAction<Context>("Connect", IsOpen, (ref Context c, PipeProgress p) =>
			{
				c.Bootloader = new Bootloader(c.Device, c.Device.Reboot);
				if (!c.Bootloader.Connect(Baudrate))
				{
					throw new Exception("Connect failed");
				}
			}, 2);

			var unprotect = new PipeAction<Context>("Unprotect", (ref Context c, PipeProgress p) =>
			{
				if (!c.Bootloader.ReadUnprotect())
				{
					throw new Exception("Read unprotect failed");
				}
				if (!c.Bootloader.WriteUnprotect())
				{
					throw new Exception("Write unprotect failed");
				}
			}, 2);

			var erase = new PipeAction<Context>("Erase", (ref Context c, PipeProgress p) =>
			{
				using (new PipeProgressTimer(p, .666, 100))
				{
					if (!c.Bootloader.Erase())
					{
						throw new Exception("Erase failed");
					}
				}
			}, 30);

			var program = new PipeAction<Context>("Program", (ref Context c, PipeProgress p) =>
			{
				if (!c.Bootloader.Program(c.Upgrade.MCU.Data, p))
				{
					throw new Exception("Program failed");
				}
			}, 65);

			var disconnect = new PipeAction<Context>("Disconnect", (ref Context c, PipeProgress p) =>
			{
				c.Bootloader.Dispose();
				c.Bootloader = null;
				c.Device.RebootAndWait();
			}, 1);

			var pipeline = new Pipeline<Context>("Firmware", Cleanup);
			pipeline.Add(OpenDevice(false));
			pipeline.Add(connect);
			pipeline.Add(unprotect);
			pipeline.Add(erase);
			pipeline.Add(program);
			pipeline.Add(disconnect);
			pipeline.Add(CloseDevice());
			return pipeline;
		}

		/// <summary>
		/// Sends the board into DFU (unless it is already there), downloads the image with
		/// dfu-util, which then restarts it, and finds the board again as a HID device.
		/// </summary>
		public static IPipeAction<Context> ProgramGen3Firmware()
		{
			var enter = new PipeAction<Context>("Enter DFU", (ref Context c) => c.USBDevice is IHIDDevice || c.USBDevice is DFUDevice, (ref Context c, PipeProgress p) =>
			{
				if (c.USBDevice is IHIDDevice hid)
				{
					hid.Open();
					hid.SendFeature(REPORT.Control, CTRL.DFU);
					hid.Close();
				}
				c.USBDevice = Find(() => USBDeviceManager.EnumerateDFU().FirstOrDefault()) ?? throw new Exception("DFU device not found");
			}, 5);

			var download = new PipeAction<Context>("Download", (ref Context c, PipeProgress p) =>
			{
				var file = Path.GetTempFileName();
				try
				{
					File.WriteAllBytes(file, c.Upgrade.MCU.Data);
					using (new PipeProgressTimer(p, 1, 100))
					{
						if (!DFU.Download(c.USBDevice.InstanceID, DFUAlt, file, reset: true))
						{
							throw new Exception("Download failed");
						}
					}
				}
				finally
				{
					File.Delete(file);
				}
			}, 60);

			var find = new PipeAction<Context>("Find Device", (ref Context c, PipeProgress p) =>
			{
				var serialNumber = c.SerialNumber;
				c.USBDevice = Find(() =>
				{
					var devices = USBDeviceManager.EnumerateHID().ToList();
					return devices.FirstOrDefault(x => x.SerialNumber == serialNumber) ?? (devices.Count == 1 ? devices[0] : null);
				}) ?? throw new Exception("Device not found");
			}, 5);

			var pipeline = new Pipeline<Context>("Firmware", Cleanup);
			pipeline.Add(enter);
			pipeline.Add(download);
			pipeline.Add(find);
			return pipeline;
		}

		/// <summary>
		/// A generation 2 board signals a finished boot on its BOOT_COMPLETE line at any time, so
		/// it is waited for even without a reboot.
		/// </summary>
		public static IPipeAction<Context> ProgramGen2Configuration() => ProgramConfiguration(true);

		/// <summary>
		/// A generation 3 board reports its boot only after a reboot it was asked for.
		/// </summary>
		public static IPipeAction<Context> ProgramGen3Configuration() => ProgramConfiguration(false);

		/// <summary>
		/// Sends ID_SET with the serial number, then the package's configuration commands, each of
		/// which must be answered "OK".
		/// </summary>
		private static IPipeAction<Context> ProgramConfiguration(bool waitForBoot)
		{
			var reboot = new PipeAction<Context>("Reboot", IsOpen, (ref Context c, PipeProgress p) =>
			{
				if (c.RebootBeforeConfig)
				{
					c.Device.RebootAndWait();
				}
				else if (waitForBoot && !c.Device.WaitForBoot())
				{
					throw new Exception("Boot failure");
				}
			}, 1);

			var program = new PipeAction<Context>("Program", IsOpen, (ref Context c, PipeProgress p) =>
			{
				c.Device.Timeout = 5000;
				var commands = c.Upgrade.Configuration.Commands.Select(x => x.Raw).ToList();
				commands.Insert(0, "ID_SET=1-" + c.SerialNumber);
				for (var i = 0; i < commands.Count; i++)
				{
					var response = c.Device.SendCommand(commands[i]);
					if (response != "OK")
					{
						throw new Exception(commands[i] + " => " + response);
					}
					p.Report((i + 1) * 100.0 / commands.Count);
				}
			});

			var pipeline = new Pipeline<Context>("Configuration", Cleanup);
			pipeline.Add(OpenDevice());
			pipeline.Add(reboot);
			pipeline.Add(program);
			pipeline.Add(CloseDevice());
			return pipeline;
		}

		/// <summary>
		/// A generation 3 board's serial port is the HID device's own COM port, not an FTDI one, so
		/// it is opened as a plain serial port. Firmware opens an FTDI port unbuffered, so that the
		/// bootloader's byte reads wait for the reply; the configuration's ReadLine needs the buffer.
		/// </summary>
		private static IPipeAction<Context> OpenDevice(bool buffered = true)
		{
			return new PipeAction<Context>("Open Device", (ref Context c, PipeProgress p) =>
			{
				c.Device?.Dispose();
				c.Device = null;
				c.Device = c.USBDevice is IHIDDevice ? new Device(c.USBDevice, new DefaultSerial(c.USBDevice.PortName))
					: !buffered && c.USBDevice.IsUSB ? new Device(c.USBDevice, new FTDISerial(c.USBDevice.PortName, new Talrenix.USB.FTDI(), false))
					: Device.Create(c.USBDevice);
				c.Device.Open();
			}, RetryPolicy.Retry, 2, 0);
		}

		private static IPipeAction<Context> CloseDevice()
		{
			return new PipeAction<Context>("Close Device", (ref Context c, PipeProgress p) =>
			{
				c.Device?.Dispose();
				c.Device = null;
			}, 0);
		}

		private static bool IsOpen(ref Context c) => c.Device?.IsOpen ?? false;

		private static void Cleanup(ref Context c, Exception ex) => c.Cleanup();

		/// <summary>
		/// Polls every 500 ms until the lookup returns a device or the time runs out.
		/// </summary>
		private static IUSBDevice Find(Func<IUSBDevice> find)
		{
			var end = DateTime.Now.AddMilliseconds(FindTimeout);
			while (true)
			{
				var device = find();
				if (device != null || DateTime.Now > end)
				{
					return device;
				}
				Thread.Sleep(500);
			}
		}
	}
}

/*
 * Joins a USB device record and a serial channel into one device. Serial I/O and line settings
 * pass straight to the channel, while reboot and boot checks go through the USB device when IsUSB
 * is true. Open and Close track IsOpen and open or close both parts, USB side first. The reboot
 * helpers trigger the reboot, then poll IsBootComplete every 100 ms until it succeeds or the
 * timeout or token ends, and throw "Reboot failure" if it never does.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace Talrenix.Mirario
{
	using Serial;
	using USB;

	public class Device : ISerialDevice, IDisposable
	{
		public const int DEFAULT_REBOOT_TIMEOUT = 20000; // 20s

		private bool disposed;

		public IUSBDevice USBDevice { get; set; }

		private ISerialDevice serial { get; }

		public int GenNumber => USBDevice?.GenerationNumber ?? 0;
		public string SerialNumber => USBDevice.SerialNumber;
		public string PortName => USBDevice.PortName;
		public string Description => USBDevice.Description;
		public bool IsUSB => USBDevice.IsUSB;
		/// <summary>
		/// Powered only when the device is open, is on USB, and the RING line reads false.
		/// </summary>
		public bool IsPowerOn => IsOpen && IsUSB && !serial.RING;

		public Device(IUSBDevice usbDevice, ISerialDevice serial)
		{
			USBDevice = usbDevice;
			this.serial = serial;
		}

		/// <summary>
		/// A USB device gets an FTDISerial on its port name; any other device gets a DefaultSerial
		/// on it.
		/// </summary>
		public static Device Create(IUSBDevice device)
		{
			ISerialDevice serial;

			if (device.IsUSB)
			{
				serial = new FTDISerial(device.PortName);
			}
			else
			{
				serial = new DefaultSerial(device.PortName);
			}

			return new Device(device, serial);
		}

		/// <summary>
		/// Clearing first keeps stale input from being read as the reply; the result is the next
		/// line read after the command.
		/// </summary>
		public string SendCommand(string command)
		{
			Clear();
			WriteLine(command);
			Flush();
			return ReadLine();
		}

		public void ResetSerial()
		{
			try
			{
				// Any failure from the blank command is swallowed.
				SendCommand(string.Empty);
			}
			catch { }
		}

		public void Reboot(bool bootloader = false)
		{
			if (IsUSB)
			{
				USBDevice.Reboot(bootloader);
				return;
			}

			// A non-USB device cannot be rebooted here.
			throw new InvalidOperationException();
		}

		public bool WaitForBoot(int timeout = DEFAULT_REBOOT_TIMEOUT)
		{
			using (var cancellation = new CancellationTokenSource())
			{
				// With the default of 20000 ms, the poll below runs about 200 times before giving
				// up.
				cancellation.CancelAfter(timeout);
				return WaitForBoot(cancellation.Token);
			}
		}

		public bool WaitForBoot(CancellationToken token)
		{
			// This first check returns at once when the device is already booted, even if the
			// token is already cancelled.
			if (IsBootComplete())
			{
				return true;
			}

			bool bootComplete = false;

			while (!bootComplete && !token.IsCancellationRequested)
			{
				Thread.Sleep(100);
				bootComplete = IsBootComplete();
			}

			return bootComplete;
		}

		public async Task<bool> WaitForBootAsync(int timeout = DEFAULT_REBOOT_TIMEOUT)
		{
			// Runs the blocking poll on a thread-pool thread so callers can await it.
			return await Task.Run(() => WaitForBoot(timeout));
		}

		public async Task<bool> WaitForBootAsync(CancellationToken token)
		{
			return await Task.Run(() => WaitForBoot(token));
		}

		public void RebootAndWait(int timeout = DEFAULT_REBOOT_TIMEOUT, bool bootloader = false)
		{
			Reboot(bootloader);

			if (!WaitForBoot(timeout))
			{
				throw new Exception("Reboot failure");
			}
		}

		public void RebootAndWait(CancellationToken token, bool bootloader = false)
		{
			Reboot(bootloader);

			if (!WaitForBoot(token))
			{
				throw new Exception("Reboot failure");
			}
		}

		public async Task RebootAndWaitAsync(int timeout = DEFAULT_REBOOT_TIMEOUT, bool bootloader = false)
		{
			Reboot(bootloader);

			if (!await WaitForBootAsync(timeout))
			{
				throw new Exception("Reboot failure");
			}
		}

		public async Task RebootAndWaitAsync(CancellationToken token, bool bootloader = false)
		{
			Reboot(bootloader);

			if (!await WaitForBootAsync(token))
			{
				throw new Exception("Reboot failure");
			}
		}

		private void OnOpen()
		{
			if (IsUSB)
			{
				// The USB side is opened before the serial port, and the Clear then drops any
				// input buffered before opening.
				USBDevice.Open();
			}

			serial.Open();
			serial.Clear();
		}

		private void OnClose()
		{
			if (IsUSB)
			{
				USBDevice.Close();
			}

			serial.Close();
		}

		private bool IsBootComplete()
		{
			if (IsUSB)
			{
				return USBDevice.IsBootComplete();
			}

			return IsBootComplete_Serial();
		}

		/// <summary>
		/// A non-USB device counts as booted once a blank command gets a reply line without
		/// throwing.
		/// </summary>
		private bool IsBootComplete_Serial()
		{
			try
			{
				SendCommand(string.Empty);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool IsOpen { get; private set; }

		public int Received => serial.Received;
		public int Transmitting => serial.Transmitting;
		public bool CTS => serial.CTS;
		public bool DSR => serial.DSR;
		public bool DCD => serial.DCD;
		public bool RING => serial.RING;

		public int Timeout
		{
			get { return serial.Timeout; }
			set { serial.Timeout = value; }
		}

		public char EOL
		{
			get { return serial.EOL; }
			set { serial.EOL = value; }
		}

		public bool DTR
		{
			get { return serial.DTR; }
			set { serial.DTR = value; }
		}

		public bool RTS
		{
			get { return serial.RTS; }
			set { serial.RTS = value; }
		}

		public bool Break
		{
			get { return serial.Break; }
			set { serial.Break = value; }
		}

		public int BaudRate
		{
			get { return serial.BaudRate; }
			set { serial.BaudRate = value; }
		}

		public event SerialDataReceivedEventHandler DataReceived
		{
			add { serial.DataReceived += value; }
			remove { serial.DataReceived -= value; }
		}

		public event SerialPinChangedEventHandler PinChanged
		{
			add { serial.PinChanged += value; }
			remove { serial.PinChanged -= value; }
		}

		public void Open()
		{
			if (IsOpen)
			{
				// Opening a device that is already open closes it first, so Open also reopens.
				OnClose();
			}

			OnOpen();
			// Set only after OnOpen returns, so an OnOpen that throws leaves IsOpen unchanged.
			IsOpen = true;
		}

		public void Close()
		{
			if (!IsOpen)
			{
				return;
			}

			OnClose();
			IsOpen = false;
		}

		public void SetCommParams(int baudrate = 9600, int dataBits = 8, StopBits stopBits = StopBits.One, Parity parity = Parity.None)
		{
			serial.SetCommParams(baudrate, dataBits, stopBits, parity);
		}

		public (int, int, StopBits, Parity) GetCommParams()
		{
			return serial.GetCommParams();
		}

		public void Clear() => serial.Clear();

		public void Flush() => serial.Flush();

		public void Write(string data) => serial.Write(data);

		public void WriteLine(string data) => serial.WriteLine(data);

		public void Write(byte[] data) => serial.Write(data);

		public void WriteByte(byte data) => serial.WriteByte(data);

		public string Read() => serial.Read();

		public string ReadLine() => serial.ReadLine();

		public byte[] Read(int count) => serial.Read(count);

		public byte ReadByte() => serial.ReadByte();

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Disposing closes the USB device and the serial port whether or not Open was
					// called, then disposes both; later calls do nothing.
					OnClose();
					serial?.Dispose();
					USBDevice?.Dispose();
				}

				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}

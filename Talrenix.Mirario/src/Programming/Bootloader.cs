using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Talrenix.Pipelines;
using Talrenix.Serial;

namespace Talrenix.Mirario.Programming
{
	/// <summary>
	/// Talks to the MCU's system-memory bootloader over its UART (8 data bits, even parity): a 0x7F
	/// sync byte, then each command as its byte and complement, each answered ACK or NACK;
	/// addresses and data blocks carry an XOR checksum. The reboot action, when given, restarts the
	/// board into the bootloader (true) before the sync.
	/// </summary>
	public class Bootloader : IDisposable
	{
		public const uint FlashStart = 0x08000000;
		public const int BlockSize = 256;
		public const int EraseTimeout = 30000;  // ms, a mass erase answers only when done
		public const int SyncAttempts = 3;

		private const byte SYNC = 0x7F;
		private const byte ACK = 0x79;
		private const byte GET = 0x00;
		private const byte GO = 0x21;
		private const byte WRITE_MEMORY = 0x31;
		private const byte ERASE = 0x43;
		private const byte EXTENDED_ERASE = 0x44;
		private const byte WRITE_UNPROTECT = 0x73;
		private const byte READ_UNPROTECT = 0x92;

		private readonly ISerialDevice serial;
		private readonly Action<bool> reboot;
		private (int, int, StopBits, Parity)? saved;

		public Bootloader(ISerialDevice serial) : this(serial, null) { }

		public Bootloader(ISerialDevice serial, Action<bool> reboot)
		{
			this.serial = serial;
			this.reboot = reboot;
		}

		public bool Connect() => Connect(serial.GetCommParams().Item1);

		/// <summary>
		/// Keeps the port's settings for Disconnect, sets the given speed, restarts the board into
		/// the bootloader when a reboot action was given, and syncs.
		/// </summary>
		public bool Connect(int baudrate)
		{
			if (saved == null)
			{
				saved = serial.GetCommParams();
			}
			serial.SetCommParams(baudrate, 8, StopBits.One, Parity.Even);
			reboot?.Invoke(true);
			return Sync();
		}

		/// <summary>
		/// Puts the port's own settings back, so the application can be spoken to again.
		/// </summary>
		public void Disconnect()
		{
			if (saved.HasValue)
			{
				var (baudrate, dataBits, stopBits, parity) = saved.Value;
				serial.SetCommParams(baudrate, dataBits, stopBits, parity);
				saved = null;
			}
		}

		public void Dispose() => Disconnect();

		/// <summary>
		/// Removes the read protection; the bootloader mass-erases the flash, answers a second ACK
		/// and resets the MCU, so the link is synced again.
		/// </summary>
		public bool ReadUnprotect() => Command(READ_UNPROTECT) && Ack() && Resync();

		public bool WriteUnprotect() => Command(WRITE_UNPROTECT) && Ack() && Resync();

		/// <summary>
		/// Mass erase, with the extended command when the bootloader lists it in its GET reply.
		/// </summary>
		public bool Erase()
		{
			var commands = Get();
			if (commands == null)
			{
				return false;
			}
			var extended = commands.Contains(EXTENDED_ERASE);
			if (!Command(extended ? EXTENDED_ERASE : ERASE))
			{
				return false;
			}
			var timeout = serial.Timeout;
			serial.Timeout = EraseTimeout;
			try
			{
				// 0xFFFF (extended) or 0xFF (standard) selects the mass erase.
				serial.Write(extended ? new byte[] { 0xFF, 0xFF, 0x00 } : new byte[] { 0xFF, 0x00 });
				return Ack();
			}
			finally
			{
				serial.Timeout = timeout;
			}
		}

		/// <summary>
		/// Writes the image from the start of flash in blocks of up to 256 bytes, the last padded
		/// with 0xFF to a multiple of four, reporting the share written after each block.
		/// </summary>
		public bool Program(byte[] image, PipeProgress progress)
		{
			for (var offset = 0; offset < image.Length; offset += BlockSize)
			{
				var count = Math.Min(BlockSize, image.Length - offset);
				var block = Enumerable.Repeat((byte)0xFF, (count + 3) & ~3).ToArray();
				Array.Copy(image, offset, block, 0, count);
				if (!Command(WRITE_MEMORY) || !Send(Address(FlashStart + (uint)offset)) || !Send(new[] { (byte)(block.Length - 1) }.Concat(block).ToArray()))
				{
					return false;
				}
				progress?.Report((offset + count) * 100.0 / image.Length);
			}
			return true;
		}

		public bool Go() => Go(FlashStart);

		public bool Go(uint address) => Command(GO) && Send(Address(address));

		/// <summary>
		/// The GET reply: count, bootloader version, then the supported command codes.
		/// </summary>
		private byte[] Get()
		{
			if (!Command(GET))
			{
				return null;
			}
			var reply = new byte[serial.ReadByte() + 1];
			for (var i = 0; i < reply.Length; i++)
			{
				reply[i] = serial.ReadByte();
			}
			return Ack() ? reply.Skip(1).ToArray() : null;
		}

		private bool Sync()
		{
			for (var i = 0; i < SyncAttempts; i++)
			{
				serial.Clear();
				serial.WriteByte(SYNC);
				serial.Flush();
				if (Ack())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// After the MCU resets itself it is brought back into the bootloader the same way as on
		/// Connect.
		/// </summary>
		private bool Resync()
		{
			Thread.Sleep(100);
			reboot?.Invoke(true);
			return Sync();
		}

		private bool Command(byte command)
		{
			serial.Write(new[] { command, (byte)~command });
			return Ack();
		}

		/// <summary>
		/// Sends the bytes followed by their XOR.
		/// </summary>
		private bool Send(byte[] data)
		{
			serial.Write(data.Concat(new[] { data.Aggregate((byte)0, (x, y) => (byte)(x ^ y)) }).ToArray());
			return Ack();
		}

		private static byte[] Address(uint address) => new[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address };

		/// <summary>
		/// A NACK, any other byte, or a read that fails or times out counts as no ACK.
		/// </summary>
		private bool Ack()
		{
			try
			{
				return serial.ReadByte() == ACK;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

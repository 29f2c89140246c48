/*
 * Implements the serial device contract on top of System.IO.Ports.SerialPort, with one SerialPort
 * instance created in the constructor and kept for the object's lifetime. Most members forward
 * straight to that port. The base class drives opening and closing through PortOpen and PortClose
 * and tracks IsOpen. SetCommParams and the BaudRate setter change line settings by closing and
 * reopening an open port.
 */
using System;
using System.IO.Ports;

namespace Talrenix.Serial
{
    public class DefaultSerial : SerialDevice
    {
        readonly SerialPort port;

        public override int Received => port.BytesToRead;

        public override int Transmitting => port.BytesToWrite;

        public override bool CTS => port.CtsHolding;

        public override bool DSR => port.DsrHolding;

        public override bool DCD => port.CDHolding;

        public override bool RING => false;

        /// <summary>
        /// One value drives both the read and write timeouts, in milliseconds; the getter reports
        /// the read timeout.
        /// </summary>
        public override int Timeout
        {
            get => port.ReadTimeout;
            set
            {
                port.ReadTimeout = value;
                port.WriteTimeout = value;
            }
        }

        /// <summary>
        /// Only single-character line endings are supported: the setter stores a one-character
        /// NewLine, e.g. '\n' becomes "\n", and the getter returns its first character.
        /// </summary>
        public override char EOL
        {
            get => port.NewLine[0];
            set => port.NewLine = new string(value, 1);
        }

        public override bool DTR
        {
            get => port.DtrEnable;
            set => port.DtrEnable = value;
        }

        public override bool RTS
        {
            get => port.RtsEnable;
            set => port.RtsEnable = value;
        }

        public override bool Break
        {
            get => port.BreakState;
            set => port.BreakState = value;
        }

        /// <summary>
        /// Changing the baud rate goes through SetCommParams with the current data bits, stop bits
        /// and parity, so on an open port it closes and reopens the port.
        /// </summary>
        public override int BaudRate
        {
            get => port.BaudRate;
            set => SetCommParams(value, port.DataBits, port.StopBits, port.Parity);
        }

        /// <summary>
        /// Handlers are attached directly to the SerialPort event, so they are invoked with the
        /// SerialPort as sender rather than this object.
        /// </summary>
        public override event SerialDataReceivedEventHandler DataReceived
        {
            add => port.DataReceived += value;
            remove => port.DataReceived -= value;
        }

        public override event SerialPinChangedEventHandler PinChanged
        {
            add => port.PinChanged += value;
            remove => port.PinChanged -= value;
        }

        public DefaultSerial(string portName)
        {
            // Settings come from the base-class defaults; a ReceivedBytesThreshold of 1 makes
            // DataReceived fire as soon as one byte is buffered.
            port = new SerialPort(portName)
            {
                BaudRate = DEFAULT_BAUDRATE,
                DataBits = DEFAULT_DATABITS,
                StopBits = DEFAULT_STOPBITS,
                Parity = DEFAULT_PARITY,
                ReadTimeout = DEFAULT_TIMEOUT,
                WriteTimeout = DEFAULT_TIMEOUT,
                NewLine = new string(DEFAULT_EOL, 1),
                ReceivedBytesThreshold = DEFAULT_THRESHOLD
            };
        }

        private bool disposed;
        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first, so PortClose closes the port before it is disposed below.
            base.Dispose(disposing);

            if (!disposed)
            {
                if (disposing) port.Dispose();

                disposed = true;
            }
        }

        protected override void PortOpen() => port.Open();

        protected override void PortClose() => port.Close();

        public override void SetCommParams(int baudrate = DEFAULT_BAUDRATE, 
                                           int dataBits = DEFAULT_DATABITS,
                                           StopBits stopBits = DEFAULT_STOPBITS,
                                           Parity parity = DEFAULT_PARITY)
        {
            // Reopening uses PortClose and PortOpen directly, so IsOpen stays true and, unlike
            // Open, no Clear discards buffered data.
            bool open = IsOpen;
            if (open) PortClose();

            port.BaudRate = baudrate;
            port.DataBits = dataBits;
            port.StopBits = stopBits;
            port.Parity = parity;

            if (open) PortOpen();
        }

        public override (int, int, StopBits, Parity) GetCommParams() =>
            (port.BaudRate, port.DataBits, port.StopBits, port.Parity);

        /// <summary>
        /// The base Open calls this right after PortOpen, so a new session starts with empty input
        /// and output buffers.
        /// </summary>
        public override void Clear()
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
        }

        public override void Flush() { }

        public override void Write(string data) => port.Write(data);

        public override void WriteLine(string data) => port.WriteLine(data);

        public override void Write(byte[] data) => port.Write(data, 0, data.Length);

        public override void WriteByte(byte data) => Write(new[] { data });

        /// <summary>
        /// Returns whatever is already buffered, possibly an empty string, without waiting for
        /// more.
        /// </summary>
        public override string Read() => port.ReadExisting();

        /// <summary>
        /// Blocks until the EOL character arrives or Timeout elapses, which raises
        /// TimeoutException.
        /// </summary>
        public override string ReadLine() => port.ReadLine();

        /// <summary>
        /// port.Read may return fewer bytes than count. The returned array is trimmed to hold
        /// only the bytes actually read.
        /// </summary>
        public override byte[] Read(int count)
        {
            // Example: count 16 with 5 bytes available yields a 5-byte array.
            byte[] buffer = new byte[count];
            int read = port.Read(buffer, 0, buffer.Length);
            Array.Resize(ref buffer, read);
            return buffer;
        }

        public override byte ReadByte() => (byte)port.ReadByte();
    }
}

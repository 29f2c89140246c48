/*
 * Adapts an IFTDI driver to the SerialDevice interface in one of two modes chosen at construction.
 * In buffered mode the driver's DataReceived callback drains incoming bytes into rxBuffer and
 * raises DataReceived events, while the modem-status callback caches CTS, DSR, DCD and RING.
 * Reads, Received and the line getters then use that buffer and cache. In non-buffered mode no
 * callbacks are attached, and every read or status query goes straight to the driver. Writes and
 * line controls always go to the driver, and PortOpen seeds the cached line levels, so they are
 * only meaningful once the port has been opened.
 */
using System;
using System.IO.Ports;
using Talrenix.Serial;
using Talrenix.USB.D2XX;

namespace Talrenix.USB
{
    public class FTDISerial : SerialDevice
    {
        private readonly IFTDI ftdi;
        private readonly string portName;
        private readonly bool buffered;

        /// <summary>
        /// Created only in buffered mode and null otherwise, which is why Dispose uses ?. on it.
        /// </summary>
        private readonly Buffer rxBuffer;
        private readonly byte[] readChunk;

        private bool disposed;

        // Modem status changes
        private bool lastCTS;
        private bool lastDSR;
        private bool lastDCD;
        private bool lastRING;

        public override int Received
        {
            get
            {
                // In buffered mode the callback drains the driver queue, so the count of unread
                // bytes lives in rxBuffer.
                if (buffered)
                {
                    return rxBuffer.Count;
                }
                return (int)ftdi.Received;
            }
        }

        public override int Transmitting
        {
            get
            {
                return (int)ftdi.Transmitting;
            }
        }

        public override bool CTS
        {
            get
            {
                if (buffered)
                {
                    return lastCTS;
                }
                return ftdi.ModemStatus.HasFlag(ModemStatus.CTS);
            }
        }

        public override bool DSR
        {
            get
            {
                if (buffered)
                {
                    return lastDSR;
                }
                return ftdi.ModemStatus.HasFlag(ModemStatus.DSR);
            }
        }

        public override bool DCD
        {
            get
            {
                if (buffered)
                {
                    return lastDCD;
                }
                return ftdi.ModemStatus.HasFlag(ModemStatus.DCD);
            }
        }

        public override bool RING
        {
            get
            {
                if (buffered)
                {
                    return lastRING;
                }
                return ftdi.ModemStatus.HasFlag(ModemStatus.RING);
            }
        }

        public override int Timeout
        {
            get
            {
                // Reports the read timeout; the setter writes the same value to both the read and
                // the write timeout.
                return (int)ftdi.ReadTimeout;
            }

            set
            {
                ftdi.ReadTimeout = (uint)value;
                ftdi.WriteTimeout = (uint)value;
            }
        }

        public override bool DTR
        {
            get
            {
                return ftdi.DTR;
            }

            set
            {
                ftdi.DTR = value;
            }
        }

        public override bool RTS
        {
            get
            {
                return ftdi.RTS;
            }

            set
            {
                ftdi.RTS = value;
            }
        }

        public override bool Break
        {
            get
            {
                return ftdi.Break;
            }

            set
            {
                ftdi.Break = value;
            }
        }

        public override int BaudRate
        {
            get
            {
                return (int)ftdi.Baudrate;
            }

            set
            {
                ftdi.Baudrate = (uint)value;
            }
        }

        public override event SerialDataReceivedEventHandler DataReceived;
        public override event SerialPinChangedEventHandler PinChanged;

        public override char EOL { get; set; } = DEFAULT_EOL;

        /// <summary>
        /// Latency, line settings and timeout are set on the driver before any callbacks are
        /// attached. readChunk is a 384-byte chunk used to drain the driver; rxBuffer holds up
        /// to 4096 bytes for readers.
        /// </summary>
        public FTDISerial(string portName, IFTDI ftdi, bool buffered = true)
        {
            this.portName = portName;
            this.ftdi = ftdi;
            this.buffered = buffered;

            this.ftdi.Latency = 2;
            SetCommParams(DEFAULT_BAUDRATE, DEFAULT_DATABITS, DEFAULT_STOPBITS, DEFAULT_PARITY);
            Timeout = DEFAULT_TIMEOUT;

            if (buffered)
            {
                this.readChunk = new byte[384];
                this.rxBuffer = new Buffer(Buffer.DEFAULT_CAPACITY);
                // Callbacks are attached only here, so a non-buffered instance never fills
                // rxBuffer or raises DataReceived or PinChanged.
                this.ftdi.DataReceived += OnDataReceived;
                this.ftdi.ModemStatusChanged += OnModemStatusChanged;
            }
        }

        /// <summary>
        /// Creates a new FTDI driver and uses buffered mode.
        /// </summary>
        public FTDISerial(string portName)
            : this(portName, new FTDI())
        {
        }

        /// <summary>
        /// The base class runs on every call, but the driver and buffer are disposed only on the
        /// first explicit disposal. An IFTDI passed to the other constructor is disposed as well,
        /// so it must not be reused afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing)
                {
                    this.ftdi.Dispose();
                    this.rxBuffer?.Dispose();
                }
                disposed = true;
            }
        }

        protected override void PortOpen()
        {
            ftdi.Open(portName, buffered);
            if (buffered)
            {
                // Seeds the cache from one status read, so the first change callback compares
                // against the levels at open time rather than against all-false defaults.
                var status = ftdi.ModemStatus;
                this.lastCTS = status.HasFlag(ModemStatus.CTS);
                this.lastDSR = status.HasFlag(ModemStatus.DSR);
                this.lastDCD = status.HasFlag(ModemStatus.DCD);
                this.lastRING = status.HasFlag(ModemStatus.RING);
            }
        }

        protected override void PortClose()
        {
            ftdi.Close();
        }

        /// <summary>
        /// Closes and then reopens with the same port name and mode; in buffered mode the reopen
        /// also re-reads the modem lines.
        /// </summary>
        public void PortCycle()
        {
            PortClose();
            PortOpen();
        }

        /// <summary>
        /// The baud rate is applied before framing, and the ToD2XX extensions convert the
        /// System.IO.Ports values for the driver.
        /// </summary>
        public override void SetCommParams(int baudrate, int dataBits, System.IO.Ports.StopBits stopBits, System.IO.Ports.Parity parity)
        {
            ftdi.Baudrate = (uint)baudrate;
            ftdi.DataBits = dataBits.ToD2XX();
            ftdi.StopBits = stopBits.ToD2XX();
            ftdi.Parity = parity.ToD2XX();
        }

        public override (int, int, System.IO.Ports.StopBits, System.IO.Ports.Parity) GetCommParams()
        {
            // DataBits is returned as its numeric byte value. Stop bits and parity map back
            // through the converters below, which throw for any value they don't list.
            return ((int)ftdi.Baudrate, (byte)ftdi.DataBits, ConvertStopBits(ftdi.StopBits), ConvertParity(ftdi.Parity));
        }

        /// <summary>
        /// Maps only One and Two; any other driver value throws NotImplementedException, and
        /// GetCommParams passes that on to its caller.
        /// </summary>
        private System.IO.Ports.StopBits ConvertStopBits(Talrenix.USB.D2XX.StopBits stopBits)
        {
            switch (stopBits)
            {
                case Talrenix.USB.D2XX.StopBits.One:
                    return System.IO.Ports.StopBits.One;
                case Talrenix.USB.D2XX.StopBits.Two:
                    return System.IO.Ports.StopBits.Two;
                default:
                    throw new NotImplementedException("Stop bit not supported");
            }
        }

        private System.IO.Ports.Parity ConvertParity(Talrenix.USB.D2XX.Parity parity)
        {
            switch (parity)
            {
                case Talrenix.USB.D2XX.Parity.None:
                    return System.IO.Ports.Parity.None;
                case Talrenix.USB.D2XX.Parity.Odd:
                    return System.IO.Ports.Parity.Odd;
                case Talrenix.USB.D2XX.Parity.Even:
                    return System.IO.Ports.Parity.Even;
                case Talrenix.USB.D2XX.Parity.Mark:
                    return System.IO.Ports.Parity.Mark;
                case Talrenix.USB.D2XX.Parity.Space:
                    return System.IO.Ports.Parity.Space;
                default:
                    throw new NotImplementedException("Parity option not supported");
            }
        }

        /// <summary>
        /// Buffered mode drops only the bytes already moved into rxBuffer and leaves the driver
        /// queues alone. Non-buffered mode purges both driver queues.
        /// </summary>
        public override void Clear()
        {
            if (buffered)
            {
                rxBuffer.Clear();
            }
            else
            {
                this.ftdi.Purge(PurgeMask.RX | PurgeMask.TX);
            }
        }

        /// <summary>
        /// Polls the driver's transmit count every millisecond until it reaches zero. It returns at
        /// once if the port is closed and stops waiting if the port closes meanwhile.
        /// </summary>
        public override void Flush()
        {
            while (IsOpen && this.ftdi.Transmitting > 0)
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Takes however many bytes Received reports right now, so it can return an empty string;
        /// bytes outside ASCII decode as '?'.
        /// </summary>
        public override string Read()
        {
            var bytes = Read(Received);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        public override string ReadLine()
        {
            if (!buffered)
            {
                throw new InvalidOperationException("Cannot ReadLine in non-buffered mode");
            }
            return rxBuffer.PopLine(EOL, Timeout);
        }

        public override byte[] Read(int count)
        {
            if (buffered)
            {
                return rxBuffer.Pop(count, Timeout);
            }
            return this.ftdi.Read((uint)count);
        }

        public void Read(byte[] buffer, int index, int length)
        {
            if (buffered)
            {
                rxBuffer.Pop(buffer, index, length, Timeout);
            }
            else
            {
                var bytes = this.ftdi.Read((uint)length);
                Array.Copy(bytes, 0, buffer, index, length);
            }
        }

        /// <summary>
        /// Non-buffered mode asks the driver for one byte and returns element 0 of the array it
        /// gets back.
        /// </summary>
        public override byte ReadByte()
        {
            if (buffered)
            {
                return rxBuffer.Pop();
            }

            return this.ftdi.Read(1)[0];
        }

        /// <summary>
        /// Characters outside ASCII are encoded as '?' before sending.
        /// </summary>
        public override void Write(string data)
        {
            Write(System.Text.Encoding.ASCII.GetBytes(data));
        }

        public override void WriteLine(string data)
        {
            // Appends the single EOL character, the same one OnDataReceived scans for.
            Write(data + EOL);
        }

        public override void Write(byte[] data)
        {
            this.ftdi.Write(data);
        }

        /// <summary>
        /// With index 0 the caller's array goes to the driver with a length, so nothing is copied.
        /// Any other index first copies the slice into a new array; for example, index 4 and length
        /// 10 copy buffer[4..13] and send those 10 bytes.
        /// </summary>
        public void Write(byte[] buffer, int index, int length)
        {
            if (index == 0) // Most cases will want to write the entire buffer
            {
                this.ftdi.Write(buffer, (uint)length);
            }
            else // Only write a part of the buffer
            {
                var data = new byte[length];
                Array.Copy(buffer, index, data, 0, length);
                this.ftdi.Write(data);
            }
        }

        public override void WriteByte(byte data)
        {
            this.ftdi.Write(new byte[] { data });
        }

        /// <summary>
        /// Runs on the driver's callback in buffered mode. It loops until the driver reports no
        /// pending bytes, so bytes that arrive during handling are picked up in the same call. Each
        /// pass reads at most readChunk.Length (384) bytes; with 1000 bytes pending and none
        /// arriving meanwhile, it reads 384, then 384, then 232.
        /// </summary>
        private void OnDataReceived()
        {
            // Get the number of bytes we have to read before the callback returns and block
            uint left = ftdi.Received;

            while (left > 0)
            {
                uint bytesToRead = (uint)Math.Min(this.readChunk.Length, left);
                this.ftdi.Read(this.readChunk, bytesToRead);

                // Data is pushed before the events fire, so a handler that reads sees the bytes
                // that triggered it.
                rxBuffer.Push(this.readChunk, (int)bytesToRead);

                // Raises one Eof event per EOL byte in the chunk, comparing against the low byte
                // of the EOL char, so two line ends in one chunk raise two events.
                for (var i = 0; i < bytesToRead; i++)
                {
                    if (readChunk[i] == (byte)this.EOL)
                    {
                        DataReceived?.Invoke(this, CreateDataReceivedEventArgs(SerialData.Eof));
                    }
                }

                // Chars fires once per chunk, after any Eof events for that chunk.
                DataReceived?.Invoke(this, CreateDataReceivedEventArgs(SerialData.Chars));

                left = ftdi.Received;
            }
        }

        /// <summary>
        /// Raises one PinChanged per line that changed, after updating the cache, so a handler
        /// reads the new level. Break is not cached, so it fires on every callback while the flag
        /// is set.
        /// </summary>
        private void OnModemStatusChanged()
        {
            // A single status read serves all the checks, so every line is judged from the same
            // snapshot.
            var status = ftdi.ModemStatus;

            var cts = status.HasFlag(ModemStatus.CTS);
            var dsr = status.HasFlag(ModemStatus.DSR);
            var dcd = status.HasFlag(ModemStatus.DCD);
            var ring = status.HasFlag(ModemStatus.RING);

            if (cts != lastCTS)
            {
                lastCTS = cts;
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.CtsChanged));
            }
            if (dsr != lastDSR)
            {
                lastDSR = dsr;
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.DsrChanged));
            }
            if (dcd != lastDCD)
            {
                lastDCD = dcd;
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.CDChanged));
            }
            if (ring != lastRING)
            {
                lastRING = ring;
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.Ring));
            }
            if (status.HasFlag(ModemStatus.Break))
            {
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.Break));
            }
        }
    }
}

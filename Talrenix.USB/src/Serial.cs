using Talrenix.USB.D2XX;
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Text;
using System.Threading;
using StopBits = System.IO.Ports.StopBits;
using Parity = System.IO.Ports.Parity;

namespace Talrenix.USB
{
    /// <summary>Serial port on an FTDI USB device</summary>
    public partial class Serial : Talrenix.Serial.SerialDevice
    {
        // FTDI
        private readonly IFTDI ftdi;
        private readonly string portName;
        private readonly bool buffered;

        // Dispose
        private bool disposed = false;

        /// <summary>Number of bytes in the receive buffer</summary>
        public override int Received { get => buffered ? rxBuffer.Count : (int)ftdi.Received; }

        /// <summary>Number of bytes in the transmit buffer</summary>
        public override int Transmitting { get => (int)ftdi.Transmitting; }

        /// <summary>CTS pin</summary>
        public override bool CTS { get => ftdi.ModemStatus.HasFlag(ModemStatus.CTS); }

        /// <summary>DSR pin</summary>
        public override bool DSR { get => ftdi.ModemStatus.HasFlag(ModemStatus.DSR); }

        /// <summary>DCD pin</summary>
        public override bool DCD { get => ftdi.ModemStatus.HasFlag(ModemStatus.DCD); }

        /// <summary>RING pin</summary>
        public override bool RING { get => ftdi.ModemStatus.HasFlag(ModemStatus.RING); }

        /// <summary>Timeout (in ms) for reading and writing to buffers</summary>
        public override int Timeout { get => (int)ftdi.ReadTimeout; set { ftdi.ReadTimeout = (uint)value; ftdi.WriteTimeout = (uint)value; } }

        /// <summary>DTR pin</summary>
        public override bool DTR { get => ftdi.DTR; set => ftdi.DTR = value; }

        /// <summary>RTS pin</summary>
        public override bool RTS { get => ftdi.RTS; set => ftdi.RTS = value; }

        /// <summary>Send break</summary>
        public override bool Break { get => ftdi.Break; set => ftdi.Break = value; }

        private static D2XX.DataBits Convert(int bits)
        {
            // Only 7 and 8 are accepted. Any other count throws ArgumentException.
            switch (bits)
            {
                case 7: return D2XX.DataBits.Seven;
                case 8: return D2XX.DataBits.Eight;
                default: throw new ArgumentException(string.Format("Invalid D2XX data bits: {0}", bits));
            }
        }

        private static D2XX.StopBits Convert(StopBits bits)
        {
            // OnePointFive and None are not mapped and throw.
            switch (bits)
            {
                case StopBits.One: return D2XX.StopBits.One;
                case StopBits.Two: return D2XX.StopBits.Two;
                default: throw new ArgumentException(string.Format("Invalid D2XX stop bits: {0}", bits));
            }
        }

        private static D2XX.Parity Convert(Parity parity)
        {
            switch (parity)
            {
                case Parity.None: return D2XX.Parity.None;
                case Parity.Odd: return D2XX.Parity.Odd;
                case Parity.Even: return D2XX.Parity.Even;
                case Parity.Mark: return D2XX.Parity.Mark;
                case Parity.Space: return D2XX.Parity.Space;
                default: throw new ArgumentException(string.Format("Invalid D2XX parity: {0}", parity));
            }
        }

        /// <summary>Character specifying when a line is read from the serial port</summary>
        public override char EOL { get; set; } = '\r';

        private readonly ConcurrentQueue<byte> rxBuffer = new ConcurrentQueue<byte>();

        private readonly object rxBufferLock = new object();

        private readonly ManualResetEventSlim eolReceived = new ManualResetEventSlim(false);

        private readonly ManualResetEventSlim dataReceived = new ManualResetEventSlim(false);

        /// <summary>Event indicating data is received</summary>
        public override event SerialDataReceivedEventHandler DataReceived;

        /// <summary>Event indicating a pin change</summary>
        public override event SerialPinChangedEventHandler PinChanged;

        /// <summary>Constructor to initialize a serial instance</summary>
        /// <param name="portName">Name of the port</param>
        /// <param name="ftdi">FTDI interface</param>
        /// <param name="buffered">Buffer data</param>
        public Serial(string portName, IFTDI ftdi, bool buffered = true)
        {
            this.portName = portName;
            this.ftdi = ftdi;
            this.buffered = buffered;
            // Latency is set before any other setting and before the port opens, so it is part of
            // the state Open starts with.
            this.ftdi.Latency = 2;
            // The defaults are 9600 baud, 8 data bits, one stop bit and no parity. Timeout is 1000
            // ms and applies to both reads and writes.
            SetCommParams(9600, 8, StopBits.One, Parity.None);
            Timeout = 1000;

            // The device callbacks are attached only in buffered mode. In unbuffered mode Read
            // goes straight to the device, and ReadLine and the events are not available.
            if(buffered)
            {
                this.ftdi.DataReceived += OnDataReceived;
                this.ftdi.ModemStatusChanged += OnModemStatusChanged;
            }
        }

        /// <summary>Constructor to initialize a serial instance</summary>
        /// <param name="portName">Name of the port</param>
        public Serial(string portName) : this(portName, new FTDI())
        {
        }

        /// <summary>Cleanup method</summary>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first. The disposed flag makes repeated calls leave the
            // FTDI handle and both events alone.
            base.Dispose(disposing);

            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    ftdi.Dispose();
                    eolReceived.Dispose();
                    dataReceived.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>Open implementation</summary>
        protected override void PortOpen()
        {
            // The buffered flag is passed through so the device is opened in the same mode this
            // instance reads in.
            ftdi.Open(portName, buffered);
        }

        /// <summary>Close implementation</summary>
        protected override void PortClose()
        {
            ftdi.Close();
        }

        /// <summary>Configures the serial port</summary>
        /// <param name="baudrate">Baud rate</param>
        /// <param name="dataBits">Data bits</param>
        /// <param name="stopBits">Stop bits</param>
        /// <param name="parity">Parity</param>
        public override void SetCommParams(int baudrate, int dataBits, StopBits stopBits, Parity parity)
        {
            ftdi.Baudrate = (uint)baudrate;
            // The conversions run in order, so an invalid stop-bit or parity value can throw after
            // the baud rate and data bits have already been applied.
            ftdi.DataBits = Convert(dataBits);
            ftdi.StopBits = Convert(stopBits);
            ftdi.Parity = Convert(parity);
        }

        /// <summary>Clear serial buffers</summary>
        public override void Clear()
        {
            // The local queue is drained before the device is purged. Bytes the callback enqueues
            // after this point can remain.
            while(rxBuffer.TryDequeue(out byte b))
            {
                // Empty rxBuffer
            }

            ftdi.Purge(PurgeMask.RX | PurgeMask.TX);
        }

        /// <summary>Wait for the transmit buffer to clear</summary>
        public override void Flush()
        {
            // This stops as soon as the port closes, so it never spins on a closed device. It
            // polls every 1 ms and has no timeout of its own.
            while(IsOpen && ftdi.Transmitting > 0)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Retrieves all bytes in the bytes buffer as a string
        /// </summary>
        /// <returns>A string representing all characters in the bytes buffer</returns>
        public override string Read()
        {
            // Read(Received) asks only for what is queued right now, so it returns at once, or
            // returns an empty string when nothing is queued. Bytes above 127 decode as '?'.
            return Encoding.ASCII.GetString(Read(Received));
        }

        /// <summary>Read a line from the serial port</summary>
        /// <returns>Line read, without EOL</returns>
        public override string ReadLine()
        {
            if(!buffered)
            {
                throw new InvalidOperationException("Cannot ReadLine in non-buffered mode");
            }

            Monitor.Enter(rxBufferLock);

            // The queue is copied with ToArray, so the search sees a fixed view even if the
            // receive callback enqueues more bytes during it.
            int eol = Array.IndexOf(rxBuffer.ToArray(), (byte)EOL);

            if(eol == -1)
            {
                // No EOL is in buffer, so wait for EOL.
                if(WaitForEOL())
                {
                    eol = Array.IndexOf(rxBuffer.ToArray(), (byte)EOL);
                }
                else
                {
                    throw new TimeoutException();
                }
            }
            else
            {
                // The lock is released only on the path where the EOL is already queued. The
                // waiting path keeps the same lock across WaitForEOL, so changes here must keep
                // Enter and Exit paired on every path.
                Monitor.Exit(rxBufferLock);
            }

            // Read takes eol + 1 bytes so the EOL byte leaves the buffer too, while the string
            // stops before it. With "OK\r" queued, eol is 2, three bytes are dequeued and "OK" is
            // returned.
            byte[] message = Read(eol + 1);
            return Encoding.ASCII.GetString(message, 0, eol);
        }

        /// <summary>Read data from the port</summary>
        /// <param name="count">Number of bytes to read</param>
        /// <returns>Byte array of data read</returns>
        public override byte[] Read(int count)
        {
            if (buffered)
            {
                Monitor.Enter(rxBufferLock);

                // In buffered mode Received is the queue length, not the device count, so this
                // compares against bytes already moved off the device.
                if (Received < count)
                {
                    if(!WaitForData(count))
                    {
                        throw new TimeoutException();
                    }
                }
                else
                {
                    // The lock is released here only when enough bytes are already queued. The
                    // waiting path instead goes through WaitForData while holding it.
                    Monitor.Exit(rxBufferLock);
                }

                byte[] bytes = new byte[count];

                for(int i = 0; i < count; i++)
                {
                    // The dequeue result is ignored. It depends on at least count bytes being
                    // queued, which the check above or the wait provides. A byte missing from the
                    // queue would show up as 0.
                    rxBuffer.TryDequeue(out byte b);
                    bytes[i] = b;
                }

                return bytes;
            }
            else
            {
                return ftdi.Read((uint)count);
            }
        }

        /// <summary>Read one byte from the rxBuffer</summary>
        /// <returns>Byte</returns>
        public override byte ReadByte()
        {
            return Read(1)[0];
        }

        /// <summary>Write a string to the port</summary>
        /// <param name="data">String to write</param>
        public override void Write(string data)
        {
            // ASCII encoding turns any character above 127 into '?'.
            Write(Encoding.ASCII.GetBytes(data));
        }

        /// <summary>Write a string to the port followed by EOL</summary>
        /// <param name="data">String to write</param>
        public override void WriteLine(string data)
        {
            // EOL is appended as a char before encoding, so it must be an ASCII character to go
            // out unchanged.
            Write(data + EOL);
        }

        /// <summary>Write an array of bytes to the port</summary>
        /// <param name="data">Bytes to write</param>
        public override void Write(byte[] data)
        {
            ftdi.Write(data);
        }

        /// <summary>Write one byte to the port</summary>
        /// <param name="data">Byte to write</param>
        public override void WriteByte(byte data)
        {
            ftdi.Write(new byte[] { data });
        }

        private void OnDataReceived()
        {
            // This takes the same lock as the readers, so a reader that is searching or counting
            // never sees a half-filled batch.
            Monitor.Enter(rxBufferLock);

            uint bytes = ftdi.Received;

            // The device is drained until it reports zero bytes, because more data can arrive
            // while a batch is being read and no further callback is relied on for it.
            while(bytes > 0)
            {
                byte[] data = ftdi.Read(bytes);

                foreach(byte b in data)
                {
                    rxBuffer.Enqueue(b);

                    // Every EOL byte raises Eof separately, so a batch holding two lines raises it
                    // twice, followed by one Chars event for the whole batch.
                    if(b == (byte)EOL)
                    {
                        DataReceived?.Invoke(this, CreateDataReceivedEventArgs(SerialData.Eof));
                    }
                }

                // Handlers run while rxBufferLock is held. A handler that blocks on this port's
                // Read from another thread would stall reception.
                DataReceived?.Invoke(this, CreateDataReceivedEventArgs(SerialData.Chars));

                bytes = ftdi.Received;
            }

            Monitor.Exit(rxBufferLock);
        }

        // Pin change state so duplicate events are not sent after a pin change has occurred
        private bool lastCTS = false;
        private bool lastDSR = false;
        private bool lastDCD = false;
        private bool lastRING = false;
        private bool lastBreak = false;

        /// <summary>
        /// Each pin is compared with its last reported state, so one callback that changes several
        /// pins raises one event per changed pin, and unchanged pins raise nothing.
        /// </summary>
        private void OnModemStatusChanged()
        {
            ModemStatus modemStatus = ftdi.ModemStatus;
            bool ctsStatus = modemStatus.HasFlag(ModemStatus.CTS);
            bool dsrStatus = modemStatus.HasFlag(ModemStatus.DSR);
            bool dcdStatus = modemStatus.HasFlag(ModemStatus.DCD);
            bool ringStatus = modemStatus.HasFlag(ModemStatus.RING);
            bool breakStatus = modemStatus.HasFlag(ModemStatus.Break);

            // All the last* fields start false. If a pin is already high, the first callback
            // reports it as changed.
            if(ctsStatus != lastCTS)
            {
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.CtsChanged));
                lastCTS = ctsStatus;
            }

            if(dsrStatus != lastDSR)
            {
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.DsrChanged));
                lastDSR = dsrStatus;
            }

            if(dcdStatus != lastDCD)
            {
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.CDChanged));
                lastDCD = dcdStatus;
            }

            if(ringStatus != lastRING)
            {
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.Ring));
                lastRING = ringStatus;
            }

            if(breakStatus != lastBreak)
            {
                PinChanged?.Invoke(this, CreatePinChangedEventArgs(SerialPinChange.Break));
                lastBreak = breakStatus;
            }
        }

        /// <summary>
        /// An Eof event sets both events, so a line wait and a data wait both wake. Chars events
        /// set only dataReceived.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            if (e.EventType == SerialData.Eof)
            {
                eolReceived.Set();
            }

            dataReceived.Set();
        }

        private void PinChangedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            dataReceived.Set();
        }
    }
}

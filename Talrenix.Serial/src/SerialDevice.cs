/*
 * Provides the shared base for serial devices. It owns the IsOpen flag and the Open, Close and
 * Dispose sequence, and leaves the actual port work to PortOpen and PortClose plus the abstract
 * I/O members. Open closes an already open port first, then calls Clear, so subclasses must make
 * Clear usable right after PortOpen. It also exposes default line settings as constants and builds
 * SerialPort event-args objects through reflection for subclasses that raise their own events.
 */
using System.Reflection;
using System.IO.Ports;

namespace Talrenix.Serial
{
    public abstract class SerialDevice : ISerialDevice
    {
        /// <summary>
        /// Because these are constants, the defaults used for the SetCommParams optional parameters
        /// are compiled into each caller.
        /// </summary>
        public const int DEFAULT_BAUDRATE = 9600;
        public const int DEFAULT_DATABITS = 8;
        public const StopBits DEFAULT_STOPBITS = StopBits.One;
        public const Parity DEFAULT_PARITY = Parity.None;
        /// <summary>
        /// Milliseconds, applied to both the read and write timeouts.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 1000;
        public const int DEFAULT_THRESHOLD = 1;
        public const char DEFAULT_EOL = '\r';

        public bool IsOpen { get; private set; }

        private bool disposed;
        /// <summary>
        /// PortClose runs only when disposing and only on the first call; IsOpen is left as it was.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing) PortClose();

                disposed = true;
            }
        }

        public void Dispose() => Dispose(true);

        /// <summary>
        /// IsOpen becomes true only after PortOpen and Clear both return.
        /// </summary>
        public void Open()
        {
            if (IsOpen)
                PortClose();

            PortOpen();
            Clear();

            IsOpen = true;
        }

        /// <summary>
        /// Does nothing when not open, so repeated calls do not reach PortClose.
        /// </summary>
        public void Close()
        {
            if (!IsOpen)
                return;

            PortClose();

            IsOpen = false;
        }

        public abstract int Received { get; }

        public abstract int Transmitting { get; }

        public abstract bool CTS { get; }

        public abstract bool DSR { get; }

        public abstract bool DCD { get; }

        public abstract bool RING { get; }

        public abstract int Timeout { get; set; }

        public abstract char EOL { get; set; }

        public abstract bool DTR { get; set; }

        public abstract bool RTS { get; set; }

        public abstract bool Break { get; set; }

        public abstract int BaudRate { get; set; }

        public abstract event SerialDataReceivedEventHandler DataReceived;
        public abstract event SerialPinChangedEventHandler PinChanged;

        /// <summary>
        /// These event-args types have no public constructor, so the non-public one taking the
        /// event type is looked up once via reflection and reused.
        /// </summary>
        private static readonly ConstructorInfo dataReceivedConstructor = typeof(SerialDataReceivedEventArgs)
            .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);

        private static readonly ConstructorInfo pinChangedConstructor = typeof(SerialPinChangedEventArgs)
            .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialPinChange) }, null);

        /// <summary>
        /// Lets a subclass build arguments to pass to DataReceived handlers, e.g. with
        /// SerialData.Chars.
        /// </summary>
        protected SerialDataReceivedEventArgs CreateDataReceivedEventArgs(SerialData eventType) =>
            (SerialDataReceivedEventArgs)dataReceivedConstructor.Invoke(new object[] { eventType });

        protected SerialPinChangedEventArgs CreatePinChangedEventArgs(SerialPinChange eventType) =>
            (SerialPinChangedEventArgs)pinChangedConstructor.Invoke(new object[] { eventType });

        protected abstract void PortOpen();

        protected abstract void PortClose();

        public abstract void SetCommParams(int baudrate = DEFAULT_BAUDRATE,
                                           int dataBits = DEFAULT_DATABITS,
                                           StopBits stopBits = DEFAULT_STOPBITS,
                                           Parity parity = DEFAULT_PARITY);

        public abstract (int, int, StopBits, Parity) GetCommParams();

        public abstract void Clear();

        public abstract void Flush();

        public abstract void Write(string data);

        public abstract void WriteLine(string data);

        public abstract void Write(byte[] data);

        public abstract void WriteByte(byte data);

        public abstract string Read();

        public abstract string ReadLine();

        public abstract byte[] Read(int count);

        public abstract byte ReadByte();
    }
}

/*
 * Declares the contract for a serial device: open state, line-setting and modem-signal properties,
 * SerialPort-style events, and text and byte read and write operations. SerialDevice supplies the
 * open and close logic, and DefaultSerial supplies the SerialPort-backed members.
 */
using System;
using System.IO.Ports;

namespace Talrenix.Serial
{
    public interface ISerialDevice : IDisposable
    {
        bool IsOpen { get; }

        /// <summary>
        /// Number of bytes waiting to be read; Transmitting is the count still queued for sending.
        /// </summary>
        int Received { get; }

        int Transmitting { get; }

        bool CTS { get; }

        bool DSR { get; }

        bool DCD { get; }

        bool RING { get; }

        int Timeout { get; set; }

        char EOL { get; set; }

        bool DTR { get; set; }

        bool RTS { get; set; }

        bool Break { get; set; }

        int BaudRate { get; set; }

        event SerialDataReceivedEventHandler DataReceived;
        event SerialPinChangedEventHandler PinChanged;

        void Open();

        void Close();

        void SetCommParams(int baudrate, int dataBits, StopBits stopBits, Parity parity);

        (int, int, StopBits, Parity) GetCommParams();

        void Clear();

        void Flush();

        void Write(string data);

        void WriteLine(string data);

        void Write(byte[] data);

        void WriteByte(byte data);

        string Read();

        string ReadLine();

        /// <summary>
        /// May return fewer bytes than count when fewer arrived.
        /// </summary>
        byte[] Read(int count);

        byte ReadByte();
    }
}

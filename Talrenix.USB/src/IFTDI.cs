/*
 * Describes what a caller needs from one FTDI port: opening it by device info or by port name,
 * setting line and timing parameters through properties, and reading and writing bytes. It also
 * covers reading or programming the EEPROM through the layout class that matches the chip type.
 */
using System;
using System.Collections.Generic;
using Talrenix.USB.D2XX;

namespace Talrenix.USB
{
    /// <summary>
    /// An FTDI device port as FTDISerial, the device classes and the programming tools use it;
    /// FTDI implements it over the D2XX driver.
    /// </summary>
    public interface IFTDI : IDisposable
    {
        /// <summary>
        /// useEvents defaults to true; the EEPROM programming path opens with false.
        /// </summary>
        FTDI.Status Open(FTDI.Info info, bool useEvents = true);
        FTDI.Status Open(string portName, bool useEvents = true);
        FTDI.Status Close();

        byte BitMask { get; set; }
        BitMode BitMode { get; set; }
        byte Latency { get; set; }
        uint Baudrate { get; set; }
        DataBits DataBits { get; set; }
        StopBits StopBits { get; set; }
        Parity Parity { get; set; }
        uint ReadTimeout { get; set; }
        uint WriteTimeout { get; set; }
        bool DTR { get; set; }
        bool RTS { get; set; }
        bool Break { get; set; }
        uint Received { get; }
        uint Transmitting { get; }
        ModemStatus ModemStatus { get; }

        event FTDI.EventHandler DataReceived;
        event FTDI.EventHandler ModemStatusChanged;

        FTDI.Status Purge(PurgeMask mask = PurgeMask.RX | PurgeMask.TX);
        byte Read();
        byte[] Read(uint count);
        FTDI.Status Read(byte[] buffer, uint length);
        FTDI.Status Write(params byte[] buffer);
        FTDI.Status Write(byte[] buffer, uint length);
        IEnumerable<FTDI.Info> Enumerate(string deviceId = null);
        /// <summary>
        /// T must be the EEPROM layout for the opened chip's DeviceType; the programming code picks
        /// it by switching on that type.
        /// </summary>
        FTDI.Status ReadEEPROM<T>(out T eeprom) where T : EEPROM;
        FTDI.Status ProgramEEPROM<T>(T eeprom) where T : EEPROM;
    }
}

/*
 * Sends and reads HID feature reports on an open HidSharp stream. Byte 0 of each report is a
 * REPORT id, and byte 1 carries CTRL flags when sent or STAT flags when read back.
 */
using System;
using HidSharp;

namespace Talrenix.USB
{
    public class HID
    {
        [Flags]
        public enum CTRL : byte
        {
            SystemReset = 0x01,
            Erase       = 0x02,
            Break       = 0x04,
            Unused1     = 0x08,
            USBReset    = 0x10,
            DFU         = 0x20,
            Bypass      = 0x40,
            Unused2     = 0x80
        }

        public enum REPORT : byte
        {
            Status      = 0x01,
            Control     = 0x02,
            Version     = 0x03,
            Color       = 0x04,
            Brightness  = 0x05,
            LEDActive   = 0x06,
            LEDAddress  = 0x07,
            LEDData     = 0x08
        }

        [Flags]
        public enum STAT : byte
        {
            Power    = 0x01,
            Boot     = 0x02,
            Error    = 0x04,
            Request  = 0x08,
            USB      = 0x10,
            Baudrate = 0x20,
            Bypass   = 0x40,
            HasReset = 0x80
        }

        /// <summary>
        /// Builds a two-byte feature report: the report id in byte 0 and the combinable control
        /// flags in byte 1. Any exception from Flush is discarded, while a failure in SetFeature
        /// still propagates.
        /// </summary>
        public static void SendFeature(HidStream stream, REPORT reportMask, CTRL controlMask)
        {
            var command = new byte[2];
            command[0] = (byte)reportMask;
            command[1] = (byte)controlMask;
            stream.SetFeature(command, 0, 2);
            try
            {
                stream.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Reads a six-byte feature report for the given id and returns only byte 1 as status
        /// flags; the other bytes are ignored.
        /// </summary>
        public static STAT QueryFeature(HidStream stream, REPORT reportMask)
        {
            byte[] command = new byte[6];
            command[0] = (byte)reportMask;
            stream.GetFeature(command, 0, 6);
            return (STAT)command[1];
        }
    }
}

/*
 * FakeFtdi implements IFTDI without hardware: Receive queues ASCII bytes and raises DataReceived
 * at once, and writes are kept in Output and can queue a reply. Calls records opens, purges,
 * bit-mask changes and EEPROM access. UsbTests opens an FTDISerial over a FakeFtdi to check line
 * reading through the ring buffer, timeouts, comm parameter mapping and pin-change events. Other
 * tests cover the EEPROM structure round trip, device-path parsing, and behaviour when the D2XX
 * driver is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Talrenix.USB;
using Talrenix.USB.D2XX;
using Xunit;

namespace Talrenix.Tests
{
    /// <summary>
    /// An FTDI port without hardware: bytes queued by Receive come back from Read, writes are kept
    /// and may queue a reply, and property changes are logged.
    /// </summary>
    internal class FakeFtdi : IFTDI
    {
        /// <summary>
        /// Read drains Input, and Received reports how many bytes are still in it.
        /// </summary>
        public readonly Queue<byte> Input = new Queue<byte>();
        public readonly List<byte> Output = new List<byte>();
        public readonly List<string> Calls = new List<string>();
        public readonly List<FTDI.Info> Devices = new List<FTDI.Info>();
        /// <summary>
        /// When set, Reply is given the text of each write, and whatever it returns is fed back
        /// through Receive.
        /// </summary>
        public Func<string, string> Reply;
        /// <summary>
        /// This backing field lets the BitMask setter log each value to Calls.
        /// </summary>
        private byte bitMask;

        public void Receive(string text)
        {
            foreach (var b in Encoding.ASCII.GetBytes(text)) Input.Enqueue(b);
            // The event is raised synchronously, so FTDISerial takes in the bytes before Receive
            // returns. An exception from its handler surfaces here, which is how the full-buffer
            // test sees its IOException.
            DataReceived?.Invoke();
        }

        public void RaiseModemStatus(ModemStatus status)
        {
            // The status is stored before the event fires, so a handler sees the new lines.
            ModemStatus = status;
            ModemStatusChanged?.Invoke();
        }

        public FTDI.Status Open(FTDI.Info info, bool useEvents = true) { Calls.Add("Open " + info.InstanceID + " " + useEvents); return Status.OK; }
        public FTDI.Status Open(string portName, bool useEvents = true) { Calls.Add("Open " + portName + " " + useEvents); return Status.OK; }
        public FTDI.Status Close() { Calls.Add("Close"); return Status.OK; }
        public byte BitMask { get => bitMask; set { bitMask = value; Calls.Add("BitMask " + value.ToString("X2")); } }
        public BitMode BitMode { get; set; } = (BitMode)0xFF;
        public byte Latency { get; set; }
        public uint Baudrate { get; set; }
        public DataBits DataBits { get; set; }
        public Talrenix.USB.D2XX.StopBits StopBits { get; set; }
        public Talrenix.USB.D2XX.Parity Parity { get; set; }
        public uint ReadTimeout { get; set; }
        public uint WriteTimeout { get; set; }
        public bool DTR { get; set; }
        public bool RTS { get; set; }
        public bool Break { get; set; }
        public uint Received => (uint)Input.Count;
        public uint Transmitting => 0;
        public ModemStatus ModemStatus { get; set; }
        public event FTDI.EventHandler DataReceived;
        public event FTDI.EventHandler ModemStatusChanged;
        public FTDI.Status Purge(PurgeMask mask = PurgeMask.RX | PurgeMask.TX) { Calls.Add("Purge " + mask); return Status.OK; }
        public byte Read() => Read(1)[0];
        public byte[] Read(uint count) { var b = new byte[count]; Read(b, count); return b; }
        public FTDI.Status Read(byte[] buffer, uint length)
        {
            // When Input runs out, the rest of the buffer is filled with zeros and the status is
            // still OK.
            for (var i = 0; i < length; i++) buffer[i] = Input.Count > 0 ? Input.Dequeue() : (byte)0;
            return Status.OK;
        }
        public FTDI.Status Write(params byte[] buffer) => Write(buffer, (uint)buffer.Length);
        public FTDI.Status Write(byte[] buffer, uint length)
        {
            Output.AddRange(buffer.Take((int)length));
            // The reply re-enters Receive during the write, so its bytes are already queued when
            // Write returns.
            if (Reply != null) Receive(Reply(Encoding.ASCII.GetString(buffer, 0, (int)length)));
            return Status.OK;
        }
        public EEPROM Eeprom;
        public FTDI.Status ReadEEPROM<T>(out T eeprom) where T : EEPROM { Calls.Add("ReadEEPROM " + typeof(T).Name); eeprom = (T)Eeprom; return Status.OK; }
        public FTDI.Status ProgramEEPROM<T>(T eeprom) where T : EEPROM { Calls.Add("ProgramEEPROM"); Eeprom = eeprom; return Status.OK; }
        public IEnumerable<FTDI.Info> Enumerate(string deviceId = null)
        {
            Calls.Add("Enumerate " + deviceId);
            // A null deviceId returns every device; otherwise only exact DeviceID matches are
            // returned.
            return Devices.Where(d => deviceId == null || d.DeviceID == deviceId).ToList();
        }
        public void Dispose() => Calls.Add("Dispose");
    }

    public class UsbTests
    {
        private static (FakeFtdi, FTDISerial) OpenSerial()
        {
            var ftdi = new FakeFtdi();
            // Opening this serial records "Open COM7 True" in Calls.
            var serial = new FTDISerial("COM7", ftdi);
            serial.Open();
            return (ftdi, serial);
        }

        [Fact]
        public void SerialReadsLinesThroughTheRingBufferAcrossItsEnd()
        {
            var (ftdi, serial) = OpenSerial();
            var events = new List<SerialData>();
            serial.DataReceived += (s, e) => events.Add(e.EventType);

            // Writing 4090 bytes and reading them back moves the buffer's position near its end,
            // so the next 14 bytes wrap across it.
            ftdi.Receive(new string('x', 4090));
            Assert.Equal(4090, serial.Read(4090).Length);
            events.Clear();
            ftdi.Receive("0123456789\rAB\r");

            // Two Eof events, one for each '\r', come before a single Chars event.
            Assert.Equal("Eof,Eof,Chars", string.Join(",", events));
            Assert.Equal("0123456789", serial.ReadLine());
            Assert.Equal("AB", serial.ReadLine());
            // After both lines are read nothing is left, and the only FTDI call made was the open.
            Assert.Equal(0, serial.Received);
            Assert.Equal("Open COM7 True", ftdi.Calls.Single());
        }

        [Fact]
        public void SerialReadsTimeOutAndAFullBufferRefusesData()
        {
            var (ftdi, serial) = OpenSerial();
            serial.Timeout = 50;
            ftdi.Receive("abc");

            // ReadLine times out because there is no '\r'. The partial text goes into the
            // exception's Data under "Value", and it stays in the buffer.
            var e = Assert.Throws<TimeoutException>(() => serial.ReadLine());
            Assert.Equal("abc", e.Data["Value"]);
            // Read(4) also times out, because only three bytes are waiting.
            Assert.Throws<TimeoutException>(() => serial.Read(4));
            Assert.Equal("abc", serial.Read());

            // With the buffer empty, 4096 bytes at once are refused, and the IOException comes
            // back through Receive.
            Assert.Throws<IOException>(() => ftdi.Receive(new string('x', 4096)));
        }

        [Fact]
        public void SerialCommParamsMapToD2xxAndBack()
        {
            var (ftdi, serial) = OpenSerial();
            serial.SetCommParams(19200, 7, System.IO.Ports.StopBits.Two, System.IO.Ports.Parity.Even);

            Assert.Equal((DataBits.Seven, Talrenix.USB.D2XX.StopBits.Two, Talrenix.USB.D2XX.Parity.Even), (ftdi.DataBits, ftdi.StopBits, ftdi.Parity));
            Assert.Equal((19200, 7, System.IO.Ports.StopBits.Two, System.IO.Ports.Parity.Even), serial.GetCommParams());
            // Five data bits are rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => serial.SetCommParams(9600, 5, System.IO.Ports.StopBits.One, System.IO.Ports.Parity.None));
            // One-and-a-half stop bits are rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => serial.SetCommParams(9600, 8, System.IO.Ports.StopBits.OnePointFive, System.IO.Ports.Parity.None));
        }

        [Fact]
        public void SerialRaisesOnePinChangePerChangedLine()
        {
            var (ftdi, serial) = OpenSerial();
            var pins = new List<string>();
            // A handler reads the line's new level.
            serial.PinChanged += (s, e) => pins.Add(e.EventType + (e.EventType == SerialPinChange.CtsChanged ? "=" + serial.CTS : ""));

            // The first status sets CTS and DCD, raising CtsChanged and then CDChanged.
            ftdi.RaiseModemStatus(ModemStatus.CTS | ModemStatus.DCD);
            // Only the Break bit differs from the previous status, so only Break is raised.
            ftdi.RaiseModemStatus(ModemStatus.CTS | ModemStatus.DCD | ModemStatus.Break);

            Assert.Equal("CtsChanged=True,CDChanged,Break", string.Join(",", pins));
            Assert.True(serial.CTS && serial.DCD && !serial.DSR);
        }

        [Fact]
        public void EepromSettingsSurviveTheDriverProgramData()
        {
            var eeprom = new EEPROM_232R
            {
                Manufacturer = new string('M', 20),
                Description = new string('D', 30),
                SerialNumber = "SN12345678",
                Cbus0 = EEPROM_232R.CBUS.TXLED,
                InvertRXD = true,
                PullDownEnable = true
            };
            // ProgramData is built from the EEPROM object, and the structure round trip below
            // writes it to unmanaged memory and reads it back.
            var data = new ProgramData(eeprom);
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<ProgramData>());
            try
            {
                // The memory has just been allocated, so false tells StructureToPtr not to free an
                // old structure there.
                Marshal.StructureToPtr(data, ptr, false);
                var back = new EEPROM_232R(Marshal.PtrToStructure<ProgramData>(ptr));

                Assert.Equal(2u, data.Version);
                Assert.Equal("SN", data.ManufacturerID);
                // The 20-character manufacturer and the serial number come back unchanged, but the
                // 30-character description comes back cut to 16 characters.
                Assert.Equal((20, 16, "SN12345678"), (back.Manufacturer.Length, back.Description.Length, back.SerialNumber));
                // Cbus1 was never set and reads back as SLEEP, and DriverType reads back as VCP.
                Assert.Equal((EEPROM_232R.CBUS.TXLED, EEPROM_232R.CBUS.SLEEP, DriverType.VCP), (back.Cbus0, back.Cbus1, back.DriverType));
                // SerNumEnable reads back true without being set.
                Assert.True(back.InvertRXD && back.PullDownEnable && back.SerNumEnable && !back.InvertTXD);
            }
            finally
            {
                // The unmanaged block is freed and ProgramData is disposed even when an assertion
                // fails.
                Marshal.FreeHGlobal(ptr);
                data.Dispose();
            }
        }

        [Fact]
        public void DeviceInfoParsesLocationsAndInstancePaths()
        {
            var located = new FTDI.Info(0x04036010, DeviceType.FT2232H, "FT1A", "Board A", 0x12341);
            // The first argument splits into VID 0x0403 in its top half and PID 0x6010 in its
            // bottom half. Location 0x12341 gives DeviceID "1234", InstanceID "12341" and MI 1.
            Assert.Equal((0x0403, 0x6010, "1234", "12341", 1), (located.VID, located.PID, located.DeviceID, located.InstanceID, located.MI));
            // For an FT232R at 0x000A, the whole location becomes the DeviceID and MI is 0xFF.
            Assert.Equal(("000A", 0xFF), (new FTDI.Info(0, DeviceType.FT232R, "", "", 0x000A).DeviceID, new FTDI.Info(0, DeviceType.FT232R, "", "", 0x000A).MI));

            var info = new FTDI.Info(@"USB\VID_0403&PID_6010&MI_01\6&2C6F5C4&0&0001", @"USB\VID_0403&PID_6010\FT1234");
            // PID and MI come from the instance path, InstanceID from its last segment, and
            // DeviceID from the last segment of the second path.
            Assert.Equal((0x6010, "FT1234", "6&2C6F5C4&0&0001", 1), (info.PID, info.DeviceID, info.InstanceID, info.MI));

            var path = new InstancePath(@"\\?\usb#vid_05ff&pid_2003#5&1a2b3c#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            // In an interface path, the third '#' segment is the instance and the last is the
            // GUID; with no MI_ part, MI is null.
            Assert.Equal((0x05FF, 0x2003, "5&1a2b3c", "{a5dcbf10-6530-11d2-901f-00c04fb951ed}", (byte?)null), (path.VendorID, path.ProductID, path.InstanceID, path.GUID, path.MI));
            // A bare VID/PID string still parses, with an empty InstanceID.
            Assert.Equal((0x0403, ""), (new InstancePath("VID_0403&PID_6001").VendorID, new InstancePath("VID_0403&PID_6001").InstanceID));
            // A Linux device path doesn't parse and throws FormatException.
            Assert.Throws<FormatException>(() => new InstancePath("/dev/hidraw0"));
        }

        [Fact]
        public void MissingD2xxDriverLeavesNoFtdiDevices()
        {
            // This test assumes the D2XX native library isn't present. Construction throws, while
            // the static Enumerate returns an empty result instead.
            Assert.False(FTDI.DriverLoaded);
            Assert.Throws<InvalidOperationException>(() => new FTDI());
            Assert.Empty(FTDI.Enumerate());
        }

        [Fact]
        public void LibUsbExportsBindThroughTheNativeClass()
        {
            // On other platforms the test returns at once and passes without checking anything.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return;

            // libusb's init returns 0 on success and hands back a non-null context, which Exit
            // then releases.
            Assert.Equal(0, Talrenix.USB.Linux.Native.LibUsb.Init(out var context));
            Assert.NotEqual(IntPtr.Zero, context);
            Talrenix.USB.Linux.Native.LibUsb.Exit(context);
        }
    }
}

/*
 * Tests the Mirario programming path at three levels. The serial bootloader protocol runs against
 * ScriptedSerial, the FTDI EEPROM rewrite runs against FakeFtdi, and the Actions pipelines run
 * through Run, nested the way a programming run nests them. Bootloader tests build a reply script,
 * call one operation and compare the exact bytes written; Connected performs the opening sync so
 * later assertions see only their own traffic. The Gen2 firmware test swaps ScriptedD2XX into the
 * static driver field of Talrenix.USB.FTDI by reflection and resets it to null in a finally block,
 * because other tests expect no driver loaded. Most boards are built so that a step fails early,
 * and the tests check the resulting state and log messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Talrenix.CUP;
using Talrenix.Mirario;
using Talrenix.Mirario.Programming;
using Talrenix.Pipelines;
using Talrenix.Serial;
using Talrenix.USB.D2XX;
using Xunit;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;

// One test loads a scripted D2XX driver into Talrenix.USB.FTDI, which every FTDI user shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrenix.Tests
{
    public class ProgrammingTests
    {
        /// <summary>
        /// The two reply bytes the scripted boards send to accept or refuse a command; every reply
        /// script below is built from them.
        /// </summary>
        private const byte ACK = 0x79, NACK = 0x1F;

        /// <summary>
        /// Answers each read from a script of bytes (a timeout once it runs out) and records what
        /// is written, the port settings and the timeout each read ran under.
        /// </summary>
        private class ScriptedSerial : ISerialDevice
        {
            /// <summary>
            /// Consumed front to back by ReadByte. A test that needs N reads must queue N bytes, or
            /// the read after them throws TimeoutException.
            /// </summary>
            public readonly Queue<byte> Replies = new Queue<byte>();
            public readonly List<byte> Written = new List<byte>();
            /// <summary>
            /// Holds the value of Timeout at each ReadByte, which lets the erase test see which
            /// timeout its last read ran under.
            /// </summary>
            public readonly List<int> ReadTimeouts = new List<int>();
            /// <summary>
            /// The starting settings, 9600 8N1. The connect test checks that Dispose puts these
            /// back after Connect switched to even parity.
            /// </summary>
            public (int, int, StopBits, Parity) Params = (9600, 8, StopBits.One, Parity.None);

            public ScriptedSerial(params byte[] replies) { foreach (var b in replies) Replies.Enqueue(b); }

            public bool IsOpen => true;
            public int Received => Replies.Count;
            public int Transmitting => 0;
            public bool CTS => false;
            public bool DSR => false;
            public bool DCD => false;
            public bool RING => false;
            public int Timeout { get; set; } = 1000;
            public char EOL { get; set; } = '\r';
            public bool DTR { get; set; }
            public bool RTS { get; set; }
            public bool Break { get; set; }
            /// <summary>
            /// BaudRate reads and writes the first item of Params, so it always agrees with
            /// SetCommParams and GetCommParams.
            /// </summary>
            public int BaudRate { get => Params.Item1; set => Params.Item1 = value; }
            public event SerialDataReceivedEventHandler DataReceived { add { } remove { } }
            public event SerialPinChangedEventHandler PinChanged { add { } remove { } }
            public void Open() { }
            public void Close() { }
            public void Dispose() { }
            public void SetCommParams(int baudrate, int dataBits, StopBits stopBits, Parity parity) => Params = (baudrate, dataBits, stopBits, parity);
            public (int, int, StopBits, Parity) GetCommParams() => Params;
            public void Clear() { }
            public void Flush() { }
            /// <summary>
            /// The string and block reads and writes throw, so a test fails if the code under test
            /// uses anything but the byte members.
            /// </summary>
            public void Write(string data) => throw new NotSupportedException();
            public void WriteLine(string data) => throw new NotSupportedException();
            public void Write(byte[] data) => Written.AddRange(data);
            public void WriteByte(byte data) => Written.Add(data);
            public string Read() => throw new NotSupportedException();
            public string ReadLine() => throw new NotSupportedException();
            public byte[] Read(int count) => throw new NotSupportedException();
            public byte ReadByte()
            {
                ReadTimeouts.Add(Timeout);
                // An empty script stands for a silent device: the read fails the way a real port
                // timeout would.
                return Replies.Count > 0 ? Replies.Dequeue() : throw new TimeoutException();
            }
        }

        /// <summary>
        /// Appends the XOR of all bytes as a checksum. For example, Frame(0x08, 0, 0, 0) gives 08
        /// 00 00 00 08.
        /// </summary>
        private static byte[] Frame(params byte[] data) => data.Concat(new[] { data.Aggregate((byte)0, (x, y) => (byte)(x ^ y)) }).ToArray();

        /// <summary>
        /// Returns a bootloader already connected at 115200. The script starts with the ACK that
        /// answers the sync, followed by the test's own replies. Written is then cleared, and
        /// reboots collects each bool passed to the reboot callback.
        /// </summary>
        private static (Bootloader, ScriptedSerial, List<bool>) Connected(params byte[] replies)
        {
            var serial = new ScriptedSerial(new[] { ACK }.Concat(replies).ToArray());
            var reboots = new List<bool>();
            var bootloader = new Bootloader(serial, reboots.Add);
            Assert.True(bootloader.Connect(115200));
            serial.Written.Clear();
            return (bootloader, serial, reboots);
        }

        [Fact]
        public void ConnectRebootsIntoTheBootloaderSyncsAtEvenParityAndDisconnectRestoresThePort()
        {
            var serial = new ScriptedSerial(ACK);
            var reboots = new List<bool>();
            var bootloader = new Bootloader(serial, reboots.Add);

            // A single ACK answers the one sync byte 0x7F. The callback is called once, with true.
            Assert.True(bootloader.Connect(115200));
            Assert.Equal(new bool[] { true }, reboots);
            Assert.Equal(new byte[] { 0x7F }, serial.Written);
            Assert.Equal((115200, 8, StopBits.One, Parity.Even), serial.Params);

            // Dispose is expected to restore the port settings that were in place before Connect.
            bootloader.Dispose();
            Assert.Equal((9600, 8, StopBits.One, Parity.None), serial.Params);
        }

        [Fact]
        public void ConnectFailsWhenTheSyncIsNeverAcknowledged()
        {
            // Only the first sync gets a NACK and later reads time out. Connect is expected to
            // write the sync exactly SyncAttempts times before returning false.
            var serial = new ScriptedSerial(NACK);
            var bootloader = new Bootloader(serial);

            Assert.False(bootloader.Connect());
            Assert.Equal(Enumerable.Repeat((byte)0x7F, Bootloader.SyncAttempts), serial.Written);
        }

        [Fact]
        public void UnprotectSendsCommandAndComplementWaitsForTheSecondAckAndSyncsAgain()
        {
            // Six ACKs: each unprotect uses one for the command, a second ACK it waits for, and a
            // third for the sync it sends again.
            var (bootloader, serial, reboots) = Connected(ACK, ACK, ACK, ACK, ACK, ACK);

            Assert.True(bootloader.ReadUnprotect());
            Assert.True(bootloader.WriteUnprotect());
            // Each command goes out with its complement (0x92 ^ 0x6D = 0xFF), followed by a fresh
            // 0x7F. The three reboots are one from Connect plus one for each unprotect.
            Assert.Equal(new byte[] { 0x92, 0x6D, 0x7F, 0x73, 0x8C, 0x7F }, serial.Written);
            Assert.Equal(3, reboots.Count);
        }

        [Fact]
        public void ACommandThatIsNackedFailsAndStops()
        {
            // A NACK right after the command ends the call: there is no second wait, no re-sync
            // and no extra reboot.
            var (bootloader, serial, reboots) = Connected(NACK);

            Assert.False(bootloader.ReadUnprotect());
            Assert.Equal(new byte[] { 0x92, 0x6D }, serial.Written);
            Assert.Single(reboots);
        }

        /// <summary>
        /// The last byte of the listed commands picks the erase form. Ending in 0x44, the expected
        /// bytes are 0x44 0xBB then FF FF with checksum 00; ending in 0x43, they are 0x43 0xBC then
        /// FF 00.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x00, 0x01, 0x02, 0x11, 0x21, 0x31, 0x44 }, new byte[] { 0x44, 0xBB, 0xFF, 0xFF, 0x00 })]
        [InlineData(new byte[] { 0x00, 0x01, 0x02, 0x11, 0x21, 0x31, 0x43 }, new byte[] { 0x43, 0xBC, 0xFF, 0x00 })]
        public void EraseMassErasesWithTheCommandTheGetReplyLists(byte[] commands, byte[] erase)
        {
            // The reply to GET: an ACK, a count byte, 0x31, the listed commands, then a closing
            // ACK. One more ACK each follows for the erase command and for its parameter bytes.
            var reply = new[] { ACK, (byte)commands.Length, (byte)0x31 }.Concat(commands).Concat(new[] { ACK, ACK, ACK }).ToArray();
            var (bootloader, serial, _) = Connected(reply);

            Assert.True(bootloader.Erase());
            // GET (0x00 with its complement 0xFF) goes first, so the bootloader can read that list
            // before choosing how to erase.
            Assert.Equal(new byte[] { 0x00, 0xFF }.Concat(erase), serial.Written);
            // The final read, the one for the erase reply, ran under EraseTimeout, and Timeout is
            // afterwards back at its 1000 default.
            Assert.Equal(Bootloader.EraseTimeout, serial.ReadTimeouts.Last());
            Assert.Equal(1000, serial.Timeout);
        }

        [Fact]
        public void ProgramWritesChecksummedBlocksPadsTheLastAndReportsProgress()
        {
            // 302 bytes need two blocks: 256 bytes, then the remaining 46.
            var image = Enumerable.Range(0, 302).Select(i => (byte)(i * 7)).ToArray();
            // Three ACKs per block: one after the command pair, one after the address frame and
            // one after the data frame.
            var (bootloader, serial, _) = Connected(Enumerable.Repeat(ACK, 6).ToArray());
            var progress = new List<double>();

            Assert.True(bootloader.Program(image, new PipeProgress((double v) => progress.Add(v))));

            // Each block is 0x31 0xCE, a big-endian address frame, then a frame of the length
            // minus one followed by the data. The first block goes to 0x08000000, and the second
            // 256 bytes later, to 0x08000100.
            var expected = new List<byte> { 0x31, 0xCE };
            expected.AddRange(Frame(0x08, 0x00, 0x00, 0x00));
            expected.AddRange(Frame(new byte[] { 255 }.Concat(image.Take(256)).ToArray()));
            expected.AddRange(new byte[] { 0x31, 0xCE });
            expected.AddRange(Frame(0x08, 0x00, 0x01, 0x00));
            // 46 bytes plus two 0xFF of padding make 48, so the length byte is 47.
            expected.AddRange(Frame(new byte[] { 47 }.Concat(image.Skip(256)).Concat(new byte[] { 0xFF, 0xFF }).ToArray()));
            Assert.Equal(expected, serial.Written);
            // Progress follows the image bytes written: 256 * 100 / 302 ≈ 84.77 after the first
            // block, then 100.
            Assert.Equal(new[] { 256 * 100.0 / 302, 100.0 }, progress);
        }

        [Fact]
        public void ProgramStopsAtABlockThatIsNotAcknowledged()
        {
            // The third ACK slot is a NACK, so the first data block of the 600-byte image is
            // refused.
            var (bootloader, serial, _) = Connected(ACK, ACK, NACK);
            var progress = new List<double>();

            Assert.False(bootloader.Program(new byte[600], new PipeProgress((double v) => progress.Add(v))));
            // No progress is reported before a block has been accepted.
            Assert.Empty(progress);
        }

        [Fact]
        public void GoJumpsToTheStartOfFlashOrTheGivenAddress()
        {
            // Two ACKs for each Go: one for the command pair and one for the address frame.
            var (bootloader, serial, _) = Connected(ACK, ACK, ACK, ACK);

            // With no argument the jump address is 0x08000000. The address 0x08004000 is sent as
            // 08 00 40 00 with checksum 0x48.
            Assert.True(bootloader.Go());
            Assert.True(bootloader.Go(0x08004000));
            Assert.Equal(new byte[] { 0x21, 0xDE }.Concat(Frame(0x08, 0, 0, 0)).Concat(new byte[] { 0x21, 0xDE }).Concat(Frame(0x08, 0, 0x40, 0)), serial.Written);
        }

        [Fact]
        public void FTDIProgramRewritesTheChipsNamesAndKeepsItsOtherSettings()
        {
            // The EEPROM starts with MaxPower 100, which must survive, and serial "OLD", which
            // must be replaced.
            var ftdi = new FakeFtdi { Eeprom = new Talrenix.USB.D2XX.EEPROM_2232H { MaxPower = 100, SerialNumber = "OLD" } };
            // Built from the combined id, chip type, serial, description and location; location
            // 0x12340 is the one Open is expected to use.
            var info = new Talrenix.USB.FTDI.Info(0x04036010, Talrenix.USB.D2XX.DeviceType.FT2232H, "OLDA", "Old A", 0x12340);

            Talrenix.Mirario.Programming.FTDI.Program(info, Upgrade().FTDI, "SN1234", ftdi);

            // The chip is opened, its EEPROM read in the 2232H layout, programmed, and closed, in
            // that order.
            Assert.Equal(new[] { "Open 12340 False", "ReadEEPROM EEPROM_2232H", "ProgramEEPROM", "Close" }, ftdi.Calls);
            // Manufacturer and description come from the upgrade file and the serial from the
            // argument. MaxPower keeps 100, and serial numbers get enabled.
            Assert.Equal(("Talrenix", "Mirario", "SN1234", (ushort)100, true), (ftdi.Eeprom.Manufacturer, ftdi.Eeprom.Description, ftdi.Eeprom.SerialNumber, ftdi.Eeprom.MaxPower, ftdi.Eeprom.SerNumEnable));

            ftdi.Calls.Clear();
            // With a default Info, Program is expected to throw NotSupportedException, and even
            // then Close is the last call.
            Assert.Throws<NotSupportedException>(() => Talrenix.Mirario.Programming.FTDI.Program(new Talrenix.USB.FTDI.Info(), Upgrade().FTDI, "SN1234", ftdi));
            Assert.Equal("Close", ftdi.Calls.Last());
        }

        /// <summary>
        /// A minimal upgrade shared by the action tests: FTDI names, 1024 zero bytes of MCU
        /// firmware and one configuration command. Because the data is all zeros, every firmware
        /// block has the same frame, which the Gen2 test relies on.
        /// </summary>
        private static CUPFile Upgrade()
        {
            var upgrade = new CUPFile();
            upgrade.FTDI.Description = "Mirario";
            upgrade.FTDI.Manufacturer = "Talrenix";
            upgrade.MCU.Data = new byte[1024];
            upgrade.Configuration.Commands.Add(new ConfigurationCommand("SETTING=1"));
            return upgrade;
        }

        /// <summary>
        /// Runs one action as ProgrammingModel does: inside an outer pipeline whose error handler
        /// cleans up the context. Retry delays are cut so failing runs end at once.
        /// </summary>
        private static async Task<(PipeActionState, List<string>)> Run(IPipeAction<Context> action, IUSBDevice board, string folder = null)
        {
            ((Pipeline<Context>)action).RetryDelay = 0;
            // The outer pipeline cleans up the context on error and never retries, so a failed
            // inner action ends the run. The cast above requires every action from Actions to be a
            // Pipeline<Context>.
            var pipeline = new Pipeline<Context>("Programming", (ref Context c, Exception ex) => c.Cleanup(), RetryPolicy.None) { RetryDelay = 0 };
            pipeline.Add(action);
            var messages = new List<string>();
            // TestDataFolder stays null unless a test passes a folder.
            var context = new Context(board, Upgrade(), "SN1234") { TestDataFolder = folder };
            await pipeline.Execute(context, (string m) => { lock (messages) messages.Add(m); });
            // Returns the inner action's state, not the outer pipeline's, together with every log
            // line the run reported.
            return (action.State, messages);
        }

        /// <summary>
        /// A board with empty interface infos and no control device. The tests expect every step
        /// that needs the driver to fail on it with "FTDI driver not loaded".
        /// </summary>
        private static IUSBDevice FTDIBoard() => new FTDIDevice(new Talrenix.USB.FTDI.Info(), new Talrenix.USB.FTDI.Info(), null);

        /// <summary>
        /// A serial board whose port path is expected not to exist, so opening it fails.
        /// </summary>
        private static IUSBDevice SerialBoard() => new USBSerialDevice("/dev/ttyTalrenixMissing");

        [Fact]
        public async Task TestDataAndUSBChipAreLeftAloneOnBoardsWithoutAnFTDIChip()
        {
            // A fresh, empty folder, so any file the test-data step wrote would show up.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            var (testData, testDataLog) = await Run(Actions.CollectTestData(), SerialBoard(), folder);
            var (usbChip, usbChipLog) = await Run(Actions.ProgramUSBChip(), SerialBoard());

            Assert.Equal(PipeActionState.Finished, testData);
            Assert.Contains(testDataLog, m => m.Contains("No test data on this board"));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Equal(PipeActionState.Finished, usbChip);
            Assert.Contains(usbChipLog, m => m.Contains("No FTDI chip to program"));
            Directory.Delete(folder);
        }

        [Fact]
        public async Task TestDataAndUSBChipOnAnFTDIBoardFailWithTheDriversError()
        {
            // An existing folder is given, so any failure must come from the driver rather than
            // from the folder.
            var (testData, testDataLog) = await Run(Actions.CollectTestData(), FTDIBoard(), Path.GetTempPath());
            var (usbChip, usbChipLog) = await Run(Actions.ProgramUSBChip(), FTDIBoard());

            Assert.Equal(PipeActionState.Error, testData);
            Assert.Contains(testDataLog, m => m.Contains("FTDI driver not loaded"));
            Assert.Equal(PipeActionState.Error, usbChip);
            Assert.Contains(usbChipLog, m => m.Contains("FTDI driver not loaded"));
        }

        [Fact]
        public async Task FPGAProgrammingFailsAndSaysItIsNotAvailable()
        {
            var (state, log) = await Run(Actions.ProgramFPGA(), FTDIBoard());

            Assert.Equal(PipeActionState.Error, state);
            Assert.Contains(log, m => m.Contains("FPGA programming is not available"));
        }

        [Fact]
        public async Task FirmwareAndConfigurationFailAtOpenWhenTheBoardsPortIsMissing()
        {
            // Each of these three actions should stop at its Open Device step, and no Connect or
            // Reboot step may appear in its log.
            foreach (var action in new[] { Actions.ProgramGen2Firmware(), Actions.ProgramGen2Configuration(), Actions.ProgramGen3Configuration() })
            {
                var (state, log) = await Run(action, SerialBoard());

                Assert.Equal(PipeActionState.Error, state);
                Assert.Contains(log, m => m.Contains("Open Device"));
                Assert.DoesNotContain(log, m => m.Contains("Connect") || m.Contains("Reboot"));
            }
        }

        /// <summary>
        /// The D2XX driver with one two-port FT2232H whose port B holds an STM32 bootloader: each
        /// write is answered a little later, and a read waits up to the read timeout, as FT_Read does.
        /// </summary>
        private class ScriptedD2XX : ID2XX
        {
            /// <summary>
            /// The bytes of each Write call in order, recorded under the same lock as the replies.
            /// </summary>
            public readonly List<byte[]> Written = new List<byte[]>();
            /// <summary>
            /// Filled by delayed continuations and drained by Read and Purge, always under
            /// lock(replies).
            /// </summary>
            private readonly Queue<byte> replies = new Queue<byte>();
            /// <summary>
            /// The read timeout in milliseconds from the last SetTimeouts call; Read waits up to
            /// this long.
            /// </summary>
            private uint timeout;

            /// <summary>
            /// Keyed by a two-byte command read as a big-endian ushort. The GET answer has the same
            /// shape as the 0x44 case of the erase theory.
            /// </summary>
            private static readonly Dictionary<ushort, byte[]> Answers = new Dictionary<ushort, byte[]>
            {
                [0x00FF] = new byte[] { ACK, 7, 0x31, 0x00, 0x01, 0x02, 0x11, 0x21, 0x31, 0x44, ACK },   // GET
                [0x926D] = new byte[] { ACK, ACK },                                                     // READ UNPROTECT
                [0x738C] = new byte[] { ACK, ACK },                                                     // WRITE UNPROTECT
            };

            public Status Write(IntPtr handle, byte[] buffer, uint length, out uint written)
            {
                var data = buffer.Take((int)length).ToArray();
                lock (replies) Written.Add(data);
                // A two-byte write is looked up as a command pair, so 0x92, 0x6D becomes 0x926D;
                // any other write is answered with a single ACK.
                var answer = length == 2 && Answers.TryGetValue((ushort)(data[0] << 8 | data[1]), out var a) ? a : new[] { ACK };
                // Replies arrive 20 ms later on the thread pool, so a reader that does not wait
                // finds nothing yet.
                Task.Delay(20).ContinueWith(_ => { lock (replies) foreach (var b in answer) replies.Enqueue(b); });
                written = length;
                return Status.OK;
            }

            public Status Read(IntPtr handle, byte[] buffer, uint length, out uint read)
            {
                // Waits until the full count is queued or the timeout passes, then hands back
                // whatever is there, so read can end up less than length.
                SpinWait.SpinUntil(() => { lock (replies) return replies.Count >= length; }, (int)timeout);
                lock (replies) for (read = 0; read < length && replies.Count > 0; read++) buffer[read] = replies.Dequeue();
                return Status.OK;
            }

            public Status Purge(IntPtr handle, PurgeMask mask) { lock (replies) replies.Clear(); return Status.OK; }
            public Status SetTimeouts(IntPtr handle, uint readTimeout, uint writeTimeout) { timeout = readTimeout; return Status.OK; }
            /// <summary>
            /// Two devices, the two ports of the FT2232H, at locations 0x12340 and 0x12341; the
            /// serial and description buffers are left unfilled.
            /// </summary>
            public Status CreateDeviceInfoList(out uint count) { count = 2; return Status.OK; }
            public Status GetDeviceInfoDetail(uint index, out uint flags, out DeviceType type, out uint id, out uint location, byte[] serialNumber, byte[] description, out IntPtr handle)
            {
                (flags, type, id, location, handle) = (0, DeviceType.FT2232H, 0x04036010, 0x12340 + index, IntPtr.Zero);
                return Status.OK;
            }
            /// <summary>
            /// Device 0 gets handle 1 and device 1 gets handle 2, so no handle is IntPtr.Zero.
            /// </summary>
            public Status Open(uint deviceNumber, out IntPtr handle) { handle = (IntPtr)(deviceNumber + 1); return Status.OK; }
            public Status Close(IntPtr handle) => Status.OK;
            public Status SetBaudRate(IntPtr handle, uint baudrate) => Status.OK;
            public Status SetDataCharacteristics(IntPtr handle, DataBits dataBits, Talrenix.USB.D2XX.StopBits stopBits, Talrenix.USB.D2XX.Parity parity) => Status.OK;
            public Status SetFlowControl(IntPtr handle, FlowControl flowControl, byte xon, byte xoff) => Status.OK;
            public Status GetBitMode(IntPtr handle, out BitMode mode) { mode = BitMode.Reset; return Status.OK; }
            public Status SetBitMode(IntPtr handle, byte mask, BitMode mode) => Status.OK;
            public Status GetLatencyTimer(IntPtr handle, out byte latency) { latency = 2; return Status.OK; }
            public Status SetLatencyTimer(IntPtr handle, byte latency) => Status.OK;
            public Status SetUSBParameters(IntPtr handle, uint inTransferSize, uint outTransferSize) => Status.OK;
            public Status SetDeadmanTimeout(IntPtr handle, uint timeout) => Status.OK;
            public Status SetResetPipeRetryCount(IntPtr handle, uint count) => Status.OK;
            public Status SetDtr(IntPtr handle) => Status.OK;
            public Status ClrDtr(IntPtr handle) => Status.OK;
            public Status SetRts(IntPtr handle) => Status.OK;
            public Status ClrRts(IntPtr handle) => Status.OK;
            public Status SetBreakOn(IntPtr handle) => Status.OK;
            public Status SetBreakOff(IntPtr handle) => Status.OK;
            public Status GetQueueStatus(IntPtr handle, out uint received) { lock (replies) received = (uint)replies.Count; return Status.OK; }
            public Status GetStatus(IntPtr handle, out uint received, out uint transmitting, out EventNotification events) { (received, transmitting, events) = (0, 0, 0); return Status.OK; }
            public Status GetModemStatus(IntPtr handle, out Talrenix.USB.D2XX.ModemStatus status) { status = 0; return Status.OK; }
            public Status ResetDevice(IntPtr handle) => Status.OK;
            public Status StopInTask(IntPtr handle) => Status.OK;
            public Status RestartInTask(IntPtr handle) => Status.OK;
            /// <summary>
            /// The EEPROM, user-area, version and port-cycling calls throw, so the firmware path
            /// must get by without them.
            /// </summary>
            public Status EE_UASize(IntPtr handle, out uint size) => throw new NotSupportedException();
            public Status EE_UAWrite(IntPtr handle, byte[] data, uint length) => throw new NotSupportedException();
            public Status EE_UARead(IntPtr handle, byte[] data, uint length, out uint read) => throw new NotSupportedException();
            public Status EE_Program(IntPtr handle, ref ProgramData data) => throw new NotSupportedException();
            public Status EE_Read(IntPtr handle, ref ProgramData data) => throw new NotSupportedException();
            public Status EEPROM_Program(IntPtr handle, EEPROM_XSERIES eeprom, uint size, string manufacturer, string manufacturerId, string description, string serialNumber) => throw new NotSupportedException();
            public Status EEPROM_Read(IntPtr handle, EEPROM_XSERIES eeprom, uint size, byte[] manufacturer, byte[] manufacturerId, byte[] description, byte[] serialNumber) => throw new NotSupportedException();
            public Status GetLibraryVersion(out uint version) => throw new NotSupportedException();
            public Status GetDriverVersion(IntPtr handle, out uint version) => throw new NotSupportedException();
            public Status Rescan() => throw new NotSupportedException();
            public Status ResetPort(IntPtr handle) => throw new NotSupportedException();
            public Status CyclePort(IntPtr handle) => throw new NotSupportedException();
            public Status SetEventNotification(IntPtr handle, EventNotification mask, SafeWaitHandle eventHandle) => throw new NotSupportedException();
            public bool W32_SetCommMask(IntPtr handle, EventMask mask) => true;
            /// <summary>
            /// Reports no comm event after a 1 ms sleep.
            /// </summary>
            public bool W32_WaitCommEvent(IntPtr handle, out EventMask mask, IntPtr overlapped) { Thread.Sleep(1); mask = 0; return false; }
        }

        [Fact]
        public async Task Gen2FirmwareWritesTheImageOverThePortItOpens()
        {
            // The driver lives in a private static field shared by every FTDI user, so it is
            // swapped by reflection and set back to null in finally.
            var driver = typeof(Talrenix.USB.FTDI).GetField("driver", BindingFlags.NonPublic | BindingFlags.Static);
            var scripted = new ScriptedD2XX();
            // The test expects to start with no driver loaded.
            Assert.False(Talrenix.USB.FTDI.DriverLoaded);
            driver.SetValue(null, scripted);
            try
            {
                var lines = new FakeFtdi();   // the board's BOOT/RESET lines; it reports BOOT_COMPLETE after the restart
                lines.Input.Enqueue(0xFF);
                // Locations 0x12340 and 0x12341 match the two entries that ScriptedD2XX
                // enumerates.
                var board = new FTDIDevice(new Talrenix.USB.FTDI.Info(0x04036010, DeviceType.FT2232H, "SNA", "Board A", 0x12340),
                                           new Talrenix.USB.FTDI.Info(0x04036010, DeviceType.FT2232H, "SNB", "Board B", 0x12341), lines);

                var (state, log) = await Run(Actions.ProgramGen2Firmware(), board);

                Assert.Equal(PipeActionState.Finished, state);
                // The first driver write is the sync byte 0x7F.
                Assert.Equal(new byte[] { 0x7F }, scripted.Written[0]);
                // A block of 256 zeros from the upgrade's image with length byte 255; its checksum
                // is 255 ^ 0 = 0xFF.
                Assert.Contains(Frame(new byte[] { 255 }.Concat(new byte[256]).ToArray()), scripted.Written);
            }
            finally
            {
                driver.SetValue(null, null);
            }
        }

        [Fact]
        public async Task Gen3FirmwareNeedsAHIDOrDFUBoard()
        {
            // The serial board is neither HID nor DFU, so the action refuses to start and logs
            // "Can't execute".
            var (state, log) = await Run(Actions.ProgramGen3Firmware(), SerialBoard());

            Assert.Equal(PipeActionState.Error, state);
            Assert.Contains(log, m => m.Contains("Error: Can't execute"));
        }
    }
}

/*
 * Exercises the autosampler configuration models, setting commands and the 7x00 view model against
 * ScriptedUnit, an in-memory ISerialDevice that answers each written command from a reply table.
 * The Unit helper builds that table, On wraps it in a Device, and Identify runs the non-public
 * GetDeviceInfo through reflection to get an ASXInfo. Parse feeds a comma-split reply to a single
 * command's GetData. Tests that check what was written clear Sent first, so only the commands of
 * the step under test are compared.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ASX_Config.Models;
using Talrenix.Mirario;
using Talrenix.Serial;
using Xunit;
using Model560 = ASX_Config.Models.ASX560;
using Model7x00 = ASX_Config.Models.ASX7x00;
using View7x00 = ASX_Config.ViewModels.ASX7x00;

namespace Talrenix.Tests
{
    public class AsxConfigTests
    {
        /// <summary>
        /// The unit's side of the line: answers each command from a script (unscripted ones get
        /// "OK") and keeps the commands in the order they were sent.
        /// </summary>
        private class ScriptedUnit : ISerialDevice
        {
            /// <summary>
            /// Keyed by the full command text as written, index suffix included, so GETPSPD-1 and
            /// GETPSPD are different keys; assigning the same key again replaces the earlier reply.
            /// </summary>
            public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
            /// <summary>
            /// Grows with every WriteLine and the unit never trims it, so tests call Sent.Clear()
            /// before the step they check.
            /// </summary>
            public readonly List<string> Sent = new List<string>();

            public void WriteLine(string data) => Sent.Add(data);
            /// <summary>
            /// Replies to the most recent written command, so a model must write before it reads; a
            /// ReadLine before any WriteLine throws InvalidOperationException from Last on the
            /// empty list.
            /// </summary>
            public string ReadLine() => Replies.TryGetValue(Sent.Last(), out var reply) ? reply : "OK";

            public bool IsOpen { get; private set; }
            public int Received => 0;
            public int Transmitting => 0;
            public bool CTS => false;
            public bool DSR => false;
            public bool DCD => false;
            public bool RING => false;
            public int Timeout { get; set; }
            public char EOL { get; set; }
            public bool DTR { get; set; }
            public bool RTS { get; set; }
            public bool Break { get; set; }
            public int BaudRate { get; set; }
            public event SerialDataReceivedEventHandler DataReceived { add { } remove { } }
            public event SerialPinChangedEventHandler PinChanged { add { } remove { } }
            public void Open() => IsOpen = true;
            public void Close() => IsOpen = false;
            public void SetCommParams(int baudrate, int dataBits, StopBits stopBits, Parity parity) { }
            /// <summary>
            /// Echoes BaudRate with fixed framing of 8 data bits, one stop bit and no parity;
            /// SetCommParams discards its arguments, so this framing never changes.
            /// </summary>
            public (int, int, StopBits, Parity) GetCommParams() => (BaudRate, 8, StopBits.One, Parity.None);
            public void Clear() { }
            public void Flush() { }
            /// <summary>
            /// The raw write and read members throw, so a test fails if the code it drives steps
            /// outside the WriteLine/ReadLine line protocol.
            /// </summary>
            public void Write(string data) => throw new NotSupportedException();
            public void Write(byte[] data) => throw new NotSupportedException();
            public void WriteByte(byte data) => throw new NotSupportedException();
            public string Read() => throw new NotSupportedException();
            public byte[] Read(int count) => throw new NotSupportedException();
            public byte ReadByte() => throw new NotSupportedException();
            public void Dispose() { }
        }

        /// <summary>
        /// Version replies in the shape the identification parses: model words, a version after V,
        /// then a date; the first carries the OILS token that a 7x00 needs in order to be
        /// recognised.
        /// </summary>
        private const string VERSS_7400 = "TALRENIX Technologies ASX-7400 OILS V 2.1.7 12/05/2020";
        private const string VERSS_560 = "TALRENIX Technologies ASX-560 V 1.4.2 MAR 3 2019";

        /// <summary>
        /// A unit answering VERSS with the given text and each "COMMAND=reply" pair as scripted.
        /// </summary>
        private static ScriptedUnit Unit(string verss, params string[] replies)
        {
            var unit = new ScriptedUnit();
            // The defaults cover every query made during identification, so Unit(verss) alone
            // gives a fully identified unit; MAX is set here directly because its reply contains
            // '=' and could not pass through the split below.
            unit.Replies["VERSS"] = verss;
            unit.Replies["GETDEVICESTRPARAM-1"] = "OILS platform";
            unit.Replies["GETDEVICESTRPARAM-2"] = "ASX-7400";
            unit.Replies["GETDEVICESTRPARAM-3"] = "SN0042";
            unit.Replies["MAX"] = "X=2900 Y=3000 Z=120";
            // Each entry splits on every '=', so pair[1] is only the text up to a second '=', and
            // an entry with no '=' throws IndexOutOfRangeException; scripted pairs run after the
            // defaults and override them.
            foreach (var pair in replies.Select(r => r.Split('=')))
            {
                unit.Replies[pair[0]] = pair[1];
            }
            return unit;
        }

        /// <summary>
        /// A 7x00 holding the TALRENIX 60 rack's geometry.
        /// </summary>
        private static ScriptedUnit Unit7x00() =>
            Unit(VERSS_7400, "GETSSPD=5,6,7", "GETSMRT=720,920,203,8,30,1", "GETYSTIR=2922", "GETSPD=3,4",
                 "GETPSPD-1=80", "GETPSPD-2=70", "GETPTO=180");

        private static Device On(ScriptedUnit unit) => new Device(new USBSerialDevice("COM7"), unit);

        /// <summary>
        /// GetDeviceInfo is non-public and static, so it is reached by reflection; if it is
        /// renamed, GetMethod returns null and the Invoke call throws NullReferenceException, and
        /// exceptions thrown inside it arrive wrapped in TargetInvocationException.
        /// </summary>
        private static ASXInfo Identify(ScriptedUnit unit) =>
            (ASXInfo)typeof(ASX).GetMethod("GetDeviceInfo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { On(unit) });

        private static ASXData Parse(ASXGetSetCommand command, string reply)
        {
            var data = new ASXData();
            // GetData gets the reply fields split on commas and fills the fresh ASXData passed by
            // ref; fields the command does not read keep their defaults, which the second-pump
            // check relies on.
            command.GetData(reply.Split(','), ref data);
            return data;
        }

        // --- identifying the unit (connect) ---

        [Fact]
        public void IdentifyPutsEachReplyInItsOwnField()
        {
            var info = Identify(Unit(VERSS_7400));

            Assert.Equal(ASXType.ASX7x00, info.Type);
            // The model is the reply's words between the two leading words and the V token.
            Assert.Equal("ASX-7400 OILS", info.Model);
            // Platform and Serial come from the GETDEVICESTRPARAM-1 and -3 defaults in Unit.
            Assert.Equal("OILS platform", info.Platform);
            Assert.Equal("2.1.7", info.Version);
            Assert.Equal("12/05/2020", info.Date);
            Assert.Equal("SN0042", info.Serial);
            // The limits are the three numbers of the default MAX reply.
            Assert.Equal((2900, 3000, 120), (info.XLimit, info.YLimit, info.ZLimit));
            // GETDR and GETSA are unscripted here and so answered OK, which the identification
            // counts as both features being present.
            Assert.True(info.HasDualRinse && info.HasSampleAvoidance);
        }

        [Fact]
        public void VersionReplyPicksTheModelOrLeavesTheUnitUnsupported()
        {
            var unit = Unit(VERSS_560, "GETDR=Error 12");
            var info = Identify(unit);
            Assert.Equal(ASXType.ASX560, info.Type);
            // The date field keeps its inner spaces; it takes the rest of the reply after the
            // version number, not just the next word.
            Assert.Equal("MAR 3 2019", info.Date);
            // A unit that refuses GETDR has no dual rinse; one that answers GETSA has avoidance.
            Assert.False(info.HasDualRinse);
            Assert.True(info.HasSampleAvoidance);

            // OILS names only 7400 and 7600; a 7x00 without OILS, or no date, is no known unit.
            Assert.Equal(ASXType.Unsupported, Identify(Unit("TALRENIX Technologies ASX-7400 V 2.1.7 12/05/2020")).Type);
            Assert.Equal(ASXType.Unsupported, Identify(Unit("TALRENIX Technologies ASX-560 V 1.4.2")).Type);
            Assert.Equal(ASXType.Unsupported, Identify(Unit("Error 1")).Type);
        }

        // --- the setting commands ---

        [Fact]
        public void SettingCommandsReadTheirReplyFields()
        {
            var dr = Parse(new DR(), "1,45");
            Assert.True(dr.DualRinseEnabled);
            Assert.Equal(45, dr.DualRinseTime);
            Assert.True(Parse(new SA(), "1").StandardRackAvoidance);
            Assert.False(Parse(new SA(), "2").StandardRackAvoidance);

            // The sixth SMRT field encodes both flags: 2 turns smart stir on with standards, 1
            // turns it on alone, and 3 matches neither and leaves it off.
            var smrt = Parse(new SMRT(), "720,920,203,8,30,2");
            Assert.Equal((720, 920, 203, 8, 30), (smrt.MinY, smrt.MaxY, smrt.ProbeSpacing, smrt.StirDuration, smrt.RinseDuration));
            Assert.True(smrt.SmartStirEnabled && smrt.SmartStirStandards);
            var on = Parse(new SMRT(), "0,0,0,0,0,1");
            Assert.True(on.SmartStirEnabled && !on.SmartStirStandards);
            Assert.False(Parse(new SMRT(), "0,0,0,0,0,3").SmartStirEnabled);

            // The SPD constructor flag plays no part in parsing; it shows up only when writing, as
            // a third field.
            var spd = Parse(new SPD(true), "3,4");
            Assert.Equal((3, 4), (spd.AxisSpeedXY, spd.AxisSpeedZW));
            var sspd = Parse(new SSPD(), "5,6,7");
            Assert.Equal((5, 6, 7), (sspd.RinseStirSpeed, sspd.StandardStirSpeed, sspd.SampleStirSpeed));
            Assert.Equal(2923, Parse(new YSTIR(), "2923").CutoffY);

            Assert.Equal(80, Parse(new PSPD(true), "80").PumpSpeed1);
            // With pump index 2 the single reply field lands in PumpSpeed2, while PumpSpeed1 keeps
            // the ASXData default of 0.
            var pump2 = Parse(new PSPD(true, 2), "70");
            Assert.Equal((0, 70), (pump2.PumpSpeed1, pump2.PumpSpeed2));
        }

        [Fact]
        public void PumpTimeoutIsHeldInMinutesAndSentInSeconds()
        {
            var pto = new PTO();
            // The reply is in seconds and PumpTimeout holds whole minutes: 150 becomes 2, a
            // nonzero reply enables the timeout, and writing back sends 2 × 60 = 120, so the
            // leftover 30 seconds are not kept.
            var data = Parse(pto, "150");
            Assert.True(data.PumpTimeoutEnabled);
            Assert.Equal(2, data.PumpTimeout);
            Assert.Equal(new object[] { 120 }, pto.SetParameters(ref data));

            // A 30-second reply gives 1, not 0, so a reply under a minute still holds at least one
            // minute.
            Assert.Equal(1, Parse(pto, "30").PumpTimeout);

            // Zero disables the timeout, yet PumpTimeout stays 1; a disabled timeout is written as
            // 0 whatever the minutes hold.
            data = Parse(pto, "0");
            Assert.False(data.PumpTimeoutEnabled);
            Assert.Equal(1, data.PumpTimeout);
            Assert.Equal(new object[] { 0 }, pto.SetParameters(ref data));
        }

        [Fact]
        public void SettingCommandsWriteInTheirReplyOrder()
        {
            // One ASXData holds every field, so each exact array below shows a command picking out
            // its own fields in its own order.
            var data = new ASXData
            {
                DualRinseEnabled = true, DualRinseTime = 45, StandardRackAvoidance = true,
                MinY = 720, MaxY = 920, ProbeSpacing = 203, StirDuration = 8, RinseDuration = 30,
                SmartStirStandards = true, AxisSpeedXY = 3, AxisSpeedZW = 4, CutoffY = 2923,
                RinseStirSpeed = 5, StandardStirSpeed = 6, SampleStirSpeed = 7, PumpSpeed1 = 80, PumpSpeed2 = 70
            };

            Assert.Equal(new object[] { 1, 45, 0, 0 }, new DR().SetParameters(ref data));
            Assert.Equal(new object[] { 1 }, new SA().SetParameters(ref data));
            // Standards alone, without smart stir, is written as off.
            Assert.Equal(new object[] { 720, 920, 203, 8, 30, 0 }, new SMRT().SetParameters(ref data));
            // With SmartStirEnabled set and standards still true, the last field becomes 2, the
            // same code the parser reads as on with standards.
            data.SmartStirEnabled = true;
            Assert.Equal(2, new SMRT().SetParameters(ref data)[5]);
            // The SPD constructor flag becomes a trailing 1 or 0.
            Assert.Equal(new object[] { 3, 4, 1 }, new SPD(true).SetParameters(ref data));
            Assert.Equal(new object[] { 3, 4, 0 }, new SPD(false).SetParameters(ref data));
            Assert.Equal(new object[] { 5, 6, 7 }, new SSPD().SetParameters(ref data));
            Assert.Equal(new object[] { 2923 }, new YSTIR().SetParameters(ref data));
            // Without an index PSPD writes the speed and the flag; with index 2 it reads
            // PumpSpeed2 and appends the index.
            Assert.Equal(new object[] { 80, 1 }, new PSPD(true).SetParameters(ref data));
            Assert.Equal(new object[] { 70, 0, 2 }, new PSPD(false, 2).SetParameters(ref data));
            // Index 3 throws; Assert.Throws matches the exact type, so a subclass of Exception
            // would fail this check.
            Assert.Throws<Exception>(() => new PSPD(true, 3).SetParameters(ref data));
        }

        // --- read and write through the model (ASXData round trips) ---

        [Fact]
        public void A7x00ReadThenWriteSendsBackWhatItRead()
        {
            var unit = Unit7x00();
            // Identify runs first to give the model its ASXInfo, and the same scripted unit
            // answers both steps.
            var asx = new Model7x00(On(unit), Identify(unit));

            Assert.True(asx.Read().Value);
            unit.Sent.Clear();
            Assert.True(asx.Write().Value);

            // Each value read comes back joined with '-': the GETPTO reply of 180 seconds is held
            // as 3 minutes and sent as 180 again, SPD carries the extra flag 1, and the two pumps
            // are written separately with flag 1 and index 1 or 2.
            Assert.Equal(new[] { "SETSSPD-5-6-7", "SETSMRT-720-920-203-8-30-1", "SETYSTIR-2922", "SETSPD-3-4-1",
                                 "SETPSPD-80-1-1", "SETPSPD-70-1-2", "SETPTO-180" }, unit.Sent);
        }

        [Fact]
        public void A560ReadsItsSettingsAndReportsOnlyErrorsThatCount()
        {
            // This model reads the pump with plain GETPSPD, so the unindexed key is scripted;
            // three other queries answer with Error text.
            var unit = Unit(VERSS_560, "GETPSPD=80", "GETPTO=Error 3", "GETDR=Error 4", "GETSA=1", "GETSPD=Error 5");
            var asx = new Model560(On(unit), Identify(unit));

            var result = asx.Read();

            // Dual rinse is optional on a 560 and stays out of the report; the others are listed.
            Assert.True(result.IsError);
            // Each failing setting is a bullet line followed by its reply indented on the next
            // line, joined with \n, with pump timeout listed before axis speeds.
            Assert.Equal("•  Pump Timeout\n      Error 3\n•  Axis Speeds\n      Error 5", result.Error);
            Assert.Equal(80, asx.Data.PumpSpeed1);
            Assert.True(asx.Data.StandardRackAvoidance);
        }

        // --- pumps, axis speed test, disconnect ---

        [Fact]
        public void PumpsGetTheirSpeedBeforeSwitchingAndAreOffAfterDisconnect()
        {
            var unit = Unit(VERSS_7400);
            var asx = new Model7x00(On(unit), Identify(unit));
            // PumpSpeed2 is edited only in Data, so SetPump must send it to the unit before
            // switching the pump.
            asx.Data.PumpSpeed2 = 70;
            unit.Sent.Clear();

            Assert.True(asx.SetPump(2, true).Value);
            // The speed goes first with flag 0 and the pump index, then PN-2; PumpState is
            // zero-based, so pump 2 is element 1.
            Assert.Equal(new[] { "SETPSPD-70-0-2", "PN-2" }, unit.Sent);
            Assert.Equal(new[] { false, true }, asx.PumpState);

            // A scripted error for PN-1 makes SetPump return its fixed message and leaves pump 1
            // recorded as off.
            unit.Replies["PN-1"] = "Error 9";
            Assert.Equal("Error changing pump state.", asx.SetPump(1, true).Error);
            Assert.False(asx.PumpState[0]);

            unit.Sent.Clear();
            // Disconnect sends PF for pump 2, the one recorded as on, and nothing for pump 1,
            // whose switch failed.
            asx.Disconnect();
            Assert.Equal(new[] { "PF-2" }, unit.Sent);
        }

        [Fact]
        public void AxisSpeedTestMovesWithTheEditedSpeedsAndPutsTheReadOnesBack()
        {
            // Only GETSPD is scripted; MAX comes from the defaults as X=2900 Y=3000 Z=120.
            var unit = Unit(VERSS_560, "GETSPD=3,4");
            var asx = new Model560(On(unit), Identify(unit));
            asx.Data.AxisSpeedXY = 8;
            asx.Data.AxisSpeedZW = 9;
            unit.Sent.Clear();

            asx.TestAxisSpeed();

            // The test reads the current speeds, writes the edited 8 and 9 with flag 0, sends UP,
            // moves to the X and Y limits 2900 and 3000, drives Z to 12000 (the Z limit 120 times
            // 100), homes, then writes back the 3 and 4 it read.
            Assert.Equal(new[] { "GETSPD", "SETSPD-8-9-0", "UP", "ABSXY-2900-3000", "ABSZ-12000", "HOME", "SETSPD-3-4-0" }, unit.Sent);
            // The edited values stay in Data after the unit is set back, so a later write still
            // uses them.
            Assert.Equal((8, 9), (asx.Data.AxisSpeedXY, asx.Data.AxisSpeedZW));
        }

        [Fact]
        public void RefreshListsTheSerialPortsWithoutTheDfuTool()
        {
            // The port names must match SerialPort.GetPortNames() element for element and in the
            // same order.
            Assert.Equal(SerialPort.GetPortNames(), ASX.Refresh().Select(d => d.PortName));
        }

        // --- rack presets (7x00 view model) ---

        [Fact]
        public async Task RackPresetSetsTheGeometryAndAReadFindsThePresetAgain()
        {
            var unit = Unit7x00();
            var asx = new Model7x00(On(unit), Identify(unit));
            var vm = new View7x00(asx, null);
            // Single throws if the preset list holds this rack type zero times or more than once.
            var gilson = vm.Racks.Single(r => r.Type == View7x00.RackType.Gilson29);

            vm.Rack = gilson;
            // Picking a preset writes its geometry straight into the model's Data and makes the
            // smart-stir fields read-only.
            Assert.Equal((147, 836, 983, 2891), (asx.Data.ProbeSpacing, asx.Data.MinY, asx.Data.MaxY, asx.Data.CutoffY));
            Assert.True(vm.SmartStirReadOnly);

            // BelArt 60 and TALRENIX 60 differ only in the cutoff.
            await vm.Read();
            // The read matches the scripted SMRT geometry 720, 920, 203 and the YSTIR cutoff 2922
            // to a preset, replacing the one chosen above.
            Assert.Equal(View7x00.RackType.Talrenix60, vm.Rack.Type);

            // Moving the cutoff by one, to 2921, matches no preset, so the rack becomes Custom and
            // its fields are editable again.
            unit.Replies["GETYSTIR"] = "2921";
            await vm.Read();
            Assert.Equal(View7x00.RackType.Custom, vm.Rack.Type);
            Assert.False(vm.SmartStirReadOnly);
            Assert.Equal(2921, vm.CutoffY);
        }
    }
}

/*
 * These tests drive the Programming Utility's non-WPF parts inside a temporary folder of their
 * own. Board answers only the properties a programming run reads, and its Open throws. Package
 * builds a CUPFile with only the sections a test asks for. After each ProgrammingModel.Program
 * run, LogOf reads the one log written under the serial number's folder. The other tests exercise
 * IsLike, Sync.Folder and Settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ASX_Programming_Utility;
using ASX_Programming_Utility.Models;
using Talrenix.CUP;
using Talrenix.Mirario;
using Talrenix.Pipelines;
using Xunit;
using DeviceInfo = ASX_Programming_Utility.Models.DeviceInfo;

namespace Talrenix.Tests
{
    /// <summary>
    /// The Programming Utility's logic that runs without WPF: a programming run up to where a board
    /// would have to answer, the name match, the folder mirroring and the settings file.
    /// (MainViewModel's filter and generation check can't be reached here: its fields are WPF types.)
    /// </summary>
    public class ProgrammingUtilityTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test instance its own folder, so runs that happen
        /// at the same time don't share logs or mirrored files.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "pu-" + Guid.NewGuid().ToString("N"));

        public ProgrammingUtilityTests() => Directory.CreateDirectory(temp);

        /// <summary>
        /// The recursive delete also removes the per-serial log folders and the share and local
        /// trees the tests create.
        /// </summary>
        public void Dispose() => Directory.Delete(temp, true);

        /// <summary>A board on USB that nothing answers through; only what the run reads is set.</summary>
        private class Board : IUSBDevice
        {
            public Board(int generation, string description = "ASX", string serialNumber = "SN1")
            {
                GenerationNumber = generation;
                Description = description;
                SerialNumber = serialNumber;
            }
            public ushort VendorID => 0;
            public ushort ProductID => 0;
            public string SerialNumber { get; }
            public string Description { get; }
            public string InstanceID => null;
            /// <summary>
            /// DeviceID is built from the serial number.
            /// </summary>
            public string DeviceID => "USB\\" + SerialNumber;
            public string PortName => null;
            public int GenerationNumber { get; }
            public bool IsUSB => true;
            /// <summary>
            /// Open throws, so any step that has to talk to the board fails at that point.
            /// </summary>
            public void Open() => throw new IOException("no board");
            public void Close() { }
            public void Reboot(bool bootloader) { }
            public bool IsBootComplete() => false;
            public void Dispose() { }
        }

        /// <summary>
        /// With FirmwareType.None the MCU section is left untouched. Otherwise it gets type,
        /// version and 16 zero bytes of data.
        /// </summary>
        private static CUPFile Package(FirmwareType type = FirmwareType.None, bool ftdi = false, bool fpga = false, bool config = false)
        {
            var cup = new CUPFile { PartNumber = "32-0001-001", Name = "Test" };
            if (type != FirmwareType.None)
            {
                cup.MCU.Type = type;
                cup.MCU.Version = "2.1.0";
                cup.MCU.Data = new byte[16];
            }
            if (ftdi)
            {
                cup.FTDI.Description = "ASX";
                cup.FTDI.Manufacturer = "Zenritro";
            }
            if (fpga)
            {
                cup.FPGA.Version = "1.0";
            }
            if (config)
            {
                cup.Configuration.Commands.Add(new ConfigurationCommand("SET_MODE=1"));
            }
            return cup;
        }

        /// <summary>
        /// Single throws when there is no log or more than one, so each run has to write exactly
        /// one .log under its serial number's folder.
        /// </summary>
        private string LogOf(string serialNumber) => File.ReadAllText(Directory.GetFiles(Path.Combine(temp, serialNumber), "*.log").Single());

        [Fact]
        public async Task ProgramOnAGenericPortWithNothingToDoFinishesAndWritesTheLog()
        {
            var model = new ProgrammingModel { LogPath = temp };
            // With a generic port and all four step flags false, no step runs, and the run ends
            // Finished with the CUP part number in the log.
            await model.Program(new DeviceInfo("/dev/nothing"), Package(FirmwareType.Generic), "SN7", false, false, false, false);
            Assert.Equal(PipeActionState.Finished, model.State);
            var log = LogOf("SN7");
            Assert.Contains("CUP: 32-0001-001 ", log);
            Assert.Contains("Status: Finished", log);
        }

        [Fact]
        public async Task ProgramOnAGenericPortRunsTheFirmwareStepUntilCanceled()
        {
            var model = new ProgrammingModel { LogPath = temp };
            // Setting the third flag runs the firmware step, which keeps going on a generic port
            // until canceled.
            var run = model.Program(new DeviceInfo("/dev/nothing"), Package(FirmwareType.Generic), "SN8", false, false, true, false);
            // The loop polls every 50 ms until the model's log shows "Open Device" or the run ends
            // on its own.
            while (!model.Log.Contains("Open Device") && !run.IsCompleted)
            {
                await Task.Delay(50);
            }
            // Cancel comes before the await, so the run ends as Canceled and still writes its log.
            model.Cancel();
            await run;
            Assert.Equal(PipeActionState.Canceled, model.State);
            var log = LogOf("SN8");
            Assert.Contains("Status: Canceled", log);
            Assert.Contains("Firmware", log);
        }

        [Fact]
        public async Task ProgramOnAUsbBoardRunsTheChosenStepsAndStopsAtTheFirstFailure()
        {
            // ProductionMode is set here; the next test shows that without it no Test Data step is
            // logged.
            var model = new ProgrammingModel { LogPath = temp, ProductionMode = true };
            var board = new DeviceInfo(new Board(2, "Mirario", "0123456789ABCD"));
            await model.Program(board, Package(ftdi: true, fpga: true, config: true), "SN9", true, true, false, true);
            // The log has the Test Data, FTDI and FPGA lines but no Configuration line, and the
            // run ends in Error.
            Assert.Equal(PipeActionState.Error, model.State);
            var log = LogOf("SN9");
            Assert.Contains("Test Data", log);
            Assert.Contains("No FTDI chip to program on this board", log);
            Assert.Contains("FPGA programming is not available", log);
            Assert.DoesNotContain("Configuration", log);
            Assert.Contains("Status: Error", log);
        }

        [Fact]
        public async Task ProgramSkipsTestDataOutsideProductionAndRefusesAnUnknownGeneration()
        {
            var model = new ProgrammingModel { LogPath = temp };
            await model.Program(new DeviceInfo(new Board(2, "Mirario", "0123456789ABCD")), Package(ftdi: true, config: true), "SN10", true, false, false, false);
            Assert.Equal(PipeActionState.Finished, model.State);
            Assert.DoesNotContain("Test Data", LogOf("SN10"));
            // No Configuration step is logged here, although the package has a configuration and
            // ProductionMode is off.
            Assert.DoesNotContain("Configuration", LogOf("SN10"));

            // Generation 4 throws a plain Exception with this message.
            var error = await Assert.ThrowsAsync<Exception>(() => model.Program(new DeviceInfo(new Board(4)), Package(FirmwareType.RL78G14), "SN11", false, false, true, false));
            Assert.Equal("Device Generation number not recognized", error.Message);
            // Directory.GetFiles throws if the folder is missing, so this check shows the SN11
            // folder is created before the generation check fails, and no log is written into it.
            Assert.Empty(Directory.GetFiles(Path.Combine(temp, "SN11")));
        }

        [Fact]
        public void IsLikeMatchesWildcardsAnywhereAndTheRestLiterally()
        {
            // A pattern without wildcards matches anywhere in the string, as "560" does inside
            // "ASX-560 SERIES".
            Assert.True("ASX-560 SERIES".IsLike("560"));
            // ? stands for one character and * for any run of characters.
            Assert.True("ASX-560 SERIES".IsLike("ASX?5*IES"));
            Assert.False("ASX-560".IsLike("ASX?6"));
            // '.' is taken literally, so "A.B" doesn't match "AXB".
            Assert.False("AXB".IsLike("A.B"));
            Assert.True("A.B".IsLike("A.B"));
            Assert.False("ASX".IsLike(" "));
            // An empty string doesn't match even "*".
            Assert.False("".IsLike("*"));
        }

        [Fact]
        public void FolderMirrorsTheShareLeavingOutExcludedPaths()
        {
            var share = Path.Combine(temp, "share");
            var local = Path.Combine(temp, "local");
            Directory.CreateDirectory(Path.Combine(share, "ASX", "obsolete"));
            File.WriteAllText(Path.Combine(share, "ASX", "a.cup"), "new package");
            File.WriteAllText(Path.Combine(share, "ASX", "obsolete", "old.cup"), "old");
            Directory.CreateDirectory(Path.Combine(local, "Gone"));
            File.WriteAllText(Path.Combine(local, "gone.cup"), "removed from the share");

            // With the third argument false the share is copied, not moved. With the fourth
            // argument true, local items the share lacks are deleted. Paths named "obsolete" are
            // left out.
            Assert.True(Sync.Folder(share, local, false, true, "obsolete"));

            Assert.Equal("new package", File.ReadAllText(Path.Combine(local, "ASX", "a.cup")));
            Assert.False(Directory.Exists(Path.Combine(local, "ASX", "obsolete")));
            Assert.False(Directory.Exists(Path.Combine(local, "Gone")));
            Assert.False(File.Exists(Path.Combine(local, "gone.cup")));
            Assert.True(File.Exists(Path.Combine(share, "ASX", "a.cup")));
        }

        [Fact]
        public void FolderMovesLogsAndKeepsOnlyTheTopSourceFolder()
        {
            var logs = Path.Combine(temp, "logs");
            var share = Path.Combine(temp, "share");
            Directory.CreateDirectory(Path.Combine(logs, "SN1"));
            File.WriteAllText(Path.Combine(logs, "SN1", "run.log"), "log");

            // With the third argument true the files are moved: the log reaches the share, and the
            // logs folder itself stays but is emptied.
            Assert.True(Sync.Folder(logs, share, true, false));

            Assert.Equal("log", File.ReadAllText(Path.Combine(share, "SN1", "run.log")));
            Assert.True(Directory.Exists(logs));
            Assert.Empty(Directory.EnumerateFileSystemEntries(logs));
            // A missing source folder makes Folder return false.
            Assert.False(Sync.Folder(Path.Combine(temp, "missing"), share));

            // Moving with deleteExtra keeps what it moved and drops only what the source never had.
            Directory.CreateDirectory(Path.Combine(logs, "SN2"));
            File.WriteAllText(Path.Combine(logs, "SN2", "next.log"), "next");
            Assert.True(Sync.Folder(logs, share, true, true));
            Assert.Equal("next", File.ReadAllText(Path.Combine(share, "SN2", "next.log")));
            // SN1 is gone from the share because the logs folder no longer holds it.
            Assert.False(Directory.Exists(Path.Combine(share, "SN1")));
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAndMissingKeysKeepTheirDefaults()
        {
            var path = Path.Combine(temp, "Settings.config");
            // Settings reads and writes the XML file at the given path.
            var settings = new Settings(path) { ProductionMode = false, AllowRS232 = true, LogPath = "/logs", UpgradeFilePath = "/share" };
            settings.Save();

            var loaded = new Settings(path);
            loaded.Load();
            Assert.False(loaded.ProductionMode);
            Assert.True(loaded.AllowRS232);
            Assert.Equal("/logs", loaded.LogPath);
            Assert.Equal("/share", loaded.UpgradeFilePath);

            // The file now has only AllowRS232, with the unparsable value "maybe".
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"AllowRS232\" value=\"maybe\" /></appSettings></configuration>");
            loaded.Load();
            // Keys missing from the file come back as Settings.Default's values, not as the values
            // loaded before.
            Assert.Equal(Settings.Default.LogPath, loaded.LogPath);
            Assert.Equal(Settings.Default.ProductionMode, loaded.ProductionMode);
            // After the "maybe" value, AllowRS232 stays true.
            Assert.True(loaded.AllowRS232);
        }
    }
}

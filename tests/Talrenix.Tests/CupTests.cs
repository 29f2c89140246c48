/*
 * Tests the CUP package: loading plain or gzip XML, saving typed configuration commands, building
 * a finished package from firmware and FPGA image folders, composing Version, and reading Intel
 * HEX images into FPGA.Data. Each test works in its own temporary folder. The constructor writes a
 * command template file and loads it through the static ConfigurationCommand.LoadCommands, which
 * Create and typed loading and saving depend on, and Dispose deletes the folder and everything in
 * it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Talrenix.CUP;
using Talrenix.CUP.Params;
using Xunit;

namespace Talrenix.Tests
{
    public class CupTests : IDisposable
    {
        /// <summary>
        /// Templates are keyed by element name, and each Param's position is its index in Params,
        /// so Speed has Value at 0, the Unused Slot at 1 and the Axis list at 2.
        /// </summary>
        private const string Templates =
            "<Commands>" +
            "<Speed Command=\"SPD\" Description=\"Axis speed\">" +
            "<Param Type=\"Numeric\" Name=\"Value\" Unit=\"mm/s\" Min=\"1\" Max=\"100\"/>" +
            "<Param Type=\"Unused\" Name=\"Slot\"/>" +
            "<Param Type=\"List\" Name=\"Axis\" Values=\"X;Y;Z\" Display=\"X axis;Y axis;Z axis\"/>" +
            "</Speed>" +
            "<Name Command=\"NAM\"><Param Type=\"String\" Name=\"Text\"/></Name>" +
            "</Commands>";

        /// <summary>
        /// The sample holds one raw command, a script whose extra Timeout attribute lands in
        /// Arguments, a zone with a hex target ID, and an Extra element the package does not model
        /// but keeps when saving.
        /// </summary>
        private const string Package =
            "<CUP PartNumber=\"P1\" Name=\"Box\" Build=\"7\">" +
            "<USB Version=\"4.5\"/>" +
            "<MCU Type=\"RL78G14\" Version=\"1.2.3\"/>" +
            "<Configuration><Commands><Command Raw=\"SPD-25--Y\"/></Commands></Configuration>" +
            "<Test><Script Name=\"Self\" File=\"self.py\" Timeout=\"5\"/></Test>" +
            "<Alignment><Zone Name=\"Rack\" ID=\"1\" Min=\"0,0,0\" Max=\"10.5,20,0\"><Target Position=\"1,2,0\" ID=\"0000000A\"/></Zone></Alignment>" +
            "<Extra Keep=\"1\"/>" +
            "</CUP>";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh, uniquely named
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cup" + Guid.NewGuid().ToString("N"));

        public CupTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "commands.xml"), Templates);
            ConfigurationCommand.LoadCommands(Path.Combine(dir, "commands.xml"));
        }

        public void Dispose() => Directory.Delete(dir, true);

        private string Write(string name, string text)
        {
            var path = Path.Combine(dir, name);
            // Creates any subfolders in the name, as the fpga/2.0.mcs file needs.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static void AssertPackage(CUPFile cup)
        {
            Assert.Equal("P1", cup.PartNumber);
            // The version is 1.2.3 from MCU, 4.5 from USB and build 7.
            Assert.Equal("1.2.3.4.5.7", cup.Version);
            Assert.Equal(FirmwareType.RL78G14, cup.MCU.Type);
            Assert.Equal("SPD-25--Y", cup.Configuration.Commands.Single().Raw);
            Assert.Equal("5", cup.Test.Scripts.Single().Arguments["Timeout"]);
            var zone = cup.Alignment.Zones.Single();
            Assert.Equal(10.5, zone.Max.X);
            // The hex target ID 0000000A is read as 10.
            Assert.Equal(10u, zone.Targets.Single().ID);
            // Sections absent from the XML load as empty objects rather than null.
            Assert.True(cup.FTDI.IsEmpty && cup.FPGA.IsEmpty && cup.Burnin.IsEmpty);
        }

        [Fact]
        public void LoadsGzipAndPlainXmlPackages()
        {
            var plain = Write("plain.cup", Package);
            var gzip = Path.Combine(dir, "gzip.cup");
            // Disposing the GZipStream before the file stream writes the gzip trailer, so Load
            // sees a complete archive.
            using (var fs = File.Create(gzip))
            using (var z = new GZipStream(fs, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(Package);
                z.Write(bytes, 0, bytes.Length);
            }

            AssertPackage(CUPFile.Load(plain));
            var cup = CUPFile.Load(gzip);
            AssertPackage(cup);
            // Load records the path it was given, which a later Save writes to.
            Assert.Equal(gzip, cup.FilePath);
        }

        [Fact]
        public void SavesAnEditableFileThatLoadsBack()
        {
            var cup = CUPFile.Load(Write("in.cup", Package));
            // Create builds an empty typed command from the Speed template; indexes 0 and 2 are
            // Value and Axis.
            var speed = ConfigurationCommand.Create("Speed");
            speed.Params[0].RawValue = "30";
            speed.Params[2].RawValue = "Z";
            var name = ConfigurationCommand.Create("Name");
            ((StringParam)name.Params[0]).Value = "Rinse";
            cup.Configuration.Commands.Add(speed);
            cup.Configuration.PostProgram.Add(name);
            // MCU data set in memory is not written into the saved XML, as the Data check below
            // shows.
            cup.MCU.Data = new byte[] { 1, 2 };
            cup.FilePath = Path.Combine(dir, "out.cup");

            cup.Save();

            var xml = XElement.Load(cup.FilePath);
            Assert.Null(xml.Element("MCU").Element("Data"));
            // FTDI was empty and is left out, while the unmodelled Extra survives; a typed command
            // is saved with a Type attribute and one attribute per named value, none for the
            // Unused slot.
            Assert.Null(xml.Element("FTDI"));
            Assert.NotNull(xml.Element("Extra"));
            var typed = xml.Element("Configuration").Element("Commands").Elements().Last();
            Assert.Equal("Speed", (string)typed.Attribute("Type"));
            Assert.Null(typed.Attribute("Slot"));
            Assert.Equal("30", (string)typed.Attribute("Value"));

            var back = CUPFile.Load(cup.FilePath);
            Assert.Equal("SPD-25--Y", back.Configuration.Commands[0].Raw);
            var command = back.Configuration.Commands[1];
            // The Unused slot loads back as empty text, so Params still has three entries.
            Assert.Equal(new[] { "30", "", "Z" }, command.Params.Select(p => p.RawValue));
            Assert.Equal("Rinse", back.Configuration.PostProgram.Single().Params.Single().RawValue);
            // Zone limits round-trip in their original text form.
            Assert.Equal(cup.Alignment.Zones[0].MaxAttribute, back.Alignment.Zones[0].MaxAttribute);
        }

        [Fact]
        public void BuildsAPackageFromFirmwareAndFpgaFiles()
        {
            var firmware = Path.Combine(dir, "firmware");
            var fpga = Path.Combine(dir, "fpga");
            var output = Path.Combine(dir, "output");
            Directory.CreateDirectory(output);
            Directory.CreateDirectory(Path.Combine(firmware, "RL78G14"));
            // Build looks for MCU firmware as <firmware>/<MCU type>/<version>.bin and for the FPGA
            // image as <fpga>/<version>.mcs.
            File.WriteAllBytes(Path.Combine(firmware, "RL78G14", "1.2.3.bin"), new byte[] { 9, 8, 7 });
            Write("fpga/2.0.mcs", ":0400000001020304F2\r\n:00000001FF\r\n");
            // Inserts an FPGA element with version 2.0 ahead of MCU; USB is still present, so
            // Version stays 1.2.3.4.5.7.
            var cup = CUPFile.Load(Write("in.cup", Package.Replace("<MCU ", "<FPGA Version=\"2.0\"/><MCU ")));
            cup.Configuration.Commands.Add(ConfigurationCommand.Create("Speed"));
            cup.Configuration.Commands[1].Params[0].RawValue = "40";
            cup.Configuration.Commands[1].Params[2].RawValue = "X";
            cup.FilePath = Path.Combine(dir, "edit.cup");
            cup.Save();

            CUPFile.Build(cup.FilePath, output, firmware, fpga);

            // The output name is the part number, the name, then v and Version.
            var built = CUPFile.Load(Path.Combine(output, "P1 Box v1.2.3.4.5.7.cup"));
            Assert.Equal(new byte[] { 9, 8, 7 }, built.MCU.Data);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, built.FPGA.Data);
            // The typed Speed becomes raw text with its parameters joined by '-': 40, the empty
            // Slot, then X, giving SPD-40--X, the same shape as the raw SPD-25--Y.
            Assert.Equal(new[] { "SPD-25--Y", "SPD-40--X" }, built.Configuration.Commands.Select(c => c.Raw));
            // Built commands carry no Type, being stored as raw text.
            Assert.Null(built.Configuration.Commands[1].Type);
        }

        [Fact]
        public void BuildNamesTheStepAndFileThatFailed()
        {
            var file = Write("in.cup", Package);
            // The firmware folder does not exist, and the message names the package being built.
            var e = Assert.Throws<Exception>(() => CUPFile.Build(file, dir, Path.Combine(dir, "none"), dir));
            Assert.StartsWith("Failed to build 'P1 Box v1.2.3.4.5.7.cup'", e.Message);

            // Type Missing has no template, so the failure comes while loading, and the message
            // names the input file.
            Write("bad.cup", "<CUP><Configuration><Commands><Command Type=\"Missing\"/></Commands></Configuration></CUP>");
            e = Assert.Throws<Exception>(() => CUPFile.Build(Path.Combine(dir, "bad.cup"), dir, dir, dir));
            Assert.StartsWith("Failed to load 'bad.cup'", e.Message);
            // Text that is neither gzip nor XML throws InvalidOperationException straight from
            // Load, not the plain Exception that Build throws.
            Assert.Throws<InvalidOperationException>(() => CUPFile.Load(Write("junk.cup", "not a package")));
        }

        [Fact]
        public void VersionJoinsMcuUsbOrFpgaAndBuild()
        {
            var cup = new CUPFile { BuildNumber = 7 };
            // With no other parts set every slot shows zeros and the build number fills the last
            // place.
            Assert.Equal("0.0.0.0.0.7", cup.Version);

            cup.MCU.Version = "1.2.3";
            // Setting MCU.Version alone leaves Version unchanged; it appears once Type is Generic
            // and USB is set.
            Assert.Equal("0.0.0.0.0.7", cup.Version);
            cup.MCU.Type = FirmwareType.Generic;
            cup.USB.Version = "4.5";
            cup.FPGA.Version = "9.8";
            Assert.Equal("1.2.3.4.5.7", cup.Version);

            cup.USB = null;
            // With USB null, the FPGA version 9.8 takes its place.
            Assert.Equal("1.2.3.9.8.7", cup.Version);
            cup.FTDI = null;
            // With USB and FTDI both null, Version throws NotImplementedException.
            Assert.Throws<NotImplementedException>(() => cup.Version);
        }

        [Fact]
        public void EmptySectionsStayDisabledAndEnableAllReachesScripts()
        {
            var cup = CUPFile.Load(Write("in.cup", Package));
            cup.DisableAll();
            Assert.False(cup.Test.Enabled || cup.Test.Scripts[0].Enabled || cup.Alignment.Zones[0].Enabled || cup.USB.Enabled);

            cup.EnableAll();
            Assert.True(cup.Test.Enabled && cup.Test.Scripts[0].Enabled && cup.USB.Enabled && cup.MCU.Enabled);
            // EnableAll leaves disabled the sections that hold nothing; Burnin, FTDI and FPGA are
            // absent from the sample.
            Assert.False(cup.Burnin.Enabled || cup.FTDI.Enabled || cup.FPGA.Enabled);

            cup.Alignment.Zones.Clear();
            // An Alignment with no zones and no origin counts as disabled; adding an origin
            // enables it again.
            Assert.False(cup.Alignment.Enabled);
            cup.Alignment.Origin = new AlignmentTarget();
            Assert.True(cup.Alignment.Enabled);
            cup.FilePath = Path.Combine(dir, "origin.cup");
            cup.Save();
            // A new AlignmentTarget is saved at position 0,0,0.
            Assert.Equal("0,0,0", (string)XElement.Load(cup.FilePath).Element("Alignment").Element("Origin").Attribute("Position"));
        }

        [Fact]
        public void FpgaImageFollowsLinearAddressesAndRejectsBadRecords()
        {
            // Intel HEX records: the type 04 record sets the upper address to 1, so the next two
            // data bytes land at 0x10000 and the buffer grows to 0x10002 bytes.
            Write("a.mcs", ":0400000001020304F2\n:020000040001F9\n:02000000AABB99\n:00000001FF\n");
            var fpga = new FPGA { Version = "a" };
            fpga.Load(dir);
            Assert.Equal(0x10002, fpga.Data.Length);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, fpga.Data.Skip(0x10000));

            // Two banks ahead of the buffer's end: it grows until the record fits.
            Write("d.mcs", ":020000040002F8\n:02000000AABB99\n:00000001FF\n");
            var far = new FPGA { Version = "d" };
            far.Load(dir);
            Assert.Equal(0x20002, far.Data.Length);

            // The checksum byte is F3 where the valid record above ends in F2, so loading fails
            // with the 1-based line number in the message.
            Write("b.mcs", ":0400000001020304F3\n:00000001FF\n");
            var e = Assert.Throws<InvalidDataException>(() => new FPGA { Version = "b" }.Load(dir));
            Assert.Equal("Line 1: Invalid checksum", e.Message);

            // Data after the end-of-file record is rejected.
            Write("c.mcs", ":00000001FF\n:0400000001020304F2\n");
            Assert.Throws<InvalidDataException>(() => new FPGA { Version = "c" }.Load(dir));
        }
    }
}

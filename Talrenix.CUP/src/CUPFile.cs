/*
 * Models a CUP document, the XML root whose sections are of types USB, FTDI, FPGA, MCU,
 * Configuration, Test, Burnin and Alignment. Load reads a file that is either gzip-compressed or
 * plain XML. Save writes indented plain XML without image data. Build loads the MCU and FPGA
 * images, switches configuration commands to their raw form and writes a whitespace-free gzip
 * file. Both writers first null out empty sections so their elements are omitted, then Restore
 * puts empty instances back, so after any public call every section is non-null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    [XmlRoot("CUP")]
    public class CUPFile
    {
        [XmlAttribute]
        public string PartNumber { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("Build")]
        public int BuildNumber { get; set; }

        public USB USB { get; set; }
        public FTDI FTDI { get; set; }
        public FPGA FPGA { get; set; }
        public MCU MCU { get; set; }

        public Configuration Configuration { get; set; }
        public Test Test { get; set; }
        public Burnin Burnin { get; set; }
        public Alignment Alignment { get; set; }

        /// <summary>
        /// Elements the serializer does not map to a property are collected here and written back
        /// out, so unrecognized content survives a load and save.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Unknown { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        public string Version
        {
            get
            {
                // Joins the MCU version, then the USB version (or the FPGA version when USB is
                // null but FTDI is not), then the build number; an empty or null part becomes
                // zeros. With MCU 1.2.3, USB 4.5 and build 7 the result is 1.2.3.4.5.7; with an
                // empty MCU it is 0.0.0.4.5.7. Because Clean nulls empty sections, reading this
                // after Clean with both USB and FTDI empty throws.
                if (USB != null)
                    return string.Join(".", MCU?.IsEmpty ?? true ? "0.0.0" : MCU.Version, USB?.IsEmpty ?? true ? "0.0" : USB.Version, BuildNumber);
                else if (FTDI != null)
                    return string.Join(".", MCU?.IsEmpty ?? true ? "0.0.0" : MCU.Version, FPGA?.IsEmpty ?? true ? "0.0" : FPGA.Version, BuildNumber);
                else
                    throw new NotImplementedException("No USB chip is specified in the CUP file");
            }
        }

        public CUPFile()
        {
            PartNumber = string.Empty;
            Name = string.Empty;

            USB = new USB();
            FTDI = new FTDI();
            MCU = new MCU();
            FPGA = new FPGA();
            Configuration = new Configuration();
            Test = new Test();
            Burnin = new Burnin();
            Alignment = new Alignment();

            Unknown = new XmlElement[0];
        }

        public void EnableAll()
        {
            SetAll(true);
        }

        public void DisableAll()
        {
            SetAll(false);
        }

        private void SetAll(bool enabled)
        {
            USB.Enabled = enabled;
            FTDI.Enabled = enabled;
            FPGA.Enabled = enabled;
            MCU.Enabled = enabled;

            Configuration.Enabled = enabled;

            Test.Enabled = enabled;
            // Scripts and zones carry their own flags, so they are set one by one; the section
            // flags alone would leave them unchanged.
            foreach (Script s in Test.Scripts)
            {
                s.Enabled = enabled;
            }
            Burnin.Enabled = enabled;
            foreach (Script s in Burnin.Scripts)
            {
                s.Enabled = enabled;
            }

            Alignment.Enabled = enabled;
            foreach (AlignmentZone z in Alignment.Zones)
            {
                z.Enabled = enabled;
            }
        }

        public static CUPFile Load(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                //Try GZIP
                try
                {
                    // leaveOpen keeps the file stream usable after the gzip attempt, so it can be
                    // rewound and read again as plain XML.
                    using (var gzip = new GZipStream(fs, CompressionMode.Decompress, true))
                    {
                        return Deserialize(gzip, filePath);
                    }
                }
                catch (InvalidOperationException) //Not interested in this, something relly bad happened when deserializing
                {
                    throw;
                }
                catch //Any other exceptions should support migration
                {
                    // The rewind makes the next attempt read the file from its first byte.
                    fs.Position = 0;
                }

                //Migrate
                try
                {
                    return Deserialize(fs, filePath);
                }
                catch (InvalidOperationException) //Not interested in this, something relly bad happened when deserializing
                {
                    throw;
                }
                catch //Any other exceptions should support migration
                {
                    fs.Position = 0;
                }

                // Reached only when the plain read has also failed with something other than
                // InvalidOperationException.
                throw new InvalidDataException("Unsupported format");
            }
        }

        public void Save()
        {
            Clean();

            try
            {
                // Clearing the image bytes and the build flag makes the saved file keep commands
                // in Type form with named parameters and carry no image data; Data stays null
                // after the save.
                if (MCU?.Data != null) MCU.Data = null;
                if (FPGA?.Data != null) FPGA.Data = null;
                if (Configuration != null) Configuration.Build = false;

                using (var fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
                {
                    Serialize().CopyTo(fs);
                }
            }
            finally
            {
                // Runs even when writing fails, so the sections nulled by Clean are recreated.
                Restore();
            }
        }

        private void Clean()
        {
            // A section that is null or reports empty is set to null so XmlSerializer omits its
            // element.
            if (USB?.IsEmpty ?? true) USB = null;
            if (FTDI?.IsEmpty ?? true) FTDI = null;
            if (MCU?.IsEmpty ?? true) MCU = null;
            if (FPGA?.IsEmpty ?? true) FPGA = null;
            if (Configuration?.IsEmpty ?? true) Configuration = null;
            if (Test?.IsEmpty ?? true) Test = null;
            if (Burnin?.IsEmpty ?? true) Burnin = null;
            if (Alignment?.IsEmpty ?? true) Alignment = null;
        }

        private void Restore()
        {
            if (USB == null) USB = new USB();
            if (FTDI == null) FTDI = new FTDI();
            if (MCU == null) MCU = new MCU();
            if (FPGA == null) FPGA = new FPGA();
            if (Configuration == null) Configuration = new Configuration();
            if (Test == null) Test = new Test();
            if (Burnin == null) Burnin = new Burnin();
            if (Alignment == null) Alignment = new Alignment();
        }

        public string OutputFileName
        {
            get
            {
                return string.Join(" ", PartNumber, Name, "v" + Version + ".cup");
            }
        }

        public static void Build(string file, string outputFolder, string firmwareFolder, string fpgaFolder)
        {
            bool readFile = false;
            string name = string.Empty;
            string outputFileName = string.Empty;

            try
            {
                readFile = false;
                // The readFile flag is set only after loading succeeds, so the message names the
                // input file for load failures and the output name for build failures.
                name = Path.GetFileName(file);
                var cup = CUPFile.Load(file);

                outputFileName = cup.OutputFileName;
                readFile = true;
                cup.Build(outputFolder, firmwareFolder, fpgaFolder);
            }
            catch (Exception ex)
            {
                // Besides the outer message only the inner exception's message is kept; deeper
                // exceptions and stack traces are dropped.
                string errorMsg = ex.Message + (ex.InnerException != null ? "\n" + ex.InnerException.Message : string.Empty);
                throw new Exception("Failed to " + (readFile ? "build '" + outputFileName + "'" : "load '" + name + "'") + "\n\n" + errorMsg);
            }
        }

        public void Build(string outputFolder, string firmwareFolder, string fpgaFolder)
        {
            Clean();

            try
            {
                // After Clean these run only for non-empty sections, so MCU.Load always has a Type
                // and Version to build its path from. Data and the Build flags stay set
                // afterwards, and Save clears them.
                MCU?.Load(firmwareFolder);
                FPGA?.Load(fpgaFolder);
                if (Configuration != null) Configuration.Build = true;

                // The output name joins part number, name and version, for example "PN-1 Board
                // v1.2.3.4.5.7.cup".
                Build(Path.Combine(outputFolder, OutputFileName), Serialize(true));
            }
            finally
            {
                Restore();
            }
        }

        private static void Build(string path, Stream stream)
        {
            //Save to file
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (var gzip = new GZipStream(fs, CompressionLevel.Optimal, true))
                {
                    // The serialized stream starts at position 0, so all of it is compressed;
                    // disposing the gzip stream before the file stream writes the gzip ending
                    // before the file closes.
                    stream.CopyTo(gzip);
                }
            }
        }

        [XmlNamespaceDeclarations]
        public static XmlSerializerNamespaces Namespaces
        {
            get
            {
                XmlSerializerNamespaces ret = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace keeps XmlSerializer from adding the
                // xsi and xsd declarations to the root element.
                ret.Add("", "");
                return ret;
            }
        }

        /// <summary>
        /// Built once and shared, because constructing an XmlSerializer for a type is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CUPFile));
        /// <summary>
        /// UTF-8 without a byte order mark, indented by two spaces, for the files that Save writes.
        /// </summary>
        private static readonly XmlWriterSettings DefaultSettings = new XmlWriterSettings() { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = new string(' ', 2) };
        private static readonly XmlWriterSettings NoWhitespaceSettings = new XmlWriterSettings() { Encoding = new UTF8Encoding(false), Indent = false };

        private static CUPFile Deserialize(Stream stream, string filePath)
        {
            var cup = (CUPFile)Serializer.Deserialize(stream);
            cup.FilePath = filePath;

            // Sections absent from the XML come back null from the serializer; Restore replaces
            // them with empty instances.
            cup.Restore();

            return cup;
        }

        private Stream Serialize(bool removeWhitespace = false)
        {
            var ms = new MemoryStream();
            var writer = XmlWriter.Create(ms, removeWhitespace ? NoWhitespaceSettings : DefaultSettings);
            Serializer.Serialize(writer, this, Namespaces);
            ms.Position = 0;
            return ms;
        }

        public CUPFile Copy()
        {
            // A deep copy by XML round trip: only serialized state carries over, so the Enabled
            // flags of sections, scripts and zones return to their defaults, while FilePath is
            // copied explicitly.
            return Deserialize(Serialize(), FilePath);
        }
    }
}

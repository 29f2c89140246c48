/*
 * Holds the FPGA section: a version name saved in the CUP file and the image bytes loaded for a
 * build. LoadVersions lists the .mcs files of a folder into one list shared by all instances. Load
 * reads the file named by Version, and Parse decodes its Intel HEX records into one flat byte
 * array indexed by absolute address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class FPGA : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;
        
        /// <summary>
        /// Empty when no version is chosen, so Clean drops the section and Load does nothing.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Version);

        [XmlAttribute]
        public string Version { get; set; }

        public byte[] Data { get; set; }

        public FPGA()
        {
        }

        public static readonly string Extension = "mcs";
        private static readonly List<string> AvailableVersions = new List<string>();
        /// <summary>
        /// Splitting on ':' and on line breaks leaves each record's hex digits without the leading
        /// colon.
        /// </summary>
        private static readonly char[] DELIMITERS = new char[] { ':', '\r', '\n' };
        [XmlIgnore]
        public List<string> Versions => AvailableVersions;
        public static void LoadVersions(string folder)
        {
            AvailableVersions.Clear();
            AvailableVersions.Add("None");
            string[] fileEntries = Directory.GetFiles(folder, "*." + FPGA.Extension);
            for (var i = 0; i < fileEntries.Length; i++)
            {
                AvailableVersions.Add(Path.GetFileNameWithoutExtension(fileEntries[i]));
            }
            // None is added first and the list is then reversed, so it ends up last: files a and b
            // listed in that order give b, a, None.
            AvailableVersions.Reverse();
        }

        public void Load(string folder)
        {
            if (string.IsNullOrEmpty(Version) == false)
            {
                Data = Parse(File.ReadAllText(Path.Combine(folder, Version + "." + FPGA.Extension)));
            }
        }

        private static byte[] Parse(string raw)
        {
            // Starts as one 64 KiB bank and grows as data records need more room.
            byte[] buffer = new byte[UInt16.MaxValue + 1];
            UInt32 upperLinearAddress = 0;
            UInt32 endDataAddress = 0;

            int lineIndex = 0;
            bool eofEncountered = false;

            var lines = raw.Split(DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                if (eofEncountered)
                {
                    throw new InvalidDataException(string.Format("Line {0}: EOF record must be last line", lineIndex));
                }

                lineIndex++;
                // Field layout after the colon: two hex digits of byte count, four of address, two
                // of record type, then the data, with the last two digits as the checksum.
                var length = Convert.ToByte(line.Substring(0, 2), 16);
                var address = Convert.ToUInt16(line.Substring(2, 4), 16);
                Enum.TryParse(line.Substring(6, 2), out MCSRecord type);
                var data = StringToByteArray(line.Substring(8, length * 2));
                var checksum = Convert.ToByte(line.Substring(line.Length - 2, 2), 16);

                var computedChecksum = CalculateChecksum(length, address, type, data);
                if (computedChecksum != checksum)
                {
                    throw new InvalidDataException(string.Format("Line {0}: Invalid checksum", lineIndex));
                }

                switch (type)
                {
                    case MCSRecord.EOF:
                        eofEncountered = true;
                        break;
                    case MCSRecord.LinearAddress:
                        // The two data bytes become the upper 16 bits of later addresses: data 00
                        // 01 gives 0x00010000.
                        upperLinearAddress = ((UInt32)data[0] << 24) | ((UInt32)data[1] << 16);
                        break;
                    case MCSRecord.Data:
                        // The record's 16-bit address is an offset within the current upper
                        // address, for example 0x00010000 + 0x0020 = 0x00010020.
                        UInt32 dataAddress = upperLinearAddress + address;
                        // The buffer grows by 65536 bytes at a time until the record fits, even
                        // after a jump of more than one bank ahead.
                        while (dataAddress + data.Length > buffer.Length)
                        {
                            Array.Resize(ref buffer, buffer.Length + UInt16.MaxValue + 1);
                        }
                        Array.Copy(data, 0, buffer, dataAddress, data.Length);

                        // Tracks the highest end address written so the final array can be cut to
                        // it.
                        if (dataAddress + data.Length > endDataAddress)
                        {
                            endDataAddress = (UInt32)(dataAddress + data.Length);
                        }
                        break;
                    default:
                        throw new NotImplementedException(string.Format("Line {0}: Unsupported record type \"{1}\"", lineIndex, type));
                }
            }

            // Trims the array after the last written byte; gaps between records stay zero, and a
            // file with no data records yields an empty array.
            Array.Resize(ref buffer, (int)endDataAddress);
            return buffer;
        }

        private static byte CalculateChecksum(byte length, UInt16 address, MCSRecord type, byte[] data)
        {
            // Sums all fields modulo 256 and returns the two's complement, so the fields plus the
            // checksum total zero: count 02, address 0000, type 04 and data 00 01 sum to 07,
            // giving checksum F9.
            byte sum = (byte)(length + (byte)(address >> 8) + (byte)(address & 0xFF) + (byte)type);
            for (int i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }

            sum = (byte)((~sum) + 1);

            return sum;
        }

        private static byte[] StringToByteArray(string hex)
        {
            // Reads the string two characters at a time: 0AFF becomes 0x0A, 0xFF.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        private enum MCSRecord : byte
        {
            Data = 0,
            EOF = 1,
            SegmentAddress = 2,
            StartSegmentAddress = 3,
            LinearAddress = 4,
            StartLinearAddress = 5
        }
    }
}

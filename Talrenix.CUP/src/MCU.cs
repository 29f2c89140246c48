/*
 * Holds the MCU firmware section: a firmware type and version saved in the CUP file, and the raw
 * .bin bytes loaded for a build. LoadVersions reads one subfolder per FirmwareType name except
 * None into a static map, which Versions looks up by the instance's current Type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class MCU : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;

        public bool IsEmpty => Type == FirmwareType.None || string.IsNullOrEmpty(Version);

        [XmlAttribute]
        public FirmwareType Type { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        public byte[] Data { get; set; }

        public MCU()
        {
        }

        public static readonly string Extension = "bin";
        private static readonly Dictionary<FirmwareType, List<string>> AvailableVersions = new Dictionary<FirmwareType, List<string>>();
        /// <summary>
        /// Null when no versions were loaded for this Type, including None.
        /// </summary>
        [XmlIgnore]
        public List<string> Versions => AvailableVersions.ContainsKey(Type) ? AvailableVersions[Type] : null;
        public static void LoadVersions(string folder)
        {
            AvailableVersions.Clear();
            foreach (FirmwareType t in Enum.GetValues(typeof(FirmwareType)))
            {
                if (t != FirmwareType.None)
                {
                    string[] fileEntries = Directory.GetFiles(Path.Combine(folder, t.ToString()), "*." + MCU.Extension);
                    for (var i = 0; i < fileEntries.Length; i++)
                    {
                        fileEntries[i] = Path.GetFileNameWithoutExtension(fileEntries[i]);
                    }
                    // The names are stored without the .bin extension and in reverse of the listed
                    // order.
                    AvailableVersions.Add(t, fileEntries.Reverse().ToList());
                }
            }
        }

        public void Load(string folder)
        {
            // Reads <folder>/<Type>/<Version>.bin without parsing it; Build calls this only after
            // Clean has dropped an empty MCU, so Type and Version are both set.
            Data = File.ReadAllBytes(Path.Combine(folder, Type.ToString(), Version + "." + MCU.Extension));
        }
    }
}

/*
 * Holds an optional alignment section: one origin target plus named zones, each zone a box from
 * Min to Max that holds its own targets, all mapped to XML elements and attributes. Vector and ID
 * values are kept as typed properties and written through hidden string attribute properties. The
 * Specified members tell XmlSerializer which optional values to write.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class Alignment : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            // A section with no zones and no specified origin reports disabled, whatever was
            // assigned to the flag.
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;

        public bool IsEmpty => Zones.Count == 0 && !OriginSpecified;

        public Alignment()
        {
            // The field is set directly, so the default origin is not marked specified; an
            // untouched section stays empty and is omitted when saved.
            origin = new AlignmentTarget();
            Zones = new List<AlignmentZone>();
        }

        [XmlElement("Origin")]
        public AlignmentTarget Origin
        {
            get => origin;
            set
            {
                origin = value;
                // XmlSerializer calls this setter when it reads an Origin element, so a loaded
                // origin is marked specified and written back.
                OriginSpecified = true;
            }
        }
        private AlignmentTarget origin;

        [XmlIgnore]
        public bool OriginSpecified { get; set; }

        [XmlElement("Zone")]
        public List<AlignmentZone> Zones { get; set; }
    }

    public class AlignmentTarget
    {
        [XmlIgnore]
        public Vector3 Position { get; set; }

        /// <summary>
        /// Conversion to and from text is left to Vector3's ToString and Parse, so the two must
        /// agree on one format.
        /// </summary>
        [XmlAttribute(AttributeName = "Position")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string PositionAttribute { get => Position.ToString(); set => Position = Vector3.Parse(value); }

        [XmlIgnore]
        public uint ID { get; set; }

        [XmlIgnore]
        public bool IDSpecified => ID != 0;

        /// <summary>
        /// Written as eight uppercase hex digits and read back as hex: ID 255 is saved as 000000FF.
        /// </summary>
        [XmlAttribute(AttributeName = "ID")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string IDAttribute { get => ID.ToString("X8"); set => ID = uint.Parse(value, System.Globalization.NumberStyles.HexNumber); }

        /// <summary>
        /// ID 0 counts as unset, so the attribute is left out; Size and ZDelta below follow the
        /// same rule, and a missing attribute reads back as 0.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool IDAttributeSpecified => IDSpecified;

        [XmlAttribute]
        public double Size { get; set; }

        [XmlIgnore]
        public bool SizeSpecified => Size != 0;

        [XmlAttribute]
        public double ZDelta { get; set; }

        [XmlIgnore]
        public bool ZDeltaSpecified => ZDelta != 0;

        public static implicit operator Vector3(AlignmentTarget t)
        {
            return t.Position;
        }
    }

    public class AlignmentZone
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int ID { get; set; }

        [XmlAttribute]
        public double TargetSize { get; set; }

        [XmlIgnore]
        public bool TargetSizeSpecified => TargetSize != 0;

        [XmlAttribute]
        public double ZDelta { get; set; }

        [XmlIgnore]
        public bool ZDeltaSpecified => ZDelta != 0;

        [XmlIgnore]
        public Vector3 Min { get; set; }

        [XmlAttribute(AttributeName = "Min")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string MinAttribute { get => Min.ToString(); set => Min = Vector3.Parse(value); }

        [XmlIgnore]
        public Vector3 Max { get; set; }

        [XmlAttribute(AttributeName = "Max")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string MaxAttribute { get => Max.ToString(); set => Max = Vector3.Parse(value); }

        [XmlElement("Target")]
        public List<AlignmentTarget> Targets { get; set; }

        /// <summary>
        /// Sorted by X, then by Y for equal X, on each enumeration, without changing Targets:
        /// (2,1), (1,5), (1,3) come out as (1,3), (1,5), (2,1).
        /// </summary>
        [XmlIgnore]
        public IEnumerable<AlignmentTarget> OrderedTargets => Targets.OrderBy(t => t.Position.X).ThenBy(t => t.Position.Y);

        /// <summary>
        /// Not serialized, so every loaded zone starts enabled.
        /// </summary>
        [XmlIgnore]
        public bool Enabled { get; set; } = true;

        public AlignmentZone()
        {
            Targets = new List<AlignmentTarget>();
        }
    }
}

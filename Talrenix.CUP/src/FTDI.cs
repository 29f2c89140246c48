/*
 * Holds the FTDI section's Description and Manufacturer attributes; it is empty when both are
 * blank or whitespace, as in a new instance, so Clean omits it unless one is set.
 */
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class FTDI : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;

        public bool IsEmpty => string.IsNullOrWhiteSpace(Description) && string.IsNullOrWhiteSpace(Manufacturer);

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Manufacturer { get; set; }

        public FTDI()
        {
            Description = string.Empty;
            Manufacturer = string.Empty;
        }
    }
}

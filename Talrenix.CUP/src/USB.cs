using System.Xml.Serialization;

namespace Talrenix.CUP
{
    /// <summary>
    /// USB chip details of a package; its Version is the middle part of the package version.
    /// </summary>
    public class USB : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;

        public bool IsEmpty => string.IsNullOrEmpty(Version);

        [XmlAttribute]
        public string Version { get; set; }
    }
}

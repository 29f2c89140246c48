/*
 * Holds the burn-in section, a list of Script elements; with no scripts it counts as empty,
 * reports disabled and is dropped on save.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class Burnin : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;

        public bool IsEmpty => Scripts.Count == 0;

        public Burnin()
        {
            Scripts = new List<Script>();
        }

        [XmlElement("Script")]
        public List<Script> Scripts { get; set; }
    }
}

/*
 * Holds one script reference written as a Script element: Name and File attributes, with every
 * other attribute kept as a named argument, while Enabled lives only in memory.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class Script : IXmlSerializable
    {
        public string Name { get; set; }
        public string File { get; set; }
        public Dictionary<string, string> Arguments { get; set; }

        [XmlIgnore]
        public bool Enabled { get; set; } = true;

        public Script()
        {
            Arguments = new Dictionary<string, string>();
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                // Attributes are visited by index, so their order in the file does not matter.
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    Name = reader.Value;
                }
                else if (reader.Name == "File")
                {
                    File = reader.Value;
                }
                else
                {
                    Arguments.Add(reader.Name, reader.Value);
                }
            }
            // Skip then consumes the element so the enclosing deserializer resumes after it.
            reader.Skip();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("File", File);
            // Arguments follow Name and File in dictionary enumeration order.
            foreach (KeyValuePair<string, string> p in Arguments)
            {
                writer.WriteAttributeString(p.Key, p.Value);
            }
        }
    }
}

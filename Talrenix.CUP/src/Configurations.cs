/*
 * Holds the configuration section: two command lists, Commands and PostProgram, plus one free-form
 * XML element, together with the command type that reads and writes itself. LoadCommands fills a
 * static registry of templates from a definitions file. Reading a typed command copies its
 * template's raw command and parameter list, then fills each parameter from the attribute of the
 * same name. Each command's Build flag, which Configuration.Build sets on all commands at once,
 * chooses between writing it in Type form with named parameters or as a single Raw string.
 */
using Talrenix.CUP.Params;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Talrenix.CUP
{
    public class Configuration : IFileSection
    {
        [XmlIgnore]
        public bool Enabled
        {
            get => !IsEmpty && enabled;
            set => enabled = value;
        }
        private bool enabled = true;

        /// <summary>
        /// Tree counts as empty when it is null or when XmlElement.IsEmpty reports it as a
        /// self-closing tag.
        /// </summary>
        public bool IsEmpty => Commands.Count == 0 && PostProgram.Count == 0 && (Tree?.IsEmpty ?? true);

        public Configuration()
        {
            Commands = new List<ConfigurationCommand>();
            PostProgram = new List<ConfigurationCommand>();
            Tree = null;
        }

        [XmlArray("Commands")]
        [XmlArrayItem("Command")]
        public List<ConfigurationCommand> Commands { get; set; }

        [XmlArray("PostProgram")]
        [XmlArrayItem("Command")]
        public List<ConfigurationCommand> PostProgram { get; set; }

        /// <summary>
        /// Holds an element the serializer does not map, so it is written back on save.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Tree { get; set; }

        internal bool Build
        {
            set
            {
                // Write-only: the value is pushed to each command now in both lists, so commands
                // added afterwards keep their own flag.
                foreach (var command in Commands)
                {
                    command.Build = value;
                }
                foreach (var command in PostProgram)
                {
                    command.Build = value;
                }
            }
        }
    }

    public class ConfigurationCommand : IXmlSerializable
    {
        public static Dictionary<string, ConfigurationCommand> Templates { get; } = new Dictionary<string, ConfigurationCommand>();

        public ConfigurationCommand()
        {

        }

        public ConfigurationCommand(String raw)
        {
            Raw = raw;
        }

        public ConfigurationCommand(ConfigurationCommand c)
        {
            Type = c.Type;
            Raw = c.Raw;
            Params = new List<IParam>();
            foreach (var p in c.Params)
            {
                Params.Add(Param.Copy(p));
            }
            // The description comes from the registry, so copying a command whose Type is not
            // registered throws KeyNotFoundException.
            Description = Templates[Type].Description;
        }

        /// <summary>
        /// All commands can either have a friendly GUI representation of their 
        /// input parameters with enforced range based on client framework
        /// or have a simple list of parameters. When the XML is generated 
        /// (for the final product) we just serialize the list of params with 
        /// the raw command.
        /// </summary>
        internal bool Build { get; set; }

        public string Type { get; internal set; }
        public string Raw { get; internal set; }
        public List<IParam> Params { get; set; }
        public string Description { get; set; }

        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            Type = reader.GetAttribute("Type");
            // A command without a Type attribute keeps only its Raw text and gets no parameter
            // list.
            if (string.IsNullOrEmpty(Type))
            {
                Raw = reader.GetAttribute("Raw");
            }
            else
            {
                // Templates must be loaded before reading; an unknown type throws
                // KeyNotFoundException.
                var template = Templates[Type];
                Raw = template.Raw;
                Params = new List<IParam>();
                foreach (var p in template.Params)
                {
                    string key = p.Name;
                    // A parameter whose attribute is absent gets a null RawValue.
                    string value = reader.GetAttribute(key);
                    IParam param = Param.Copy(p);
                    param.RawValue = value;
                    Params.Add(param);
                }
            }
            // Skip moves the reader past this element, which IXmlSerializable requires before
            // ReadXml returns.
            reader.Skip();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            //No type defined we're spitting out final output
            if (string.IsNullOrEmpty(Type) || Build)
            {
                string output;
                // Parameter raw values are appended with '-' separators: Raw SET with values 1 and
                // 20 gives SET-1-20.
                if (Params?.Count > 0)
                    output = Raw + "-" + string.Join("-", Params.Select(p => p.RawValue));
                else
                    output = Raw;

                writer.WriteAttributeString("Raw", output);
                return;
            }

            //We're writing a CUP file
            writer.WriteAttributeString("Type", Type);
            // UnusedParam entries are not written, and a StringParam writes its Value in place of
            // RawValue.
            foreach (var p in Params.Where(p => p is UnusedParam == false))
                writer.WriteAttributeString(p.Name, p is StringParam s ? s.Value : p.RawValue);
        }

        public static void LoadCommands(string filename)
        {
            // Cleared first, so each call replaces the registry instead of adding to it.
            Templates.Clear();

            var xDoc = XDocument.Load(filename);
            var element = xDoc.Root;

            foreach (var e in element.Elements())
            {
                // Each child of the root is one template keyed by its element name; a repeated
                // name makes Dictionary.Add throw, and a missing Command attribute throws when its
                // Value is read.
                var name = e.Name.ToString();
                var raw = e.Attribute("Command").Value;
                var descr = e.Attribute("Description")?.Value;
                var param = ParseParameters(e.Elements("Param"));
                Templates.Add(name, new ConfigurationCommand(raw) { Type = name, Description = descr, Params = param });
            }
        }

        private static List<IParam> ParseParameters(IEnumerable<XElement> elements)
        {
            var parameters = new List<IParam>();
            foreach (var param in elements)
            {
                var type = param.Attribute("Type").Value;
                var name = param.Attribute("Name").Value;

                IParam control = Param.Create(type);
                control.Name = name;

                if (control is IParamDisplay p)
                    p.ParseDisplay(param.Attribute("Display")?.Value);

                // A missing Values attribute yields an empty array; otherwise the entries are
                // split on ';'.
                if (control is IParamValues v)
                    v.ParseValues(param.Attribute("Values")?.Value.Split(';') ?? new string[0]);

                if (control is INumericParam n)
                {
                    n.Unit = param.Attribute("Unit")?.Value;
                    // Unit, Min and Max are passed on as null when their attributes are absent.
                    n.SetMin(param.Attribute("Min")?.Value);
                    n.SetMax(param.Attribute("Max")?.Value);
                }

                parameters.Add(control);
            }

            return parameters;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered type.
        /// </summary>
        public static ConfigurationCommand Create(string type) => new ConfigurationCommand(Templates[type]);
    }
}

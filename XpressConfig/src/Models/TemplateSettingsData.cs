/*
 * Loads an XML macro template and returns the commands listed under a chosen section. The
 * constructor loads the file and reports a missing file or an XML parse error through its out
 * message. ReadTemplateSettingsData then reads commands for one CmdListType per call. If the load
 * failed, each read returns an empty list.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Talrenix.XML.XElementExtensionMethods;
using XpressConfig.Properties;

namespace XpressConfig.Models
{
    public class TemplateSettingsData
    {
        private const string COMMAND = "Command";
        private const string NAME = "Name";
        private const string TYPE = "type";
        private const string DESCRIPTION = "Macro File Contents: ";

        /// <summary>
        /// Member names are used verbatim as XML element names by ReadTemplateSettingsData, so
        /// renaming a member changes which section is read.
        /// </summary>
        public enum CmdListType
        {
            Connect,
            ReadConfig,
            ELE,
            PS,
            ELD,
            MacroDisabled,
            DemoELE,
            DemoPS,
            DemoELD,
            ServiceLog
        };

        private CommandData commandData;
        private XDocument _xdoc;

        /// <summary>
        /// Returns the whole loaded template as XML text, or an empty string when loading failed.
        /// </summary>
        public string TemplateXDocToString
        {
            get
            {
                return (_xdoc == null) ? string.Empty : _xdoc.ToString();
            }
        }

        public string Description { get { return DESCRIPTION; } }

        private string errorMsg = string.Empty;

        public TemplateSettingsData(string templateFpath, out string msg)
        {
            ViewDocument(templateFpath);
            msg = errorMsg;
        }

        private void ViewDocument(string filePath)
        {
            if (!File.Exists(filePath))
            {
                errorMsg = Resources.Msg_UnableToLocateFile + filePath;
                return;
            }

            try
            {
                _xdoc = XDocument.Load(filePath);
            }
            catch (XmlException e)
            {
                errorMsg = filePath + "\n\n" + e.Message;
            }
        }

        /// <summary>
        /// Walks root-named elements, then every descendant named after cmdListType, such as "PS",
        /// then every descendant Command inside it. Each Command gives its Name child and its
        /// "type" attribute, in document order. A section that is missing yields an empty list.
        /// </summary>
        public List<CommandData> ReadTemplateSettingsData(CmdListType cmdListType)
        {
            List<CommandData> list = new List<CommandData>();

            if (_xdoc == null)
            {
                return list;
            }

            foreach (var item in _xdoc.Descendants(_xdoc.Root.Name.LocalName)
                                      .Select(items => items.Descendants(cmdListType.ToString()))
                                      .SelectMany(items => items, (items, data) => new { items, data })
                                      .SelectMany(a => a.data.Descendants(COMMAND),
                                                            (a, names) => new
                                                            {
                                                                cmdName = names.Element(NAME).ElementValueNull(),
                                                                cmdType = names.AttributeValueNull(TYPE)
                                                            }))
            {
                // The single commandData field is filled again for each command before it is
                // added.
                commandData.Name = item.cmdName;
                commandData.Type = item.cmdType;
                list.Add(commandData);
            }

            return list;
        }
    }
}

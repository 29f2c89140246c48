/*
 * Loads an XML syringe settings file and exposes its values as a SyringeParams. Later it can
 * rewrite the method-dependent elements from a MethodSettingsData. The constructor loads and
 * parses the file straight away and reports any problem through its out message.
 * WriteSyringeSettingsData works on the XDocument kept from that load and does nothing if the load
 * failed. Numbers are read with invariant culture, and any value that is missing or does not parse
 * falls back to a default.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Talrenix.XML.XElementExtensionMethods;
using XpressConfig.Properties;

namespace XpressConfig.Models
{
    public class SyringeSettingsData
    {
        /// <summary>
        /// These XML element names are shared by the read path and the write path. The last five
        /// are the elements that WriteSyringeSettingsData replaces.
        /// </summary>
        private const string ADDRESS = "Address";
        private const string SYRINGE_SIZE_mcl = "SyringeSize_mcl";
        private const string PLUNGER_RES = "PlungerResolution";
        private const string SYRINGE_SETTINGS = "SyringeSettings";
        private const string SOLUTION = "Solution";
        private const string LOOP_VOLUME = "LoopVolume";
        private const string TOTAL_PULL_VOLUME = "TotalPullVolume";
        private const string SYRINGE_SPEED = "SyringeSpeed";
        private const string RINSE_VOLUME = "RinseVolume";

        private XDocument _xdoc;
        private SyringeParams syringeParams;

        private string errorMsg = string.Empty;

        /// <summary>
        /// msg is empty on success. A missing file or malformed XML fills it, and SyringeParams
        /// then keeps its unparsed state.
        /// </summary>
        public SyringeSettingsData(string syringeFpath, out string msg)
        {
            ViewDocument(syringeFpath);
            msg = errorMsg;
        }

        public SyringeParams SyringeParams { get { return syringeParams; } }

        /// <summary>
        /// A missing file is reported with its path, and nothing is loaded. Only XmlException is
        /// caught, so I/O or other errors reach the caller. A parse error gives the path, a blank
        /// line, then the parser's message.
        /// </summary>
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
                ReadSyringeSettingsData(_xdoc);
            }
            catch (XmlException e)
            {
                errorMsg = filePath + "\n\n" + e.Message;
            }
        }

        /// <summary>
        /// Removes every Solution, LoopVolume, TotalPullVolume, SyringeSpeed and RinseVolume
        /// element at any depth before adding them back. This leaves one copy of each. The new
        /// copies go at the end of the SyringeSettings root in this fixed order. Solution is
        /// written as "Oils" or "Aqueous". The file is saved to
        /// FilePathProvider.ToSyringeSettingsData, not to the path given to the constructor.
        /// </summary>
        public void WriteSyringeSettingsData(MethodSettingsData methodData)
        {
            if (_xdoc != null)
            {
                var solutionNode = _xdoc.Descendants(SOLUTION).Select(solutionItem => solutionItem);
                var loopVolNode = _xdoc.Descendants(LOOP_VOLUME).Select(loopVolItem => loopVolItem);
                var totPullVolNode = _xdoc.Descendants(TOTAL_PULL_VOLUME).Select(pullVolItem => pullVolItem);
                var syringeSpeedNode = _xdoc.Descendants(SYRINGE_SPEED).Select(syringeSpdItem => syringeSpdItem);
                var rinseVolNode = _xdoc.Descendants(RINSE_VOLUME).Select(rinseVolItem => rinseVolItem);

                solutionNode.Remove();
                loopVolNode.Remove();
                totPullVolNode.Remove();
                syringeSpeedNode.Remove();
                rinseVolNode.Remove();

                _xdoc.Element(SYRINGE_SETTINGS).Add(new XElement(SOLUTION, methodData.SyringeSolutionIsOils ? "Oils" : "Aqueous"));
                _xdoc.Element(SYRINGE_SETTINGS).Add(new XElement(LOOP_VOLUME, methodData.ActiveLoop));
                _xdoc.Element(SYRINGE_SETTINGS).Add(new XElement(TOTAL_PULL_VOLUME, methodData.SyringeTotalSamplePullVolume));
                _xdoc.Element(SYRINGE_SETTINGS).Add(new XElement(SYRINGE_SPEED, methodData.SyringeSpeed));
                _xdoc.Element(SYRINGE_SETTINGS).Add(new XElement(RINSE_VOLUME, methodData.SyringeRinseVolume));
                _xdoc.Save(FilePathProvider.ToSyringeSettingsData);
            }
        }

        /// <summary>
        /// Matches every element named like the root, including the root itself. Each match
        /// overwrites the same fields, so the last one wins.
        /// </summary>
        private void ReadSyringeSettingsData(XDocument xdoc)
        {
            if (xdoc == null)
            {
                return;
            }

            foreach (var item in xdoc.Descendants(xdoc.Root.Name.LocalName).Select(items => new
            {
                address = items.Element(ADDRESS).ElementValueNull(),
                syringeSize = items.Element(SYRINGE_SIZE_mcl).ElementValueNull(),
                plungerRes = items.Element(PLUNGER_RES).ElementValueNull(),
                solution = items.Element(SOLUTION).ElementValueNull(),
                loopVolumes = items.Element(LOOP_VOLUME).ElementValueNull(),
                totalPullVolume = items.Element(TOTAL_PULL_VOLUME).ElementValueNull(),
                syringeSpeed = items.Element(SYRINGE_SPEED).ElementValueNull(),
                rinseVolume = items.Element(RINSE_VOLUME).ElementValueNull()
            }))
            {
                // An Address that is absent or does not parse defaults to 1, and it is parsed with
                // the current culture. The decimal values below default to 0 and use invariant
                // culture, so "2.5" reads as 2.5 on every machine.
                syringeParams.Address = int.TryParse(item.address, out int _num_address) ? _num_address : 1;
                syringeParams.SyringeSize_mcl = decimal.TryParse(item.syringeSize, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _num_syringeSize) ? _num_syringeSize : 0.0M;
                syringeParams.PlungerResolution = decimal.TryParse(item.plungerRes, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _num_plungerRes) ? _num_plungerRes : 0.0M;
                // Solution is kept as raw text, such as "Oils" or "Aqueous" after a write, and may
                // be null.
                syringeParams.Solution = item.solution;
                syringeParams.LoopVolume = decimal.TryParse(item.loopVolumes, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _num_loopVol) ? _num_loopVol : 0.0M;
                syringeParams.TotalPullVolume = decimal.TryParse(item.totalPullVolume, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _num_pullVol) ? _num_pullVol : 0.0M;
                syringeParams.SyringeSpeed = decimal.TryParse(item.syringeSpeed, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _num_speed) ? _num_speed : 0.0M;
                syringeParams.RinseVolume = decimal.TryParse(item.rinseVolume, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _num_rinseVolume) ? _num_rinseVolume : 0.0M;
            }
        }
    }
}

/*
 * Classifies an autosampler from the string its VERSS firmware query returned, and pulls a model
 * and version out of it. Each series property tests the stored string against a regex held by
 * ASX_7000 or ASX_5x0. GetAppropriateDetector picks the first one that matches, in the fixed order
 * error, 520, 560, 7x00. Model and Version then read named groups from that match. A static
 * factory separately builds a communication object from connection parameters.
 */
using System;
using System.Text.RegularExpressions;
using Talrenix.Mirario;

namespace Talrenix.Autosampler.Communication
{
    public class IdentifyAutosampler
    {
        private string VERSS_String
        { get; set; }

        public bool isError
        {
            get { return ASX_7000.ErrorResponseDetector.IsMatch(VERSS_String);  }
        }

        public bool is520Series
        {
            get { return ASX_5x0.Asx520InstrumentDetector.IsMatch(VERSS_String);  }
        }

        public bool is560Series
        {
            get { return ASX_5x0.Asx560InstrumentDetector.IsMatch(VERSS_String); }
        }

        public bool is7x00Series
        {
            get { return ASX_7000.InstrumentDetector.IsMatch(VERSS_String);  }
        }

        public string Model
        {
            get
            {
                // Throws NotSupportedException from GetAppropriateDetector when no regex matches,
                // or ArgumentException when the chosen regex has no successful "model" group.
                Group modelGroup = GetAppropriateDetector().Match(VERSS_String).Groups["model"];

                if (modelGroup.Success)
                {
                    return modelGroup.Value.Trim();
                }

                throw new ArgumentException("Could not find a model.");
            }
        }

        public string Version
        {
            get
            {
                Group versionGroup = GetAppropriateDetector().Match(VERSS_String).Groups["version"];

                if (versionGroup.Success)
                {
                    return versionGroup.Value.Trim();
                }

                throw new ArgumentException("Could not find a version.");
            }
        }

        public IdentifyAutosampler(string firmwareVersion_VERSS)
        {
            VERSS_String = firmwareVersion_VERSS;
        }

        /// <summary>
        /// ASX_5x0 is tested first, so a firmware string matching both detectors yields an ASX_5x0.
        /// Returns null when neither matches.
        /// </summary>
        public static ASX_7000 AppropriateCommunicationInstance(ConnectionParams deviceData)
        {
            ASX_7000 instance = null;

            if (ASX_5x0.InstrumentDetector.IsMatch(deviceData.FirmwareVersion))
            {
                instance = new ASX_5x0(deviceData);
            }
            else if (ASX_7000.InstrumentDetector.IsMatch(deviceData.FirmwareVersion))
            {
                instance = new ASX_7000(deviceData);
            }

            return instance;
        }

        /// <summary>
        /// The error regex is checked before any series, so an error reply is parsed with it even
        /// if a series regex would also match.
        /// </summary>
        private Regex GetAppropriateDetector()
        {
            if (isError)
            {
                return ASX_7000.ErrorResponseDetector;
            }
            else if (is520Series)
            {
                return ASX_5x0.Asx520InstrumentDetector;
            }
            else if (is560Series)
            {
                return ASX_5x0.Asx560InstrumentDetector;
            }
            else if (is7x00Series)
            {
                return ASX_7000.InstrumentDetector;
            }
            else
            {
                throw new NotSupportedException(string.Format("The instrument that returned \"{0}\" from VERSS is not supported.", VERSS_String));
            }
        }
      
    }
}

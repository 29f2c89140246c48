using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talrenix.Accessories.Data
{
    public class AutosamplerData
    {
        #region Alias
        public string Alias_Ver => "Version";
        public string Alias_Verss => "VersionSS";
        public string Alias_Model => "Model";
        public string Alias_PartNumber => "Part Number";
        public string Alias_SerialNumber => "Serial Number";
        public string Alias_FWVersion => "FW Version";
        public string Alias_MaxExtents => "Max Extents";
        #endregion

        internal AutosamplerData()
        {
        }

        /// <summary>
        /// Pattern matching any trailing characters
        /// </summary>
        private const string ADDITIONAL_CHARACTERS = ".*";
        /// <summary>
        /// Matches day-month-year with -, / or space separators, or a three-letter month, day and
        /// year.
        /// </summary>
        protected const string DATE_PATTERN = @"(\d{1,2}[-/\s](\d{1,2}|[A-Za-z]{3})[-/\s]\d{2,4}|[A-Z]{3}\s+\d{1,2}\s+\d{2,4})";
        protected const string ERROR_PATTERN = @"Error:\d+ .*";

        /// <summary>
        /// Named group reference for model
        /// </summary>
        public const string MODEL_GROUP_NAME = "model";

        /// <summary>
        /// Named group reference for version number
        /// </summary>
        public const string VER_NUM_GROUP_NAME = "version";

        /// <summary>
        /// Regular expression pattern for the response to the version command
        /// returned from the 7000 model autosamplers.
        /// 
        /// Expected response:
        ///     TALRENIX Technologies MVX-7100HR V 1.14.01 Aug 9 2013 16:08:38
        /// </summary>
        private static readonly string ASX_7000_VERSS_PATTERN = "TALRENIX Technologies " +
                                                               $"(?<{MODEL_GROUP_NAME}>(MVX|ASX)-7\\d{{3}}(HR)? (.*\\s)?)" +
                                                               $"V (?<{VER_NUM_GROUP_NAME}>\\d+\\.\\d+\\.\\d+) " +
                                                               @"(\w )?" +
                                                               DATE_PATTERN + '.' + '*';

        /// <summary>
        /// Regular expression pattern for the response to the version command
        /// returned from the 560 model autosamplers.
        /// 
        /// Expected response:
        ///     Talrenix Technologies ASX-560 V 1.23.03 Apr 23 2013 17:39:51
        /// </summary>
        private static readonly string ASX_560_VERSS_PATTERN = "TALRENIX Technologies " +
                                                               $"(?<{MODEL_GROUP_NAME}>(ASX-(140|280|560)|XLR-860) (.*\\s)?)" +
                                                               $"V (?<{VER_NUM_GROUP_NAME}>\\d+\\.\\d+\\.\\d+) " +
                                                               @"(\w )?" +
                                                               DATE_PATTERN + '.' + '*';

        public bool Is7x00(string verss)
        {
            // IgnoreCase lets the mixed-case "Talrenix" banner match the upper-case prefix.
            return (new Regex(ASX_7000_VERSS_PATTERN, RegexOptions.IgnoreCase)).IsMatch(verss);
        }

        public bool is5x0(string verss)
        {
            return (new Regex(ASX_560_VERSS_PATTERN, RegexOptions.IgnoreCase)).IsMatch(verss);
        }
    }
}

/*
 * Recognises autosampler models from the reply text of a VERSS query: each pattern expects the
 * maker name, a model token, V and a three-part version, then a date. The static is* checks build
 * a new case-insensitive Regex on each call with a carriage return appended, so the text must
 * still carry the reply's trailing carriage return.
 */
namespace Talrenix.Portal
{
    using System.Text.RegularExpressions;

    public class IdentifyAutosampler
    {
        private const string MODEL_GROUP_NAME = "model";
        private const string VER_NUM_GROUP_NAME = "version";

        /// <summary>
        /// Accepts dates such as 12/05/21, 3-JAN-2021 or JAN 12 2021; with IgnoreCase the month
        /// letters may be lower case.
        /// </summary>
        private const string DATE_PATTERN = @"(\d{1,2}[-/](\d{1,2}|[A-Z]{3})[-/]\d{2,4}|[A-Z]{3}\s+\d{1,2}\s+\d{2,4})";

        /// <summary>
        /// For example TALRENIX Technologies ASX-560 V 1.2.3 12/05/21 followed by a carriage return
        /// matches, with the model group capturing ASX-560 and its trailing space and the version
        /// group 1.2.3.
        /// </summary>
        private static readonly string ASX_560_VERSS_PATTERN =
                                              $@"TALRENIX Technologies (?<{MODEL_GROUP_NAME}>(ASX-(140|280|560)|XLR-860) (.*\s)?)V (?<{VER_NUM_GROUP_NAME}>\d+\.\d+\.\d+) (\w )?{DATE_PATTERN}.*";

        /// <summary>
        /// ASX-7 plus any three digits, so ASX-7400 and ASX-7600HR match here as well as in their
        /// own patterns.
        /// </summary>
        private static readonly string ASX_7000_VERSS_PATTERN =
                                              $@"TALRENIX Technologies (?<{MODEL_GROUP_NAME}>ASX-7\d{{3}}(HR)? (.*\s)?)V (?<{VER_NUM_GROUP_NAME}>\d+\.\d+\.\d+) (\w )?{DATE_PATTERN}.*";

        private static readonly string ASX_7600_VERSS_PATTERN =
                                              $@"TALRENIX Technologies (?<{MODEL_GROUP_NAME}>ASX-(7600)(HR)? (.*\s)?)V (?<{VER_NUM_GROUP_NAME}>\d+\.\d+\.\d+) (\w )?{DATE_PATTERN}.*";

        private static readonly string ASX_7400_VERSS_PATTERN =
                                              $@"TALRENIX Technologies (?<{MODEL_GROUP_NAME}>ASX-(7400)(HR)? (.*\s)?)V (?<{VER_NUM_GROUP_NAME}>\d+\.\d+\.\d+) (\w )?{DATE_PATTERN}.*";

        private static readonly Regex ASX560Regex = new Regex(ASX_560_VERSS_PATTERN,
                                                              RegexOptions.IgnoreCase);

        private static readonly Regex ASX7x00Regex = new Regex(ASX_7000_VERSS_PATTERN,
                                                              RegexOptions.IgnoreCase);

        private static readonly Regex ASX7600Regex = new Regex(ASX_7600_VERSS_PATTERN,
                                                              RegexOptions.IgnoreCase);

        private static readonly Regex ASX7400Regex = new Regex(ASX_7400_VERSS_PATTERN,
                                                              RegexOptions.IgnoreCase);

        private string VERSS_String { get; set; }

        protected const string ERROR_PATTERN = @"Error:\d+ .*";

        /// <summary>
        /// IsMatch is unanchored, so text before the maker name does not stop a match.
        /// </summary>
        public static bool is560Series(string verssPattern) => 
                                              new Regex($@"{ASX_560_VERSS_PATTERN}\r", 
                                              RegexOptions.IgnoreCase).IsMatch(verssPattern);

        public static bool is7x00Series(string verssPattern) => 
                                              new Regex($@"{ASX_7000_VERSS_PATTERN}\r", 
                                              RegexOptions.IgnoreCase).IsMatch(verssPattern);

        public static bool is7400(string verssPattern) =>
                                                       new Regex($@"{ASX_7400_VERSS_PATTERN}\r",
                                                       RegexOptions.IgnoreCase).IsMatch(verssPattern);

        public static bool is7600(string verssPattern) => 
                                              new Regex($@"{ASX_7600_VERSS_PATTERN}\r", 
                                              RegexOptions.IgnoreCase).IsMatch(verssPattern);

        /// <summary>
        /// Matches text like Error:12 Bad command anywhere in the reply.
        /// </summary>
        public static bool isError(string verssResponse) => 
                                              new Regex(ERROR_PATTERN, 
                                              RegexOptions.IgnoreCase).IsMatch(verssResponse);
    }
}

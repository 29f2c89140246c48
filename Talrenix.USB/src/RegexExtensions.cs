/*
 * Turns regex matches into dictionaries that map each group name to its captured text, either for
 * one match or lazily for every match of a pattern in a string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talrenix.USB
{
    public static class RegexExtensions
    {
        private static IDictionary<string, string> ToDictionaryInternal(Match match, IEnumerable<string> groupNames)
        {
            var dictionary = new Dictionary<string, string>();

            foreach (var groupName in groupNames)
            {
                dictionary.Add(groupName, match.Groups[groupName].Value);
            }

            return dictionary;
        }

        public static IDictionary<string, string> ToDictionary(this Match match, Regex originalRegex)
        {
            // Skip(1) drops group "0", the whole match, which GetGroupNames lists first. A group
            // that did not take part maps to an empty string.
            var groupNames = originalRegex.GetGroupNames().Skip(1);
            return ToDictionaryInternal(match, groupNames);
        }

        /// <summary>
        /// Built with yield, so matching and dictionary building happen only as the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<IDictionary<string, string>> ToDictionary(this Regex regex, string input)
        {
            var matches = regex.Matches(input);
            var groupNames = regex.GetGroupNames().Skip(1);

            foreach (Match match in matches)
            {
                yield return ToDictionaryInternal(match, groupNames);
            }
        }
    }
}

using System;
using System.IO;

namespace XpressConfig.Models
{
    /// <summary>
    /// Reads the key=value lines of an INI file by section. A key that is missing, or whose value
    /// does not parse, gives the caller's default; a number outside min..max is clamped to it.
    /// Numbers parse with the current culture, as MethodSettingsData writes them.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// The value of the stir key that turns syringe operations on (0 no macro, 1 vacuum, 5 syringe).
        /// </summary>
        private const int STIR_ENABLED = 5;

        private readonly string commentChar;

        /// <summary>
        /// The lines of the file; null when no file was read, and every getter then gives its default.
        /// </summary>
        public string[] TheFile { get; set; }

        public IniFile() { }

        public IniFile(string path, string commentChar)
        {
            this.commentChar = commentChar;
            TheFile = File.ReadAllLines(path);
        }

        public int GetInteger(string section, string key, int defaultValue, int min, int max)
        {
            return int.TryParse(GetValue(section, key), out int value) ? Math.Min(Math.Max(value, min), max) : defaultValue;
        }

        public double GetDouble(string section, string key, double defaultValue, double min, double max)
        {
            return double.TryParse(GetValue(section, key), out double value) ? Math.Min(Math.Max(value, min), max) : defaultValue;
        }

        /// <summary>
        /// A number is true when it is not 0; "true" and "false" are read as well.
        /// </summary>
        public bool GetBoolean(string section, string key, bool defaultValue)
        {
            var value = GetValue(section, key);
            if (int.TryParse(value, out int number))
                return number != 0;
            return bool.TryParse(value, out bool flag) ? flag : defaultValue;
        }

        public bool GetStirEnabled(string section, string key, bool defaultValue)
        {
            return int.TryParse(GetValue(section, key), out int value) ? value == STIR_ENABLED : defaultValue;
        }

        /// <summary>
        /// The section is compared with the whole header line, brackets included.
        /// </summary>
        private string GetValue(string section, string key)
        {
            if (TheFile == null)
                return null;

            bool inSection = false;
            foreach (var text in TheFile)
            {
                var line = text.Trim();
                if (line.StartsWith("["))
                {
                    inSection = line.Equals(section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && !(commentChar != null && line.StartsWith(commentChar)))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && line.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(equals + 1).Trim();
                }
            }
            return null;
        }
    }
}

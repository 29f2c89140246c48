/*
 * Parses a USB device instance or interface path into vendor ID, product ID, optional interface
 * number, instance ID and interface GUID. It tries a full pattern first and falls back to one that
 * recovers only the two IDs. The other constructors set these values directly.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talrenix.USB
{
    public class InstancePath
    {
        /// <summary>
        /// Matching ignores case. The instance ID follows a backslash or '#', and the GUID is a
        /// braced tail after optional '#'. For example, USB\VID_1234&amp;PID_ABCD&amp;MI_02\SN01
        /// gives 0x1234, 0xABCD, MI 2, ID "SN01" and an empty GUID.
        /// </summary>
        public static readonly Regex InstanceIDRegex =
            new Regex(
                ".*VID_(?<VID>.{4})&PID_(?<PID>.{4})(?:&MI_(?<MI>.{2}))?(?:(?:\\\\)|(?:#))(?<ID>[^#\\s]*)(?:#*(?<GUID>{.*}))?",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static readonly Regex InstanceIDRegexFallback =
            new Regex(
                ".*VID_(?<VID>.{4})&PID_(?<PID>.{4})",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public ushort VendorID { get; set; }
        public ushort ProductID { get; set; }
        public byte? MI { get; set; }
        public string InstanceID { get; set; } = string.Empty;
        public string GUID { get; set; } = string.Empty;

        public InstancePath()
        {
        }

        public InstancePath(ushort vendorID, ushort productID, string instanceID)
        {
            VendorID = vendorID;
            ProductID = productID;
            InstanceID = instanceID;
        }

        public InstancePath(ushort vendorID, ushort productID, byte? mI, string instanceID)
        {
            VendorID = vendorID;
            ProductID = productID;
            MI = mI;
            InstanceID = instanceID;
        }

        public InstancePath(string instancePathString)
        {
            var match = InstanceIDRegex.Match(instancePathString);

            // A string with VID and PID but no separator after them, such as "VID_1234&PID_ABCD",
            // fails here and goes to the fallback, which leaves MI null and InstanceID and GUID
            // empty.
            if (!match.Success)
            {
                FallbackParse(instancePathString);
                return;
            }

            // Each ID group accepts any four characters, so non-hex text there makes ushort.Parse
            // throw FormatException.
            VendorID = ushort.Parse(match.Groups["VID"].Value, NumberStyles.HexNumber);
            ProductID = ushort.Parse(match.Groups["PID"].Value, NumberStyles.HexNumber);

            InstanceID = match.Groups["ID"].Value;
            GUID = match.Groups["GUID"].Value;

            // MI is optional; an unmatched group's Value is empty, so MI stays null.
            if (!string.IsNullOrEmpty(match.Groups["MI"].Value))
            {
                MI = byte.Parse(match.Groups["MI"].Value, NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// Throws a FormatException naming the input when VID_ and PID_ cannot be found at all.
        /// </summary>
        private void FallbackParse(string instancePathString)
        {
            var match = InstanceIDRegexFallback.Match(instancePathString);

            if (!match.Success)
            {
                throw new FormatException("Bad instance path string: " + instancePathString);
            }

            VendorID = ushort.Parse(match.Groups["VID"].Value, NumberStyles.HexNumber);
            ProductID = ushort.Parse(match.Groups["PID"].Value, NumberStyles.HexNumber);
        }

        public static InstancePath ParseInstancePath(string instancePathString)
        {
            return new InstancePath(instancePathString);
        }
    }
}

/*
 * Turns version strings into one uint so they can be compared and hashed. VersionNo takes a plain
 * run of 1 to 6 digits as the number itself. SegmentedVerNo takes 2 to 4 dotted parts of 0 to 255
 * and packs them one byte each, first part highest. The operators refuse to compare dotted with
 * non-dotted values, while the equality comparer looks only at the packed number. Input that fits
 * neither format keeps the packed value 0, the same as failedVerNo.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Talrenix.Autosampler.Communication
{
    public class VersionNo
    {
        protected const uint basePower_256 = 256;
        protected const uint baseScalar_e24 = 16777216; // 16,777,216; (1 << (8 * 3))
        public const uint failedVerNo = 0;
        protected const string mixedFormat = "Comparing Mixed Version Number Types";
        protected const string dot = ".";
        protected uint packedVerNo;

        static protected Regex rgxDotted = new Regex(@"\.");

        // version number format:  1-3 digits, dot, 1-3 digits, and optionally dot 1-3 digits and optionally dot 1-3 digits
        static protected Regex properlyFormedDotted = new Regex(@"^\d{1,3}(\.\d{1,3}){1,3}$");

        static protected Regex properlyFormedConventional = new Regex(@"^\d{1,6}$");

        internal uint VersionNumber
        {
            get { return packedVerNo; }
        }

        internal static SegmentedVerNo CommPackageDLL_VerNo
        {
            get { return new SegmentedVerNo("1.0.2"); }
        }

        /// <summary>
        /// Defines whether the input value was well enough formed to be acceptable
        /// </summary>
        public bool Dotted
        {
            get; protected set;
        }

        /// <summary>
        /// Set to 2 to 4 once a dotted string passes the regex, even if a part later exceeds 255,
        /// and set to 0 for conventional numbers.
        /// </summary>
        protected int Segments { get; set; }
        protected string sourceStg { get; private set; }

        public override string ToString()
        {
            return string.Copy(sourceStg);
        }

        public string SourceString
        {
            get { return string.Copy(sourceStg); }
        }

        public VersionNo(string candidate)
        {
            this.sourceStg = string.Copy(candidate);

            if (VersionNo.properlyFormedConventional.IsMatch(candidate))
            {
                // The six-digit pattern keeps this far below uint's limit.
                this.packedVerNo = uint.Parse(candidate);
                this.sourceStg = string.Copy(candidate);
                this.Segments = 0;
                this.Dotted = false;
            }
        }

        /// <summary>
        /// Looks only at the packed number, so "1.2" and "1.2.0" are equal, and Dotted is not
        /// checked here, unlike the operators.
        /// </summary>
        public class VersionNoComparer : IEqualityComparer<VersionNo>
        {
            public bool Equals(VersionNo a, VersionNo b)
            {
                if (a.VersionNumber != b.VersionNumber)
                {
                    return false;
                }
                return true;
            }

            public int GetHashCode(VersionNo vn)
            {
                return vn.VersionNumber.GetHashCode();
            }

        }

        /// <summary>
        /// Throws on mixed formats; otherwise compares packed numbers, so 1.10 (0x010A0000) is
        /// greater than 1.9 (0x01090000).
        /// </summary>
        public static bool operator >(VersionNo lhs, VersionNo rhs)
        {
            if (lhs.Dotted != rhs.Dotted)
            {
                throw new Exception(mixedFormat);
            }

            return lhs.VersionNumber > rhs.VersionNumber;
        }

        public static bool operator <(VersionNo lhs, VersionNo rhs)
        {
            if (lhs.Dotted != rhs.Dotted)
            {
                throw new Exception(mixedFormat);
            }

            return lhs.VersionNumber < rhs.VersionNumber;
        }

        public static int Compare(VersionNo a, VersionNo b)
        {
            if (a.Dotted != b.Dotted)
            {
                throw new Exception(mixedFormat);
            }

            if (a.packedVerNo < b.packedVerNo)
            {
                return -1;
            }
            else if (a.packedVerNo > b.packedVerNo)
            {
                return +1;
            }
            return 0;
        }

    }

    public class SegmentedVerNo : VersionNo
    {
        public SegmentedVerNo(string candidate)
            : base(candidate)
        {
            // Overwrites what the base constructor packed. The dotted pattern needs a dot, so a
            // digits-only string ends up as 0.
            this.packedVerNo = stringToDottedVerNo(sourceStg);
        }

        /// <summary>
        /// Only the base constructor runs, so x is kept as is up to 999999, otherwise 0, and Dotted
        /// stays false.
        /// </summary>
        internal SegmentedVerNo(uint x)
            : base(x.ToString())
        {
        }

        /// <summary>
        /// Example: "2.0.14" gives 2*16777216 + 0*65536 + 14*256 = 33558016, with later bytes left
        /// zero.
        /// </summary>
        private UInt32 stringToDottedVerNo(string x)
        {
            String trimmedVersion = x.Trim();
            String[] fragments; // e.g. interpreted as "2, 0, 14" etc., a short array
            uint packed = 0;
            uint scalar = baseScalar_e24;

            if (properlyFormedDotted.IsMatch(trimmedVersion))
            {
                fragments = rgxDotted.Split(trimmedVersion);

                if (fragments.Length.InRange(2, 4))
                {
                    this.Segments = fragments.Length;

                    // The regex allows parts up to 999, so each part must fit one byte; if any
                    // exceeds 255, packed stays 0 and Dotted stays false.
                    if (Array.TrueForAll(fragments, segment => int.Parse(segment) < basePower_256))
                    {
                        this.Dotted = true;
                        foreach (var fragment in fragments)
                        {
                            packed += uint.Parse(fragment) * scalar;
                            scalar /= basePower_256;
                        }
                    }
                }
            }

            return packed;
        }

        /// <summary>
        /// Returns the first text made of v or V, optional spaces, a dotted number and an optional
        /// single-letter modifier, or an empty string if there is none. For example, "Fw V2.0.14 b"
        /// gives "V2.0.14 b".
        /// </summary>
        internal static string detectPrecedingV_plus_dottedVersionNo_plus_Modifier(string sample)
        {
            string result = string.Empty;
            string prefix = @"([Vv]\s*";
            string versionpattern = @"(\d+(\.\d+)*))+";
            string suffix = @"(\s*[A-Za-z]\b)?";
            string pattern = prefix + versionpattern + suffix;
            Regex r = new Regex(pattern);
            Match m;
            if ((m = r.Match(sample)).Success)
            {
                result = m.Value;
            }
            return result;
        }

    }
}

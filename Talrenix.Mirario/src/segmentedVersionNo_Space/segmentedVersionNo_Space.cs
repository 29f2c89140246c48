using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.ExtensionsSpace;

namespace TALRENIX.Mirario.segmentedVersionNo_Space
{
    /// <summary>
    /// Plain version number such as "1234ab": one to six digits, optionally followed by one or two
    /// letters. A failed parse leaves packedVerNo at 0 and Success false.
    /// </summary>
    public class VersionNo
    {
        public const UInt32 failedVerNo = 0;
        public const int LHS = 0; // intentionally int

        public const int RHS = 1;

        #region Class Auxiliary support

        /// <summary>
        /// Each dotted segment is one base-256 digit, so a segment must be below 256.
        /// </summary>
        protected const UInt32 baseValue_256 = 0x100;
        protected const UInt32 baseScalar_e24 = 0x1000000;

        protected const String mixedFormat =
            #region Formattin'
            @"Comparing Mixed Version Number Types";
        #endregion

        protected const string preceding_V =
    #region Formattin'
        @"(?<v>[Vv]\s{0,1})";
        #endregion

        #region Regular Expressions

        protected static Regex rgxDotted = new Regex(@"\.");

        /// <summary>
        /// Opens the "segments" group that rgxstgOptionalDottedSegments closes; the two must be
        /// joined in this order, giving 2 to 4 dotted parts of 1 to 3 digits.
        /// </summary>
        private const string rgxstgInitialDigits =
    #region Formattin'
        @"(?<segments>\d{1,3}";
        #endregion

        private const string rgxstgOptionalDottedSegments =
        #region Formattin'
            @"(\.\d{1,3}){1,3})";
        #endregion

        /// <summary>
        /// Optional whitespace and one or two letters ending at a word boundary; the group always
        /// exists, empty when no letters follow.
        /// </summary>
        private const string rgxstgOptionalTrailingChars =
        #region Formattin'
            @"(?<revChars>(\s?[a-zA-Z]{1,2}\b)?)";
        #endregion

        /// <summary>
        /// Up to six digits, so the parsed value is at most 999999 and fits a uint.
        /// </summary>
        private const string rgxstgInitialDigitsConventional =
        #region Formattin'
            @"(?<segments>\d{1,6})";
            #endregion

            /// <summary>
            /// plausible candidates which may be dotted and have letter revisions following
            /// </summary>
        protected static Regex properlyFormedDotted =
            #region Formattin'
            new Regex(rgxstgInitialDigits + rgxstgOptionalDottedSegments + rgxstgOptionalTrailingChars);
            #endregion

        protected static Regex properlyFormedDottedWithPreceding_V =
            #region Formattin'
            new Regex(preceding_V + rgxstgInitialDigits + rgxstgOptionalDottedSegments + rgxstgOptionalTrailingChars);
            #endregion

            /// <summary>
            /// plausible candidates which may NOT be dotted, but have letter revisions following
            /// </summary>
        protected static Regex properlyFormedConventional = 
            #region Formattin'
            new Regex(@"^" + rgxstgInitialDigitsConventional + rgxstgOptionalTrailingChars + "$" );
        #endregion
        #endregion
        #endregion

        protected uint packedVerNo; // MUST ensure distinguishable and distinguished status thereof !!!

        #region Public methods and facility

        public UInt32 VersionNumber { get {return packedVerNo; } }

        public String VersionNumber_AsString { get; protected set; }

        protected String revisionChars { get; set; }
        public String RevisionChars { get { return String.Copy(revisionChars ?? String.Empty); } }

        public String SourceString { get { return String.Copy(sourceStg); } }

        public override string ToString()
        {
            return String.Copy(VersionNumber_AsString ?? String.Empty);
        }

        public bool Dotted { get; protected set; }
        protected int Segments { get; set; }

        public bool Success { get; protected set; }

        #region AUXILIARY METHOD FOR USE OUTSIDE OF THIS ROUTINE

        internal static System.Text.RegularExpressions.Regex rgxDetectsProperlyFormedDotted { get { return properlyFormedDotted; } }

        internal static System.Text.RegularExpressions.Regex rgxDetectsProperlyFormedDottedWithPreceding_V { get { return properlyFormedDottedWithPreceding_V; } }
        #endregion

        
        #endregion

        #region remember and RE-PUBLISH the source string

        protected String sourceStg { get; private set; }

        #endregion

        #region Match Machinery

        /// <summary>
        /// Static, so shared by every instance; each parse overwrites them.
        /// </summary>
        protected static Match match;
        protected static MatchCollection matches;

        protected Boolean Ambiguous;

        #endregion

        /// <summary>
        /// Lower-cases before matching, so here "1234 AB" gives 1234, revision "ab" and text "1234
        /// ab". A null candidate makes String.Copy throw.
        /// </summary>
        public VersionNo(String candidate)
        {
            sourceStg = String.Copy(candidate);
            Success = false;
            Ambiguous = true;
            Segments = 0;
            Dotted = false;
            packedVerNo = failedVerNo;

            if ( (matches = properlyFormedConventional.Matches(candidate.ToLower())).Count == 1)
            {
                match = matches[0];

                Ambiguous = false;

                packedVerNo = uint.Parse(match.Groups["segments"].Value);
                revisionChars = match.Groups["revChars"].Value.Trim();
                VersionNumber_AsString = match.Groups["segments"].Value +
                    match.Groups["revChars"].Value;

                Success = true;
            }
        }


        /// <summary>
        /// Compares packed numbers, dotted ones scaled to the same segment count, ignoring revision
        /// letters; throws when one side is dotted and the other is not.
        /// </summary>
        public static int Compare(VersionNo a, VersionNo b)
        {
            if (a.Dotted != b.Dotted)
                throw new System.Exception(mixedFormat);

            uint[] versionNumbers = a.Dotted ? equalizeScaling((SegmentedVerNo)a, (SegmentedVerNo)b) : new uint[] { a.packedVerNo, b.packedVerNo };

            if (versionNumbers[LHS] < versionNumbers[RHS])
                return -1;

            if (versionNumbers[LHS] > versionNumbers[RHS])
                return 1;

            return 0;
        }



        #region Additional static member, static operators, etc.

        /// <summary>
        /// Multiplies the side with fewer segments by 256 per missing segment: "1.2" (258) against
        /// "1.2.4" (66052) becomes 66048 against 66052. At most four segments keeps this within a
        /// uint.
        /// </summary>
        protected static uint[] equalizeScaling(SegmentedVerNo lhs, SegmentedVerNo rhs)
        {
            uint[] result = {lhs.packedVerNo,rhs.packedVerNo};
            int sc = lhs.Segments - rhs.Segments;

            // |sc| specifies shift lhs (or rhs) but not the other
            if (sc > 0)
            {
                for (; sc > 0; sc--)
                    result[RHS] *= baseValue_256;
            }
            else
            {
                sc *= -1;
                for (; sc > 0; sc--)
                    result[LHS] *= baseValue_256;
            }
            return result;
        }

        /// <summary>
        /// Strict comparisons: the packed version numbers decide first; where they match,
        /// the revision characters decide. No case represents "equal to".
        /// </summary>
        public static Boolean operator > (VersionNo lhs, VersionNo rhs)
        {
            // Picked by static type: two SegmentedVerNo objects typed as VersionNo compare here
            // without scaling. Equal numbers and letters make both > and < false; a null revision
            // sorts before any letters.
            if (lhs.packedVerNo > rhs.packedVerNo)
                return true;
            if (lhs.packedVerNo < rhs.packedVerNo)
                return false;

            // all remaining cases are that the packed version numbers match
            if (String.Compare(lhs.revisionChars, rhs.revisionChars) > 0)
                return true;

            return false;
        }

        public static Boolean operator < (VersionNo lhs, VersionNo rhs)
        {
            if (lhs.packedVerNo < rhs.packedVerNo)
                return true;
            if (lhs.packedVerNo > rhs.packedVerNo)
                return false;

            // all remaining cases are that the packed version numbers match
            if (String.Compare(lhs.revisionChars, rhs.revisionChars) < 0)
                return true;

            return false;
        }
        #endregion

        /// <summary>
        /// Equal means the same packed number and the same revision letters; hashing on the number
        /// alone keeps equal items in one bucket.
        /// </summary>
        public class VersionNoComparer : IEqualityComparer<VersionNo>
        {
            public Boolean Equals(VersionNo a, VersionNo b)
            {
                if (a.VersionNumber != b.VersionNumber )
                    return false;

                if (String.Compare(a.revisionChars, b.revisionChars) != 0) // the revision characters must match as well
                    return false;

                return true;
            }
            public int GetHashCode( VersionNo vn)
            {
                return vn.VersionNumber.GetHashCode();
            }
        }
    }

    /// <summary>
    /// The base constructor runs first, then the dotted parse overwrites packedVerNo and Success; a
    /// plain "123" ends with Success false and value 0.
    /// </summary>
    public class SegmentedVerNo : VersionNo
    {
        //conceivable candidate: @"V1.8.231xy"
        //not a candidate: @"1.8.231xy"

        #region Readying the Firmware Version Relevance Threshold
        static SegmentedVerNo FirmwareVerNoThreshold;
        /// <summary>
        /// The threshold packs to 16909567 with revision "zz": the last 1.2.4 there is, in four
        /// segments, so a four-part 1.2.4.x stays below it as well.
        /// </summary>
        static SegmentedVerNo() { FirmwareVerNoThreshold = new SegmentedVerNo("1.2.4.255 zz"); }
        #endregion

        public SegmentedVerNo(String candidate)
            : base(candidate)
        {
            packedVerNo = stringToDottedVerNo(sourceStg);
        }

        /// <summary>
        /// Unanchored, so a version anywhere inside longer text counts; it also overwrites the
        /// shared match.
        /// </summary>
        public static Boolean IsOrHasSegmentedVerNo(String candidate)
        {
            return (match = VersionNo.properlyFormedDotted.Match(candidate)).Success;
        }

        /// <summary>
        /// Strictly greater: "1.3" (16973824 after scaling) gives true; "1.2", "1.2.4" and "1.2.4 zz"
        /// give false, as does an unparsable string.
        /// </summary>
        public static Boolean IsFirmwareVerNo_1p2p5_orMoreRecent(String verNo)
        {
            Boolean result = false;
            SegmentedVerNo svn;
            if ( (svn = new SegmentedVerNo( verNo)).Success)
            {
                result = svn > FirmwareVerNoThreshold;
            }
            return result;
        }
        
        #region nonstatic accessory functions
        /// <summary>
        /// The trimmed text must hold exactly one dotted match; on failure 0 is returned, the same
        /// as failedVerNo.
        /// </summary>
        private UInt32 stringToDottedVerNo(String x)
        {
            String workingStg = x.Trim();
            String[] segmentStrings;
            UInt32 workingVersionNo = 0;

            Success = false;
            if ((matches = properlyFormedDotted.Matches(workingStg)).Count == 1)
            {
                match = matches[0];

                Ambiguous = false;

                String stgToSegment = match.Groups["segments"].Value;
                revisionChars = match.Groups["revChars"].Value.Trim();

                segmentStrings = rgxDotted.Split(stgToSegment);

                // A segment of 256 or more, as in "1.300.2", fails here and leaves 0.
                if (additionalExtensions.InRange(segmentStrings.Length, 2, 4)) // this applies regardless of below -- only
                // the "Conventional" routine must override this
                    if (Array.TrueForAll(segmentStrings, (xxl) => { return int.Parse(xxl) < baseValue_256; }))
                    {
                        VersionNumber_AsString = stgToSegment + match.Groups["revChars"].Value;
                        Segments = segmentStrings.Length;
                        Dotted = true;

                        // Big-endian base 256: 1.2.4 gives (1*256+2)*256+4 = 66052.
                        foreach (String segment in segmentStrings)
                        {
                            workingVersionNo = (workingVersionNo * baseValue_256) + uint.Parse(segment);
                        }

                        Success = true;
                    }
            }
            return workingVersionNo;
        }
        #endregion

        #region static accessory functions
        /// <summary>
        /// Returns the whole match including the V, e.g. "V1.8.231xy" out of "fw V1.8.231xy", or an
        /// empty string when none is found.
        /// </summary>
        internal static String detectPrecedingV_plus_dottedVersionNo_plus_Modifier(String sample)
        {
            String result = String.Empty;
            Match mp;
            if ((mp = properlyFormedDottedWithPreceding_V.Match(sample)).Success)
                result = mp.Value;

            return result;
        }

        /// <summary>
        /// The scalings of both sides are equalized before the packed version numbers are compared;
        /// where those match, the revision characters decide.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static Boolean operator > (SegmentedVerNo lhs, SegmentedVerNo rhs)
        {
            // Segments is set only by a successful dotted parse; a failed side keeps 0 segments
            // and value 0.
            uint[] versionNumbers = equalizeScaling(lhs, rhs);

            if ( versionNumbers[LHS] > versionNumbers[RHS] )
                return true;

            if (versionNumbers[LHS] < versionNumbers[RHS])
                return false;

            // all remaining cases are that the packed version numbers match
            if (String.Compare(lhs.revisionChars,rhs.revisionChars) > 0)
                return true;

            return false;
        }

        public static Boolean operator < (SegmentedVerNo lhs, SegmentedVerNo rhs)
        {
            // Mirror of >; equal values and letters return false from both.
            uint[] versionNumbers = equalizeScaling(lhs, rhs);

            if (versionNumbers[LHS] < versionNumbers[RHS])
                return true;

            if (versionNumbers[LHS] > versionNumbers[RHS])
                return false;

            // all remaining cases are that the packed version numbers match
            if (String.Compare(lhs.revisionChars, rhs.revisionChars) < 0)
                return true;

            return false;
        }
        #endregion
    }
}

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// Holds the different zone types used in the Autosampler utility.
    /// </summary>
    public class ZoneTypes
    {
        /// <summary>
        /// Matched against ZoneInfo.ZoneType with string Equals, which is case-sensitive.
        /// </summary>
        public const string ZONETYPE_RACK = "Rack";
        public const string ZONETYPE_ROW = "Row";
        public const string ZONETYPE_STATION = "Station";
        public const string ZONETYPE_COLUMN = "Column";
    }
}

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// An enumeration for the type of rectangle / point to be marked
    /// </summary>
    public enum RectangleName
    {
        /// <summary>
        /// FocusedZone sets LandMark and TestPoint as it hands out coordinates.
        /// </summary>
        Zone,
        LandMark,
        TestPoint,
        Origin
    }
}

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// Represents necessary landmark information for use and reference.
    /// </summary>
    public class LandMark : TargetInfo
    {
    }
}

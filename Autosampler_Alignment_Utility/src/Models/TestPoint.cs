namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// Represents necessary testpoint information for use and reference.
    /// </summary>
    public class TestPoint : TargetInfo
    {
    }
}

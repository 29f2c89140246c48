/*
 * Adds no members to TargetInfo; ZoneInfo fills these from Rally elements.
 */
namespace Autosampler_Alignment_Utility.Models
{
    public class RallyPoint : TargetInfo
    {
    }
}

/*
 * Holds one display offset as text; its description ties it to a zone.
 */
namespace Autosampler_Alignment_Utility.Models
{
    public class DisplayOffsetInfo
    {
        public string OffsetDescription { get; set; }
        public string OffsetX { get; set; }
        public string OffsetY { get; set; }
    }
}

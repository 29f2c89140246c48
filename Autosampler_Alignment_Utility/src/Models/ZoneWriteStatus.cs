/*
 * Records whether the zone with key Index has been written; Index -1 marks origin-only mode.
 */
using System;

namespace Autosampler_Alignment_Utility.Models
{
    public class ZoneWriteStatus
    {
        public int Index { get; set; }
        public string Description { get; set; }
        public bool Written { get; set; }
    }
}

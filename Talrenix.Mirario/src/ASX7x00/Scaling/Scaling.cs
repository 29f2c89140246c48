/*
 * Converts integer coordinate strings into micrometres and checks them against the extents in
 * UI_ptr.extentsInMicrometers. The per-slot multipliers differ by firmware generation. The
 * abstract scaling base holds the power-of-ten multipliers and the shared range-check loop.
 * PreFirmwareVerNo_1p2p5 and PostFirmwareVerNo_1p2p4 each choose which HRABS multiplier array goes
 * into that loop, and the later firmware class also overrides the rounding and mm-to-unit tables.
 * The extensions class checks an array already in micrometres against the same extents.
 */
using System;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.segmentedVersionNo_Space;

namespace TALRENIX.Mirario.ASX7x00.Scaling
{
    using ASX7x00Common;
    using Talrenix.Mirario;
    using TALRENIX.Mirario.Positioning;

    public abstract class scaling
    {
        private static SegmentedVerNo FirmwareVerNoThreshold { get { return new SegmentedVerNo("1.2.4"); } }
        /// <summary>
        /// Each multiplier is the power of ten between the two exponents in its name; for example,
        /// 10^-4 to 10^-6 gives 100.
        /// </summary>
        internal static int MUL_for_eMinus5_To_eMinus6_scalar { get { return 10; } }
        internal static int MUL_for_eMinus4_To_eMinus6_scalar { get { return 100; } }
        internal static int MUL_for_eMinus3_To_eMinus6_scalar { get { return 1000; } } // 1000 TICKS per 1 mm
        internal static int MUL_for_eMinus3_To_eMinus5_scalar { get { return 100; } } // 100 TICKS per 1 mm
        internal static int MUL_for_eMinus3_To_eMinus4_scalar { get { return 10; } } // 10 TICKS per 1 mm
        internal static int MUL_for_eMinus4_To_eMinus5_scalar { get { return 10; } }

        /// <summary>
        /// These are per-slot multipliers into micrometres for HRABS values. Slots 0 and 1 take
        /// 10^-4 units (×100) and slots 2 and 3 take 10^-5 units (×10).
        /// </summary>
        internal static int[] HRABS_scalar = new int[] { MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar };
        /// <summary>
        /// In slots 2 and 3 an ABS value is in 10^-3 units (×1000), so ABS "5" there becomes 5000
        /// µm, while HRABS "5" becomes 50 µm.
        /// </summary>
        internal static int[] ABS_scalar = new int[] { MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus3_To_eMinus6_scalar, MUL_for_eMinus3_To_eMinus6_scalar };
        internal static int[] InjectorPortScaling { get { return new int[] { MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar }; } }

        /// <summary>
        /// InstrumentSpecific.AddNewAxisExtent indexes this array by axis letter minus 'W', so W
        /// and Z are scaled by 1000 and X and Y by 100.
        /// </summary>
        internal static int[] addNewExtent_scalars { get { return new int[] { MUL_for_eMinus3_To_eMinus6_scalar, MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus4_To_eMinus6_scalar, MUL_for_eMinus3_To_eMinus6_scalar }; } }
        internal static Regex           signedInt { get { return new Regex(@"^[+-]?\d+$"); } }
        internal static Regex           unsignedInt { get { return new Regex(@"^\d+$"); } }
        private static Regex            indexChar = new Regex(@"^[W-Z]$");
        private static Regex            threeDigitVerno = new Regex(@"(?<verno>\d+\.\d+\.\d+)");

        internal scaling() { }

        internal abstract bool comparesFavorablyTo_HRABS_Extents(string[] comparandStrings, ASX_7000 UI_ptr);

        /// <summary>
        /// Reads comparandStrings[1] to [4] and never examines slot 0, so the array needs at least
        /// five elements. Each string must match one_to_ten_digits, is multiplied by its ABS_scalar
        /// entry, and must lie within common.inRange of 0 and the matching extent. The first
        /// failure breaks the loop with micronIndex below 4, which gives false. Example: "250",
        /// "250", "40", "0" become 25000, 25000, 40000 and 0 µm.
        /// </summary>
        internal virtual bool comparesFavorablyTo_ABS_Extents(string[] comparandStrings, ASX_7000 UI_ptr) {
            int micronIndex = 0;
            int[] extents_in_Microns = UI_ptr.extentsInMicrometers;
            int[] ABS_WxyZ = new int[4];

            // A fourth extent of -1 is treated as 0. The write goes into the array that
            // extentsInMicrometers returned.
            if (extents_in_Microns[3] == -1) extents_in_Microns[3] = 0;

            for (int n = 1; n < 5; micronIndex++, n++) {
                if (!common.one_to_ten_digits.IsMatch(comparandStrings[n])) break;
                ABS_WxyZ[micronIndex] = int.Parse(comparandStrings[n]) * ABS_scalar[micronIndex];
                if (!common.inRange(ABS_WxyZ[micronIndex], 0, extents_in_Microns[micronIndex])) break;
            }
            return micronIndex == 4;
        }



        /// <summary>
        /// This is the same loop as comparesFavorablyTo_ABS_Extents, but it uses the caller's
        /// multiplier array, so each subclass decides the HRABS units.
        /// </summary>
        internal bool HRABS_CommonUnderlyingMechanism(string[] comparandStrings, ASX_7000 UI_ptr, int[] HRABS_ArrayOfScalars) {
            int                         micronIndex = 0;
            int[] extents_in_Microns = UI_ptr.extentsInMicrometers;
            int[]                       HRABS_WxyZ = new int[4];

            if (extents_in_Microns[3] == -1) extents_in_Microns[3] = 0;

            for (int n = 1; n < 5; micronIndex++, n++) {
                if (!common.one_to_ten_digits.IsMatch(comparandStrings[n]))
                    break;
                HRABS_WxyZ[micronIndex] = int.Parse(comparandStrings[n]) * HRABS_ArrayOfScalars[micronIndex];
                if (!common.inRange(HRABS_WxyZ[micronIndex], 0, extents_in_Microns[micronIndex]))
                    break;
            }
            return micronIndex == 4;
        }

        internal virtual Double[] metaRounding { get { return new double[] { 0.005, 0.005, 0.0005, 0.0005 }; } }
        internal virtual int[] VerNoAppropriateHRABS_Scaling { get { return HRABS_scalar; } }
        /// <summary>
        /// These pair with HRABS_scalar so that each slot's product is 1000 (10×100, 10×100,
        /// 100×10, 100×10). That keeps mm → HRABS units → µm consistent.
        /// </summary>
        internal virtual int[]        mmTO_verNoCompliantHRABS { get { return new int[] { MUL_for_eMinus3_To_eMinus4_scalar, MUL_for_eMinus3_To_eMinus4_scalar, MUL_for_eMinus3_To_eMinus5_scalar, MUL_for_eMinus3_To_eMinus5_scalar }; } }
        /// <summary>
        /// These pair with ABS_scalar the same way: 10×100, 10×100, 1×1000 and 1×1000, each giving
        /// 1000.
        /// </summary>
        internal virtual int[]         mmTO_ASX_520CompliantABS { get { return new int[] { MUL_for_eMinus3_To_eMinus4_scalar, MUL_for_eMinus3_To_eMinus4_scalar, 1, 1 }; } }
    }

    public class PreFirmwareVerNo_1p2p5 : scaling
    {
        internal PreFirmwareVerNo_1p2p5() { }

        internal override bool comparesFavorablyTo_HRABS_Extents(string[] comparandStrings, ASX_7000 UI_ptr) {
            return HRABS_CommonUnderlyingMechanism(comparandStrings, UI_ptr, HRABS_scalar);
        }

    }

    /// <summary>
    /// Here every HRABS slot is in 10^-5 units, so all four multipliers are 10.
    /// mmTO_verNoCompliantHRABS is 100 per slot, which keeps each product at 1000.
    /// </summary>
    public class PostFirmwareVerNo_1p2p4 : scaling {
            internal static int[] InjectorPortScaling { get { return new int[] { MUL_for_eMinus5_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar }; } }
            /// <summary>
            /// This static field is declared in this class, so the HRABS_scalar named in these
            /// members is this all-10 array, not the base array.
            /// </summary>
            private static int[] HRABS_scalar = new int[] { MUL_for_eMinus5_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar, MUL_for_eMinus5_To_eMinus6_scalar };


            internal PostFirmwareVerNo_1p2p4() { }

            internal override bool comparesFavorablyTo_HRABS_Extents(string[] comparandStrings, ASX_7000 UI_ptr) {
                return HRABS_CommonUnderlyingMechanism(comparandStrings, UI_ptr, HRABS_scalar);
            }


            internal override Double[] metaRounding { get { return new double[] { 0.0005, 0.0005, 0.0005, 0.0005 }; } }
            internal override int[]        VerNoAppropriateHRABS_Scaling { get { return HRABS_scalar; } }
            internal override int[]        mmTO_verNoCompliantHRABS { get { return new int[] { MUL_for_eMinus3_To_eMinus5_scalar, MUL_for_eMinus3_To_eMinus5_scalar, MUL_for_eMinus3_To_eMinus5_scalar, MUL_for_eMinus3_To_eMinus5_scalar }; } }

    }

    public static class extensions
    {
        /// <summary>
        /// Passes only when the array holds exactly four values and each is no greater than its
        /// extent; there is no lower bound. Any other length logs an arrayLength error and leaves i
        /// at 0, so the result is false. The exception is an empty array: 0 equals numExtents, so
        /// it returns true.
        /// </summary>
        internal static bool comparesFavorablyToExtents(this int[] comparand_IN_MicroMeters, ASX_7000 UI_ptr) {
            int[] extents_IN_MicroMeters = UI_ptr.extentsInMicrometers;
            int i = 0;
            int numExtents = comparand_IN_MicroMeters.Length;
            string logThis = "\nScaling:   ERROR ...   arrayLength error\n";

            if (numExtents == 4) {
                for (; i < numExtents; i++) {
                    if (comparand_IN_MicroMeters[i] > extents_IN_MicroMeters[i])
                        break;
                }
            }
            else {
                if (UI_ptr.p7x00_DLL.events.logger != null)
                    UI_ptr.p7x00_DLL.events.logger(logThis, new System.EventArgs());
            }
            return i == numExtents;
        }
    }
}

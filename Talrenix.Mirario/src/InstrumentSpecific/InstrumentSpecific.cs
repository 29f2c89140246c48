/*
 * Holds per-instrument state: axis extents kept in a physicalExtents, the current and
 * injector-port positions, firmware version strings, error dumps and AUX input port states.
 * Extents are stored in micrometres. AddNewAxisExtent scales incoming values through
 * scaling.addNewExtent_scalars, and the mm views divide by 1000 on each read.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TALRENIX.Mirario.InstrumentSpecific
{
    using Positioning;
    using ASX7x00Common;
    using ASX7x00.Scaling;
    using ASX7x00CommandSet;
    using extentsSpace;


    public class InstrumentSpecific
    {
            internal Dictionary<string, string> HW_Configuration;

            internal physicalExtents pExtents;
            private const int expectedExtentsCount = 3;


            internal int[] extents_IN_MicroMeters { get { return pExtents.retrieveExtents("XYZW"); } }
            internal double[] extents_In_MM { get { return extentsInMM(); } }


            internal int extentsDefined { get { return pExtents.extentsDefined; } }
            internal void ClearAllExtents() { pExtents.ClearAllExtents(); }
            /// <summary>
            /// Accepts only a single letter from W to Z and an all-digit value. The letter minus
            /// 'W' picks the multiplier; for example, ("X", "25") gives index 1, so 25 × 100 = 2500
            /// µm goes to AddToExtents, and that call's result is returned. Any other input returns
            /// false without touching the extents.
            /// </summary>
            internal bool AddNewAxisExtent(string SingleChar_X_Y_Z_W, string newValue) {
                bool returnVal = false;
                if (indexChar.IsMatch(SingleChar_X_Y_Z_W) && unsignedInt.IsMatch(newValue)) {
                    returnVal = pExtents.AddToExtents(SingleChar_X_Y_Z_W, int.Parse(newValue) * scaling.addNewExtent_scalars[SingleChar_X_Y_Z_W[0] - 'W']);
                } 
                return returnVal;
            }


            /// <summary>
            /// Recomputed on every extents_In_MM read. Each µm value is divided by 1000 as a
            /// double, so 150000 becomes 150.0.
            /// </summary>
            private double[] extentsInMM() {
                int[]       localExtents = extents_IN_MicroMeters;
                double[]    rtnVal = new double[localExtents.Length];

                for (int i = 0; i < localExtents.Length; i++)
                    rtnVal[i] = localExtents[i] / (double)scaling.MUL_for_eMinus3_To_eMinus6_scalar;
                return rtnVal;
            }

            internal Position injectorPortPosition { get; set; }
            internal Position instPosition  { get; set; }

            /// <summary>
            /// Returns X, Y, Z and W in that order. The double divisor keeps fractions, so X =
            /// 12345 µm gives 12.345.
            /// </summary>
            internal double[] currentPositionInMM() {
                double[]    rtnVal = new double[4];
                double      divisor = scaling.MUL_for_eMinus3_To_eMinus6_scalar;

                rtnVal[0] = instPosition.X / divisor;
                rtnVal[1] = instPosition.Y / divisor;
                rtnVal[2] = instPosition.Z / divisor;
                rtnVal[3] = instPosition.W / divisor;
                return rtnVal;
            }

            internal Position                    fullExtent { get; set; }
            internal static Regex signedInt { get { return new Regex(@"^[+-]?\d+$"); } }
            internal static Regex unsignedInt { get { return new Regex(@"^\d+$"); } }
            private static Regex indexChar = new Regex(@"^[W-Z]$");
            internal string                    VER_FirmwareVersionNo { get; set; }
            internal string                    VER_RAWstring { get; set; }
            internal string                    VERSS_FirmwareVersionNo { get; set; }
            internal string                    VERSS_RAWstring { get; set; }
            internal string[]                  ErrDumpStrings { get; set; }
            internal int                       lastErrorCode { get; set; }


            internal int[] portStates;

            internal int injectorCount { get; set; }
            internal Position[] arrayOfInjectorPositions;
            internal String PrevCmdSuccessful { get; set; }

            internal String PlatformDescriptor, DeviceModel, TALRENIX_SerNo, USER_SerNo;
            internal int SeqNo;
            internal int XYspdInEffect, ZWspdInEffect;
            internal bool retrogradeMotion;

            internal InstrumentSpecific() {
                pExtents                  = new physicalExtents();
                injectorPortPosition      = new Position(0, 0, 0, 0);
                instPosition              = new Position(0, 0, 0, 0);
                HW_Configuration          = new Dictionary<string, string>();

                SeqNo                     = 0;
                ErrDumpStrings            = new string[] { string.Empty };
                // There are five slots, each starting at a distinct negative value until
                // assignPortState stores a 0 or 1.
                portStates                = new int[] { -10, -1, -2, -3, -4 };

                PlatformDescriptor = DeviceModel = TALRENIX_SerNo = string.Empty;
            }

            /// <summary>
            /// Writes only when PortNo lies within the AUX_IO_IN port range and newState is 0 or 1;
            /// otherwise it returns false. PortNo indexes portStates directly, so that range has to
            /// stay inside the five slots.
            /// </summary>
            internal bool assignPortState(int PortNo, int newState) {
                bool rtnVal= false;

                if (PortNo.inRange(AUX_IO_IN.portRange_LoLimit,AUX_IO_IN.portRange_HiLimit) && newState.inRange(0,1)) {
                    portStates[PortNo] = newState;
                    rtnVal = true;
                }
                return rtnVal;
            }

            /// <summary>
            /// Copies into a fresh five-element array so callers cannot change portStates through
            /// the result.
            /// </summary>
            internal int[] copyOfPortStates() {
                int[] tempArray = new int[5];

                portStates.CopyTo(tempArray, 0);
                return tempArray;

            }

    }
}

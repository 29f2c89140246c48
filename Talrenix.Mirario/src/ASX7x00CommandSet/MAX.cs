/*
 * Loads the instrument's axis extents from a MAX reply. Each "axis=value" match of the AxesExtents
 * pattern is stored with its axis name upper-cased, after the old extents are cleared. fullExtent
 * is then rebuilt from the micrometer extents and X, Y and Z are logged. Four matches mark the W
 * axis as installed and log its extent as well.
 */
using System;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.Positioning;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class MAX : InstCommand
    {
        internal const string ALIAS = "MAX";
        internal static int ParameterCount { get { return requiredParameterCount; } }
        static int requiredParameterCount = 1;
        internal const int expectedExtentsCount = 3;
        internal const int expectedExtentsPlus_W = expectedExtentsCount + 1;
        static int[] MAX_Scaling_to_Conventional_Scaling = new[] { 10, 10, 100 };
        internal static int Axes_XYZ { get { return expectedExtentsCount; } }


        internal MAX(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
 
        }


        protected override string AnalyzeInstrumentResponse()
        {
            string[] ExtentByAxis;

            // The matches drive everything below: their count sets whether extents are replaced
            // and whether the W axis is counted as present.
            MatchCollection matches = common.AxesExtents.Matches(ResponseAsReceived);
            int count = matches.Count;

            // The match count must pass common.inRange against 3 and 4; otherwise the stored
            // extents, the logs and W_axis_installed are all left unchanged.
            if (common.inRange(count, expectedExtentsCount, expectedExtentsPlus_W))
            {
                Autosampler.p7x00_DLL.instSpecific.ClearAllExtents();

                foreach (Match extent in matches)
                {
                    // A match such as "X=1234" splits into "X" and "1234"; a match that does not
                    // split into exactly two parts is skipped.
                    ExtentByAxis = Regex.Split(extent.Value, "=");

                    if (ExtentByAxis.Length == 2)
                    {
                        if (!Autosampler.p7x00_DLL.instSpecific.AddNewAxisExtent(ExtentByAxis[0].ToUpper(), ExtentByAxis[1]))
                        {
                            // A pair that AddNewAxisExtent refuses clears all extents and ends the
                            // loop, and fullExtent below is then built from the cleared extents.
                            Autosampler.p7x00_DLL.instSpecific.ClearAllExtents();
                            break;
                        }
                    }
                }
                Autosampler.p7x00_DLL.instSpecific.fullExtent = new Position(Autosampler.p7x00_DLL.instSpecific.extents_IN_MicroMeters);
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("INSTRUMENT EXTENT_X: " + Autosampler.p7x00_DLL.instSpecific.fullExtent.X);
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("INSTRUMENT EXTENT_Y: " + Autosampler.p7x00_DLL.instSpecific.fullExtent.Y);
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("INSTRUMENT EXTENT_Z: " + Autosampler.p7x00_DLL.instSpecific.fullExtent.Z);
                // The assignment sits inside the condition: W_axis_installed becomes true for four
                // matches and false for three.
                if (Autosampler.W_axis_installed = count == expectedExtentsPlus_W)
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger("INSTRUMENT EXTENT_W: " + Autosampler.p7x00_DLL.instSpecific.fullExtent.W);
            }
            
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Turns the ideal and user-adjusted landmark positions of one zone into a rotation angle, a scale
 * factor and an offset for each axis, then predicts where the zone's first test point should fall.
 * CalculateAlignmentVariables stores the zone in a field and runs the arithmetic on a thread-pool
 * task. It picks a model from the zone type string and then calls CalculateValidationPoint, which
 * reads that field and the results just written, so it must run last. Offsets are integers in
 * thousandths of the landmark units. The static helpers format numbers as text, writing negatives
 * in parentheses instead of with a minus sign.
 */
using System;
using System.Threading.Tasks;
using System.Globalization;

namespace Autosampler_Alignment_Utility.Models
{
    public class AlignmentVariables
    {
        /// <summary>
        /// Set on each calculation so that CalculateValidationPoint can read the zone's test
        /// points.
        /// </summary>
        private FocusedZone FocusedZone;

        public int ZoneIdx { get; private set; }
        public double ThetaX { get; private set; }
        public double ThetaY { get; private set; }
        public double ScalarX { get; private set; }
        public double ScalarY { get; private set; }
        /// <summary>
        /// Offsets hold thousandths: the coordinate difference times 1000, rounded by
        /// Convert.ToInt32 to the nearest integer, with ties going to even.
        /// </summary>
        public int OffsetX { get; private set; }
        public int OffsetY { get; private set; }
        /// <summary>
        /// Predicted position of test point 0 in user-adjusted coordinates; for a Station zone it
        /// is the user-adjusted landmark itself.
        /// </summary>
        public double ValidateX { get; private set; }
        public double ValidateY { get; private set; }

        public AlignmentVariables() { }

        public async Task CalculateAlignmentVariables(FocusedZone focusedZone, int zoneKey)
        {
            FocusedZone = focusedZone;
            ZoneIdx = zoneKey;
            double OppositeX = 0.0;
            double AdjacentX = 0.0;
            double HypotenuseX = 0.0;
            double OppositeY = 0.0;
            double AdjacentY = 0.0;
            double HypotenuseY = 0.0;

            double IdealDistance = 0.0;


            // An unrecognised ZoneType matches no branch: the angles, scalars and offsets keep
            // their values from any earlier call, or their defaults, and the validation point is
            // still computed from them.
            await Task.Run(() =>
            {
                if (focusedZone.ZoneInfo.ZoneType.Equals("Rack"))
                {
                    // Rack model: landmark 0 is the origin, the line from landmark 0 to 2 gives
                    // the X axis and the line from 0 to 1 gives the Y axis. Example: ideal L0
                    // (0,0), L2 (100,0), L1 (0,50) with user-adjusted L0 (10,5), L2 (110,5), L1
                    // (10,55) give both angles 0, both scalars 1, OffsetX 10000 and OffsetY 5000.
                    OppositeX = Convert.ToDouble(focusedZone.LandMarks[2].UserAdjustedY) - Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedY);
                    AdjacentX = Convert.ToDouble(focusedZone.LandMarks[2].UserAdjustedX) - Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedX);
                    HypotenuseX = Math.Sqrt(Math.Pow(AdjacentX, 2) + Math.Pow(OppositeX, 2));

                    // For the Y axis the X difference is the opposite side, so ThetaY measures the
                    // tilt away from vertical.
                    OppositeY = Convert.ToDouble(focusedZone.LandMarks[1].UserAdjustedX) - Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedX);
                    AdjacentY = Convert.ToDouble(focusedZone.LandMarks[1].UserAdjustedY) - Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedY);
                    HypotenuseY = Math.Sqrt(Math.Pow(AdjacentY, 2) + Math.Pow(OppositeY, 2));

                    // Only ThetaX is rounded: both inputs go to 4 decimals before the division and
                    // the angle is rounded again afterwards, while ThetaY uses the raw
                    // differences.
                    ThetaX = Math.Atan((Math.Round(OppositeX, 4)) / (Math.Round(AdjacentX, 4)));
                    ThetaX = Math.Round(ThetaX, 4);
                    // The scalar is the measured length over the ideal X span, so 101 measured
                    // against 100 ideal gives 1.01.
                    ScalarX = HypotenuseX / (Convert.ToDouble(focusedZone.LandMarks[2].X) - Convert.ToDouble(focusedZone.LandMarks[0].X));
                    ThetaY = Math.Atan(OppositeY / AdjacentY);
                    ScalarY = HypotenuseY / (Convert.ToDouble(focusedZone.LandMarks[1].Y) - Convert.ToDouble(focusedZone.LandMarks[0].Y));
                    // The offset is what remains of landmark 0's user-adjusted position after its
                    // ideal position is rotated and scaled, expressed in thousandths.
                    OffsetX = Convert.ToInt32((Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedX) - (ScalarX * Convert.ToDouble(focusedZone.LandMarks[0].X) * Math.Cos(ThetaX) + ScalarY * Convert.ToDouble(focusedZone.LandMarks[0].Y) * Math.Sin(ThetaY))) * 1e3);
                    OffsetY = Convert.ToInt32((Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedY) - (ScalarY * Convert.ToDouble(focusedZone.LandMarks[0].Y) * Math.Cos(ThetaY) + ScalarX * Convert.ToDouble(focusedZone.LandMarks[0].X) * Math.Sin(ThetaX))) * 1e3);
                }
                else if (focusedZone.ZoneInfo.ZoneType.Equals("Row"))
                {
                    // Row model: whichever of the first two landmarks has the smaller ideal X
                    // becomes the low end, so IdealDistance is positive whenever the two X values
                    // differ.
                    int IndexLow = Convert.ToDouble(focusedZone.LandMarks[0].X) < Convert.ToDouble(focusedZone.LandMarks[1].X) ? 0 : 1;
                    int IndexHigh = IndexLow.Equals(1) ? 0 : 1;
                    LandMark IdealLow = focusedZone.LandMarks[IndexLow];
                    LandMark IdealHigh = focusedZone.LandMarks[IndexHigh];
                    IdealDistance = Convert.ToDouble(IdealHigh.X) - Convert.ToDouble(IdealLow.X);

                    LandMark lm1 = focusedZone.LandMarks[IndexLow];
                    LandMark lm2 = focusedZone.LandMarks[IndexHigh];

                    AdjacentX = Convert.ToDouble(lm2.UserAdjustedX) - Convert.ToDouble(lm1.UserAdjustedX);
                    OppositeY = Convert.ToDouble(lm2.UserAdjustedY) - Convert.ToDouble(lm1.UserAdjustedY);
                    HypotenuseX = Math.Sqrt(Math.Pow(AdjacentX, 2) + Math.Pow(OppositeY, 2));

                    // Only the X axis is fitted; ThetaY 0 and ScalarY 1 make the Y terms of the
                    // offset formulas carry landmark 0's ideal Y through unscaled.
                    ThetaX = Math.Atan(OppositeY / AdjacentX);
                    ScalarX = HypotenuseX / IdealDistance;
                    ThetaY = 0.0;
                    ScalarY = 1.0;

                    // Offsets come from landmark 0 even when it is the high end, using the same
                    // formula as the Rack branch.
                    OffsetX = Convert.ToInt32((Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedX) - (ScalarX * Convert.ToDouble(focusedZone.LandMarks[0].X) * Math.Cos(ThetaX) + ScalarY * Convert.ToDouble(focusedZone.LandMarks[0].Y) * Math.Sin(ThetaY))) * 1e3);
                    OffsetY = Convert.ToInt32((Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedY) - (ScalarY * Convert.ToDouble(focusedZone.LandMarks[0].Y) * Math.Cos(ThetaY) + ScalarX * Convert.ToDouble(focusedZone.LandMarks[0].X) * Math.Sin(ThetaX))) * 1e3);
                }
                else if (focusedZone.ZoneInfo.ZoneType.Equals("Station"))
                {
                    ThetaX = 0.0;
                    ThetaY = 0.0;
                    ScalarX = 1.0;
                    ScalarY = 1.0;

                    // Station model: a single landmark with no rotation or scale, and unparsable
                    // values fall back to 0.0 instead of throwing. Example: user-adjusted X 12.345
                    // against ideal X 12.0 gives OffsetX 345.
                    double landMarkUserX = double.TryParse(focusedZone.LandMarks[0].UserAdjustedX, out double o1) ? o1 : 0.0;
                    double landMarkIdealX = double.TryParse(focusedZone.LandMarks[0].X, out double o2) ? o2 : 0.0;
                    OffsetX = Convert.ToInt32((landMarkUserX - landMarkIdealX) * 1000);

                    double landMarkUserY = double.TryParse(focusedZone.LandMarks[0].UserAdjustedY, out double o3) ? o3 : 0.0;
                    double landMarkIdealY = double.TryParse(focusedZone.LandMarks[0].Y, out double o4) ? o4 : 0.0;
                    OffsetY = Convert.ToInt32((landMarkUserY - landMarkIdealY) * 1000);

                    ValidateX = landMarkUserX;
                    ValidateY = landMarkUserY;
                    // This return leaves only the lambda, so CalculateValidationPoint is skipped
                    // and the Validate values set above are kept.
                    return;
                }
                else if (focusedZone.ZoneInfo.ZoneType.Equals("Column"))
                {
                    // Column model mirrors Row on the Y axis: the landmark with the smaller ideal
                    // Y is the low end, and only ThetaY and ScalarY are fitted.
                    int IndexLow = Convert.ToDouble(focusedZone.LandMarks[0].Y) < Convert.ToDouble(focusedZone.LandMarks[1].Y) ? 0 : 1;
                    int IndexHigh = IndexLow.Equals(1) ? 0 : 1;
                    LandMark IdealLow = focusedZone.LandMarks[IndexLow];
                    LandMark IdealHigh = focusedZone.LandMarks[IndexHigh];
                    IdealDistance = Convert.ToDouble(IdealHigh.Y) - Convert.ToDouble(IdealLow.Y);


                    OppositeX = Convert.ToDouble(focusedZone.LandMarks[IndexHigh].UserAdjustedX) - Convert.ToDouble(focusedZone.LandMarks[IndexLow].UserAdjustedX);
                    AdjacentY = Convert.ToDouble(focusedZone.LandMarks[IndexHigh].UserAdjustedY) - Convert.ToDouble(focusedZone.LandMarks[IndexLow].UserAdjustedY);
                    HypotenuseY = Math.Sqrt(Math.Pow(AdjacentY, 2) + Math.Pow(OppositeX, 2));

                    ThetaY = Math.Atan(OppositeX / AdjacentY);
                    ScalarY = HypotenuseY / IdealDistance;
                    ThetaX = 0.0;
                    ScalarX = 1.0;

                    OffsetX = Convert.ToInt32((Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedX) - (ScalarX * Convert.ToDouble(focusedZone.LandMarks[0].X) * Math.Cos(ThetaX) + ScalarY * Convert.ToDouble(focusedZone.LandMarks[0].Y) * Math.Sin(ThetaY))) * 1e3);
                    OffsetY = Convert.ToInt32((Convert.ToDouble(focusedZone.LandMarks[0].UserAdjustedY) - (ScalarY * Convert.ToDouble(focusedZone.LandMarks[0].Y) * Math.Cos(ThetaY) + ScalarX * Convert.ToDouble(focusedZone.LandMarks[0].X) * Math.Sin(ThetaX))) * 1e3);
                }

                // Runs on the same worker task, after the branch has set every value this call
                // reads.
                CalculateValidationPoint();
            });
        }

        /// <summary>
        /// Applies the fitted transform to test point 0: the offset converted back from
        /// thousandths, plus the rotated and scaled ideal coordinates, using the same terms that
        /// produced the offsets. With the Rack example and a test point at (40,20), ValidateX is 10
        /// + 40 = 50 and ValidateY is 5 + 20 = 25.
        /// </summary>
        private void CalculateValidationPoint()
        {
            double ConvertFactor = 1000.0;
            ValidateX = (OffsetX / ConvertFactor) +
                        ScalarX * Convert.ToDouble(FocusedZone.TestPoints[0].X) * Math.Cos(ThetaX) +
                        ScalarY * Convert.ToDouble(FocusedZone.TestPoints[0].Y) * Math.Sin(ThetaY);
            ValidateY = (OffsetY / ConvertFactor) +
                        ScalarX * Convert.ToDouble(FocusedZone.TestPoints[0].X) * Math.Sin(ThetaX) +
                        ScalarY * Convert.ToDouble(FocusedZone.TestPoints[0].Y) * Math.Cos(ThetaY);
        }

        /// <summary>
        /// Writes a negative number as its magnitude in parentheses, so -250 becomes "(250)" while
        /// 250 stays "250".
        /// </summary>
        public static string Convert_int_ToAlignmentVarArgs(int arg)
        {
            if (arg < 0)
                return $"({Convert.ToString(arg * -1)})";
            else
                return Convert.ToString(arg);
        }

        public static string Convert_double_ToAlignmentVarArgs(double arg)
        {
            // Both signs are written with 12 decimals in the invariant culture.
            if (arg < 0)
            {
                // Example: -0.5 becomes "(0.500000000000)".
                return $"({(arg * -1).ToString("F12", CultureInfo.InvariantCulture)})";
            }
            else
            {
                return arg.ToString("F12", CultureInfo.InvariantCulture);
            }
        }

        public static string Convert_double_ZeroPlace(double arg)
        {
            // Rounds to a whole number, but any negative input takes the parenthesised form, so
            // -0.4 gives "(0)" and -2.6 gives "(3)".
            if (arg < 0)
            {
                return $"({(arg * -1).ToString("F0", CultureInfo.InvariantCulture)})";
            }
            else
            {
                return arg.ToString("F0", CultureInfo.InvariantCulture);
            }
        }

        public static string Convert_double_TwoPlace(double arg)
        {
            // Writes four decimals: -1.23456 becomes "(1.2346)" and 0.5 becomes "0.5000".
            if (arg < 0)
            {
                return $"({(arg * -1).ToString("F4", CultureInfo.InvariantCulture)})"; //0.0000
            }
            else
            {
                return arg.ToString("F4", CultureInfo.InvariantCulture);
            }
        }

    }
}

using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// Represents detailed information about a zone's setup and current status into one object.
    /// </summary>
    public class FocusedZone
    {
        private int _landMarkIdx = 0;
        private int _testPointIdx = 0;
        private string _x = "0";
        private string _y = "0";
        private string _z = "0";
        /// <summary>
        /// When true, the X, Y and Z setters also store the value as the user-adjusted coordinate
        /// of the land mark at LandMarkIdx - 1. It starts false, so setting X, Y or Z before the
        /// first ProvideNextLandMark never touches the list.
        /// </summary>
        private bool AllowUpdatesToUserAdjustedCoords { get; set; }
        /// <summary>
        /// General Zone Information
        /// </summary>
        public ZoneInfo ZoneInfo { get; private set; }
        /// <summary>
        /// Active Rectangle Name
        /// </summary>
        public RectangleName ActiveRectangle { get; set; }
        /// <summary>
        /// Description of Zone provided by zone_config.xml.
        /// </summary>
        public string ZoneDescription { get; set; }
        /// <summary>
        /// Zone StartUp Prompt
        /// </summary>
        public string ZoneStartUpPrompt { get; set; }
        /// <summary>
        /// Index of current Zone
        /// </summary>
        public int ZoneIdx { get; set; }
        /// <summary>
        /// Index of current rectangle.
        /// this is really the index of the next rectangle
        /// </summary>
        public int ActiveRectangleIdx { get; set; }
        /// <summary>
        /// Index of current land mark count.
        /// </summary>
        public int LandMarkIdx
        {
            get
            {
                return _landMarkIdx;
            }
            private set
            {
                // Setting either index also overwrites ZoneIdx and ActiveRectangleIdx, so
                // whichever index was set last decides both. For example, after the first land
                // mark LandMarkIdx is 1, ZoneIdx is 0 and ActiveRectangleIdx is 1.
                ZoneIdx = value - 1;
                ActiveRectangleIdx = value;
                _landMarkIdx = value;
            }
        }
        /// <summary>
        /// Index of current test point count.
        /// </summary>
        public int TestPointIdx
        {
            get
            {
                return _testPointIdx;
            }
            private set
            {
                // Shares ZoneIdx and ActiveRectangleIdx with LandMarkIdx, so advancing a test
                // point overwrites the values the land mark set.
                ZoneIdx = value - 1;
                ActiveRectangleIdx = value;
                _testPointIdx = value;
            }
        }
        /// <summary>
        /// Point current status.
        /// </summary>
        public Status PointStatus { get; set; }
        /// <summary>
        /// Current X and U coordinate from Talrenix.IO - ICX,U?
        /// </summary>
        public string X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
                // Writing UserAdjustedX also recomputes DiffBetweenXandAdjustedX, which later land
                // marks use as their offset.
                if (AllowUpdatesToUserAdjustedCoords)
                {
                    LandMarks[LandMarkIdx - 1].UserAdjustedX = value;
                }
            }
        }
        /// <summary>
        /// Current Y and V coordinate from Talrenix.IO - ICY,V?
        /// </summary>
        public string Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
                if (AllowUpdatesToUserAdjustedCoords)
                {
                    LandMarks[LandMarkIdx - 1].UserAdjustedY = value;
                }
            }
        }
        /// <summary>
        /// Current Z coordinate from Talrenix.IO - ICZ,Z?
        /// </summary>
        public string Z
        {
            get
            {
                return _z;
            }
            set
            {
                _z = value;
                if (AllowUpdatesToUserAdjustedCoords)
                {
                    LandMarks[LandMarkIdx - 1].UserAdjustedZ = value;
                }
            }
        }
        /// <summary>
        /// Current W coordinate from Talrenix.IO - ?ZFW
        /// </summary>
        public string W { get; set; }
        ////<summary>
        ///This is where we are going to put the  current Z coordinate.
        ///</summary>
        public string ZHeightSetByGripper { get; set; }
        /// <summary>
        /// List containing instances of LandMark info.
        /// </summary>
        public List<LandMark> LandMarks { get; private set; }
        /// <summary>
        /// List containing instances of TestPoint info.
        /// </summary>
        public List<TestPoint> TestPoints { get; private set; }
        /// <summary>
        /// List containing instances of RallyPoint info.
        /// </summary>
        public List<RallyPoint> RallyPoints { get; private set; }

        /// <summary>
        /// Initializer
        /// </summary>
        /// <param name="zoneInfo">Zone specifc information</param>
        public FocusedZone(ZoneInfo zoneInfo)
        {
            // With a null zoneInfo the lists stay null, and both ProvideNext methods would then
            // throw.
            if (zoneInfo != null)
            {
                ZoneDescription = zoneInfo.Description;
                ZoneStartUpPrompt = zoneInfo.StartUpPrompt;
                ZoneInfo = zoneInfo;
                LandMarks = this.ZoneInfo.LandMarks;
                TestPoints = this.ZoneInfo.TestPoints;
                RallyPoints = this.ZoneInfo.RallyPoints;
                // Both indexes start at 0, so ZoneIdx ends at -1 and ActiveRectangleIdx at 0.
                LandMarkIdx = 0;
                TestPointIdx = 0;
                ActiveRectangle = RectangleName.LandMark;
            }
        }

        public FocusedZone()
        {
        }

        /// <summary>
        /// Provides the next set of coordinates for the next landmark
        /// </summary>
        /// <returns>A bool value. True if another landmark exists. Otherwise false</returns>
        public async Task<bool> ProvideNextLandMark()
        {
            //I want to turn this off when getting the next land mark
            AllowUpdatesToUserAdjustedCoords = false;
            // Reused for every axis inside the lambda below. Each value is parsed from the file
            // with the invariant culture and written back with the current culture.
            double adjustedNumber;
            //Verify another landmark is available and set X, Y and Z coordinates
            if (LandMarkIdx < LandMarks.Count())
            {
                ActiveRectangle = RectangleName.LandMark;
                await Task.Run(() =>
                {
                    //X and U coordinate information
                    if (this.ZoneInfo.ZoneType.Equals(ZoneTypes.ZONETYPE_RACK)) // since "Rack" has 3 markers,
                    {
                        switch (LandMarkIdx)
                        {
                            case 0: //Upper Left
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo);
                                X = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo);
                                Y = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo);
                                Z = adjustedNumber.ToString();
                                break;

                            // A LandMarkIdx past the handled cases matches no case here. X, Y and
                            // Z keep their old values, but the index still advances.
                            case 1: //Upper Right
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenXandAdjustedX);
                                X = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo);
                                Y = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenZandAdjustedZ);
                                Z = adjustedNumber.ToString();
                                break;

                            case 2: //Lower Right
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 2].DiffBetweenXandAdjustedX);
                                X = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 2].DiffBetweenYandAdjustedY);
                                Y = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenZandAdjustedZ);
                                Z = adjustedNumber.ToString();
                                break;
                        }
                    }
                    else if (this.ZoneInfo.ZoneType.Equals((ZoneTypes.ZONETYPE_ROW)))
                    {
                        // Row: the right mark shifts X and Y by the left mark's correction and
                        // takes Z straight from the file.
                        switch (LandMarkIdx)
                        {
                            case 0: //Left
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo);
                                X = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo);
                                Y = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo);
                                Z = adjustedNumber.ToString();
                                break;

                            case 1: //Right
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenXandAdjustedX);
                                X = X = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenYandAdjustedY);
                                Y = adjustedNumber.ToString();
                                adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo);
                                Z = adjustedNumber.ToString();
                                break;
                        }
                    }
                    else if (this.ZoneInfo.ZoneType.Equals(ZoneTypes.ZONETYPE_STATION))// Station only has 1 cordinate system marker
                    {
                        adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo);
                        X = adjustedNumber.ToString();
                        adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo);
                        Y = adjustedNumber.ToString();
                        adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo);
                        Z = adjustedNumber.ToString();
                    }
                    else //COLUMN
                    {
                        if (this.ZoneInfo.ZoneType.Equals(ZoneTypes.ZONETYPE_COLUMN))
                        {
                            // Column works like Row: the bottom mark takes the top mark's X and Y
                            // correction and the file Z. A zone type matching none of the
                            // constants sets no coordinates but still advances the index.
                            switch (LandMarkIdx) // COLUMN ZONES DO NOT HAVE W...(MAYBE A Z)
                            {
                                case 0: //Top
                                    adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo);
                                    X = adjustedNumber.ToString();
                                    adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo);
                                    Y = adjustedNumber.ToString();
                                    adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo);
                                    Z = adjustedNumber.ToString();
                                    break;

                                case 1: //Bottom
                                    adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].X, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenXandAdjustedX);
                                    X = X = adjustedNumber.ToString();
                                    adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Y, NumberFormatInfo.InvariantInfo) + Convert.ToDouble(LandMarks[LandMarkIdx - 1].DiffBetweenYandAdjustedY);
                                    Y = adjustedNumber.ToString();
                                    adjustedNumber = Convert.ToDouble(LandMarks[LandMarkIdx].Z, NumberFormatInfo.InvariantInfo);
                                    Z = adjustedNumber.ToString();
                                    break;
                            }
                        }
                    }
                    // This increments after X, Y and Z are set. Once the flag is switched back on,
                    // LandMarkIdx - 1 points at the mark just provided, so the operator's edits
                    // land on it.
                    LandMarkIdx++;
                });

                //I want update anything once the routine is complete.
                AllowUpdatesToUserAdjustedCoords = true;
                return true;
            }
            else
            {
                // The flag was already cleared above, so once the land marks run out, further X, Y
                // and Z edits are no longer stored.
                return false;
            }
        }
        /// <summary>
        /// Provides the next set of coordinates for the next test point
        /// </summary>
        /// <returns>A bool value. True if another test point exists. Otherwise false</returns>
        public async Task<bool> ProvideNextTestPoint()
        {
            // Edits made from here on are not stored on any land mark. Test points get no
            // user-adjusted values from these setters.
            AllowUpdatesToUserAdjustedCoords = false;
            //Verify another test point is available and set X, Y and Z coordinates
            if (TestPointIdx <= Convert.ToInt32(ZoneInfo.TestPointCount) - 1)
            {
                ActiveRectangle = RectangleName.TestPoint;
                await Task.Run(() =>
                {
                    // Test points take the raw file coordinates; no land mark corrections are
                    // applied.
                    X = Convert.ToDouble(TestPoints[TestPointIdx].X, NumberFormatInfo.InvariantInfo).ToString();
                    Y = Convert.ToDouble(TestPoints[TestPointIdx].Y, NumberFormatInfo.InvariantInfo).ToString();
                    Z = Convert.ToDouble(TestPoints[TestPointIdx].Z, NumberFormatInfo.InvariantInfo).ToString();
                    TestPointIdx++;
                }
                    );
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Enumeration for the various points' status
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Set by callers; nothing in this class reads or changes PointStatus.
            /// </summary>
            InTransition,
            InLocation,
            Marked,
            Error,
            SettingZHeight,
            ZHeightSet
        }
    }
}

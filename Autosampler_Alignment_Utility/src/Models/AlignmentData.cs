using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Talrenix.XML.XElementExtensionMethods;

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// Values read from one alignment file. All coordinates and counts stay as the file's strings;
    /// only ZOrder and the two flags are converted.
    /// </summary>
    public class AlignmentData
    {
        #region PublicProperties
        //*===============================================================================
        /// <summary>Gets software version.</summary>
        public string SoftwareVersion { get; private set; }

        /// <summary>Gets alignment file version.</summary>
        public string AlignmentFileVersion { get; private set; }

        /// <summary>Gets Maximum X distance the X drive can travel.</summary>
        public string MaxXTravel { get; private set; }

        /// <summary>Gets Maximum Y distance the Y drive can travel.</summary>
        public string MaxYTravel { get; private set; }

        /// <summary>Gets the state of the IsZHeightValid flag.</summary>
        public bool DoZHeightAlignment { get; private set; }

        /// <summary>Gets Origin X coordinate.</summary>
        public string OriginX { get; private set; }

        /// <summary>Gets Origin Y coordinate.</summary>
        public string OriginY { get; private set; }

        /// <summary>Gets sample processing order.</summary>
        public List<int> ZOrder { get; private set; }

        /// <summary>Gets zone count</summary>
        public string ZoneCnt { get; private set; }

        /// <summary>Gets the state of the ExplicitZoneset flag.</summary>
        public bool ExplicitZoneSet { get; private set; }

        /// <summary>What Autosampler model did this data file come from.</summary>
        public string ASX_Model { get; private set; }

        /// <summary>Gets z height X coordinate value.</summary>
        public string ZPoint_X { get; set; }

        /// <summary>Gets z height Y coordinate value.</summary>
        public string ZPoint_Y { get; set; }

        /// <summary>Gets z height Z coordinate value.</summary>
        public string ZPoint_Z { get; set; }

        /// <summary>Gets z height handmark value.</summary>
        public string ZPoint_Handmark { get; set; }

        /// <summary>Gets list of Zone parameters. UpperLeft cooordinates, LowerRight coorinates, Description,
        /// StartUpPrompt, landmark count, test point count.</summary>
        public List<ZoneInfo> ZoneParameters { get; set; }

        /// <summary>Gets list of Display Offset values DescriptionOffset value, X and Y offset values.</summary>
        public List<DisplayOffsetInfo> DisplayOffsets { get; set; }

        /// <summary>Gets list of Alignment variable found in the .reo files</summary>
        public List<AlignmentVariables> AlignmentVariables { get; set; }
        #endregion

        #region PrivateAttributes
        private XDocument _xdoc;
        private const string VERSION = "Version";
        private const string ALIGNMENT_FILE_VERSION = "AlignmentFileVersion";
        private const string MAX_X_TRAVEL = "MaximumXTravel";
        private const string MAX_Y_TRAVEL = "MaximumYTravel";
        private const string IS_ZHEIGHT_VALID = "IsZHeightValid";
        private const string EXPLICIT_ZONE_SET = "ExplicitZoneSet";
        private const string ASX_MODEL_TYPE = "ASXModel";
        private const string IS_VALID = "isValid";
        private const string ORIGIN_X = "OriginX";
        private const string ORIGIN_Y = "OriginY";
        private const string Z_ORDER = "ZOrder";
        private const string ZONES = "Zones";
        private const string ZONE = "Zone";
        private const string COUNT = "Count";
        private const string POINTS = "Points";
        private const string LANDMARKS = "Landmarks";
        private const string RALLY_POINTS = "RallyPoints";
        private const string TEST_POINTS = "TestPoints";
        private const string DESCRIPTION = "Description";
        private const string START_ZONE_PROMPT = "StartZonePrompt";
        private const string TYPE = "Type";
        private const string Z_BOUND_DEFAULT = "ZBoundDefault";
        private const string DISPLAY_OFFSET = "DisplayOffset";
        private const string UPPER_LEFT = "UpperLeft";
        private const string X = "X";
        private const string Y = "Y";
        private const string Z = "Z";
        private const string W = "W";
        private const string LOWER_RIGHT = "LowerRight";
        private const string Z_POINT = "ZPoint";
        private const string HAND_MARK = "Handmark";
        #endregion PrivateAttributes

        #region PublicMethods
        //*===============================================================================
        /// <summary>AlignmentData object constructor.</summary>
        //*===============================================================================
        public AlignmentData()
        {
        }

        //*===============================================================================
        /// <summary>AlignmentData object constructor.</summary>
        /// <param name="alignmentInfo">Instance of class AlignmentData</param>
        //*===============================================================================
        public AlignmentData(AlignmentData alignmentInfo)
        {
        }

        /// <summary>
        /// Unload .reo file and extract values.
        /// </summary>
        /// <param name="filePath">.reo file path</param>
        /// <param name="erMsg">reference to error message</param>
        /// <returns>false on error message is set.</returns>
        //*===============================================================================
        public bool ExtractAlignmentData(string filePath, out string erMsg)
        {
            erMsg = string.Empty;
            // A missing file is reported as an invalid alignment file.
            if (!File.Exists(filePath))
            {
                erMsg = Properties.Resources.Msg_InvalideAlignmentFile;
                return false;
            }
            try
            {
                _xdoc = XDocument.Load(filePath);
            }
            catch (System.Xml.XmlException ex)
            {
                erMsg = ex.Message;
                return false;
            }
            // A missing file or a load failure returns above, so this is only reached with a loaded document.
            return ReadAlignmentData(_xdoc, out erMsg);
        }
        #endregion PublicMethods

        #region PrivateMethods
        //*===============================================================================
        /// <summary> Read elements from already loaded .reo file.</summary>
        /// <param name="xdoc">Xdocument object derived from loading .reo file.</param>
        /// <param name="erMsg">reference to error message.</param>
        /// <returns> false on error & error message is set.</returns>
        //*===============================================================================
        private bool ReadAlignmentData(XDocument xdoc, out string erMsg)
        {
            erMsg = string.Empty;
            List<ZoneInfo> zoneLink = new List<ZoneInfo>();
            List<DisplayOffsetInfo> displayLink = new List<DisplayOffsetInfo>();

            try
            {
                // Every element named like the root is read, the root included; if more than one
                // exists, the last one's values win.
                foreach (var data in xdoc.Descendants(xdoc.Root.Name.LocalName)
                    .Select(agents => new
                    {   //Start here with the data to return
                        softwareVersion = agents.Element(VERSION).ElementValueNull(),
                        alignmentFileVersion = agents.Element(ALIGNMENT_FILE_VERSION).ElementValueNull(),
                        maxXTravel = agents.Element(MAX_X_TRAVEL).ElementValueNull(),
                        maxYTravel = agents.Element(MAX_Y_TRAVEL).ElementValueNull(),
                        doZHeightAlignment = agents.Element(IS_ZHEIGHT_VALID).AttributeValueNull(IS_VALID),
                        originX = agents.Element(ORIGIN_X).ElementValueNull(),
                        originY = agents.Element(ORIGIN_Y).ElementValueNull(),
                        zOrder = agents.Element(Z_ORDER).ElementValueNull(),
                        zoneCnt = agents.Element(ZONES).AttributeValueNull(COUNT),
                        explicitZoneSet = agents.Element(EXPLICIT_ZONE_SET).ElementValueNull(),
                        asxModel = agents.Element(ASX_MODEL_TYPE).ElementValueNull()
                    }
                    )
                )
                {
                    SoftwareVersion = data.softwareVersion;
                    AlignmentFileVersion = data.alignmentFileVersion;
                    MaxXTravel = data.maxXTravel;
                    MaxYTravel = data.maxYTravel;
                    // Any value other than "true" in any case counts as false.
                    DoZHeightAlignment = string.Equals(data.doZHeightAlignment, "true", StringComparison.OrdinalIgnoreCase);
                    OriginX = data.originX;
                    OriginY = data.originY;
                    // ZOrder must be a comma-separated list of integers with no empty entries,
                    // e.g. "3,1,2" gives [3, 1, 2]; "3,,2" or a missing ZOrder makes int.Parse throw a
                    // FormatException, which is reported as an error below.
                    ZOrder = (data.zOrder ?? string.Empty).Split(',').Select(int.Parse).ToList();
                    ZoneCnt = data.zoneCnt;
                    ExplicitZoneSet = string.Equals(data.explicitZoneSet, "true", StringComparison.OrdinalIgnoreCase);
                    ASX_Model = data.asxModel;
                }

                // A zone yields one entry for each combination of its Landmarks, RallyPoints and
                // TestPoints elements, so a zone missing any of the three is dropped, and a zone
                // with two Landmarks elements appears twice.
                var zoneEntries = from tray in xdoc.Descendants(ZONES)
                    from zones in tray.Descendants(ZONE)
                    from points in zones.Descendants(POINTS)
                    from landMarks in points.Descendants(LANDMARKS)
                    from rallyPoints in points.Descendants(RALLY_POINTS)
                    from testPoints in points.Descendants(TEST_POINTS)
                    select new
                    {
                        description = zones.Element(DESCRIPTION).ElementValueNull(),
                        startUpPrompt = zones.Element(START_ZONE_PROMPT).ElementValueNull(),
                        zoneType = zones.Element(TYPE).ElementValueNull(),
                        zBoundDefault = zones.Element(Z_BOUND_DEFAULT).ElementValueNull(),
                        upperLeftX = zones.Element(UPPER_LEFT).Element(X).ElementValueNull(), 
                        upperLeftY = zones.Element(UPPER_LEFT).Element(Y).ElementValueNull(), 
                        lowerRightX = zones.Element(LOWER_RIGHT).Element(X).ElementValueNull(), 
                        lowerRightY = zones.Element(LOWER_RIGHT).Element(Y).ElementValueNull(),
                        landMarkCount = landMarks.AttributeValueNull(COUNT), 
                        rallyPtCount = rallyPoints.AttributeValueNull(COUNT),
                        testPtCount = testPoints.AttributeValueNull(COUNT), 
                        landMarkInfo = landMarks, 
                        rallyPointInfo = rallyPoints, 
                        testPointInfo = testPoints
                    };
                // Index counts produced entries, not Zone elements, so a dropped zone shifts the
                // indexes of the zones after it.
                var count = 0;
                foreach (var data in zoneEntries)
                {
                    // The point elements are kept as elements, not parsed here.
                    zoneLink.Add(new ZoneInfo
                    {
                        Index = count++,
                        Description = data.description,
                        StartUpPrompt = data.startUpPrompt,
                        ZoneType = data.zoneType,
                        ZBoundDefault = data.zBoundDefault,
                        UpperLeft_X = data.upperLeftX,
                        UpperLeft_Y = data.upperLeftY,
                        LowerRight_X = data.lowerRightX,
                        LowerRight_Y = data.lowerRightY,
                        LandMarkCount = data.landMarkCount,
                        LandMarkElements = data.landMarkInfo,
                        RallyPointElements = data.rallyPointInfo,
                        RallyPointCount = data.rallyPtCount,
                        TestPointElements = data.testPointInfo,
                        TestPointCount = data.testPtCount
                    });
                }

                // Collected separately from the zones, so a zone with a DisplayOffset but without
                // points still contributes an offset.
                var offset =
                    from tray in xdoc.Descendants(ZONES)
                    from zones in tray.Descendants(ZONE)
                    from displayOffset in zones.Descendants(DISPLAY_OFFSET)
                    select new { desc = zones.Element(DESCRIPTION).ElementValueNull(), 
                        x = displayOffset.Element(X).ElementValueNull(),
                        y = displayOffset.Element(Y).ElementValueNull() };
                foreach (var data in offset)
                {
                    displayLink.Add((new DisplayOffsetInfo
                    {
                        OffsetDescription = data.desc,
                        OffsetX = data.x,
                        OffsetY = data.y
                    }));
                }

                var zPoints = from zHeight in xdoc.Descendants(Z_POINT)
                    select new
                    {
                        zpointX = zHeight.Element(X).ElementValueNull(),
                        zpointY = zHeight.Element(Y).ElementValueNull(),
                        zpointZ = zHeight.Element(Z).ElementValueNull(),
                        handMark = zHeight.Element(HAND_MARK).ElementValueNull()
                    };
                    // Only the last ZPoint in the document is kept; with none, the ZPoint values
                    // keep what they held before.
                    foreach (var data in zPoints)
                    {
                        ZPoint_X = data.zpointX;
                        ZPoint_Y = data.zpointY;
                        ZPoint_Z = data.zpointZ;
                        ZPoint_Handmark = data.handMark;
                    }
            }
            catch (System.Xml.XmlException ex)
            {
                erMsg = ex.Message;
                return false;
            }
            catch (FormatException ex)
            {
                erMsg = ex.Message;
                return false;
            }

            // Replaced on every read, so values from an earlier file do not linger in these lists.
            AlignmentVariables = new List<AlignmentVariables>();
            ZoneParameters = zoneLink;
            DisplayOffsets = displayLink;
            
            // Add corresponding display offset values for each zone.
            foreach (var zoneParam in ZoneParameters)
            {
                // Offsets are matched by description text; with duplicate descriptions the last
                // matching offset wins, and a zone with no match keeps its existing offset values.
                foreach (var offset in DisplayOffsets)
                {
                    if (offset.OffsetDescription == zoneParam.Description)
                    {
                        zoneParam.DisplayOffsetX = offset.OffsetX;
                        zoneParam.DisplayOffsetY = offset.OffsetY;
                    }
                }
            }
            
            // A file with no usable zones is accepted only when the Zones Count attribute is
            // exactly "0"; that returns true but still sets erMsg, so callers must check erMsg
            // even on success.
            if ((ZoneParameters.Count < 1))
            {
                // ZoneCnt is null when the Zones element or its Count attribute is absent; the
                // file is then reported as invalid.
                if ("0".Equals(ZoneCnt))
                {
                    // The Original file contained no sample zones only Origin point is valid.
                    erMsg = Properties.Resources.Msg_Origin_Only;
                    return true;
                }
                erMsg = Properties.Resources.Msg_InvalideAlignmentFile;
                return false;
            }
            return true;
        }
        #endregion PrivateMethods
    }
}

/*
 * Holds one zone's configuration as strings and turns three XML element sets into typed point
 * lists. Assigning LandMarkElements, RallyPointElements or TestPointElements stores the element
 * and at once parses its Mark, Rally or Test descendants into a fresh list that replaces
 * LandMarks, RallyPoints or TestPoints. Each point gets its Index attribute and its X, Y, Z and
 * Column child values, plus W for landmarks. FocusedZone takes these list objects by reference, so
 * the landmarks it adjusts are the same items held here.
 */
using System;
using Talrenix.XML.XElementExtensionMethods;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// Represents detailed information about a zone's setup into one object.
    /// </summary>
    public class ZoneInfo
    {
        /// <summary>
        /// Written only by the LandMarkElements setter, which rebuilds _landMarks from it on every
        /// assignment.
        /// </summary>
        private XElement _landMarkElements;
        /// <summary>
        /// FocusedZone keeps this same list object, so the UserAdjusted values it sets land on
        /// these LandMark items.
        /// </summary>
        private List<LandMark> _landMarks;
        private XElement _rallyPointElements;
        private List<RallyPoint> _rallyPoints;
        private XElement _testPointElements;
        private List<TestPoint> _testPoints;

        public int Index { get; set; }
        public string Description { get; set; }
        public string StartUpPrompt { get; set; }
        /// <summary>
        /// FocusedZone compares this with the ZoneTypes constants using string Equals, which is
        /// ordinal and case-sensitive, so "rack" would match none of them.
        /// </summary>
        public string ZoneType { get; set; }
        public string DisplayOffsetX { get; set; }
        public string DisplayOffsetY { get; set; }
        public string ZBoundDefault { get; set; }
        public string UpperLeft_X { get; set; }
        public string UpperLeft_Y { get; set; }
        public string LowerRight_X { get; set; }
        public string LowerRight_Y { get; set; }
        /// <summary>
        /// Counts stay as strings; FocusedZone bounds test points by
        /// Convert.ToInt32(TestPointCount), and nothing here keeps these counts in step with the
        /// parsed lists.
        /// </summary>
        public string LandMarkCount { get; set; }
        public string RallyPointCount { get; set; }
        public string TestPointCount { get; set; }
        public XElement LandMarkElements
        {
            get
            {
                return _landMarkElements;
            }
            // The element is stored before parsing, and a null value is stored too; Descendants on
            // null then throws NullReferenceException, which the XmlException catch does not take,
            // so the old LandMarks list stays in place.
            set
            {
                _landMarkElements = value;
                SetLandMarkInfo(value);
            }
        }
        public List<LandMark> LandMarks
        {
            get
            {
                return _landMarks;
            }
            // A direct assignment bypasses LandMarkElements, so the element and the list can then
            // describe different landmarks.
            set
            {
                _landMarks = value;
            }
        }
        public XElement RallyPointElements
        {
            get
            {
                return _rallyPointElements;
            }
            set
            {
                _rallyPointElements = value;
                SetRallyPointElements(value);
            }
        }
        public List<RallyPoint> RallyPoints
        {
            get
            {
                return _rallyPoints;
            }
            set
            {
                _rallyPoints = value;
            }
        }
        public XElement TestPointElements
        {
            get
            {
                return _testPointElements;
            }
            set
            {
                _testPointElements = value;
                SetTestPointElements(value);
            }
        }
        public List<TestPoint> TestPoints
        {
            get
            {
                return _testPoints;
            }
            set
            {
                _testPoints = value;
            }
        }

        /// <summary>
        /// Matches Mark elements at any depth in document order; for two Mark children with Index 1
        /// and 2 the result is a two-item list in that order, each item holding the raw strings
        /// from the file.
        /// </summary>
        private void SetLandMarkInfo(XElement landMarkElements)
        {
            var landMarks = new List<LandMark>();

            try
            {
                // The Select is lazy, so the XML is read only as the foreach below enumerates it.
                var elementList = landMarkElements.Descendants("Mark")
                            .Select(landMarkInfo => (index: landMarkInfo.AttributeValueNull("Index"),
                                mark_X: landMarkInfo.Element("X").ElementValueNull(),
                                mark_Y: landMarkInfo.Element("Y").ElementValueNull(),
                                mark_Z: landMarkInfo.Element("Z").ElementValueNull(),
                                mark_W: landMarkInfo.Element("W").ElementValueNull(),
                                column: landMarkInfo.Element("Column").ElementValueNull()));
                foreach ((string index, string mark_X, string mark_Y, string mark_Z, string mark_W, string column) info in elementList)
                {
                    landMarks.Add(new LandMark
                    {
                        Index = info.index,
                        X = info.mark_X,
                        Y = info.mark_Y,
                        Z = info.mark_Z,
                        W = info.mark_W,
                        Column = info.column
                    });
                }
            }
            catch (XmlException ex)
            {
                throw ex;
            }

            // Assigned only after the loop finishes, so an exception partway through leaves the
            // previous list untouched.
            LandMarks = landMarks;
        }

        private void SetRallyPointElements(XElement rallyPointElements)
        {
            var rallyPoints = new List<RallyPoint>();

            try
            {
                // No W is read for Rally elements, so W on each RallyPoint stays null.
                var elementList = rallyPointElements.Descendants("Rally")
                            .Select(rPointInfo => (index:  rPointInfo.AttributeValueNull("Index"),
                                mark_X: rPointInfo.Element("X").ElementValueNull(),
                                mark_Y: rPointInfo.Element("Y").ElementValueNull(),
                                mark_Z: rPointInfo.Element("Z").ElementValueNull(),
                                column: rPointInfo.Element("Column").ElementValueNull()));
                foreach ((string index, string mark_X, string mark_Y, string mark_Z, string column) info in elementList)
                {
                    rallyPoints.Add(new RallyPoint
                    {
                        Index = info.index,
                        X = info.mark_X,
                        Y = info.mark_Y,
                        Z = info.mark_Z,
                        Column = info.column
                    });
                }
            }
            catch (XmlException ex)
            {
                throw ex;
            }

            // Replaces the list wholesale; a FocusedZone built earlier still holds the old list
            // object.
            RallyPoints = rallyPoints;
        }

        private void SetTestPointElements(XElement testPointElements)
        {
            var testPoints = new List<TestPoint>();

            try
            {
                // Same parse as for rally points, over Test elements; W stays null.
                var elementList = testPointElements.Descendants("Test")
                            .Select(tPointInfo => (index: tPointInfo.AttributeValueNull("Index"),
                                mark_X: tPointInfo.Element("X").ElementValueNull(),
                                mark_Y: tPointInfo.Element("Y").ElementValueNull(),
                                mark_Z: tPointInfo.Element("Z").ElementValueNull(),
                                column: tPointInfo.Element("Column").ElementValueNull()));
                foreach ((string index, string mark_X, string mark_Y, string mark_Z, string column) info in elementList)
                {
                    testPoints.Add(new TestPoint
                    {
                        Index = info.index,
                        X = info.mark_X,
                        Y = info.mark_Y,
                        Z = info.mark_Z,
                        Column = info.column
                    });
                }
            }
            catch (XmlException ex)
            {
                throw ex;
            }

            // This order decides the order in which FocusedZone hands out test points by
            // TestPointIdx.
            TestPoints = testPoints;
        }
        /// <summary>
        /// INITIALIZER
        /// </summary>
        /// <param name="zoneInfo">Zone whose landmark, test point and rally point lists are taken over.</param>
        public ZoneInfo(ZoneInfo zoneInfo)
        {
            // Only the three lists are taken, as references to the same objects; every other
            // property, including ZoneType and TestPointCount, stays at its default, and a null
            // argument throws NullReferenceException.
            LandMarks = zoneInfo.LandMarks;
            TestPoints = zoneInfo.TestPoints;
            RallyPoints = zoneInfo.RallyPoints;
        }

        /// <summary>
        /// The lists stay null until an element setter runs or they are assigned directly.
        /// </summary>
        public ZoneInfo()
        {
        }
    }
}

/*
 * Tests the alignment model and the logging against files written into a fresh temporary folder.
 * xUnit builds a new instance for each test, so the constructor and Dispose give every test its
 * own folder and delete it afterwards with all its contents. The helpers Points, Zone and
 * WriteFile build an alignment XML file from the fixed Layouts. Load parses a one-zone file, and
 * Placed models where a zone sits when it is rotated by Theta and shifted. The tests check parsing
 * and its error messages, culture-invariant argument formatting, how FocusedZone carries landmark
 * corrections forward, the computed alignment variables, and log folder creation and purging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autosampler_Alignment_Utility.Models;
using Autosampler_Alignment_Utility.Properties;
using NLog;
using Talrenix.logging;
using Xunit;

namespace Talrenix.Tests
{
    public class AlignmentTests : IDisposable
    {
        /// <summary>
        /// Theta is in radians, as Math.Cos and Math.Sin take it, so 0.02 is a little over one
        /// degree of rotation.
        /// </summary>
        private const double Theta = 0.02, ShiftX = 1.5, ShiftY = -0.75;
        /// <summary>
        /// The folder path ends with a separator because the tests join file names to it by plain
        /// concatenation, as in _dir + "alignment.S23".
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alignment-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public AlignmentTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// The Count attribute is the number of points, and each item is indexed from 0, so two
        /// points give Count="2" with items at Index 0 and 1.
        /// </summary>
        private static string Points(string group, string item, IEnumerable<int[]> points) =>
            $"<{group} Count=\"{points.Count()}\">" +
            string.Concat(points.Select((p, i) => $"<{item} Index=\"{i}\"><X>{p[0]}</X><Y>{p[1]}</Y><Z>{p[2]}</Z></{item}>")) +
            $"</{group}>";

        /// <summary>
        /// offset is inserted raw between LowerRight and Points, so passing a DisplayOffset element
        /// gives the zone one, and the empty default gives none. The RallyPoints group is always
        /// empty.
        /// </summary>
        private static string Zone(string type, int[][] landMarks, int[][] testPoints, string offset = "") =>
            $"<Zone><Description>{type} zone</Description><StartZonePrompt>Place the {type} aid</StartZonePrompt><Type>{type}</Type>" +
            "<ZBoundDefault>150</ZBoundDefault><UpperLeft><X>0</X><Y>0</Y></UpperLeft><LowerRight><X>200</X><Y>150</Y></LowerRight>" + offset +
            "<Points>" + Points("Landmarks", "Mark", landMarks) + Points("RallyPoints", "Rally", new int[0][]) +
            Points("TestPoints", "Test", testPoints) + "</Points></Zone>";

        /// <summary>
        /// Every call writes to the same path, so a second call in one test overwrites the first
        /// file. count goes into the Zones Count attribute independently of how many zones are
        /// passed.
        /// </summary>
        private string WriteFile(string zones, int count, string zOrder = "0")
        {
            var path = _dir + "alignment.S23";
            File.WriteAllText(path,
                "<AlignmentFile><Version>2.1</Version><AlignmentFileVersion>3</AlignmentFileVersion><ASXModel>S23</ASXModel>" +
                "<MaximumXTravel>300</MaximumXTravel><MaximumYTravel>200</MaximumYTravel><IsZHeightValid isValid=\"True\" />" +
                $"<ExplicitZoneSet>false</ExplicitZoneSet><OriginX>5</OriginX><OriginY>6</OriginY><ZOrder>{zOrder}</ZOrder>" +
                $"<Zones Count=\"{count}\">{zones}</Zones><ZPoint><X>40</X><Y>50</Y><Z>120</Z><Handmark>H1</Handmark></ZPoint></AlignmentFile>");
            return path;
        }

        /// <summary>
        /// Rack has three landmarks, Row and Column have two, and Station has one and no test
        /// point. The Row and Column test points lie midway between their two landmarks, for
        /// example 70 between 20 and 120.
        /// </summary>
        private static readonly Dictionary<string, int[][][]> Layouts = new Dictionary<string, int[][][]>
        {
            // landmarks, test points (x, y, z)
            ["Rack"] = new[] { new[] { new[] { 20, 20, 10 }, new[] { 20, 80, 10 }, new[] { 100, 20, 10 } }, new[] { new[] { 60, 50, 10 } } },
            ["Row"] = new[] { new[] { new[] { 20, 40, 10 }, new[] { 120, 40, 10 } }, new[] { new[] { 70, 40, 10 } } },
            ["Column"] = new[] { new[] { new[] { 50, 20, 10 }, new[] { 50, 120, 10 } }, new[] { new[] { 50, 70, 10 } } },
            ["Station"] = new[] { new[] { new[] { 30, 30, 10 } }, new int[0][] },
        };

        /// <summary>
        /// The parse must succeed; its message is discarded.
        /// </summary>
        private AlignmentData Load(string type)
        {
            var data = new AlignmentData();
            Assert.True(data.ExtractAlignmentData(WriteFile(Zone(type, Layouts[type][0], Layouts[type][1]), 1), out _));
            return data;
        }

        /// <summary>
        /// Rotates counterclockwise by Theta, then shifts. Example: (20, 20) gives x = 20·0.99980 −
        /// 20·0.02000 + 1.5 ≈ 21.096 and y = 20·0.02000 + 20·0.99980 − 0.75 ≈ 19.646.
        /// </summary>
        private static (double x, double y) Placed(double x, double y) =>
            (x * Math.Cos(Theta) - y * Math.Sin(Theta) + ShiftX, x * Math.Sin(Theta) + y * Math.Cos(Theta) + ShiftY);

        [Fact]
        public void ExtractAlignmentDataReadsZonesOfEachTypeInFileOrder()
        {
            var zones = Zone("Rack", Layouts["Rack"][0], Layouts["Rack"][1]) +
                        Zone("Row", Layouts["Row"][0], Layouts["Row"][1], "<DisplayOffset><X>7</X><Y>-3</Y></DisplayOffset>") +
                        Zone("Column", Layouts["Column"][0], Layouts["Column"][1]) +
                        Zone("Station", Layouts["Station"][0], Layouts["Station"][1]);
            var data = new AlignmentData();

            // The comma-separated ZOrder text "3,0,2,1" is expected back as a list in the same
            // order, and the zones are expected in file order with indexes 0 to 3.
            Assert.True(data.ExtractAlignmentData(WriteFile(zones, 4, "3,0,2,1"), out var erMsg));

            Assert.Equal(string.Empty, erMsg);
            Assert.Equal(new List<int> { 3, 0, 2, 1 }, data.ZOrder);
            Assert.Equal(new[] { "Rack", "Row", "Column", "Station" }, data.ZoneParameters.Select(z => z.ZoneType));
            Assert.Equal(new[] { 0, 1, 2, 3 }, data.ZoneParameters.Select(z => z.Index));
            Assert.Equal(new[] { "100", "20", "10" }, new[] { data.ZoneParameters[0].LandMarks[2].X, data.ZoneParameters[0].LandMarks[2].Y, data.ZoneParameters[0].LandMarks[2].Z });
            Assert.Equal("1", data.ZoneParameters[1].TestPointCount);
            Assert.Equal(("7", "-3"), (data.ZoneParameters[1].DisplayOffsetX, data.ZoneParameters[1].DisplayOffsetY));
            Assert.Null(data.ZoneParameters[0].DisplayOffsetX);
            Assert.Empty(data.ZoneParameters[3].TestPoints);
            // This follows from IsZHeightValid isValid="True" in the file; AlignmentVariables
            // stays empty until a calculation is run.
            Assert.True(data.DoZHeightAlignment);
            Assert.False(data.ExplicitZoneSet);
            Assert.Equal(("S23", "300", "200", "120"), (data.ASX_Model, data.MaxXTravel, data.MaxYTravel, data.ZPoint_Z));
            Assert.Empty(data.AlignmentVariables);
        }

        [Fact]
        public void ExtractAlignmentDataAcceptsAnOriginOnlyFileAndRejectsOneWithoutUsableZones()
        {
            var originOnly = new AlignmentData();
            // A file with no zones and Count 0 still succeeds, but it reports the origin-only
            // message.
            Assert.True(originOnly.ExtractAlignmentData(WriteFile("", 0), out var originMsg));
            Assert.Equal(Resources.Msg_Origin_Only, originMsg);
            Assert.Empty(originOnly.ZoneParameters);

            // A zone without its TestPoints group yields no entry, so the file holds no usable zone.
            var broken = Zone("Row", Layouts["Row"][0], Layouts["Row"][1]).Replace("<TestPoints Count=\"1\">", "<Other>").Replace("</TestPoints>", "</Other>");
            var invalid = new AlignmentData();
            Assert.False(invalid.ExtractAlignmentData(WriteFile(broken, 1), out var invalidMsg));
            Assert.Equal(Resources.Msg_InvalideAlignmentFile, invalidMsg);

            // A missing file gives the same message as a file with no usable zone.
            Assert.False(new AlignmentData().ExtractAlignmentData(_dir + "missing.S23", out var missingMsg));
            Assert.Equal(Resources.Msg_InvalideAlignmentFile, missingMsg);
            // An empty ZOrder makes the parse fail; only that some message is given is checked.
            Assert.False(new AlignmentData().ExtractAlignmentData(WriteFile(Zone("Row", Layouts["Row"][0], Layouts["Row"][1]), 1, ""), out var zOrderMsg));
            Assert.NotEmpty(zOrderMsg);

            // A truncated document, so the XML itself cannot be parsed.
            File.WriteAllText(_dir + "bad.S23", "<AlignmentFile><Zones>");
            Assert.False(new AlignmentData().ExtractAlignmentData(_dir + "bad.S23", out var xmlMsg));
            Assert.NotEmpty(xmlMsg);
        }

        [Theory]
        [InlineData("Rack")]
        [InlineData("Row")]
        [InlineData("Column")]
        [InlineData("Station")]
        public async Task AlignmentVariablesPredictTheTestPointOfARotatedAndShiftedZone(string type)
        {
            var zoneInfo = Load(type).ZoneParameters[0];
            var zone = new FocusedZone(zoneInfo);
            // The operator jogs each landmark to where the rotated and shifted zone really has it.
            while (await zone.ProvideNextLandMark())
            {
                // The mark just handed out is the one before LandMarkIdx.
                var mark = zone.LandMarks[zone.LandMarkIdx - 1];
                var (x, y) = Placed(double.Parse(mark.X), double.Parse(mark.Y));
                // The "R" format keeps full precision, so the alignment sees exactly the placed
                // position.
                zone.X = x.ToString("R");
                zone.Y = y.ToString("R");
                zone.Z = mark.Z;
            }
            await zone.ProvideNextTestPoint();

            var variables = new AlignmentVariables();
            // The 4 is the zone index and is expected back as ZoneIdx.
            await variables.CalculateAlignmentVariables(zone, 4);

            // Station has no test point, so its single landmark is the position to predict.
            var target = type == "Station" ? Layouts[type][0][0] : Layouts[type][1][0];
            var (expectedX, expectedY) = Placed(target[0], target[1]);
            Assert.Equal(4, variables.ZoneIdx);
            // Each axis must land within 0.002 of where Placed puts the target.
            Assert.InRange(variables.ValidateX - expectedX, -0.002, 0.002);
            Assert.InRange(variables.ValidateY - expectedY, -0.002, 0.002);
            // Station is checked as a pure shift in thousandths. For the mark at 30, Placed gives
            // x ≈ 30.894, and (30.894 − 30)·1000 rounds to 894.
            if (type == "Station")
                Assert.Equal(Convert.ToInt32((expectedX - target[0]) * 1000), variables.OffsetX);
            else
                Assert.InRange(variables.ScalarX * variables.ScalarY, 0.999, 1.001);
        }

        [Fact]
        public void CommandArgumentsAreInvariantWithFixedPlacesForBothSigns()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so the output shows whether the
            // formatting ignores the current culture. The finally block restores the thread's
            // culture for later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("0.250000000000", AlignmentVariables.Convert_double_ToAlignmentVarArgs(0.25));
                // A negative value is written in parentheses with the same twelve places.
                Assert.Equal("(0.250000000000)", AlignmentVariables.Convert_double_ToAlignmentVarArgs(-0.25));
                Assert.Equal("12346", AlignmentVariables.Convert_double_ZeroPlace(12345.6));
                // Despite its name, Convert_double_TwoPlace is expected to give four decimal
                // places here.
                Assert.Equal("1.5000", AlignmentVariables.Convert_double_TwoPlace(1.5));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task FocusedZoneCarriesEachLandmarkCorrectionToTheNextAndThenHandsOutTestPoints()
        {
            var zone = new FocusedZone(Load("Rack").ZoneParameters[0]);

            Assert.True(await zone.ProvideNextLandMark());
            // The first mark comes out at its file position, using landmark rectangle 1 while
            // ZoneIdx is 0.
            Assert.Equal((20.0, 20.0, 10.0), (double.Parse(zone.X), double.Parse(zone.Y), double.Parse(zone.Z)));
            Assert.Equal((RectangleName.LandMark, 0, 1), (zone.ActiveRectangle, zone.ZoneIdx, zone.ActiveRectangleIdx));
            // This jog corrects the first mark by X +1, Y −0.5 and Z +2. (19.5).ToString() uses
            // the current culture, so double.Parse reads it back in whatever culture the test runs
            // under.
            zone.X = "21"; zone.Y = (19.5).ToString(); zone.Z = "12";

            Assert.True(await zone.ProvideNextLandMark());
            // The second mark takes the first mark's X and Z corrections; its Y comes from the file.
            Assert.Equal((21.0, 80.0, 12.0), (double.Parse(zone.X), double.Parse(zone.Y), double.Parse(zone.Z)));
            // Against the file position (20, 80, 10), this jog gives Z a correction of +1. That +1
            // is the Z correction the third mark picks up.
            zone.X = "22"; zone.Y = "81"; zone.Z = "11";

            Assert.True(await zone.ProvideNextLandMark());
            // The third takes the first mark's X and Y corrections and the second mark's Z correction.
            Assert.Equal((101.0, 19.5, 11.0), (double.Parse(zone.X), double.Parse(zone.Y), double.Parse(zone.Z)));
            // ZoneIdx counts landmarks from 0, so the third mark is 2.
            Assert.Equal(2, zone.ZoneIdx);
            // The difference 21 − 20 is written with three places. The comma is replaced because
            // that text follows the current culture.
            Assert.Equal(("21", "1.000"), (zone.LandMarks[0].UserAdjustedX, zone.LandMarks[0].DiffBetweenXandAdjustedX.Replace(',', '.')));

            Assert.False(await zone.ProvideNextLandMark());
            // After the three landmarks, no landmark is left, and the single test point is handed
            // out at its file position (60, 50) with ZoneIdx reset to 0.
            Assert.True(await zone.ProvideNextTestPoint());
            Assert.Equal((RectangleName.TestPoint, 0), (zone.ActiveRectangle, zone.ZoneIdx));
            Assert.Equal((60.0, 50.0), (double.Parse(zone.X), double.Parse(zone.Y)));
            // Jogging at a test point leaves the last landmark's adjusted position alone.
            var lastMark = zone.LandMarks[2].UserAdjustedX;
            zone.X = "61";
            Assert.Equal(lastMark, zone.LandMarks[2].UserAdjustedX);
            // Rack has one test point, so there is no second.
            Assert.False(await zone.ProvideNextTestPoint());
        }

        [Fact]
        public void LoggingWritesANumberedFileInARunFolderUnderTheRootAndPurgesOldRunFolders()
        {
            // The log root is joined by concatenation, so the program's root must end with a separator.
            Assert.EndsWith("\\", PathFinder.LogDirectoryPath);

            // Info is written and Debug is filtered out, so only the first message should reach
            // the file.
            var logging = new Logging("logfile.txt", _dir);
            logging.LogMessage(LogLevel.Info, "zone written");
            logging.LogMessage(LogLevel.Debug, "not kept");
            // Flush ensures the file is written before it is read back.
            LogManager.Flush();

            var runFolder = Assert.Single(Directory.GetDirectories(_dir));
            // The run folder name must be groups of 8, 6 and 3 digits joined by underscores.
            Assert.Matches(@"^\d{8}_\d{6}_\d{3}\\?$", Path.GetFileName(runFolder));
            // The file name gains the number 01 before its extension.
            var logFile = Assert.Single(Directory.GetFiles(_dir, "*logfile01.txt", SearchOption.AllDirectories));
            var text = File.ReadAllText(logFile);
            Assert.Contains("|INFO|zone written", text);
            Assert.DoesNotContain("not kept", text);

            // A plain file at the root checks that purging removes run folders only.
            File.WriteAllText(_dir + "root.txt", "kept");
            // A limit of 30 keeps the run folder just made, 0 removes it, and a root that does not
            // exist returns false.
            Assert.True(logging.NukeOldLogFiles(30, _dir));
            Assert.Single(Directory.GetDirectories(_dir));
            Assert.True(logging.NukeOldLogFiles(0, _dir));
            Assert.Empty(Directory.GetDirectories(_dir));
            Assert.True(File.Exists(_dir + "root.txt"));
            Assert.False(logging.NukeOldLogFiles(30, _dir + "missing" + Path.DirectorySeparatorChar));
        }
    }
}

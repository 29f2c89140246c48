/*
 * Exercises LauncherModel on a Unix-like system. Each test writes AppMap.xml and small /bin/sh
 * programs into the folder above About.Directory, then checks two things: how LoadApplets filters
 * and resolves the map, and how LaunchApp refuses a second program while one is still running. The
 * programs are made executable with chmod before use, so the host needs both sh and chmod. xUnit
 * builds a new instance for each test and calls Dispose after it, which deletes every file these
 * tests may write, so each test starts with no map present.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Launcher.Models;
using Talrenix.WPF;
using Xunit;

namespace Talrenix.Tests
{
    /// <summary>
    /// The launcher reads its map from a fixed place beside its own folder, so these tests write that
    /// file (and the programs it names) there and remove them afterwards.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Built with backslashes; on Windows this is the very map the launcher reads, while on
        /// Mono the summary of WriteMap applies.
        /// </summary>
        private static readonly string MapPath = $"{About.Directory}\\..\\AppMap.xml";
        /// <summary>
        /// The folder that holds the map; the Process and Image entries in the map are resolved
        /// against it.
        /// </summary>
        private static readonly string MapFolder = new FileInfo(MapPath).DirectoryName;
        /// <summary>
        /// Every path the tests build or compare uses this separator, so the expected values match
        /// on either platform.
        /// </summary>
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// On Mono the backslashes stay in the file name that LoadApplets checks, while XDocument.Load
        /// reads the path as a URI and opens AppMap.xml in the map folder; on Windows both are one file.
        /// </summary>
        private void WriteMap(string xml)
        {
            File.WriteAllText(MapPath, xml);
            File.WriteAllText(MapFolder + Sep + "AppMap.xml", xml);
        }

        /// <summary>
        /// Writes a shell script ending with body, then waits for chmod to exit so the file is
        /// executable before any test starts it. The full path it returns is the one the launcher
        /// is expected to report.
        /// </summary>
        private string WriteProgram(string name, string body = "exit 0")
        {
            var path = MapFolder + Sep + name;
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file in an existing folder, so every name
            // can be removed whether or not this test wrote it.
            File.Delete(MapPath);
            File.Delete(MapFolder + Sep + "AppMap.xml");
            foreach (var name in new[] { "launcher-a.sh", "launcher-b.sh", "launcher-sleep.sh" })
            {
                File.Delete(MapFolder + Sep + name);
            }
        }

        [Fact]
        public void LoadAppletsListsThePresentProgramsOfTheMap()
        {
            var a = WriteProgram("launcher-a.sh");
            var b = WriteProgram("launcher-b.sh");
            // Process and Image are given relative to the map folder and start with a separator.
            // The middle entry names a program that is never written, and B has no image.
            WriteMap(
                "<AppMap>" +
                $"<Pair Name=\"A\" Process=\"{Sep}launcher-a.sh\" Image=\"{Sep}a.png\"/>" +
                $"<Pair Name=\"Gone\" Process=\"{Sep}launcher-missing.sh\"/>" +
                $"<Pair Name=\"B\" Process=\"{Sep}launcher-b.sh\"/>" +
                "</AppMap>");

            var model = new LauncherModel();
            var result = model.LoadApplets();

            Assert.False(result.IsError, result.Error);
            // Only programs that exist are kept, in map order, with their paths joined onto the
            // map folder.
            Assert.Equal(new[] { "A", "B" }, model.Applets.Select(x => x.Name));
            Assert.Equal(new[] { a, b }, model.Applets.Select(x => x.Process));
            // The image path is read from the private image field by reflection; an entry with no
            // Image attribute leaves that field null.
            var image = typeof(Applet).GetField("image", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(MapFolder + Sep + "a.png", image.GetValue(model.Applets[0]));
            Assert.Null(image.GetValue(model.Applets[1]));
        }

        [Fact]
        public void LoadAppletsReportsAMissingOrBrokenMap()
        {
            // No map exists here yet, because Dispose removed it after any earlier test.
            var missing = new LauncherModel().LoadApplets();
            Assert.True(missing.IsError);
            Assert.Contains("Application Resource Map", missing.Error);

            // Truncated XML: the error is expected to name the file, and no applet is kept.
            WriteMap("<AppMap><Pair");
            var model = new LauncherModel();
            var broken = model.LoadApplets();
            Assert.True(broken.IsError);
            Assert.Contains("AppMap.xml", broken.Error);
            Assert.Empty(model.Applets);
        }

        [Fact]
        public void LaunchAppStartsOneProgramAtATime()
        {
            // The script runs for one second, long enough for the second launch to find it still
            // running.
            var sleeper = WriteProgram("launcher-sleep.sh", "sleep 1");
            var model = new LauncherModel();

            Assert.False(model.LaunchApp(sleeper).IsError);
            var refused = model.LaunchApp(sleeper);
            Assert.True(refused.IsError);
            // The refusal does not name the program, which tells it apart from the
            // missing-executable error checked below.
            Assert.DoesNotContain(sleeper, refused.Error);

            var started = false;
            // Polls every 100 ms for up to 10 s until a launch is accepted, which can only happen
            // once the sleeper has exited.
            for (int i = 0; i < 100 && !started; i++)
            {
                Thread.Sleep(100);
                started = !model.LaunchApp(sleeper).IsError;
            }
            Assert.True(started);
        }

        [Fact]
        public void LaunchAppReportsAMissingExecutable()
        {
            // This script is never written, so the path is absent.
            var path = MapFolder + Sep + "launcher-missing.sh";
            var result = new LauncherModel().LaunchApp(path);

            Assert.True(result.IsError);
            Assert.Contains(path, result.Error);
        }
    }
}

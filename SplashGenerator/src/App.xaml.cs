/*
 * Reads assembly attributes from a project's AssemblyInfo.cs and renders light and dark splash
 * images from them whenever those values change. OnStartup takes the project directory from the
 * first argument and parses both AssemblyInfo.cs and a cache file in obj with the same regexes. It
 * then compares the five fields. If any field differs, or either PNG is missing, it renders one
 * image per theme and rewrites the cache so an unchanged project skips the work next time.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Talrenix.WPF.Framework;
using Talrenix.WPF.Themes;

namespace SplashGenerator
{
    public partial class App
    {
        #region Private Members

        /// <summary>
        /// Each field regex is wrapped as PatternPrefix + pattern + PatternSuffix, so a match needs
        /// "[", then "assembly:" and the attribute call, then "]". By default "." does not cross
        /// newlines, so all of this must sit on one line.
        /// </summary>
        private const string PatternPrefix                  = "\\[.*assembly:.*";
        private const string PatternSuffix                  = "\\]";
        /// <summary>
        /// The lazy group stops at the first quote followed by ")", so AssemblyTitle("A") captures
        /// A.
        /// </summary>
        private const string TitlePattern                   = "AssemblyTitle\\(\"(.*?)\"\\)";
        private const string ProductNamePattern             = "AssemblyProduct\\(\"(.*?)\"\\)";
        private const string CopyrightPattern               = "AssemblyCopyright\\(\"(.*?)\"\\)";
        /// <summary>
        /// All four numeric parts are required, so a wildcard version such as "1.0.*" does not
        /// match.
        /// </summary>
        private const string FileVersionPattern             = "AssemblyFileVersion\\(\"([0-9]+)\\.([0-9]+)\\.([0-9]+)\\.([0-9]+)\"\\)";
        private const string InformationalVersionPattern    = "AssemblyInformationalVersion\\(\"(.*?)\"\\)";

        /// <summary>
        /// Path constants start with a backslash because they are appended directly to the project
        /// directory argument.
        /// </summary>
        private const string AssemblyInfoPath   = @"\Properties\AssemblyInfo.cs";
        /// <summary>
        /// SaveCacheInfo writes this file in the same attribute syntax, so LoadAssemblyInfo can
        /// parse it with the same patterns.
        /// </summary>
        private const string CachedInfoPath     = @"\obj\splash_info.txt";
        private const string ImagesDir          = @"\Images\";
        private const string SplashFileName     = "splash.png";
        private const string SplashDarkFileName = "splash_dark.png";

        #endregion

        #region Private Methods
        /// <summary>
        /// Does all the work during startup and ends with Shutdown, so the application exits once
        /// the images have been checked or written.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Check args
            if (e.Args.Length < 1)
            {
                // Error requests shutdown but does not leave this method, hence the explicit
                // return.
                Error("Project path not specified");
                return;
            }
            // Remove in case of "directory\" instead of "directory"
            e.Args[0] = e.Args[0].Replace("\"", "");

            // Example: the argument C:\Proj gives C:\Proj\Properties\AssemblyInfo.cs,
            // C:\Proj\obj\splash_info.txt and C:\Proj\Images\splash.png.
            var assemblyInfoFile = e.Args[0] + AssemblyInfoPath;
            var cachedInfoFile = e.Args[0] + CachedInfoPath;
            var imagesDir = e.Args[0] + ImagesDir;
            var splashFile = imagesDir + SplashFileName;
            var splashDarkFile = imagesDir + SplashDarkFileName;

            // Debugging
            Console.WriteLine("AssemblyInfoPath: " + assemblyInfoFile);

            // Retrieve info
            var newAssemblyInfo = LoadAssemblyInfo(assemblyInfoFile);
            // acceptFailure lets a first run without a cache pass silently. The missing file
            // yields null fields, which differ from the parsed values and force generation.
            var cachedAssemblyInfo = LoadAssemblyInfo(cachedInfoFile, true);

            // Perform generation if changes detected
            if (newAssemblyInfo.Title != cachedAssemblyInfo.Title
                || newAssemblyInfo.Product != cachedAssemblyInfo.Product
                || newAssemblyInfo.Copyright != cachedAssemblyInfo.Copyright
                || newAssemblyInfo.FileVersion != cachedAssemblyInfo.FileVersion
                || newAssemblyInfo.InformationalVersion != cachedAssemblyInfo.InformationalVersion
                || !File.Exists(splashFile) || !File.Exists(splashDarkFile))
            {
                // Create directory if it cannt be found
                Directory.CreateDirectory(imagesDir);

                // Setup resources
                Resources.MergedDictionaries.Add(ThemeManager.Resources);

                // Build suitable themes
                ThemeManager.SetTheme(AppTheme.Light);
                // Each render comes after the SetTheme call meant for it, so the light image is
                // written before the theme switches to dark.
                GenerateSplash(newAssemblyInfo, splashFile);

                ThemeManager.SetTheme(AppTheme.Dark);
                GenerateSplash(newAssemblyInfo, splashDarkFile);

                // Persist to obj\, as this version hasn't been created yet
                SaveCacheInfo(newAssemblyInfo, cachedInfoFile);
            }

            // Shut down
            Shutdown();
        }

        /// <summary>
        /// Holds the parsed attribute values as strings; FileVersion keeps only the first three
        /// version parts.
        /// </summary>
        private struct AssemblyInfo
        {
            public string Title;
            public string Product;
            public string Copyright;
            public string FileVersion;
            public string InformationalVersion;
        }

        /// <summary>
        /// Returns whatever fields were found. If the file is missing, it returns the default
        /// struct with every field null. When acceptFailure is false, a missing file or field is
        /// reported through Error.
        /// </summary>
        private AssemblyInfo LoadAssemblyInfo(string path, bool acceptFailure = false)
        {
            var assembly = new AssemblyInfo();

            // Check if file exists
            if (!File.Exists(path))
            {
                if (acceptFailure) return assembly;
                Error(path + " not found");
                return assembly;
            }

            // Retrieve data
            var fileText = File.ReadAllText(path, Encoding.UTF8);
            assembly.Title = GetValue(AssemblyInfoField.Title, fileText, acceptFailure);
            assembly.Product = GetValue(AssemblyInfoField.Product, fileText, acceptFailure);
            assembly.Copyright = GetValue(AssemblyInfoField.Copyright, fileText, acceptFailure);
            assembly.FileVersion = GetValue(AssemblyInfoField.FileVersion, fileText, acceptFailure);
            // InformationalVersion is treated as optional in both files, so when it is absent it
            // becomes an empty string instead of raising an error.
            assembly.InformationalVersion = GetValue(AssemblyInfoField.InformationalVersion, fileText, true);

            return assembly;
        }

        /// <summary>
        /// Writes only the five compared fields as attribute lines rather than copying
        /// AssemblyInfo.cs.
        /// </summary>
        private void SaveCacheInfo(AssemblyInfo assembly, string path)
        {
            var data = "";
            data += "[assembly: AssemblyTitle(\"" + assembly.Title + "\")]" + Environment.NewLine;
            data += "[assembly: AssemblyProduct(\"" + assembly.Product + "\")]" + Environment.NewLine;
            data += "[assembly: AssemblyCopyright(\"" + assembly.Copyright + "\")]" + Environment.NewLine;
            data += "[assembly: AssemblyFileVersion(\"" + assembly.FileVersion + ".0\")]" + Environment.NewLine;
            data += "[assembly: AssemblyInformationalVersion(\"" + assembly.InformationalVersion + "\")]" + Environment.NewLine;
            // Creates the obj directory if it does not exist yet, as on a clean project.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data, Encoding.UTF8);
        }

        private void GenerateSplash(AssemblyInfo assembly, string path)
        {
            // The version text joins the two strings directly: FileVersion "1.2.3" and
            // InformationalVersion "-beta" give "1.2.3-beta".
            var splash = new AboutDialog(assembly.Title, assembly.FileVersion + assembly.InformationalVersion, 
                assembly.Product, assembly.Copyright);
            TextOptions.SetTextRenderingMode(splash, TextRenderingMode.ClearType);

            // The target size includes the margins. The dialog is measured and arranged by hand
            // because it is rendered without ever being shown.
            var size = new Size(splash.Width + splash.Margin.Left + splash.Margin.Right, 
                splash.Height + splash.Margin.Top + splash.Margin.Bottom);
            splash.Measure(size);
            splash.Arrange(new Rect(size));
            splash.Opacity = 1;

            // At 96 DPI one device-independent unit is one pixel, so a width of 400 plus margins
            // of 10 and 10 gives a 420-pixel image; the int casts drop any fraction.
            var rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(splash);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(rtb));

            // File.Create replaces any existing image at this path.
            using (Stream stream = File.Create(path))
                png.Save(stream);
        }

        private enum AssemblyInfoField
        {
            Title,
            Product,
            Copyright,
            FileVersion,
            InformationalVersion
        }

        /// <summary>
        /// matchesMin equals the pattern's capture count. A successful match adds one group for the
        /// whole match, so Count &gt; matchesMin means every capture is present.
        /// </summary>
        private string GetValue(AssemblyInfoField info, string fileContent, bool acceptFailure = false)
        {
            var pattern = "";
            var value = "";
            var matchesMin = 0;
            switch (info)
            {
                case AssemblyInfoField.Title:
                    pattern = TitlePattern;
                    matchesMin = 1;
                    break;

                case AssemblyInfoField.Product:
                    pattern = ProductNamePattern;
                    matchesMin = 1;
                    break;

                case AssemblyInfoField.Copyright:
                    pattern = CopyrightPattern;
                    matchesMin = 1;
                    break;

                case AssemblyInfoField.FileVersion:
                    pattern = FileVersionPattern;
                    matchesMin = 4;
                    break;

                case AssemblyInfoField.InformationalVersion:
                    pattern = InformationalVersionPattern;
                    matchesMin = 1;
                    break;

                default:
                    Error("Unimplemented pattern \"" + info.ToString() + "\"");
                    break;
            }

            var match = Regex.Match(fileContent, PatternPrefix + pattern + PatternSuffix);
            if (match.Groups.Count > matchesMin)
            {
                if (info == AssemblyInfoField.FileVersion)
                    value = match.Groups[1].Value + "." + match.Groups[2].Value + "." + match.Groups[3].Value;
                else
                    value += match.Groups[1].Value;
            }
            else
            {
                // Returning an empty string lets optional or cached fields count as absent without
                // reporting an error.
                if (acceptFailure) return "";
                Error(info.ToString() + " not found");
            }

            return value;
        }

        /// <summary>
        /// Prints the message and requests exit code -1. Shutdown does not end the calling method,
        /// so each caller decides whether to return.
        /// </summary>
        private void Error(string message)
        {
            Console.WriteLine("ERROR: " + message);
            Shutdown(-1);
        }
        #endregion
    }
}

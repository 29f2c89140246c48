/*
 * Reads the application map XML that sits one folder above the program directory, keeps an Applet
 * for each listed executable that exists on disk, and starts those executables on request. Results
 * are returned as Result values: returned strings carry the message the caller shows, and true
 * marks success. The last started process is remembered so that a new launch is refused while it
 * still runs.
 */
using Talrenix.WPF;
using Talrenix.WPF.Framework;
using Talrenix.XML.XElementExtensionMethods;
using Launcher.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Launcher.Models
{
    public class LauncherModel
    {
        private static readonly string AppMapPath = $"{About.Directory}\\..\\AppMap.xml";
        private const string Website = "http://www.vendor.example/";

        private Process AppProcess;

        public List<Applet> Applets { get; private set; }

        public LauncherModel()
        {
            AppProcess = null;
            Applets = new List<Applet>();
        }

        /// <summary>
        /// Each call appends to Applets without clearing it, so loading twice lists every entry
        /// twice.
        /// </summary>
        public Result LoadApplets()
        {
            var appMapInfo = new FileInfo(AppMapPath);
            if (!appMapInfo.Exists)
            {
                return $"Unable to locate Application Resource Map.{Environment.NewLine}" +
                    $"{Environment.NewLine}" +
                    $"Path: {appMapInfo.FullName}";
            }

            try
            {
                XDocument AppMap = XDocument.Load(appMapInfo.FullName);
                // Pair elements are collected only from elements below the root that share its
                // local name, because Descendants excludes the root itself.
                var pairs = from applets in AppMap.Descendants(AppMap.Root.Name.LocalName)
                            from apps in applets.Descendants("Pair")
                            select new
                            {
                                name = apps.AttributeValueNull("Name"),
                                process = apps.AttributeValueNull("Process"),
                                img = apps.AttributeValueNull("Image")
                            };

                foreach (var pair in pairs)
                {
                    //Load App using path relative to AppMap
                    var processPath = appMapInfo.DirectoryName + pair.process;
                    //Process icons relative to AppMap which relative to About
                    string imagePath = string.IsNullOrEmpty(pair.img) ? null : appMapInfo.DirectoryName + pair.img;

                    // Entries whose executable is missing are skipped silently.
                    if (File.Exists(processPath))
                    {
                        Applets.Add(new Applet(pair.name, processPath, imagePath));
                    }
                }
            }
            catch (XmlException ex)
            {
                return ex.Message + Environment.NewLine + Environment.NewLine + appMapInfo.FullName;
            }

            //Success
            return true;
        }

        public Result LaunchApp(string process)
        {
            //Application already launched once and is still running
            if (AppProcess != null && !AppProcess.HasExited)
            {
                return Resources.STR_Info_ProcessAlreadyUp;
            }

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(process);
                AppProcess = Process.Start(startInfo);
            }
            catch
            {
                return Resources.STR_Warning_NoExecutable + Environment.NewLine + process;
            }

            return true;
        }

        public void OpenWebsite()
        {
            Process.Start(Website);
        }
    }
}

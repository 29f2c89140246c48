/*
 * Runs an external DFU command-line executable as a child process and turns its text output into
 * results. Run and RunAsync start the tool with the given arguments joined by spaces, capture
 * stdout and the exit code, and throw if it has not exited after about ten seconds. Listing
 * extracts unique uppercase VID:PID identifiers, downloading retries once after a two-second
 * pause, and DeviceInfoAsync picks the listing entry whose alternate-setting name matches. List
 * and Download have synchronous and asynchronous forms that follow the same steps and share
 * argument quoting and process setup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Talrenix.USB
{
    public class DFU
    {
        /// <summary>
        /// Captures the four hex digits, colon and four hex digits inside square brackets, so a
        /// line containing [1a2b:3c4d] yields 1a2b:3c4d.
        /// </summary>
        private static readonly Regex DeviceIdRegex = new Regex("\\[([a-fA-F0-9]{4}:[a-fA-F0-9]{4})\\]");

        /// <summary>
        /// Unquoted field groups stop at commas; the quoted name and serial groups stop at the
        /// closing quote.
        /// </summary>
        private static readonly Regex DFUInfoRegex = new Regex(@"\[(?<VID>.*):(?<PID>.*)\] ver=(?<VER>[^,]*), devnum=(?<DEVNUM>[^,]*), cfg=(?<CFG>[^,]*), intf=(?<INTF>[^,]*), path=""(?<PATH>[^,]*)"", alt=(?<ALT>[^,]*), name=""(?<NAME>[^""]*)"", serial=""(?<SERIAL>[^""]*)""", RegexOptions.Compiled);

        public static (int code, string output) Run(params string[] args)
        {
            // Stdout and stderr are drained while waiting, so a full pipe cannot block the tool.
            Process process = Process.Start(GetProcessStartInfo(args));
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            // Waits up to 10000 ms; a tool still running then produces an exception instead of a
            // result.
            if (!process.WaitForExit(10000))
            {
                process.Close();
                throw new Exception("DFU timed out");
            }
            var output = outputTask.Result;
            return (process.ExitCode, output);
        }

        public static IList<string> List()
        {
            var devices = new List<string>();
            var (code, output) = Run("-l");
            // A non-zero exit yields an empty list, the same as finding no devices.
            if (code == 0)
            {
                foreach (Match match in DeviceIdRegex.Matches(output))
                {
                    // Uppercasing before the duplicate check makes 1a2b:3c4d and 1A2B:3C4D count
                    // as one entry.
                    var device = match.Groups[1].Value.ToUpperInvariant();
                    if (!devices.Contains(device))
                    {
                        devices.Add(device);
                    }
                }
            }
            return devices;
        }

        public static bool Download(string dev, string alt, string file, bool reset = false, bool wait = false)
        {
            var (code, output) = DoDownload(dev, alt, file, reset, wait);

            // Only one retry is made, and the second attempt's exit code decides the result.
            if (code != 0)
            {
                //try again
                System.Threading.Thread.Sleep(2000);
                (code, output) = DoDownload(dev, alt, file, reset, wait);
            }

            return (code == 0);
        }

        private static (int code, string output) DoDownload(string dev, string alt, string file, bool reset, bool wait)
        {
            // When reset or wait is false, an empty string is joined in, which adds only an extra
            // space to the command line.
            return Run("-d", Quote(dev), "-a", Quote(alt), "-D", Quote(file), reset ? "-R" : "", wait ? "-w" : "");
        }

        public static Task<(int code, string output)> RunAsync(params string[] args)
        {
            ProcessStartInfo startInfo = GetProcessStartInfo(args);

            var process = Process.Start(startInfo);
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            var task = Task.Run(async () =>
            {
                // wait 10s
                for (int i = 0; i < 101; i++)
                {
                    if (process.HasExited)
                    {
                        var output = await outputTask;

                        // ExitCode is read only after HasExited is true.
                        return (process.ExitCode, output); //exit normally
                    }
                    await Task.Delay(100);
                }

                // A tool that has not exited in time faults the returned task with this exception.
                process.Close();
                throw new Exception("DFU timed out");
            });
            return task;
        }

        public static async Task<bool> DownloadAsync(string dev, string alt, string file, bool reset = false, bool wait = false)
        {
            var (code, output) = await DoDownloadAsync(dev, alt, file, reset, wait);

            if (code != 0)
            {
                //try again
                await Task.Delay(2000);
                (code, output) = await DoDownloadAsync(dev, alt, file, reset, wait);
            }

            return (code == 0);
        }

        public static async Task<IList<string>> ListAsync()
        {
            var list = new List<string>();
            (int code, string output) = await RunAsync("-l");
            if (code == 0)
            {
                foreach (Match match in DeviceIdRegex.Matches(output))
                {
                    var device = match.Groups[1].Value.ToUpperInvariant();
                    if (!list.Contains(device))
                    {
                        list.Add(device);
                    }
                }
            }
            return list;
        }

        public static async Task<IDictionary<string, string>> DeviceInfoAsync(string deviceName, string altName)
        {
            (int code, string output) = await RunAsync($"--device {Quote(deviceName)} -l");
            // Each listing line that matches DFUInfoRegex describes one alternate setting. The
            // first whose NAME group equals altName exactly is returned, and null means a non-zero
            // exit or no matching name.
            if (code == 0)
            {
                foreach (Match match in DFUInfoRegex.Matches(output))
                {
                    var altSettingName = match.Groups["NAME"].Value;
                    if (altSettingName == altName)
                    {
                        return match.ToDictionary(DFUInfoRegex);
                    }
                }
            }
            return null;
        }

        private static Task<(int code, string output)> DoDownloadAsync(string dev, string alt, string file, bool reset, bool wait)
        {
            return RunAsync("-d", Quote(dev), "-a", Quote(alt), "-D", Quote(file), reset ? "-R" : "", wait ? "-w" : "");
        }

        private static string Quote(string value)
        {
            // Null becomes an empty quoted argument, and embedded quotes are backslash-escaped, so
            // ab"c becomes "ab\"c".
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        private static ProcessStartInfo GetProcessStartInfo(string[] args)
        {
            // Redirecting the standard streams requires UseShellExecute to be false.
            return new ProcessStartInfo
            {
                FileName = "dfu-util-static_noconsole.exe",
                Arguments = string.Join(" ", args),
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
        }
    }
}

/*
 * Runs one programming job on a device and exposes its progress to the UI. Program clears the
 * previous run and picks the generic pipeline or the USB-device pipeline. It fills that pipeline
 * with the preset step actions allowed by the flags and by the non-empty parts of the upgrade
 * file. It then runs the pipeline through Execute and writes a timestamped log into a
 * per-serial-number folder. Step progress goes to each step's own bar, while overall progress and
 * messages go to Total and Log. Update, called from the UI thread, polls each step action's State
 * to mark its bar as done or failed.
 */
using Talrenix.CUP;
using Talrenix.Mirario.Programming;
using Talrenix.Pipelines;
using Talrenix.WPF.MVVM;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace ASX_Programming_Utility.Models
{
    public class ProgrammingModel : Observable
    {
        /// <summary>
        /// These step actions are created once and reused for every run. Update reads their State
        /// directly, so they must be the same instances that Program adds to the pipeline.
        /// </summary>
        private readonly IPipeAction<Context> testData = Actions.CollectTestData();
        private readonly IPipeAction<Context> usbChip = Actions.ProgramUSBChip();
        private readonly IPipeAction<Context> fpga = Actions.ProgramFPGA();
        private readonly IPipeAction<Context> firmwareGen2 = Actions.ProgramGen2Firmware();
        private readonly IPipeAction<Context> firmwareGen3 = Actions.ProgramGen3Firmware();
        private readonly IPipeAction<Context> configGen2 = Actions.ProgramGen2Configuration();
        private readonly IPipeAction<Context> configGen3 = Actions.ProgramGen3Configuration();
        private readonly IPipeAction<GenericContext> firmwareGeneric = GenericActions.ProgramFirmware();
        private readonly IPipeAction<GenericContext> configGeneric = GenericActions.ProgramConfiguration();

        /// <summary>
        /// Restarted by Execute and read in Program for the log's Duration line, so it always holds
        /// the most recent run's time.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Set in Program: 0 for generic boards, otherwise the USB device's generation. Program and
        /// Update both switch on it to pick the gen 2 or gen 3 actions.
        /// </summary>
        private int GenerationNumber;
        private Pipeline<Context> program;
        private Pipeline<GenericContext> programGeneric;

        public SmoothProgress TestData { get; private set; } = new SmoothProgress();
        public SmoothProgress FTDI { get; private set; } = new SmoothProgress();
        public SmoothProgress FPGA { get; private set; } = new SmoothProgress();
        public SmoothProgress Firmware { get; private set; } = new SmoothProgress();
        public SmoothProgress Config { get; private set; } = new SmoothProgress();

        /// <summary>
        /// Driven by the whole pipeline's progress in Execute, not by the step handlers.
        /// </summary>
        public SmoothProgress Total { get; private set; } = new SmoothProgress();

        /// <summary>
        /// Only one of the two pipelines is set in a run; with neither set the state is NotStarted.
        /// </summary>
        public PipeActionState State => program?.State ?? programGeneric?.State ?? PipeActionState.NotStarted;

        /// <summary>
        /// Execute appends one line per pipeline message, and Reset empties it.
        /// </summary>
        public string Log { get; private set; } = string.Empty;

        /// <summary>
        /// Set from App before each run: the folder that holds a log folder per serial number, and
        /// whether the run is a production one.
        /// </summary>
        public string LogPath { get; set; }
        public bool ProductionMode { get; set; }

        /// <summary>
        /// The callback splits each pipeline report: a value moves Total's target, and a message
        /// adds a line to Log. The pipeline's final state is returned once it completes.
        /// </summary>
        private async Task<PipeActionState> Execute<T>(Pipeline<T> pipeline, T context) where T : new()
        {
            // Restart, rather than Start, drops the previous run's elapsed time.
            stopwatch.Restart();
            await pipeline.Execute(context, p =>
            {
                if (p.value.HasValue)
                {
                    Total.ProgressTarget = p.value.Value;
                }
                if (p.message != null)
                {
                    Log += p.message + "\n";
                }
            });
            stopwatch.Stop();
            return pipeline.State;
        }

        public void Cancel()
        {
            // Only one pipeline is set in a run; the null-conditional calls skip the other.
            program?.Cancel();
            programGeneric?.Cancel();
        }

        /// <summary>
        /// Dropping both pipelines makes State return NotStarted and Update skip the step bars until
        /// a new run starts.
        /// </summary>
        public void Reset()
        {
            program = null;
            programGeneric = null;
            TestData.Reset();
            FTDI.Reset();
            FPGA.Reset();
            Firmware.Reset();
            Config.Reset();
            Total.Reset();
            Log = string.Empty;
        }

        public async Task Program(DeviceInfo info, CUPFile upgrade, string serialNumber, bool prog_usb, bool prog_fpga, bool prog_mcu, bool prog_config)
        {
            // Reset runs first so bars, Log and pipelines from the last run do not leak into this
            // one.
            Reset();
            // Each serial number gets its own folder; CreateDirectory does nothing if the folder
            // already exists.
            var path = Path.Combine(LogPath, serialNumber);
            Directory.CreateDirectory(path);
            // Captured before the run so the log file name records the start time, not the end.
            var date = DateTime.Now;

            // A generic RS-232 board has no USB device and so no generation; Update does not read
            // it on the generic path.
            GenerationNumber = info.MirarioUSBDevice?.GenerationNumber ?? 0;

            if (info.IsGeneric)
            {
                // generic upgrade
                var context = new GenericContext(info.GenericPort, upgrade, serialNumber);

                // RetryPolicy.None is passed to the outer pipeline while each inner step keeps
                // its own policy; the handler cleans up the context on failure.
                programGeneric = new Pipeline<GenericContext>("Programming", (ref GenericContext c, Exception ex) =>
                {
                    c.Cleanup();
                }, RetryPolicy.None);

                // A step is added only when it was requested and the upgrade has data for it. For
                // example, prog_mcu true with an empty MCU image adds no firmware step.
                if (prog_mcu && !upgrade.MCU.IsEmpty)
                {
                    programGeneric.Add(firmwareGeneric, p => ProgressHandler(Firmware, p));
                }

                if (prog_config && !upgrade.Configuration.IsEmpty)
                {
                    programGeneric.Add(configGeneric, p => ProgressHandler(Config, p));
                }

                await Execute(programGeneric, context);
            }
            else
            {
                // smart test & UIP upgrade
                var context = new Context(info.MirarioUSBDevice, upgrade, serialNumber);
                context.TestDataFolder = path;
                context.RebootBeforeConfig = upgrade.MCU.IsEmpty; // if no firmware then we need to reboot into the app to find the sub-board

                program = new Pipeline<Context>("Programming", (ref Context c, Exception ex) =>
                {
                    c.Cleanup();
                }, RetryPolicy.None);

                if (ProductionMode && info.IsFactoryDirect()) // skip data for customers
                {
                    program.Add(testData, p => ProgressHandler(TestData, p));
                }

                if (prog_usb)
                {
                    // Either an FTDI image or a USB image is enough to add the USB chip step, and
                    // both report to the FTDI bar.
                    if (!upgrade.FTDI.IsEmpty || !upgrade.USB.IsEmpty)
                    {
                        program.Add(usbChip, p => ProgressHandler(FTDI, p));
                    }
                }

                if (prog_fpga && !upgrade.FPGA.IsEmpty)
                {
                    program.Add(fpga, p => ProgressHandler(FPGA, p));
                }

                if (prog_mcu && !upgrade.MCU.IsEmpty)
                {
                    IPipeAction<Context> action = null;
                    // An unrecognized generation throws before Execute runs, so the exception
                    // leaves Program early and no log file is written for that attempt.
                    switch (GenerationNumber)
                    {
                        case 2:
                            action = firmwareGen2;
                            break;
                        case 3:
                            action = firmwareGen3;
                            break;
                        default:
                            throw new Exception("Device Generation number not recognized");
                    }
                    program.Add(action, p => ProgressHandler(Firmware, p));
                }

                if (prog_config && !upgrade.Configuration.IsEmpty)
                {
                    IPipeAction<Context> action = null;
                    switch (GenerationNumber)
                    {
                        case 2:
                            action = configGen2;
                            break;
                        case 3:
                            action = configGen3;
                            break;
                        default:
                            throw new Exception("Device Generation number not recognized");
                    }
                    program.Add(action, p => ProgressHandler(Config, p));
                }

                await Execute(program, context);
            }

            // Built after the run; State reports whichever pipeline was set, and Duration comes
            // from the stopwatch stopped in Execute.
            var log = string.Empty;
            log += "CUP: " + upgrade.PartNumber + " " + upgrade.Version + "\n";
            log += $"Status: {State}\n";
            log += $"Duration: {stopwatch.Elapsed}\n";
            log += "Log:\n" + Log;

            // The name uses the start time down to the second, so two runs for one serial number
            // that start within the same second write to the same file.
            File.WriteAllText(Path.Combine(path, $"{date:yyyyMMdd_HHmmss}.log"), log);
        }

        /// <summary>
        /// Meant to be called repeatedly while a run is in progress. Each call pushes the current
        /// step states into the bars.
        /// </summary>
        public void Update() // call from ui thread
        {
            if (program != null)
            {
                TestData.Update(StateToBool(testData.State));
                FTDI.Update(StateToBool(usbChip.State));
                FPGA.Update(StateToBool(fpga.State));
                // A generation other than 2 or 3 leaves the Firmware and Config bars untouched on
                // this path.
                switch (GenerationNumber)
                {
                    case 2:
                        Firmware.Update(StateToBool(firmwareGen2.State));
                        Config.Update(StateToBool(configGen2.State));
                        break;
                    case 3:
                        Firmware.Update(StateToBool(firmwareGen3.State));
                        Config.Update(StateToBool(configGen3.State));
                        break;
                }
            }
            else if (programGeneric != null)
            {
                Firmware.Update(StateToBool(firmwareGeneric.State));
                Config.Update(StateToBool(configGeneric.State));
            }
            // Total is updated in every case. With no pipeline set, State is NotStarted, which
            // maps to null.
            Total.Update(StateToBool(State));
        }

        /// <summary>
        /// Only Finished and Error map to a finished result; every other state leaves the bar
        /// undecided.
        /// </summary>
        private static bool? StateToBool(PipeActionState state)
        {
            switch (state)
            {
                case PipeActionState.Finished:
                    return true;
                case PipeActionState.Error:
                    return false;
            }
            // not started, executing, awaiting retry, skipped, canceled
            return null;
        }

        /// <summary>
        /// Sends one step's progress to its own bar. Each status is wrapped in newlines, so "A"
        /// then "B" builds "\nA\n\nB\n", with a blank line between messages.
        /// </summary>
        private static void ProgressHandler(SmoothProgress progress, (double? Progress, string Status) value)
        {
            if (value.Progress.HasValue)
            {
                progress.ProgressTarget = value.Progress.Value;
            }
            if (value.Status != null)
            {
                progress.Status += "\n" + value.Status + "\n";
            }
        }
    }
}

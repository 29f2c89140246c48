/*
 * Exposes a ProgrammingModel's per-stage progress bars to the WPF view and runs one programming
 * session. Program hides every stage, shows those that the options and upgrade contents call for,
 * and starts a 15 ms dispatcher timer; each tick advances the model's smoothing and raises change
 * notifications so bindings re-read the bars. After the model finishes, the timer keeps running
 * until the total bar has animated to 100, then it stops and the log is published.
 */
using Talrenix.CUP;
using Talrenix.WPF.MVVM;
using Talrenix;
using Talrenix.Pipelines;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using ASX_Programming_Utility.Models;

namespace ASX_Programming_Utility.ViewModels
{
    public class ProgrammingViewModel : ViewModel
    {
        private readonly DispatcherTimer timer;

        /// <summary>
        /// These getters forward to the model's objects, which are updated in place without
        /// notifying, so Reset and each tick raise their change notifications here.
        /// </summary>
        public SmoothProgress TestData { get { return program.TestData; } }
        private bool testDataVisible = true;
        public bool TestDataVisible
        {
            get { return testDataVisible; }
            set { SetProperty(ref testDataVisible, value); }
        }

        public SmoothProgress FTDI { get { return program.FTDI; } }
        private bool ftdiVisible = true;
        public bool FTDIVisible
        {
            get { return ftdiVisible; }
            set { SetProperty(ref ftdiVisible, value); }
        }

        public SmoothProgress FPGA { get { return program.FPGA; } }
        private bool fpgaVisible = true;
        public bool FPGAVisible
        {
            get { return fpgaVisible; }
            set { SetProperty(ref fpgaVisible, value); }
        }

        public SmoothProgress Firmware { get { return program.Firmware; } }
        private bool firmwareVisible = true;
        public bool FirmwareVisible
        {
            get { return firmwareVisible; }
            set { SetProperty(ref firmwareVisible, value); }
        }

        public SmoothProgress Config { get { return program.Config; } }
        private bool configVisible = true;
        public bool ConfigVisible
        {
            get { return configVisible; }
            set { SetProperty(ref configVisible, value); }
        }

        public SmoothProgress Total { get { return program.Total; } }

        public PipeActionState State { get { return program.State; } }
        public string Log { get { return program.Log; } }

        /// <summary>
        /// Initialised with the field, before the constructor body runs, so it exists before the
        /// timer can tick.
        /// </summary>
        private readonly ProgrammingModel program = new ProgrammingModel();

        public ProgrammingViewModel()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(15);
            timer.Tick += Update;
        }

        private void Reset()
        {
            program.Reset();
            TestDataVisible = false;
            FTDIVisible = false;
            FPGAVisible = false;
            FirmwareVisible = false;
            ConfigVisible = false;
            OnPropertyChanged(nameof(TestData));
            OnPropertyChanged(nameof(FTDI));
            OnPropertyChanged(nameof(FPGA));
            OnPropertyChanged(nameof(Firmware));
            OnPropertyChanged(nameof(Config));
            OnPropertyChanged(nameof(Total));
        }

        public void Cancel()
        {
            program.Cancel();
        }

        public async Task Program(DeviceInfo info, CUPFile upgrade, string serialNumber, bool prog_ftdi, bool prog_fpga, bool prog_mcu, bool prog_config)
        {
            Reset();
            // Test data is shown only in production mode and only for a non-generic device that
            // IsFactoryDirect accepts.
            TestDataVisible = App.Current.ProductionMode && !info.IsGeneric && info.IsFactoryDirect();
            // The FTDI stage covers both the FTDI and USB sections, so either one being present
            // shows it.
            FTDIVisible = prog_ftdi && ((!upgrade.FTDI.IsEmpty) || (!upgrade.USB.IsEmpty));
            FPGAVisible = prog_fpga && (!upgrade.FPGA.IsEmpty);
            FirmwareVisible = prog_mcu && (!upgrade.MCU.IsEmpty);
            ConfigVisible = prog_config && (!upgrade.Configuration.IsEmpty);
            timer.Start();
            program.LogPath = App.LogPath;
            program.ProductionMode = App.Current.ProductionMode;
            await program.Program(info, upgrade, serialNumber, prog_ftdi, prog_fpga, prog_mcu, prog_config);
            // Only a finished run waits for the total bar's animation; any other state stops the
            // timer at once. The loop relies on SmoothProgress snapping to exactly 100.
            if (program.State == PipeActionState.Finished)
            {
				while (Total.Progress != 100)
				{
					await Task.Delay(100).ConfigureAwait(false);
				}
            }
            timer.Stop();
            // The log changes only once per run, so it is notified here rather than on every tick.
            OnPropertyChanged(nameof(Log));
        }

        private void Update(object sender, EventArgs e)
        {
            program?.Update();
            OnPropertyChanged(nameof(TestData));
            OnPropertyChanged(nameof(FTDI));
            OnPropertyChanged(nameof(FPGA));
            OnPropertyChanged(nameof(Firmware));
            OnPropertyChanged(nameof(Config));
            OnPropertyChanged(nameof(Total));
        }
    }
}

/*
 * Adds a solenoid check to the shared view model. Switching the solenoid on or off drives the
 * hardware through the manual controls, and switching it off starts a pass/fail check that waits
 * until no automated run is busy. The automated run chains the four-corners move, one solenoid
 * cycle and the I/O checks on a worker task, then generates the report behind a progress dialog.
 */
using ASX_IQOQ.Models;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using System.Threading.Tasks;

namespace ASX_IQOQ.ViewModels
{
	public class ASX5x0_Solenoid : ASXViewModel
	{
		private bool _solOn;
		private bool? _solenoidSuccess;
		private bool? _solenoidStatus;

		public bool SolOn
		{
			get => _solOn;
			set
			{
				// Sends the hardware command before storing the value; switching off also grades
				// the on/off cycle.
				_manualControls.Toggle_Solenoid(value);
				SetProperty(ref _solOn, value);
				if (!value) SetSolenoidStatus();
			}
		}

		public bool? SolenoidSuccess
		{
			get => _solenoidSuccess;
			set
			{
				SolenoidStatus = value;
				SetProperty(ref _solenoidSuccess, value);
				OnPropertyChanged(nameof(SolenoidStatus));
			}
		}

		public bool? SolenoidStatus { get => _solenoidStatus; set => SetProperty(ref _solenoidStatus, value); }

		public ASX5x0_Solenoid(COMS coms) : base(coms)
		{
		}

		internal override void ResetData()
		{
			_solenoidStatus = null;
			_solenoidSuccess = false;
			_FourCornersStatus = null;
			_IOStatus = null;
			_ProbeDepth = PROBE_DEPTH_DEF;
			_Pump1On = false;
			_Pump1Success = false;
			Input = new() { IOState.None, IOState.None, IOState.None, IOState.None, IOState.None };
			Output = new() { IOState.None, IOState.None, IOState.None, IOState.None, IOState.None, IOState.None, IOState.None };
			OutputSet = new() { false, false, false, false, false, false, false };
			OnPropertyChanged("");
		}

		internal override async void RunAutomated()
		{
			Busy = true;

			var d = new Dialog() { DialogStyle = DialogStyle.Message, Title = "Running test", IsProgress = true };
			DialogManager.Show(d);
			await Task.Run(() =>
			{
				GoToFourCorners();
				SolOn = true; SolOn = false;
				InspectIO();
				UpdateIO();
			});
			Busy = false;

			d.Title = "Generating report";
			await Task.Run(() => _manualControls.GenerateReport());
			d.Close();
		}

		private async void SetSolenoidStatus()
		{
			// During RunAutomated the switch-off happens while Busy is set, so grading waits until
			// the run finishes.
			await WaitIfBusy();
			if (_manualControls.Successful_SolenoidOn_Operations && _manualControls.Successful_SolenoidOff_Operations)
				SolenoidSuccess = true;
			else
				SolenoidSuccess = null;
		}
	}
}

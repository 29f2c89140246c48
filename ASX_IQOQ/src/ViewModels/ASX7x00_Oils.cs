/*
 * Extends the shared view model to three motors, pump 1, pump 2 and a stirrer, each switched
 * through the manual controls by index and graded when switched off. The grades combine into one
 * pumps status for the view. The automated run cycles each motor once after the four-corners move,
 * checks I/O, then generates the report behind a progress dialog.
 */
using ASX_IQOQ.Models;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using System.Threading.Tasks;

namespace ASX_IQOQ.ViewModels
{
	public class ASX7x00_Oils : ASXViewModel
	{
		private bool _Pump1On;
		private bool _Pump2On;
		private bool? _Pump2Success;
		private bool _StirrerOn;
		private bool? _StirrerSuccess;

		public override bool Pump1On
		{
			get => _Pump1On;
			set
			{
				_manualControls.Toggle_Pump((value ? 1 : 0), 1);
				SetProperty(ref _Pump1On, value);
				if (!value) SetPump1Status();
			}
		}
		public bool Pump2On
		{
			get => _Pump2On;
			set
			{
				_manualControls.Toggle_Pump((value ? 1 : 0), 2);
				SetProperty(ref _Pump2On, value);
				if (!value) SetPump2Status();
			}
		}
		public bool? Pump2Success
		{
			get => _Pump2Success;
			set
			{
				SetProperty(ref _Pump2Success, value);
				OnPropertyChanged(nameof(PumpsStatus));
			}
		}
		/// <summary>
		/// Each result is true when passed, null when failed and false after reset; all true gives
		/// true, any false gives null, so true, null, true yields false.
		/// </summary>
		public override bool? PumpsStatus { get => (Pump1Success is true && Pump2Success is true && StirrerSuccess is true) ? true : (Pump1Success is false || Pump2Success is false || StirrerSuccess is false) ? null : false; }
		public bool StirrerOn
		{
			get => _StirrerOn;
			set
			{
				// The stirrer is motor index 0 in the manual controls, beside pumps 1 and 2.
				_manualControls.Toggle_Pump((value ? 1 : 0), 0);
				SetProperty(ref _StirrerOn, value);
				if (!value) SetPump0Status();
			}
		}
		public bool? StirrerSuccess
		{
			get => _StirrerSuccess;
			set
			{
				SetProperty(ref _StirrerSuccess, value);
				OnPropertyChanged(nameof(PumpsStatus));
			}
		}


		public ASX7x00_Oils(COMS coms) : base(coms)
		{
		}

		internal override void ResetData()
		{
			_Pump1On = false;
			_Pump2On = false;
			_Pump2Success = false;
			_StirrerOn = false;
			_StirrerSuccess = false;
			// Clears pump 2 and stirrer state first, then runs the base reset for the shared
			// state.
			base.ResetData();
		}

		private async void SetPump2Status()
		{
			// Grading waits while an automated run holds Busy.
			await WaitIfBusy();
			if (_manualControls.Successful_pump2On_Operations && _manualControls.Successful_pump2Off_Operations)
				Pump2Success = true;
			else
				Pump2Success = null;
		}

		private async void SetPump0Status()
		{
			await WaitIfBusy();
			if (_manualControls.Successful_pump0On_Operations && _manualControls.Successful_pump0Off_Operations)
				StirrerSuccess = true;
			else
				StirrerSuccess = null;
		}

		internal override async void RunAutomated()
		{
			var d = new Dialog() { DialogStyle = DialogStyle.Message, Title = "Running test", IsProgress = true };
			DialogManager.Show(d);
			Busy = true;
			await Task.Run(() =>
			{
				GoToFourCorners();
				Pump1On = true; Pump1On = false;
				Pump2On = true; Pump2On = false;
				StirrerOn = true; StirrerOn = false;
				InspectIO();
				UpdateIO();
			});
			Busy = false;

			d.Title = "Generating report";
			await Task.Run(() => _manualControls.GenerateReport());
			d.Close();
		}
	}
}

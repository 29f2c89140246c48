/*
 * Binds the single-pump model's settings to a WPF view; each property reads or writes a field of
 * Asx.Data, so the model's Read and Write use the edited values directly.
 */
using ASX_Config.Models;
using Talrenix.WPF.Framework;
using System.Windows.Input;

namespace ASX_Config.ViewModels
{
  	public class ASX560 : ASXViewModel
	{
		public bool PumpOn
		{
			// Notifications follow SetPump whatever its outcome, so the view re-reads PumpState
			// and the slider's enabled state.
			get => Asx.PumpState[ 0 ];
			set
			{
				SetPump(value);

				OnPropertyChanged(nameof(PumpOn));
				OnPropertyChanged(nameof(PumpSliderEnabled));
			}
		}
		/// <summary>
		/// The speed can be changed only while the pump is off.
		/// </summary>
		public bool PumpSliderEnabled => !PumpOn;
		public int PumpSpeed
		{
			get => Asx.Data.PumpSpeed1;
			set => SetPropertyFlag( ref Asx.Data.PumpSpeed1, value );
		}
		public int PumpTimeout
		{
			get => Asx.Data.PumpTimeout;
			set
			{
				SetPropertyFlag( ref Asx.Data.PumpTimeout, value );

				// Any timeout above 0 enables the timeout, and 0 disables it.
				PumpTimeoutEnabled = value > 0;
			}

		}
		public bool PumpTimeoutEnabled
		{
			get => Asx.Data.PumpTimeoutEnabled;
			set => SetPropertyFlag( ref Asx.Data.PumpTimeoutEnabled, value );
		}
		public bool DualRinseEnabled
		{
			get => Asx.Data.DualRinseEnabled;
			set => SetPropertyFlag( ref Asx.Data.DualRinseEnabled, value );
		}
		public int DualRinseTime
		{
			get => Asx.Data.DualRinseTime;
			set => SetPropertyFlag( ref Asx.Data.DualRinseTime, value );
		}
		public bool StandardRackAvoidance
		{
			get => Asx.Data.StandardRackAvoidance;
			set => SetPropertyFlag( ref Asx.Data.StandardRackAvoidance, value );
		}
		public int AxisSpeedXY
		{
			// Shown one higher than stored: 0 on the unit appears as 1, and entering 3 stores 2.
			get => Asx.Data.AxisSpeedXY + 1;
			set => SetPropertyFlag( ref Asx.Data.AxisSpeedXY, value - 1 );
		}
		public int AxisSpeedZW
		{
			get => Asx.Data.AxisSpeedZW + 1;
			set => SetPropertyFlag( ref Asx.Data.AxisSpeedZW, value - 1 );
		}

		public ASX560( ASX_Config.Models.ASX560 asx, ICommand testSpeedCommand )
			: base( asx, testSpeedCommand )
		{
		}
	}
}

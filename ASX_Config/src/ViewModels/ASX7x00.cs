/*
 * Exposes the two-pump model's settings to a WPF view and adds a rack picker for the smart-stir
 * geometry. Most properties read and write fields of Asx.Data through SetPropertyFlag, so Read and
 * Write on the model see edits at once. Choosing a preset rack copies its probe spacing, Y range
 * and cutoff into those fields. After a read, OnRead maps the values back to a preset, or to
 * Custom when none matches, and OnWrite clears the standards option when the chosen rack hides it.
 */
using ASX_Config.Models;
using Talrenix.WPF.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ASX_Config.ViewModels
{
	public class ASX7x00 : ASXViewModel
	{
		/// <summary>
		/// Pump 1 maps to PumpState[0] and SetPump index 1; notifications are raised after the call
		/// whatever its outcome, so the view re-reads the recorded state.
		/// </summary>
		public bool Pump1On {
			
			get => Asx.PumpState[ 0 ];
			set
			{
				SetPump( 1, value );
				
				OnPropertyChanged( nameof( Pump1On ) );
				OnPropertyChanged( nameof( Pump1SliderEnabled ) );
			}
		}

		/// <summary>
		/// The speed is editable only while the pump is off.
		/// </summary>
		public bool Pump1SliderEnabled => !Pump1On;

		public bool Pump2On {
			
			get => Asx.PumpState[ 1 ];
			set
			{
				SetPump( 2, value );
			
				OnPropertyChanged( nameof( Pump2On ) );
				OnPropertyChanged( nameof( Pump2SliderEnabled ) );
			}
		}
		public bool Pump2SliderEnabled => !Pump2On;

		/// <summary>
		/// One preset: OnRead compares its four numbers exactly, and ToString gives the name shown
		/// in the picker.
		/// </summary>
		public struct RackSetting
		{
			public RackType Type;
			public string Name;
			public int ProbeSpacing;
			public int MinY;
			public int MaxY;
			public int CutoffY;

			public RackSetting( RackType type, string name, int probeSpacing, int minY, int maxY, int cutoffY )
			{
				Type = type;
				Name = name;
				ProbeSpacing = probeSpacing;
				MinY = minY;
				MaxY = maxY;
				CutoffY = cutoffY;
			}

			public override string ToString() => Name;
		}
		public enum RackType
		{
			BelArt60,
			BelArt90,
			Talrenix60,
			Talrenix80,
			Talrenix90,
			Talrenix96,
			Gilson29,
			JanusOE4,
			Custom
		}

		/// <summary>
		/// All values are zero, and selecting it copies nothing, so the user's own values stay.
		/// </summary>
		private static readonly RackSetting CustomRack = new RackSetting( RackType.Custom, "Custom", 0, 0, 0, 0 );
		private RackSetting _Rack;

		public RackSetting Rack
		{
			get => _Rack;
			set
			{
				_Rack = value;

				// Preset values go through the property setters, so they land in Asx.Data and are
				// sent by the next write.
				if( _Rack.Type != RackType.Custom )
				{
					ProbeSpacing = _Rack.ProbeSpacing;
					MinY = _Rack.MinY;
					MaxY = _Rack.MaxY;
					CutoffY = _Rack.CutoffY;
				}

				// These three depend only on the rack type, and they are refreshed on every
				// assignment, even to the same rack.
				OnPropertyChanged( nameof( SmartStirReadOnly ) );
				OnPropertyChanged( nameof( RackHint ) );
				OnPropertyChanged( nameof( StirStandardsVisible ) );
			}
		}

		public bool SmartStirReadOnly => Rack.Type != RackType.Custom;
		public string RackHint => SmartStirReadOnly ? "Determined from Rack Type" : string.Empty;
		/// <summary>
		/// Only four rack types show the standards option, and OnWrite relies on this to clear
		/// SmartStirStandards.
		/// </summary>
		public Visibility StirStandardsVisible => Rack.Type == RackType.BelArt60 || Rack.Type == RackType.Talrenix60 || Rack.Type == RackType.Talrenix80 || Rack.Type == RackType.JanusOE4 ? Visibility.Visible : Visibility.Collapsed;
		/// <summary>
		/// The timeout field is shown only when the model named in the VERSS reply contains
		/// "OILS".
		/// </summary>
		public Visibility PumpTimeoutVisible => Asx.Info.Model?.Contains( "OILS" ) == true ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// Order matters, because OnRead takes the first entry whose four values all match.
		/// CustomRack is last, so a read that returns zeros for all four matches that entry.
		/// </summary>
		public List<RackSetting> Racks { get; } = new List<RackSetting>
		{
			new RackSetting(RackType.BelArt60, "BelArt - 60",   203, 720, 920, 2923),
			new RackSetting(RackType.BelArt90, "BelArt - 90",   158, 736, 894, 2948),
			new RackSetting(RackType.Talrenix60,  "TALRENIX - 60",    203, 720, 920, 2922),
			new RackSetting(RackType.Talrenix80,  "TALRENIX - 80",    203, 750, 930, 2890),
			new RackSetting(RackType.Talrenix90,  "TALRENIX - 90",    158, 750, 930, 2890),
			new RackSetting(RackType.Talrenix96,  "TALRENIX - 96",    158, 580, 738, 2950),
			new RackSetting(RackType.Gilson29, "Gilson 29",     147, 836, 983, 2891),
			new RackSetting(RackType.JanusOE4, "Janus OE4", 	203,1161,1351, 2491 ),
			CustomRack
		};

		

		public ASX7x00( ASX_Config.Models.ASX7x00 asx, ICommand testSpeedCommand ) : base( asx, testSpeedCommand )
		{
			// Starts as Custom, which copies nothing into Data.
			Rack = CustomRack;
		}

        public bool SmartStirEnabled
		{
			get => Asx.Data.SmartStirEnabled;
			set => SetPropertyFlag( ref Asx.Data.SmartStirEnabled, value );
		}
		public int ProbeSpacing
		{
			get => Asx.Data.ProbeSpacing;
			set => SetPropertyFlag( ref Asx.Data.ProbeSpacing, value );
		}
		public int MinY
		{
			get => Asx.Data.MinY;
			set => SetPropertyFlag( ref Asx.Data.MinY, value );
		}
		public int MaxY
		{
			get => Asx.Data.MaxY;
			set => SetPropertyFlag( ref Asx.Data.MaxY, value );
		}
		public int StirDuration
		{
			get => Asx.Data.StirDuration;
			set => SetPropertyFlag( ref Asx.Data.StirDuration, value );
		}
		public int RinseDuration
		{
			get => Asx.Data.RinseDuration;
			set => SetPropertyFlag( ref Asx.Data.RinseDuration, value );
		}
		public bool SmartStirStandards
		{
			get => Asx.Data.SmartStirStandards;
			set => SetPropertyFlag( ref Asx.Data.SmartStirStandards, value );
		}
		public int CutoffY
		{
			get => Asx.Data.CutoffY;
			set => SetPropertyFlag( ref Asx.Data.CutoffY, value );
		}
		public int AxisSpeedXY
		{
			// The view shows speeds one higher than stored: a stored 0 shows as 1, and entering 5
			// stores 4.
			get => Asx.Data.AxisSpeedXY + 1;
			set => SetPropertyFlag( ref Asx.Data.AxisSpeedXY, value - 1 );
		}
		public int AxisSpeedZW
		{
			get => Asx.Data.AxisSpeedZW + 1;
			set => SetPropertyFlag( ref Asx.Data.AxisSpeedZW, value - 1 );
		}
		public int RinseStirSpeed
		{
			get => Asx.Data.RinseStirSpeed;
			set => SetPropertyFlag( ref Asx.Data.RinseStirSpeed, value );
		}
		public int StandardStirSpeed
		{
			get => Asx.Data.StandardStirSpeed;
			set => SetPropertyFlag( ref Asx.Data.StandardStirSpeed, value );
		}
		public int SampleStirSpeed
		{
			get => Asx.Data.SampleStirSpeed;
			set => SetPropertyFlag( ref Asx.Data.SampleStirSpeed, value );
		}
		public int Pump1Speed
		{
			get => Asx.Data.PumpSpeed1;
			set => SetPropertyFlag( ref Asx.Data.PumpSpeed1, value );
		}
		public int Pump2Speed
		{
			get => Asx.Data.PumpSpeed2;
			set => SetPropertyFlag( ref Asx.Data.PumpSpeed2, value );
		}
		public int PumpTimeout
		{
			get => Asx.Data.PumpTimeout;
			set
			{
				SetPropertyFlag( ref Asx.Data.PumpTimeout, value );

				// A timeout above 0 also turns the timeout on and 0 turns it off, so the flag
				// follows the value set here.
				PumpTimeoutEnabled = value > 0;
			}

		}
		public bool PumpTimeoutEnabled
		{
			get => Asx.Data.PumpTimeoutEnabled;
			set => SetPropertyFlag( ref Asx.Data.PumpTimeoutEnabled, value );
		}
		/// <summary>
		/// If the read gives the same four numbers as a Racks entry, that entry becomes Rack and
		/// its identical values are copied again; otherwise Custom is chosen and the read values
		/// are left as they are.
		/// </summary>
		protected override void OnRead()
		{
			var found = false;
			foreach( var rack in Racks )
			{
				if( ProbeSpacing == rack.ProbeSpacing && MinY == rack.MinY && MaxY == rack.MaxY && CutoffY == rack.CutoffY )
				{
					Rack = rack;
					found = true;
					break;
				}
			}
			
			if( !found )
			{
				Rack = CustomRack;
			}
		}

		protected override void OnWrite()
		{
			// With the option hidden, SMRT's SetParameters can then send only mode 0 or 1.
			if( StirStandardsVisible != Visibility.Visible )
			{
				SmartStirStandards = false;
			}
		}

	}
}

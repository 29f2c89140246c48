/*
 * Reads and writes the smart-stir settings as six comma-separated integers, and folds the two
 * flags into one mode value.
 */
using Talrenix.WPF.Framework;

namespace ASX_Config.Models
{
    class SMRT : ASXGetSetCommand
	{
		public override string Description => "Smart Stir Settings";

		public override string GetCommand => "GETSMRT";
		public override string SetCommand => "SETSMRT";

		public SMRT() : base( new object[0] )
		{

		}

		public override void GetData(string[] values, ref ASXData data)
		{
			// Expects at least six fields; a field that does not parse becomes 0.
			int minY, maxY, probeSpacing, stirDuration, rinseDuration, mode;

			int.TryParse( values[ 0 ], out minY );
			int.TryParse( values[ 1 ], out maxY );
			int.TryParse( values[ 2 ], out probeSpacing );
			int.TryParse( values[ 3 ], out stirDuration );
			int.TryParse( values[ 4 ], out rinseDuration );
			int.TryParse( values[ 5 ], out mode );

			data.MinY = minY;
			data.MaxY = maxY;
			data.ProbeSpacing = probeSpacing;
			data.StirDuration = stirDuration;
			data.RinseDuration = rinseDuration;
			
			// Mode 1 means enabled and mode 2 means enabled with standards; any other value clears
			// both flags.
			data.SmartStirEnabled = mode == 1 || mode == 2;
			data.SmartStirStandards = mode == 2;
		}

		public override object[] SetParameters( ref ASXData data )
		{
			// Standards without enabled still gives mode 0, so that flag is never sent on its own.
			int mode = 0;

			if( data.SmartStirEnabled && data.SmartStirStandards )
			{
				mode = 2;
			}
			else if( data.SmartStirEnabled )
			{
				mode = 1;
			}

			return new object[] { data.MinY, data.MaxY, data.ProbeSpacing, data.StirDuration, data.RinseDuration, mode };
		}
	}
}

/*
 * Handles the rinse, standard and sample stir speeds, read as three comma-separated fields and
 * written back in the same order; a field that does not parse reads as 0.
 */
using Talrenix.WPF.Framework;

namespace ASX_Config.Models
{
	class SSPD : ASXGetSetCommand
	{
		public override string Description => "Stirring Speeds";

		public override string GetCommand => "GETSSPD";
		public override string SetCommand => "SETSSPD";

		public SSPD() : base( new object[0] )
		{

		}

		public override void GetData(string[] values, ref ASXData data)
		{
			int.TryParse( values[ 0 ], out data.RinseStirSpeed );
			int.TryParse( values[ 1 ], out data.StandardStirSpeed );
			int.TryParse( values[ 2 ], out data.SampleStirSpeed );
		}

		public override object[] SetParameters( ref ASXData data )
		{
			return new object[] { data.RinseStirSpeed, data.StandardStirSpeed, data.SampleStirSpeed };
		}
	}
}

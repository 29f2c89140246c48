/*
 * Gets and sets the XY and ZW axis speeds as two fields. The write adds a third value, 1 when
 * built with writeToFlash and 0 otherwise, so speeds of 4 and 6 without flash go out as
 * SETSPD-4-6-0.
 */
using Talrenix.WPF.Framework;

namespace ASX_Config.Models
{
    class SPD : ASXGetSetCommand
	{
		private bool WriteToFlash;
		public override string Description => "Axis Speeds";

		public override string GetCommand => "GETSPD";
		public override string SetCommand => "SETSPD";

		public SPD( bool writeToFlash ) : base( new object[0] )
		{
			WriteToFlash = writeToFlash;
		}

		public override void GetData(string[] values, ref ASXData data)
		{
			int.TryParse( values[ 0 ], out data.AxisSpeedXY );
			int.TryParse( values[ 1 ], out data.AxisSpeedZW );
		}

		public override object[] SetParameters( ref ASXData data )
		{
			return new object[] { data.AxisSpeedXY, data.AxisSpeedZW, WriteToFlash ? 1 : 0 };
		}
	}
}

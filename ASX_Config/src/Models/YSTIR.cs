/*
 * Reads and writes the single cutoff Y value; only the first field of the reply is parsed, and a
 * failed parse gives 0.
 */
using Talrenix.WPF.Framework;

namespace ASX_Config.Models
{
	class YSTIR : ASXGetSetCommand
	{
		public override string Description => "AutoStir Cutoff Y";

		public override string GetCommand => "GETYSTIR";
		public override string SetCommand => "SETYSTIR";

		public YSTIR() : base( new object[0] )
		{

		}

		public override void GetData(string[] values, ref ASXData data)
		{
			int.TryParse( values[ 0 ], out data.CutoffY );
		}

		public override object[] SetParameters( ref ASXData data )
		{
			return new object[] { data.CutoffY };
		}
	}
}

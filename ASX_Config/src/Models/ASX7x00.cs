/*
 * Two-pump model; its seven commands include one pump speed entry for each pump, numbered 1 and 2.
 */
using Talrenix.Mirario;

namespace ASX_Config.Models
{
	public class ASX7x00 : ASX
	{
		public ASX7x00( Device device, ASXInfo info ) : base( device, info )
		{
		}

		protected override ASXGetSetCommand[] Commands => new ASXGetSetCommand[]
		{
			new SSPD(), new SMRT(), new YSTIR(),
			new SPD(true), new PSPD(true, 1), new PSPD(true, 2), new PTO(true)
		};
	}
}

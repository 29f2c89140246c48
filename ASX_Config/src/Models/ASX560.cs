/*
 * Single-pump model; Read and Write send these five commands in order, from a new array on each
 * access.
 */
using Talrenix.Mirario;

namespace ASX_Config.Models
{
    public class ASX560 : ASX
	{
		public ASX560(Device device, ASXInfo info) : base(device, info)
		{
		}

		protected override ASXGetSetCommand[] Commands => new ASXGetSetCommand[]
		{
			new PSPD(true), new PTO(false), new DR(), new SA(), new SPD(true)
		};
    }
}

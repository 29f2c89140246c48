/*
 * Returns the five-input, seven-output unit to an untested state, blanking every reading and
 * result.
 */
using ASX_IQOQ.Models;
using static ASX_IQOQ.ViewModels.ASXViewModel;

namespace ASX_IQOQ.ViewModels
{
	public class ASX5x0 : ASXViewModel
	{
		public ASX5x0(COMS coms) : base(coms)
		{
		}

		internal override void ResetData()
		{
			_FourCornersStatus = null;
			_IOStatus = null;
			_ProbeDepth = PROBE_DEPTH_DEF;
			_Pump1On = false;
			_Pump1Success = false;
			Input = new() { IOState.None, IOState.None, IOState.None, IOState.None, IOState.None };
			Output = new() { IOState.None, IOState.None, IOState.None, IOState.None, IOState.None, IOState.None, IOState.None };
			OutputSet = new() { false, false, false, false, false, false, false };
			// An empty name tells bindings that all properties changed, covering the fields
			// written directly above.
			OnPropertyChanged("");
		}
	}
}

/*
 * Model-specific view model that uses the shared base behaviour unchanged.
 */
using ASX_IQOQ.Models;

namespace ASX_IQOQ.ViewModels
{
	public class ASX7x00 : ASXViewModel
	{
		public ASX7x00(COMS coms) : base(coms)
		{
		}
	}
}

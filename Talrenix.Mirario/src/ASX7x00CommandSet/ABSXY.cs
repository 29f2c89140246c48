/*
 * Absolute X-Y move: sends the two destination values as ABSXY=a-b, chains a GETPOS command whose
 * text is set directly, then queues itself.
 */
using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00Common;


namespace TALRENIX.Mirario.ASX7x00CommandSet
{
	public class ABSXY : InstCommand
	{
		internal string[] destinationArgs;

		internal ABSXY(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens): base(tokens[0], UI_ptr)
		{
			CmdExecutionTime = 15000;
			destinationArgs = new string[] {tokens[1], tokens[2]};
		}

		internal override void SubmitForTransmission()
		{
			CommandAsTransmitted = CmdName + "=" + destinationArgs[0] + "-" + destinationArgs[1] + "\r";

			// GETPOS is chained before this command is queued.
			GETPOS call_GETPOS = new GETPOS(Autosampler, GETPOS_tokens);
			chainTo(call_GETPOS);
			call_GETPOS.CommandAsTransmitted = "GETPOS" + "\r";

			Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
		}
	}
}

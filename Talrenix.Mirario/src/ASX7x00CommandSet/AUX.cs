/*
 * Handles the AUX command, which takes no arguments beyond its name; the reply is not inspected,
 * and analysis is just marked complete.
 */
using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00Common;


namespace TALRENIX.Mirario.ASX7x00CommandSet
{
	public class AUX : InstCommand
	{
		internal const string ALIAS = "AUX";
		internal static int ParameterCount
		{
			get { return 1; }
		}
		

		internal AUX(	Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens): base(tokens[0], UI_ptr)
		{}


		protected override string AnalyzeInstrumentResponse()
		{
			AnalysisCompleted = true;
			return (instanceAppropriate_SerialPortResponse());
		}
	}
}

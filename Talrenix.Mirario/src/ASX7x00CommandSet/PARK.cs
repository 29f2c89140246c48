/*
 * Sends PARK to the instrument. Before queuing, SubmitForTransmission uses the UI object's
 * FollowOn_Procedure with GETPOS_tokens to attach a follow-on command. When a logger is attached,
 * an error reply invokes the logger delegate directly with a new EventArgs.
 */
namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class PARK : InstCommand
    {
        internal const string ALIAS = "PARK";
        Talrenix.Mirario.ASX_7000 dvcSpecific;
        internal static int ParameterCount { get { return 1; } }


        internal PARK(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
            dvcSpecific = UI_ptr;
        }
        
        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "\r"; // "PARK\r"

            //override Transmission with a followON GETPOS
            InstCommand gpCmd;
            // The follow-on has to be attached before insertNewCmd queues this command.
            dvcSpecific.FollowOn_Procedure(this, out gpCmd, GETPOS_tokens);
            
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            if (ASX_7x00ResponseIndicates_ERROR() &&
                (Autosampler.p7x00_DLL.events.logger != null))
            {
                // The logger delegate is called directly here, while HOME goes through
                // sequesterCallToLogger.
                Autosampler.p7x00_DLL.events.logger(
                    string.Concat("\n",CmdName, " command Error Response from dvc.\n"), new System.EventArgs());

            }            
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }

    }
}

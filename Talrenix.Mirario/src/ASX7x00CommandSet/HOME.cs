/*
 * Sends HOME to the instrument. Before queuing, SubmitForTransmission calls the UI object's
 * FollowOn_Procedure with GETPOS_tokens to attach a follow-on command. An error reply is passed to
 * the logger queue only when a logger is attached.
 */
namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class HOME : InstCommand
    {
        internal const string ALIAS = "HOME", X_AXIS = "HOMEX", Y_AXIS = "HOMEY", Z_AXIS = "HOMEZ", W_AXIS = "HOMEW";
        Talrenix.Mirario.ASX_7000 dvcSpecific;
        internal static int ParameterCount { get { return 1; } }


        internal HOME(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
            // Kept separately from the base reference so FollowOn_Procedure can be called on the
            // ASX_7000 object.
            dvcSpecific = UI_ptr;            
        }


        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = string.Format("{0}\r", CmdName); // "HOME\r"

            //override Transmission with a followON GETPOS
            InstCommand responseToLastScan;
            // The follow-on has to be attached before insertNewCmd queues this command, so that it
            // is in place when the command goes out.
            dvcSpecific.FollowOn_Procedure(this, out responseToLastScan, GETPOS_tokens);
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            // The error check runs first, and the logger must be non-null before a message is
            // queued for it.
            if (ASX_7x00ResponseIndicates_ERROR() &&
                (Autosampler.p7x00_DLL.events.logger != null))
            {
                Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                    string.Concat("\n", CmdName, " command Error Response from dvc.\n"));

            }            
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }

    }
}

/*
 * Sets or resets an auxiliary output with SX or RX. Validation checks the name, a token count of 2
 * to 3, a gripper or IO card aboard and an acceptable port. An optional third token must be a step
 * count within 1 and MAXDELAY_IN_MS. SubmitForTransmission sends only the name and port.
 */
using System;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class SET_AUX : InstCommand
    {
        internal const string SET_OUT = "SX", RESET_OUT = "RX";
        internal static int ParameterCount { get { return (int)parameter.count; } }
        internal static int portRange_LoLimit { get { return (int)ports.port1; } }
        internal static int portRange_HiLimit { get { return (int)ports.port4; } }

        private static int MAXDELAY_IN_MS = 10000;

        
        private string portno = string.Empty;
        internal SET_AUX(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
            portno = tokens[1];
        }


        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
        {
            bool conditionsMet = false;
            // preTest starts true, so a two-token command passes without a third value.
            bool preTest = true;

            string commandName = tokens[0];
            
            // The third token is checked only when present; "SX 2 500" passes and "SX 2 0" fails
            // the range check against 1 and 10000.
            if (tokens.Length > (int)parameter.signalState)
            {
                if (preTest = (common.StepsCnt.IsMatch(tokens[(int)parameter.signalState])))
                    preTest = common.inRange(Int32.Parse(tokens[(int)parameter.signalState]), 1, MAXDELAY_IN_MS);
            }
            if (common.Acceptable_AUX_IO_names.IsMatch(commandName) &&
                common.inRange(tokens.Length, 2, 3) &&
                (UI_ptr.GripperOrIOcardAboard) &&
                    common.acceptable_7K_PortNos.IsMatch(tokens[(int)parameter.portno]))
            {
                if (preTest)
                    conditionsMet = true;
            }
            return conditionsMet;
        }

        
        enum parameter
        {
            name,
            portno,
            signalState,
            PulseTime,
            count
        }

        internal override void SubmitForTransmission()
        {
            // The third token is not sent; "SX 2" gives "SX=2\r".
            CommandAsTransmitted = string.Format("{0}={1}\r", CmdName, portno);

            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            AnalysisCompleted = true;

            return instanceAppropriate_SerialPortResponse();
        }
        internal enum ports
        {
            port0, port1, port2, port3, port4
        }
    }
}

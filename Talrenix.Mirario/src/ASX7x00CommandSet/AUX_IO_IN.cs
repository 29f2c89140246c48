/*
 * Queries the level of one auxiliary input port. validCommandElements checks the tokens, and the
 * constructor keeps the port number. SubmitForTransmission builds "IN=<port>\r" and queues it.
 * AnalyzeInstrumentResponse takes the first character of an OK reply as the port state and stores
 * it for that port in the instrument-specific state.
 */
using System;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class AUX_IO_IN : InstCommand
    {
        internal const string ALIAS = "IN";
        /// <summary>
        /// The parameter enum holds name and portno, so a valid command has exactly two tokens.
        /// </summary>
        internal static int ParameterCount { get { return (int)parameter.count; } }
        /// <summary>
        /// The limits are the ordinals of port1 and port4 (1 and 4); port0 sits at ordinal 0 so
        /// that port1 gets the value 1.
        /// </summary>
        internal static int portRange_LoLimit { get { return (int)ports.port1; } }
        internal static int portRange_HiLimit { get { return (int)ports.port4; } }
        internal string PortState { get; private set; }

        private string portno = string.Empty;

        internal AUX_IO_IN(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
            // The reply is taken as complete once "OK:" followed by a carriage return arrives.
            terminatingRegex = new System.Text.RegularExpressions.Regex(@"OK:\r");

            this.portno = tokens[(int)parameter.portno];
        }


        internal static bool validCommandElements(string[] tokens)
        {
            bool conditionsMet = false;
            // The port token must match the single-digit pattern before Int32.Parse sees it, and
            // the parsed value must then pass common.inRange against the port limits.
            if ((tokens.Length == ParameterCount) &&
                common.valid_Single_Digit.IsMatch(tokens[(int)parameter.portno]))
            {
                if (common.inRange(Int32.Parse(tokens[(int)parameter.portno]), portRange_LoLimit, portRange_HiLimit))
                    conditionsMet = true;
            }
            return conditionsMet;
        }


        enum parameter
        {
            name,
            portno,
            count
        }

        internal enum ports
        {
            port0, port1, port2, port3, port4
        }


        internal override void SubmitForTransmission()
        {
            // For example, port 3 gives "IN=3\r".
            CommandAsTransmitted = string.Format("{0}={1}\r", CmdName, portno);

            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            if (!ASX_7x00ResponseIndicates_ERROR())
            {
                Regex rgxEvaluateResponse;
                if ((rgxEvaluateResponse = new Regex("OK:")).IsMatch(ResponseAsReceived))
                {
                    // The chained assignment sets both PortState and ResponseAsReceived to the
                    // reply's first character, and Int32.Parse on the next line needs that
                    // character to be a digit.
                    ResponseAsReceived =
                    PortState = ResponseAsReceived[0].ToString();                    
                    Autosampler.p7x00_DLL.instSpecific.assignPortState(Int32.Parse(portno), Int32.Parse(PortState));
                }
            }            
            // Analysis is marked complete whether or not the reply reported an error.
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Fetches the instrument's last error number into the instrument-specific lastErrorCode, which is
 * cleared to 0 when the command is built.
 */
using System;
using System.Text.RegularExpressions;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using ASX7x00Common;
    using RS232Comm;
    using Talrenix.Mirario;

    public class LASTERR : InstCommand
    {
        internal const string ALIAS = "LASTERR";
        private enum parameter { name, count }
        static internal int ParameterCount { get { return 1; } }

        internal LASTERR(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr) //First call base constructor
        {
            UI_ptr.p7x00_DLL.instSpecific.lastErrorCode = 0;
        }

        protected override string AnalyzeInstrumentResponse()
        {
            Regex errorCode = new Regex(@"(?<errNo>\d+)");
            Match processedCode;
            // The first run of digits in the reply is taken as the code. It is stored, and the
            // reply text is replaced with OK: and a carriage return before the base response is
            // produced. With no digits, the code stays 0 and the reply is left as received.
            if ((processedCode = errorCode.Match(ResponseAsReceived)).Success)
            {
                int result = Int32.Parse(processedCode.Groups["errNo"].Value);
                Autosampler.p7x00_DLL.instSpecific.lastErrorCode = result;
                ResponseAsReceived = "OK:\r";
            }
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Builds and reads the instrument's error-dump request. The one argument, given as 0/1 or as
 * retain/erase, is normalized to a digit and sent after a dash. The multi-line reply is split into
 * lines and stored on the instrument-specific state. validCommandElements screens the tokens, the
 * constructor normalizes the argument and binds the queue, SubmitForTransmission composes and
 * queues the text, and AnalyzeInstrumentResponse consumes the reply.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Concurrent;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using Talrenix.Mirario;
    using RS232Comm;
    using ASX7x00Common;

    public class ERRORDUMP : InstCommand
    {
        internal const string ALIAS = "ERRORDUMP";
        internal enum parameter { name, retain_0_erase_1, count }
        static internal int ParameterCount { get { return 2; } }

        internal string retain_0_erase_1;

        internal enum Options { retain, erase }

        internal ERRORDUMP(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr) //First call base constructor
        {
            // The digit form is kept as given. The word form is mapped through Options, so erase
            // gives (int)Options.erase = 1 and then the string 1. A token matching neither pattern
            // leaves the field null.
            if (common.either_Digit_0_OR_1.IsMatch(tokens[(int)parameter.retain_0_erase_1]))
            {
                retain_0_erase_1 = tokens[(int)parameter.retain_0_erase_1];
            }
            else if (common.retain_OR_erase.IsMatch(tokens[(int)parameter.retain_0_erase_1]))
            {
                retain_0_erase_1 = ((int)Enum.Parse( typeof( Options ),
                    tokens[( int )parameter.retain_0_erase_1] )).ToString();
            }

            // Sets the base-class terminatingRegex to OK: followed by a carriage return; of the
            // commands shown, only this one sets it.
            terminatingRegex = new Regex(@"OK:\r");
            queueForTransmission = new transmissionQueueDelegate(Autosampler.p7x00_DLL.pComm.insertNewCmd);
        }



        internal static bool validCommandElements(string[] tokens)
        {
            string argAsRetrieved = null;
            if (tokens.Count() == ParameterCount)
            {
                if (common.either_Digit_0_OR_1.IsMatch(
                    tokens[(int)parameter.retain_0_erase_1]) ||
                    common.retain_OR_erase.IsMatch(
                    tokens[(int)parameter.retain_0_erase_1]))
                {
                    argAsRetrieved = tokens[(int)parameter.retain_0_erase_1];
                }
            }
            // True only for exactly two tokens whose second one matches either accepted form.
            return !string.IsNullOrEmpty(argAsRetrieved);
        }

        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "-" + retain_0_erase_1 + "\r";
            queueForTransmission(this);
        }

        protected override string AnalyzeInstrumentResponse()
        {
            // Each carriage-return-separated line becomes one entry and empty pieces are dropped,
            // so a reply E1, CR, E2, CR, OK:, CR yields E1, E2 and OK:; the closing OK: line is
            // kept.
            Autosampler.p7x00_DLL.instSpecific.ErrDumpStrings =
                ResponseAsReceived
                .Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            AnalysisCompleted = true;
            return this.instanceAppropriate_SerialPortResponse();
        }
    }
}

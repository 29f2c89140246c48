/*
 * Reads one of three text parameters from the instrument (platform, device type or serial number)
 * and stores the reply text in instSpecific. validCommandElements accepts exactly two tokens whose
 * argument is one of the three names or the digits 1 to 3. The constructor reduces that argument
 * to a single digit, and SubmitForTransmission sends the command name, '=' and that digit.
 * AnalyzeInstrumentResponse then picks the destination field by looking for that digit in the
 * transmitted text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using ASX7x00Common;
    using RS232Comm;
    using Talrenix.Mirario;

    public class GETDVCSTRPRM : InstCommand
    {
        internal const string ALIAS = "GETDEVICESTRPARAM";
        string translationProduct;

        static internal int ParameterCount { get { return 2; } }

        private string argument;

        internal enum parameter { name, arg1, count }
        /// <summary>
        /// The numeric value of each member is used as an index into dvcStrPrmArgsAsInts, so the
        /// order here decides which digit each name sends.
        /// </summary>
        internal enum parameterIndex
        { Platform, dvcType, TALRENIX_SerNo}

        /// <summary>
        /// The position of each name matches its digit in dvcStrPrmArgsAsInts: Platform is "1",
        /// dvcType is "2" and the serial number is "3".
        /// </summary>
        static internal string[] dvcStrPrmArguments = new string[3] { parameterIndex.Platform.ToString(),
                                                parameterIndex.dvcType.ToString(),
                                                parameterIndex.TALRENIX_SerNo.ToString()};
        static string[] dvcStrPrmArgsAsInts = { "1", "2", "3" };

        /// <summary>
        /// Each name maps to its digit through its enum index, e.g. "dvcType" has index 1, so it
        /// maps to dvcStrPrmArgsAsInts[1], which is "2".
        /// </summary>
        static Dictionary<string, string> argumentTranslation = new Dictionary<string, string>() {
            { parameterIndex.Platform.ToString(), dvcStrPrmArgsAsInts[(int)parameterIndex.Platform] },
            { parameterIndex.dvcType.ToString(), dvcStrPrmArgsAsInts[(int)parameterIndex.dvcType] },
            { parameterIndex.TALRENIX_SerNo.ToString(), dvcStrPrmArgsAsInts[(int)parameterIndex.TALRENIX_SerNo] } };

        internal GETDVCSTRPRM(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            if (tokens.Length == ParameterCount)
            {
                argument = tokens[(int)parameter.arg1];
            }
            translationProduct = String.Empty;
            // A name is looked up as an exact, case-sensitive match. A bare digit 1 to 3 is used
            // as given. Anything else leaves the result empty or null, and then nothing is sent.
            if((!argumentTranslation.TryGetValue(tokens[(int)parameter.arg1], out translationProduct)) &&
                (dvcStrPrmArgsAsInts.Contains(tokens[(int)parameter.arg1])))
            {
                translationProduct = tokens[(int)parameter.arg1];
            }
            queueForTransmission = new transmissionQueueDelegate(Autosampler.p7x00_DLL.pComm.insertNewCmd);
        }

        internal static bool validCommandElements(ASX_7000 UI_ptr, string[] tokens)
        {
            bool result = false;
            if (tokens.Count() == ParameterCount)
            {
                // Both checks compare whole strings case-sensitively, so "platform" is refused
                // while "Platform" or "1" pass.
                if (dvcStrPrmArguments.Contains(tokens[(int)parameter.arg1]) ||
                    dvcStrPrmArgsAsInts.Contains(tokens[(int)parameter.arg1]))
                {
                    result = true;
                }
            }
            return result;
        }

        internal override void SubmitForTransmission()
        {

            // When no translation is present, nothing is queued, so there is no response to
            // analyze.
            if (!String.IsNullOrEmpty(translationProduct))
            {
                CommandAsTransmitted = CmdName + "=" + translationProduct + "\r";
                queueForTransmission(this);
            }
        }

        protected override string AnalyzeInstrumentResponse()
        {
            // An error reply is logged without its text, and none of the three stored fields
            // changes, so earlier values stay.
            if (common.rgxErrorResponse.IsMatch(ResponseAsReceived))
            {
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("\nInstrument reports a GETDVCSTRPRM error ...\n");
            }
            else if (CommandAsTransmitted.Contains(dvcStrPrmArgsAsInts[(int)parameterIndex.Platform]))
            {
                Autosampler.p7x00_DLL.instSpecific.PlatformDescriptor =
                common.remove_CRs(ResponseAsReceived);
            }
            else if (CommandAsTransmitted.Contains(dvcStrPrmArgsAsInts[(int)parameterIndex.dvcType]))
            {
                Autosampler.p7x00_DLL.instSpecific.DeviceModel =
                common.remove_CRs(ResponseAsReceived);
            }
            else if (CommandAsTransmitted.Contains(dvcStrPrmArgsAsInts[(int)parameterIndex.TALRENIX_SerNo]))
            {
                Autosampler.p7x00_DLL.instSpecific.TALRENIX_SerNo =
                common.remove_CRs(ResponseAsReceived);
            }

            // The flag is set on every path, error replies included, before the shared response
            // handling runs.
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

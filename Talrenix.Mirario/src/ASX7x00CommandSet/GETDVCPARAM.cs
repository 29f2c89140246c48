/*
 * Queries one device parameter: the injector count, one injector's position, or the hardware
 * configuration, chosen by a digit code or by the matching function name. Validation and
 * construction both use argumentTranslation, so a name is rewritten to its digit before the
 * dash-joined text is sent. The reply is routed by testing which query CommandAsTransmitted holds,
 * and its values land on the instrument-specific state and on ASX_7000 flags. A parsed injector
 * count is also kept in a static field that position queries are validated against, so a count
 * query must succeed before any position query can pass validation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using ASX7x00Common;
    using RS232Comm;
    using Talrenix.Mirario;

    public class GETDVCPARAM : InstCommand
    {
        internal const string ALIAS = "GETDEVICEPARAM";
        /// <summary>
        /// Keys are uppercased function names, so every lookup must uppercase the token. The values
        /// are the digit codes actually sent, and ContainsValue on them also vets a digit given
        /// directly.
        /// </summary>
        static Dictionary<string, string> argumentTranslation = new Dictionary<string, string>()
        {
            { function.injectorCount  .ToString().ToUpper(), "7" },
            { function.injectorPosition.ToString().ToUpper(), "8" },
            { function.HW_Configuration.ToString().ToUpper(), "1" },
        };

        /// <summary>
        /// This field is static and so shared by every instance. It stays 0 until an injector-count
        /// reply has been parsed, and while it is 0 both validators reject any injector-position
        /// query.
        /// </summary>
        private static int localCopyInjectorCount = 0;

        string translationProduct;

        static internal int ParameterCount { get { return 3; } }

        /// <summary>
        /// A hardware-configuration field must equal this exact string for the Is_ checks to report
        /// a feature present.
        /// </summary>
        static string IsPresent = "1";

        internal enum parameter { name, arg1, injPosArg2, count }

        internal enum AuxIO_ReturnValue
        { NO_IO_CARD_0, Gripper_IO_1, Generic_IO_2, Obrinix_IO_3 }

        internal enum function
        { injectorCount, injectorPosition, HW_Configuration, count }

        /// <summary>
        /// Order matters: the comma-separated hardware-configuration reply is keyed field by field
        /// in this order, so the first field becomes AuxIOType_0.
        /// </summary>
        internal enum parameterIndex
        {
            AuxIOType_0, NMR7600_1, AuxPump_2, VelviVelBOD_3, 
            XY_ONLY_Autosampler_4, HomeOnReset_5, ErrorLevel_6, Obrinix7100_7
        }

        string[] argument = new string[3] { String.Empty,
                                            String.Empty,
                                            String.Empty};

        internal GETDVCPARAM(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            // Copies every token, the name included, so argument[0] is the name and
            // SubmitForTransmission skips it.
            int index = 0;
            //Shallow copy....
            argument = new string[tokens.Count()];
            foreach (string token in tokens)
            {
                argument[index++] = token;
            }

            // A named function such as injectorPosition is uppercased and swapped for its code 8.
            // A token that is already a digit is not a key, so it passes through unchanged.
            if ((argumentTranslation.TryGetValue(tokens[(int)parameter.arg1].ToUpper(), 
                out translationProduct)))
            {
                argument[(int)parameter.arg1] = translationProduct;
            }
            queueForTransmission = new transmissionQueueDelegate(Autosampler.p7x00_DLL.pComm.insertNewCmd);
        }


        internal static bool validCommandElements(ASX_7000 UI_ptr, string[] tokens)
        {
            bool result = false;
            // Accepts two tokens (name and function) or three (with an injector index), using
            // ParameterCount - 1 and ParameterCount as the bounds. The digit form is tried first,
            // then the name form.
            if (common.inRange(tokens.Count(), ParameterCount - 1, ParameterCount))
            {
                if (!(result = functionIsValidDigitdesignator(tokens)))
                {
                    result = functionIsValidNamedDesignator(tokens);
                }
            }

            return result;
        }

        /// <summary>
        /// With a name token GETDEVICEPARAM and function HW_Configuration, argument holds the name
        /// and 1, and the text sent is GETDEVICEPARAM=1 with a carriage return.
        /// </summary>
        internal override void SubmitForTransmission()
        {

            // The name is followed by '=' and the arguments are joined with dashes, e.g.
            // "GETDEVICEPARAM=8-2\r".
            CommandAsTransmitted = CmdName + "=" + string.Join("-", argument.Skip(1)) + "\r";

            queueForTransmission(this);
        }

        #region Static argument validation functions
        private static bool functionIsValidDigitdesignator(string[] tokens)
        {
            bool result = false;
            // The digit must be one of the codes in argumentTranslation (1, 7 or 8), so any other
            // single digit fails.
            if (common.valid_Single_Digit.IsMatch(tokens[(int)parameter.arg1]) && 
                argumentTranslation.ContainsValue(tokens[(int)parameter.arg1]))
            {
                // Code 8 is the injector-position query and needs a third token: a single digit
                // that common.inRange accepts between 0 and the known injector count. This works
                // only once localCopyInjectorCount is above 0; with a count of 4, tokens name, 8
                // and 3 pass.
                if (tokens[(int)parameter.arg1].Equals("8"))
                {
                    if (( tokens.Count() == ParameterCount ) && 
                        common.valid_Single_Digit.IsMatch( tokens[(int)parameter.injPosArg2]) )
                    {
                        int digit = Int32.Parse(tokens[(int)parameter.injPosArg2]);
                        if (localCopyInjectorCount > 0)
                        {
                            result = common.inRange(digit, 0, localCopyInjectorCount);
                        }
                    }
                }
                else
                {
                    // Codes 1 and 7 need no further argument. A third token, if present, is not
                    // checked here and is still copied and sent.
                    result = true;
                }
            }
            return result;
        }
        private static bool functionIsValidNamedDesignator(string[] tokens)
        {
            bool result = false;
            // The rules match the digit form, but the token is matched without regard to case by
            // uppercasing it against the function names.
            if (argumentTranslation.ContainsKey(tokens[(int)parameter.arg1].ToUpper()))
            {
                if (tokens[(int)parameter.arg1].ToUpper().Equals(function.injectorPosition.ToString().ToUpper()))
                {
                    if ((tokens.Count() == ParameterCount) && 
                        common.valid_Single_Digit.IsMatch(tokens[(int)parameter.injPosArg2]))
                    {
                        int digit = Int32.Parse(tokens[(int)parameter.injPosArg2]);
                        if (localCopyInjectorCount > 0)
                        {
                            result = common.inRange(digit, 0, localCopyInjectorCount);
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion

        protected override string AnalyzeInstrumentResponse()
        {
            // An error reply is only logged, using the decoded error text when an error code is
            // found and otherwise the raw reply with carriage returns removed; no stored value
            // changes.
            if (common.rgxErrorResponse.IsMatch(ResponseAsReceived))
            {
                string reportedError = string.Empty;
                Match errorCodeIdentified;
                if ((errorCodeIdentified = common.errCodeCapture.Match(ResponseAsReceived)).Success)
                {
                    reportedError = common.ErrorText(errorCodeIdentified);
                }
                else
                {
                    reportedError = common.CR_digraph.Replace(ResponseAsReceived, string.Empty);
                }
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("\nInstrument reports a GETDVCPARAM error ...\n\"" +
                    reportedError + "\"");
            }
            else if(common.InjectorCount.IsMatch(CommandAsTransmitted))
            {
                // Which reply this is comes from the transmitted text, not from the reply. For the
                // count query the numeric group is stored both on the instrument state and in the
                // static copy the validators read.
                Match injCntResult;
                if ((injCntResult = common.numericMachineResponse.Match(ResponseAsReceived)).Success)
                {
                    Autosampler.p7x00_DLL.instSpecific.injectorCount = localCopyInjectorCount = Int32.Parse(injCntResult.Groups["numeric"].Value);
                }
            }
            else if (common.InjectorPosition.IsMatch(CommandAsTransmitted))
            {
                MatchCollection capturedValues;
                int index = (capturedValues = common.GetPosResult.Matches(ResponseAsReceived)).Count;
                // Exactly MAX.Axes_XYZ values are required, and each is scaled by
                // MUL_for_eMinus5_To_eMinus6_scalar into the matching slot of
                // injectorPortPosition. Any other count is logged and the stored position is left
                // as it was.
                if( index == MAX.Axes_XYZ)
                {
                    index = 0;
                    foreach( Match capturedValue in capturedValues)
                    {
                        Autosampler.p7x00_DLL.instSpecific.injectorPortPosition[index] =
                            Int32.Parse(capturedValue.Groups["numericVal"].Value) *
                            ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar;
                        index++;
                    }
                }
                else
                {
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                        "GETDVCPARAM: token cnt failure in response Analysis. TokenCnt: " +
                        index.ToString() );
                }
            }
            else if (common.HardwareConfig.IsMatch(CommandAsTransmitted))
            {
                char[] toRemove = { ',' };
                // Drops the reply's final character (the terminator, for a reply ending in a
                // carriage return), then splits on commas with empty fields removed.
                string[] parameterMembers = ResponseAsReceived.Substring(0, 
                    ResponseAsReceived.Length - 1).Split(toRemove, 
                    StringSplitOptions.RemoveEmptyEntries);
                // A fresh dictionary is built each time, so no earlier configuration lingers.
                // Fields are keyed in parameterIndex order, so 1,0,... gives AuxIOType_0 = 1 and
                // NMR7600_1 = 0. A field past the last name is keyed by its number, because an
                // undefined enum value prints as digits.
                Autosampler.p7x00_DLL.instSpecific.HW_Configuration = new Dictionary<string, string>();

                int cmdHWindex = (int)parameterIndex.AuxIOType_0;
                foreach( string parameter in parameterMembers)
                {
                    Autosampler.p7x00_DLL.instSpecific.HW_Configuration.Add(
                        ((parameterIndex)cmdHWindex++).ToString(), parameter );
                }
                // The flags read the dictionary just filled, so they must come after it. Each call
                // passes this command's own ASX_7000 as UI_ptr.
                Autosampler.Is_NMR_7600 = Is_NMR_7600(Autosampler);
                Autosampler.Is_AUX_PUMP =Is_AUX_PUMP(Autosampler);
                Autosampler.Is_VELVIVEL_BOD =Is_VELVIVEL_BOD(Autosampler);
                Autosampler.Is_XY_ONLY = Is_XY_ONLY(Autosampler);
                Autosampler.Is_HOME_ON_RESET = Is_HOME_ON_RESET(Autosampler);
                Autosampler.Is_OBRINIX_7100 = Is_OBRINIX_7100(Autosampler);
                Autosampler.GripperOrIOcardAboard = GripperOrIOcardAboard(Autosampler);
            } // end of else if(common.HardwareConfig.IsMatch(CommandAsTransmitted))
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }

        /// <summary>
        /// A missing or non-numeric AuxIOType_0 field gives false.
        /// </summary>
        internal bool GripperOrIOcardAboard(ASX_7000 UI_ptr)
        {
            string result = string.Empty;
            bool retStatus = false;
            int ret;

            if ((UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(
                parameterIndex.AuxIOType_0.ToString(), out result)) && 
                Int32.TryParse(result, out ret))
            {
                // Only the gripper type (1) and the generic I/O type (2) count as aboard. No card
                // (0) and Obrinix (3) do not.
                retStatus = common.inRange(ret, (int)AuxIO_ReturnValue.Gripper_IO_1, 
                    (int)AuxIO_ReturnValue.Generic_IO_2 );
            }
            return retStatus;
        }

        /// <summary>
        /// True only when NMR7600_1 exists and equals IsPresent exactly; the other Is_ checks
        /// follow the same pattern for their own field.
        /// </summary>
        internal bool Is_NMR_7600(ASX_7000 UI_ptr)
        {
            string result = String.Empty;
            bool retStatus = false;
            if (UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(parameterIndex.NMR7600_1.ToString(), out result))
            {
                retStatus = result.Equals(IsPresent);
            }
            return retStatus;
        }

        internal bool Is_AUX_PUMP(ASX_7000 UI_ptr)
        {
            string result = String.Empty;
            // A failed TryGetValue sets result to null, and the null test turns that into false.
            UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(parameterIndex.AuxPump_2.ToString(), out result);

            return  result == null ? false : result.Equals(IsPresent) ;
        }

        internal bool Is_VELVIVEL_BOD(ASX_7000 UI_ptr)
        {
            string result = String.Empty;
            bool retStatus = false;
            if (UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(parameterIndex.VelviVelBOD_3.ToString(), out result))
            {
                retStatus = result.Equals(IsPresent);
            }
            return retStatus;
        }

        internal bool Is_XY_ONLY(ASX_7000 UI_ptr)
        {
            string result = String.Empty;
            bool retStatus = false;
            if (UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(parameterIndex.XY_ONLY_Autosampler_4.ToString(), out result))
            {
                retStatus = result.Equals(IsPresent);
            }
            return retStatus;
        }

        internal bool Is_HOME_ON_RESET(ASX_7000 UI_ptr)
        {
            string result = String.Empty;
            bool retStatus = false;
            if (UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(parameterIndex.HomeOnReset_5.ToString(), out result))
            {
                retStatus = result.Equals(IsPresent);
            }
            return retStatus;
        }

        internal bool Is_OBRINIX_7100(ASX_7000 UI_ptr)
        {
            string result = String.Empty;
            bool retStatus = false;
            if(UI_ptr.p7x00_DLL.instSpecific.HW_Configuration.TryGetValue(parameterIndex.Obrinix7100_7.ToString(), out result))
            {
                retStatus = result.Equals(IsPresent);
            }
            return retStatus;
        }
    }
}

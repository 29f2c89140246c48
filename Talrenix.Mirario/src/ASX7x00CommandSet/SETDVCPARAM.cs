/*
 * Sets a device parameter on the instrument. The function token, either the name SetInjOffset in
 * any case or the code "8", is turned into the code through argumentTranslation. Validation checks
 * the injector index against the configured injector count and, when the name is used, requires x,
 * y and z to be digits. SubmitForTransmission sends "DEVICEPARAM=code-injector-x-y-z\r", and a
 * numbered error reply is turned into text and logged.
 */
using System;
using System.Collections.Generic;

using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.RS232Comm;
using System.Text.RegularExpressions;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class SETDVCPARAM : InstCommand
    {
        internal const string ALIAS = "SETDEVICEPARAM";
        internal static int ParameterCount { get { return (int)parameter.count; } }

        /// <summary>
        /// Slots are indexed by the parameter enum.
        /// </summary>
        private string[] argument = new string[6];//6 parameters
        /// <summary>
        /// A single entry maps "SETINJOFFSET" to "8". Lookups use the upper-cased token, so the
        /// name matches in any case.
        /// </summary>
        static Dictionary<string, string> argumentTranslation = new Dictionary<string, string> { { function.SetInjOffset.ToString().ToUpper(), @"8" } };
        string translationProduct;

        internal enum function { SetInjOffset, count }

        internal SETDVCPARAM(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)            
        {
            // The name yields "8" through TryGetValue, and a token that is already "8" is taken as
            // it is.
            if (!argumentTranslation.TryGetValue(tokens[(int)parameter.function].ToUpper(), out translationProduct) &&
                argumentTranslation.ContainsValue(tokens[(int)parameter.function].ToUpper()))
                translationProduct = tokens[(int)parameter.function].ToUpper();
            argument[(int)parameter.function] = tokens[(int)parameter.function];
            argument[(int)parameter.injector_0TO3] = tokens[(int)parameter.injector_0TO3];
            argument[(int)parameter.x] = tokens[(int)parameter.x];
            argument[(int)parameter.y] = tokens[(int)parameter.y];
            argument[(int)parameter.z] = tokens[(int)parameter.z];
            if (tokens.Length == ParameterCount)
                argument[(int)parameter.name] = tokens[(int)parameter.name];
            queueForTransmission = Autosampler.p7x00_DLL.pComm.insertNewCmd;
        }


        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 autosampler, string[] tokens)
        {
            bool conditionsMet = false;
            int injectorConfigured;
            if (tokens.Length == ParameterCount)
            {                
                // The function token must be either the dictionary key or its value.
                if ((argumentTranslation.ContainsKey(tokens[(int)parameter.function].ToUpper()) ||
                     argumentTranslation.ContainsValue(tokens[(int)parameter.function].ToUpper()))) //check for SETINJOFFSET -or- 8
                {
                    if (tokens[(int)parameter.function].ToUpper().Equals(function.SetInjOffset.ToString().ToUpper()) ||
                        tokens[(int)parameter.function].Equals("8"))
                    {
                        // At least one injector must be configured, and the injector digit must
                        // pass common.inRange against 0 and injectorCount; with two injectors, "1"
                        // passes.
                        if (((injectorConfigured = autosampler.injectorCount) > 0) &&
                            (common.valid_Single_Digit.IsMatch(tokens[(int)parameter.injector_0TO3])))
                            conditionsMet = common.inRange(Int32.Parse(tokens[(int)parameter.injector_0TO3]), 0, injectorConfigured);
                    }
                    else
                        conditionsMet = true;
                }
                // x, y and z are checked as digits only when the function was given by name; a
                // token of "8" is not a key, so this check is skipped.
                if (conditionsMet)
                    if (argumentTranslation.ContainsKey(tokens[(int)parameter.function].ToUpper()))
                    {
                        if (common.one_to_ten_digits.IsMatch(tokens[(int)parameter.x]) &&
                            common.one_to_ten_digits.IsMatch(tokens[(int)parameter.y]) &&
                            common.one_to_ten_digits.IsMatch(tokens[(int)parameter.z]))
                        {
                            conditionsMet = true;
                        }
                        else
                            conditionsMet = false;
                    }
            }

            return conditionsMet;
        }
        internal enum parameter
        {
            name,
            function,
            injector_0TO3,
            x,
            y,
            z,
            count
        }

        internal override void SubmitForTransmission()
        {
            // For example, "SETDEVICEPARAM SetInjOffset 1 100 200 300" gives
            // "DEVICEPARAM=8-1-100-200-300\r".
            CommandAsTransmitted = @"DEVICEPARAM=" + this.translationProduct +
                                        @"-" + this.argument[(int)parameter.injector_0TO3] +
                                        @"-" + this.argument[(int)parameter.x] +
                                        @"-" + this.argument[(int)parameter.y] +
                                        @"-" + this.argument[(int)parameter.z] + "\r";
            queueForTransmission(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            Match rgxErr_Match;
            string errString = string.Empty;

            // Replies that do not match the error pattern are not logged.
            if (common.rgxErrorResponse.IsMatch(ResponseAsReceived)) 
            {
                // A numeric error code is translated through ErrorText; if there is none, the
                // raw reply with CR removed is logged.
                if ((rgxErr_Match = common.errCodeCapture.Match(ResponseAsReceived)).Success)
                    errString = common.ErrorText(rgxErr_Match);
                else
                    errString = common.CR_digraph.Replace(ResponseAsReceived, string.Empty);
                Autosampler.p7x00_DLL.events.sequesterCallToLogger("\nInstrument reports a GETPOS error ...\n\"" + errString + "\"");                                            
            }
            AnalysisCompleted = true;            
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

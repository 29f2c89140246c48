/*
 * Moves to an injector port, optionally to a given Z depth. Validation accepts two or three tokens
 * and checks the port against acceptable_7K_PortNos. A Z token must be digits; it is divided by
 * the scaling scalar and must not exceed the injector port's Z position. SubmitForTransmission
 * sends "MOV_INJ=port\r" or "MOV_INJ=port-z\r" with a GETPOS chained after it.
 */
using System;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class MOV_INJ : InstCommand
    {
        internal const string ALIAS = "MOV_INJ";
        internal static int ParameterCount { get { return (int)parameter.count; } }

        string portno = string.Empty;
        string z_Arg = string.Empty;

        internal MOV_INJ(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            // With three tokens the third is the depth; with two tokens z_Arg stays empty and the
            // transmitted command leaves it out.
            z_Arg = (tokens.Length == ParameterCount
                        ? tokens[(int)parameter.OPTIONAL_z]
                        : string.Empty);

            portno = tokens[(int)parameter.portno];
        }

        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UsrIntfc, string[] tokens)
        {
            bool conditionsMet = false;

            // The token count must pass common.inRange against ParameterCount - 1 and
            // ParameterCount, that is, 2 and 3.
            if (common.inRange(tokens.Length, ParameterCount - 1, ParameterCount) &&
                common.acceptable_7K_PortNos.IsMatch(tokens[(int)parameter.portno]))
            {
                if (tokens.Length == ParameterCount)
                {
                    if (common.one_to_ten_digits.IsMatch(tokens[(int)parameter.OPTIONAL_z]))
                    {
                        // The converted depth is written back into the caller's token array, so
                        // any later reader of that same array sees the divided value rather than
                        // the typed one.
                        tokens[(int)parameter.OPTIONAL_z] = (Int32.Parse(tokens[(int)parameter.OPTIONAL_z]) /
                            TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar).ToString();
                        // The command is accepted when the converted depth is not greater than
                        // injectorPortPosition.Z.
                        conditionsMet = !(UsrIntfc.p7x00_DLL.instSpecific.injectorPortPosition.Z < Int32.Parse(tokens[(int)parameter.OPTIONAL_z]));
                    }
                }
                else if (tokens.Length == ParameterCount - 1)
                {
                    // Without a depth, a matching port alone is enough.
                    conditionsMet = true;
                }
            }
            return conditionsMet;
        }


        enum parameter
        {
            name,
            portno,
            OPTIONAL_z,
            count
        }

        
        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "=";
            // The dash and depth are added only when z_Arg is non-empty; port 2 with depth 500
            // gives "MOV_INJ=2-500\r".
            CommandAsTransmitted +=
                portno + (string.IsNullOrEmpty(z_Arg) ? "\r" : "-" + z_Arg + "\r");

            //override Transmission with a followON GETPOS
            InstCommand gpCmd = new GETPOS(Autosampler, GETPOS_tokens);
            chainTo(gpCmd);
            gpCmd.CommandAsTransmitted = "GETPOS\r";
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Moves the instrument to absolute X, Y, Z and W coordinates. Validation requires five tokens and
 * leaves the range check to the Scaling object's HRABS extents comparison. The constructor keeps
 * the tokens after the name, and SubmitForTransmission sends "HRABS=x-y-z-w\r" with a GETPOS
 * chained after it. On an OK reply the coordinates are read back from the sent text, scaled and
 * written into the shared instrument position; an error reply is logged.
 */
using System;
using System.Linq;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class HRABS : InstCommand
    {
        internal const string ALIAS = "HRABS";
        string[] xyz_Args;
        internal static int ParameterCount { get { return (int)parameter.count; } }

        internal HRABS(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[0], UI_ptr)
        {
            System.Collections.Generic.List<string> xyz_arglist = new System.Collections.Generic.List<string>();
            // Collects every token after the name; validation admits only five tokens, so four
            // coordinates are kept.
            for (int i = (int)parameter.x; i < tokens.Length; i++)
                xyz_arglist.Add(tokens[i]);
            xyz_Args = xyz_arglist.ToArray();

            // The reply ends at either "Error:" or "OK:" followed by a carriage return.
            terminatingRegex = new System.Text.RegularExpressions.Regex("Error:\\r|OK:\\r");
        }


        internal static bool validCommandElements(string[] tokens, Talrenix.Mirario.ASX_7000 UsrIntfc)
        {
            bool conditionsMet = false;
            if (tokens.Length == ParameterCount)
                conditionsMet = UsrIntfc.p7x00_DLL.Scaling.comparesFavorablyTo_HRABS_Extents(tokens, UsrIntfc);

            return conditionsMet;
        }


        enum parameter
        {
            name,
            x,
            y,
            z,
            w,
            count
        }


        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "="; // "HRABS="

            int i = 0;
            // Coordinates are joined with dashes and the last one ends with a carriage return;
            // {"100","200","300","0"} gives "HRABS=100-200-300-0\r".
            for (; i < xyz_Args.Count() - 1; i++)
                CommandAsTransmitted += xyz_Args[i] + "-";

            CommandAsTransmitted += xyz_Args[i] + "\r";

            //override Transmission with a followON GETPOS
            InstCommand gpCmd = new GETPOS(Autosampler, GETPOS_tokens);
            chainTo(gpCmd);
            gpCmd.CommandAsTransmitted = "GETPOS\r";
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            string[] xyzCoords;
            if (!ASX_7x00ResponseIndicates_ERROR())
            {
                // OK:\r
                if (ResponseAsReceived.StartsWith("OK:"))
                {
                    // The new position is taken from the command as transmitted, not from the
                    // reply, split with CmdToTokens.
                    xyzCoords = TALRENIX.Mirario.ASX7x00Common.common.CmdToTokens.Split(CommandAsTransmitted);

                    // Position is updated only when the split yields exactly five parts. X, Y and
                    // Z are each multiplied by the scaling scalar, and W is not stored.
                    if (xyzCoords.Length == HRABS.ParameterCount)
                    {
                        Autosampler.p7x00_DLL.instSpecific.instPosition.Set_X(
                            Int32.Parse(xyzCoords[(int)parameter.x]) * TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar);
                        Autosampler.p7x00_DLL.instSpecific.instPosition.Set_Y(
                            Int32.Parse(xyzCoords[(int)parameter.y]) * TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar);
                        Autosampler.p7x00_DLL.instSpecific.instPosition.Set_Z(
                            Int32.Parse(xyzCoords[(int)parameter.z]) * TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar);
                    }
                }
            }
            else
            {
                if (Autosampler.p7x00_DLL.events.logger != null)
                {
                    // The log entry is logger message 3, then the sent command, then logger
                    // message 1.
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                        Talrenix.Mirario.ASX_7000.loggerMessages[3] + CommandAsTransmitted + Talrenix.Mirario.ASX_7000.loggerMessages[1]);
                }
            }
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }

    }
}

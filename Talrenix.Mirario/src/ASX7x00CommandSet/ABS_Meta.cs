/*
 * Builds an absolute-move command from tokens holding a name and then x, y, z and w values,
 * scaling each axis value by adding a per-axis rounding offset, multiplying by a per-axis factor
 * and truncating to an integer. validCommandElements checks a token array against count, w-axis
 * and extent rules. The constructor scales the values with the device-specific factors and sets
 * the reply pattern. SubmitForTransmission formats and queues the command, and
 * AnalyzeInstrumentResponse handles the reply.
 */
namespace TALRENIX.Mirario.ASX7x00CommandSet {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Talrenix.Mirario;
    using TALRENIX.Mirario.ASX7x00Common;


    public class ABS_Meta : InstCommand {
        internal const string ALIAS = "ABSOLUTEMOVE";

        /// <summary>
        /// Token positions; count (5) is the exact token count validCommandElements requires.
        /// </summary>
        internal enum parameter { name = 0, x = 1, y = 2, z = 3, w = 4, count = 5 };
        static string  zero = "0";

        string[] xyz_Args;
        ASX_7000 dvcType;
        internal static Int32 ParameterCount { get { return (Int32)parameter.count; } }


        // Scale user entry values according to settings.
        internal ABS_Meta(ASX_7000 UI_ptr, string[] tokens) : base(tokens[(Int32)parameter.name], UI_ptr) {
            List<string> Cmd_pars = new List<string>();
            int scaledValue;
            int axisIdx = 0;
            double[] rounders = UI_ptr.p7x00_DLL.Scaling.metaRounding;
            int[] factors = UI_ptr.dvcSpecificMetaMotionScaling;
            dvcType = UI_ptr;

            // Every token after the name is scaled with no length check, so more tokens than the
            // rounders or factors arrays hold would throw here.
            for (int i = (Int32)parameter.x; i < tokens.Length; i++) {
                // For example, "1.2" with rounder 0.05 and factor 100 gives (1.25)*100 = 125; the
                // int cast truncates toward zero, and a non-numeric token makes Double.Parse
                // throw.
                scaledValue = (int)((Double.Parse(tokens[i]) + rounders[axisIdx]) * factors[axisIdx]);
                Cmd_pars.Add(scaledValue.ToString());
                axisIdx++;
            }
            xyz_Args = Cmd_pars.ToArray();
            terminatingRegex = new Regex("Error:\r|OK:\r");
        }


        // Determine if tokens obtained by splitting described a valid command.
        // Confirm tokens describe a word sequence for which a command object may be created without error
        internal static bool validCommandElements(string[] tokens, ASX_7000 UI_ptr) {
            bool validCmd = false;
            string[] scaledTokens;
            int axisIdx = 0;
            int scaledValue;
            double[] rounders = UI_ptr.p7x00_DLL.Scaling.metaRounding;
            // Validation scales with the mmTO_verNoCompliantHRABS table, not the
            // dvcSpecificMetaMotionScaling table the constructor uses.
            int[] factors = UI_ptr.p7x00_DLL.Scaling.mmTO_verNoCompliantHRABS;

            if(tokens.Length == ABS_Meta.ParameterCount) {
                // Slot 0 stays empty and slots 1 to 4 receive the scaled axes, matching the
                // parameter positions.
                scaledTokens = new String[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
                for (int i = (Int32)parameter.x; i < tokens.Length; i++) {
                    scaledValue = (int)((Double.Parse(tokens[i]) + rounders[axisIdx]) * factors[axisIdx]);
                    scaledTokens[i] = scaledValue.ToString();
                    axisIdx++;
                }
                // The match is an exact string compare, so a w of "0.0" counts as nonzero and
                // passes only when a W axis is installed.
                if (tokens[(Int32)parameter.w].Equals(zero) || UI_ptr.W_axis_installed) {
                    validCmd = UI_ptr.p7x00_DLL.Scaling.comparesFavorablyTo_HRABS_Extents(scaledTokens, UI_ptr);
                }
            }
            return validCmd;
        }


        
        internal override void SubmitForTransmission() {
            CommandAsTransmitted = dvcType.MetaCmdName + "=";

            int arg_number = 0;
            // Arguments are joined by '-', e.g. 125, 300, 40, 0 gives
            // "<MetaCmdName>=125-300-40-0\r".
            for (; arg_number < (xyz_Args.Count() - 1); arg_number++) {
                CommandAsTransmitted += xyz_Args[arg_number] + "-";
            }
            CommandAsTransmitted += xyz_Args[arg_number] + '\r';
            InstCommand getPositionQuery;
            // A position query is set up as a follow-on before this command itself is queued.
            dvcType.FollowOn_Procedure(this, out getPositionQuery, this.GETPOS_tokens);
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse() {

            if (!ASX_7x00ResponseIndicates_ERROR()) {
                // Position handling runs only for an "OK:" reply when the transmitted text splits
                // back into five tokens.
                if (ResponseAsReceived.StartsWith("OK:") && common.CmdToTokens.Split(CommandAsTransmitted).Length == ABS_Meta.ParameterCount) {
                    dvcType.MetaABS_InstPosition(this);
                }
            } else if (Autosampler.p7x00_DLL.events.logger != null) {
                Autosampler.p7x00_DLL.events.sequesterCallToLogger(ASX_7000.loggerMessages[0] + CommandAsTransmitted + ASX_7000.loggerMessages[1]);
            }
            // Set on both the success and the error path.
            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

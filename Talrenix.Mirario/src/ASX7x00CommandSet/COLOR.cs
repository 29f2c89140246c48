/*
 * Sends an RGB color to the instrument. validCommandElements requires four tokens: "COLOR"
 * followed by three numeric components. The constructor parses those components into RGB, and
 * SubmitForTransmission joins them with dashes into "COLOR-r-g-b\r" before queuing. A reply that
 * does not begin with "OK:" raises an error message showing the command as sent and the reply.
 */
using System;
using System.Linq;
using TALRENIX.Mirario.ASX7x00Common;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class COLOR : InstCommand
    {
        internal const string ALIAS = "COLOR";
        internal static int ParameterCount { get { return requiredParameterCount; } }
        static int requiredParameterCount = (int)parameter.count;
        /// <summary>
        /// Red, green and blue in that order, filled from tokens 1 to 3.
        /// </summary>
        int[] RGB = new int[3];

        internal COLOR(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)            
            : base(tokens[0], UI_ptr)
        {
            System.Collections.Generic.List<string> rgb_arglist = new System.Collections.Generic.List<string>();

            // Subtracting parameter.r maps token indexes 1..3 onto RGB indexes 0..2.
            for (int i = (int)parameter.r; i < (int)parameter.count; i++)
                RGB[i - (int)parameter.r] = Int32.Parse(tokens[i]);
        }


        internal static bool validCommandElements(string[] tokens)
        {
            bool conditionsMet = false;
            int cntr, rgbNdx;
            int zeroesCnt = 0;

            if ((tokens.Length == requiredParameterCount) &&
                (tokens[(int)parameter.name].Equals("COLOR")))
            {
                rgbNdx = (int)parameter.r;
                // The tokens pass only if this loop runs to the end, because any break leaves
                // rgbNdx short of parameter.count. A zero skips the range check, but a third zero
                // breaks, so "COLOR 0 0 0" is rejected and "COLOR 0 0 5" is accepted.
                for (; rgbNdx < (int)parameter.count; rgbNdx++)
                {
                    // Each component must match the SpeedCnt pattern before it is parsed.
                    if (!common.SpeedCnt.IsMatch(tokens[rgbNdx]))
                        break;
                    if ((cntr = Int32.Parse(tokens[rgbNdx])) == 0)
                    {
                        if (++zeroesCnt == 3)
                            break;
                        else
                            continue;
                    }
                    // Nonzero components must pass common.inRange against 0 and 255.
                    if (!common.inRange(cntr, 0, 255))
                        break;                    
                }
                if (rgbNdx == (int)parameter.count)
                    conditionsMet = true;
            }
            return conditionsMet;
        }


        enum parameter
        {
            name,
            r,
            g,
            b,
            count
        }
        

        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "-"; // "COLOR-"

            int i = 0;
            // Every component except the last is followed by a dash, and the last one by a
            // carriage return; RGB {10,20,30} gives "COLOR-10-20-30\r".
            for (; i < RGB.Count() - 1; i++)
                CommandAsTransmitted += RGB[i] + "-";

            CommandAsTransmitted += RGB[i] + "\r";

            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }


        protected override string AnalyzeInstrumentResponse()
        {
            // The dialog text is outbound message 15 followed by the sent command and the reply,
            // and the title is "E R R O R  msg".
            if (!ResponseAsReceived.StartsWith("OK:"))
                Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                    new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[15] + CommandAsTransmitted + "\n" + ResponseAsReceived, "E R R O R  msg", 10 });

            AnalysisCompleted = true;

            return instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Reads back the stored XYZ position of one injector port. The port number is validated against
 * the ASX_7000's injector count and sent as NAME=port. A three-field reply is scaled axis by axis
 * and saved both in the per-port array and as the current injector-port position.
 */
using System;
using System.Text.RegularExpressions;
using Parallel = System.Threading.Tasks.Parallel;
using System.Timers;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using ASX7x00Common;
    using RS232Comm;
    using Talrenix.Mirario;
    using Positioning;

    public class GETINJO : InstCommand
    {
        internal const string ALIAS = "GETINJO";
        internal enum parameter { name, injPort, count }
        static internal int ParameterCount { get { return 2; } }

        private string injectorPort;

        internal GETINJO(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr) //First call base constructor
        {
            // The port is kept as text; AnalyzeInstrumentResponse parses it again to use as the
            // array index.
            injectorPort = tokens[(int)parameter.injPort];
            queueForTransmission = new transmissionQueueDelegate(Autosampler.p7x00_DLL.pComm.insertNewCmd);
        }

        internal override void SubmitForTransmission()
        {
            CommandAsTransmitted = CmdName + "=" + injectorPort + "\r";
            queueForTransmission(this);
        }

        internal static bool validCommandElements(ASX_7000 autosampler, string[] tokens)
        {
            bool result = false;
            int injectorCount = autosampler.injectorCount;
            if ((tokens.Length == GETINJO.ParameterCount) &&
                (common.valid_Single_Digit.IsMatch(tokens[(int)GETINJO.parameter.injPort])))
            {
                // Only a single digit is allowed, so ports 0 to 9 at most, further limited by
                // common.inRange against autosampler.injectorCount.
                result = (common.inRange(Int32.Parse(tokens[(int)GETINJO.parameter.injPort]), 0,
                    injectorCount));
            }

            return result;
        }


        protected override string AnalyzeInstrumentResponse()
        {
            int[] scalars = ASX7x00.Scaling.scaling.InjectorPortScaling;
            // Fields are split on a comma plus optional whitespace. Int32.Parse accepts
            // surrounding whitespace, so a trailing carriage return on the last field still
            // parses.
            string[] fromInstrument = Regex.Split(ResponseAsReceived, @",\s*");
            int[] destination = new int[fromInstrument.Length];

            if (ASX_7x00ResponseIndicates_ERROR())
            {
                Autosampler.protectedLoggerCall("GETINJO response indicates error. Cmd: " + CommandAsTransmitted);
            }
            else if (destination.Length == 3)
            {
                // A reply 10, 20, 30 becomes 10*scalars[0], 20*scalars[1] and 30*scalars[2]. The
                // stored array entry is then also assigned to injectorPortPosition.
                destination[0] = Int32.Parse(fromInstrument[0]) * scalars[0];
                destination[1] = Int32.Parse(fromInstrument[1]) * scalars[1];
                destination[2] = Int32.Parse(fromInstrument[2]) * scalars[2];
                Autosampler.p7x00_DLL.instSpecific.arrayOfInjectorPositions[Int32.Parse(injectorPort)] =
                    new Position(destination);
                Autosampler.p7x00_DLL.instSpecific.injectorPortPosition =
                    Autosampler.p7x00_DLL.instSpecific.arrayOfInjectorPositions[Int32.Parse(injectorPort)];
            }
            else
            {
                // Any field count other than three is logged, and no position is stored.
                Autosampler.protectedLoggerCall("GETINJO System error: injectorXYZ.Length is " +
                    destination.Length.ToString());
            }

            AnalysisCompleted = true;
            return instanceAppropriate_SerialPortResponse();
        }
    }
}

/*
 * Opens or closes the gripper. The position is taken either as a numeric token or as open/close,
 * which maps to 0 or 1, and it is sent as NAME=value. Validation refuses the command unless the
 * ASX_7000 reports a gripper or I/O card, a flag that GETDVCPARAM sets from the hardware
 * configuration.
 */
using System;
using System.Text.RegularExpressions;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    using ASX7x00Common;
    using RS232Comm;
    using Talrenix.Mirario;

    public class Gripper : InstCommand
    {
        internal const string ALIAS = "GRP";
        static internal int ParameterCount { get { return 2; } }

        internal enum gripperState { open, close, count }

        internal enum parameter { name, gripperPosition, count }

        /// <summary>
        /// The pattern is anchored, so only a token that is exactly "open" or "close" passes.
        /// Enum.Parse then needs an exact enum name.
        /// </summary>
        static Regex acceptableMnemonicForm =
            new Regex("^(" + gripperState.open.ToString() + "|" +
                gripperState.close.ToString() + ")$");

        string assumeThePosition_Perp;

        internal Gripper(ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
            // A numeric token is used unchanged and the mnemonic test is skipped. Otherwise open
            // gives 0 and close gives 1, and a token matching neither leaves the field null.
            if (common.Dir_Numeric.IsMatch(tokens[(int)parameter.gripperPosition]))
            {
                assumeThePosition_Perp = tokens[(int)parameter.gripperPosition];
                return;
            }
            if (acceptableMnemonicForm.IsMatch(tokens[(int)parameter.gripperPosition]))
            {
                assumeThePosition_Perp = ((int)Enum.Parse(
                    typeof(gripperState), tokens[(int)parameter.gripperPosition])).ToString();
            }
        }

        internal static bool validCommandElements(ASX_7000 UI_ptr, string[] tokens)
        {
            bool result = false;
            // The hardware check comes first, so without it even a well-formed position is
            // rejected.
            if( UI_ptr.GripperOrIOcardAboard)
            {
                if( (tokens.Length == Gripper.ParameterCount)&&
                    ( common.Dir_Numeric.IsMatch( tokens[(int)Gripper.parameter.gripperPosition] ) ||
                    (acceptableMnemonicForm.IsMatch( tokens[(int)Gripper.parameter.gripperPosition] ) ) ) )
                {
                    result = true;
                }
            }
            return result;
        }

        internal override void SubmitForTransmission()
        {
            // When no position was set, only the log message is produced, and CommandAsTransmitted
            // is not rewritten before the command is queued.
            if (!string.IsNullOrEmpty(assumeThePosition_Perp))
            {
                CommandAsTransmitted = this.CmdName + "=" +
                    assumeThePosition_Perp + "\r";
            }
            else
            {
                if( Autosampler.p7x00_DLL.events.logger != null )
                {
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger("Gripper command FORMAT failure");
                }
            }
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
            // Because the position is cleared after queuing, the same instance submitted again
            // takes the format-failure path.
            assumeThePosition_Perp = string.Empty;
            return;
        }
    }
}

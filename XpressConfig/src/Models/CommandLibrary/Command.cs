using System;
using System.Text.RegularExpressions;
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    /// <summary>
    /// Base class for device commands. It sets the default terminator, the timeout and the check
    /// that a reply means success.
    /// </summary>
    public abstract class Command
    {
        public enum CommandType { Action, Advance, Informative, Pass };
        public enum MsgPriority { user, log, service, fatal };

        private const string CARRIAGE_RETURN = "\r";
        private string _terminator = CARRIAGE_RETURN;
        private const string ADVANCE_TO_NEXT_MACRO_STMNT = ">";
        private Regex errorPattern;
        private const string ERROR_PATTERN = @"Error:\d+ .*";

        // Most commands wait 10 seconds, most complete in under a second. 
        // Some are excessivley lengthy and need to wait much longer.
        private int waitForCmdReturn;

        // This "-" delimiter shall separate arguments to a command 
        internal const string EXPECTED_ACTION_RESP = "OK:";
        internal const string DELIM = "-";

        public abstract string Name { get; }
        public abstract string Description { get; }
        public virtual string Terminator { get { return _terminator; } }
        public virtual int WaitForCmdReturn { get { return waitForCmdReturn; } set { waitForCmdReturn = value; } }
        public CommandType CmdType { get; protected set; }
        public virtual bool HasArgs { get { return false; } }
        public MsgPriority MessagePriority { get; set; }
        public string HWResponse { get; set; }
        public virtual string FullCmdName { get; protected set; }
        public bool ResponseSuccess { get; set; }
        public static bool CommunicationFailure { get; set; }
        public static bool NewDeviceParamsSet { get; set; }
        public static string DeviceParams { get; set; }

        public Command(CommandType cmdType)
        {
            CmdType = cmdType;
            FullCmdName = Name;
            MessagePriority = MsgPriority.log;
            // A 10-second default. Subclasses or callers can raise it for slow commands.
            WaitForCmdReturn = 10 * 1000;
        }

        /// <summary>
        /// Checks for a defined response string from the command and reports the status of the command
        /// </summary>
        /// <param name="response">Returned response string from command</param>
        /// <param name="msg">full cmd name and response to post</param>
        /// <returns>If response is valid passes true, otherwise false</returns>
        internal virtual bool ReviewCmdResponse(string response, out string msg)
        {
            msg = string.Empty;
            // The default success check requires the trimmed reply to be exactly ">".
            return ResponseSuccess = response.Trim() == ADVANCE_TO_NEXT_MACRO_STMNT;
        }

        internal bool ResponseErrorCheck(string response, out string msg)
        {
            // by default msg is empty string so log file only gets a pass/fail
            msg = string.Empty;

            // The result of Trim is discarded, so the checks below see the untrimmed reply. A
            // reply of whitespace only is still caught by IsNullOrWhiteSpace.
            response.Trim();

            errorPattern = new Regex(ERROR_PATTERN);
            // Matches text such as "Error:12 something" anywhere in the reply. A blank reply is
            // treated as a failure too.
            if (errorPattern.IsMatch(response) || string.IsNullOrWhiteSpace(response))
            {
                // build informative text to log
                msg = this.FullCmdName + ": " + response;
                // Only a reply that is exactly empty gets the timeout wording. A whitespace-only
                // reply logs the raw response instead.
                if (response.Equals(string.Empty))
                {
                    msg = this.FullCmdName + ": " + Resources.Communication_Error + ", hardware failed to respond in time.";
                }
                return false;
            }
            return true;
        }

        internal void CommunicationAlive(string response)
        {
            string message;
            // Shared by all commands, so the most recent check decides the communication state for
            // all of them.
            CommunicationFailure = (string.IsNullOrWhiteSpace(response) || !ResponseErrorCheck(response, out message));
        }
    }
}

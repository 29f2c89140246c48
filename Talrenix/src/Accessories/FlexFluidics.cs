/*
 * Drives a syringe pump accessory over the shared hardware link by sending text commands such as
 * SYR_GET_POS or SYR_ABS-<volume> and reading back a text reply. Every public method goes through
 * one of two private helpers. Each helper writes the command on a worker thread, publishes a
 * message describing the command and reply to listeners through HardwareComs, and then returns
 * either the raw reply or a success flag. The numeric query methods parse the reply themselves;
 * when parsing fails, they set the inherited error flag and return -1. Commands are only sent
 * while the port is open and the link is not flagged busy.
 */
using Talrenix.Accessories.Data;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Communication;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Talrenix.Accessories
{
    public class FlexFluidics : Accessory, IFlexFluidics
    {
        #region Data Fields
        /// <summary>
        /// Holds the most recently published message; each helper call replaces it before driving
        /// it to listeners.
        /// </summary>
        FlexFluidicsMessageEventArgs FlexFluidicsMessageEventArgs;
        readonly FlexFluidicsData FlexFluidicsData;
        #endregion

        internal FlexFluidics(HardwareComs hardwareComs) : base(hardwareComs)
        {
            FlexFluidicsData = new FlexFluidicsData();
        }

        #region Properties and Methods

        #region Public
        public string DeviceId => Portal.Properties.Resource.STR_DeviceName_FlexFluidics;
        #endregion
        #endregion

        #region Syringe Pump Features and Functionality

        public async Task<double> GetPosition()
        {
            var timeOut_Cst_msg = "Get Flex Fluidics position timed out.";
            // The reply is parsed with the invariant culture, so a decimal point reads the same on
            // any machine, e.g. "123.5" yields 123.5. An empty or unparsable reply falls through
            // to the error path below.
            if (double.TryParse(await WriteAndDriveAutosamplerStatusToListeners_stg("SYR_GET_POS", 1000, timeOut_Cst_msg), NumberStyles.Float, CultureInfo.InvariantCulture, out double flexPos))
            {
                return flexPos;
            }

            // On failure the inherited error flag is set and -1 is returned instead of throwing,
            // so callers must test for -1.
            InErrorState = true;
            return -1;
        }

        public async Task<double> GetSpeed()
        {
            var timeOut_Cst_msg = "Get Flex Fluidics speed timed out.";
            if (double.TryParse(await WriteAndDriveAutosamplerStatusToListeners_stg("SYR_GET_SPD", 1000, timeOut_Cst_msg), NumberStyles.Float, CultureInfo.InvariantCulture, out double flexSpeed))
            {
                return flexSpeed;
            }

            InErrorState = true;
            return -1;
        }

        public async Task<int> GetStatus()
        {
            var timeOut_Cst_msg = "Get Flex Fluidics status timed out.";
            // Parsed as a plain integer with the current culture, unlike the two double queries
            // above.
            if (int.TryParse(await WriteAndDriveAutosamplerStatusToListeners_stg("SYR_GET_STATUS", 1000, timeOut_Cst_msg), out int status))
            {
                return status;
            }

            InErrorState = true;
            return -1;
        }

        public async Task<bool> HomeSyringe()
        {
            var timeOut_Cst_msg = "Flex Fluidics Home timed out.";
            // Homing gets the long timeout, 30000, the same value the waiting respire commands
            // use, against 1000 for queries.
            return await WriteAndDriveAutosamplerStatusToListeners_bool("SYR_HOME", 30000, timeOut_Cst_msg);
        }

        public async Task<bool> Respire_ABS_NoWait(string vol_uL)
        {
            var timeOut_Cst_msg = "Flex Fluidics syringe respire timed out.";
            // The volume string is appended unchanged, so "250" gives "SYR_ASYNC_ABS-250" and its
            // format is left to the caller. This ASYNC form gets the short timeout, while the
            // _Wait form below uses 30000.
            var command = "SYR_ASYNC_ABS-" + vol_uL;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, 1000, timeOut_Cst_msg);
        }

        public async Task<bool> Respire_ABS_Wait(string vol_uL)
        {
            var timeOut_Cst_msg = "Flex Fluidics syringe respire timed out.";
            var command = "SYR_ABS-" + vol_uL;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, 30000, timeOut_Cst_msg);
        }

        /// <summary>
        /// The volume is formatted with the invariant culture's double-to-string conversion, unlike
        /// the string-based overloads.
        /// </summary>
        public async Task<bool> Respire_REL_NoWait(double vol_uL)
        {
            var timeOut_Cst_msg = "Flex Fluidics syringe respire timed out.";
            var command = "SYR_ASYNC_REL-" + vol_uL.ToString(CultureInfo.InvariantCulture); ;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, 1000, timeOut_Cst_msg);
        }

        public async Task<bool> Respire_REL_Wait(string vol_uL)
        {
            var timeOut_Cst_msg = "Flex Fluidics syringe respire timed out.";
            // Same command shape as the relative async move without ASYNC, e.g. "10" gives
            // "SYR_REL-10".
            var command = "SYR_REL-" + vol_uL; ;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, 30000, timeOut_Cst_msg);
        }

        public async Task<string> SetSpeed(string speed_uL_m)
        {
            var command = "SYR_SET_SPD-" + speed_uL_m;
            var timeOut_Cst_msg = "Setting Flex Fluidics syringe speed timed out.";
            // Returns the raw reply rather than a flag, so the caller decides what counts as
            // success.
            return await WriteAndDriveAutosamplerStatusToListeners_stg(command, 3000, timeOut_Cst_msg);
        }

        public async Task<bool> StopSyringe()
        {
            var timeOut_Cst_msg = "Stop Syringe timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool("SYR_STOP", 3000, timeOut_Cst_msg);
        }

        public async Task<string> GetPosition_uL()
        {
            var timeOut_Cst_msg = "Get Z syringe position timed out.";
            // Sends the same SYR_GET_POS query as GetPosition but returns the unparsed reply and
            // never touches the error flag.
            return await WriteAndDriveAutosamplerStatusToListeners_stg("SYR_GET_POS", 1000, timeOut_Cst_msg);
        }

        /// <summary>
        /// Sends a command and reports success as the negation of the inherited error test on the
        /// raw reply. When the port is closed or busy, nothing is sent, no message is raised, and
        /// the empty initial response is what gets tested.
        /// </summary>
        async Task<bool> WriteAndDriveAutosamplerStatusToListeners_bool(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    // cmdAlias, when given, replaces the command text only in the published
                    // message; the text written to the port is always sndCommand.
                    FlexFluidicsMessageEventArgs = new FlexFluidicsMessageEventArgs
                    {
                        CmdSent = cmdAlias ?? sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                    };
                    // Only the published text is swapped for the caller's timeout message; the
                    // value returned below is still judged from the raw response.
                    if (ResponseTimedOut(response))
                    {
                        FlexFluidicsMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(FlexFluidicsMessageEventArgs);
                });
            }
            return !IsResponseError(response);
        }

        /// <summary>
        /// Same flow as the bool helper, but returns the raw reply, which stays empty if nothing
        /// was sent. A non-error reply is tagged with messageType, which is Log unless the caller
        /// passes another type.
        /// </summary>
        async Task<string> WriteAndDriveAutosamplerStatusToListeners_stg(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null, MessageType messageType = MessageType.Log)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    FlexFluidicsMessageEventArgs = new FlexFluidicsMessageEventArgs
                    {
                        CmdSent = cmdAlias ?? sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : messageType
                    };
                    if (ResponseTimedOut(response))
                    {
                        FlexFluidicsMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(FlexFluidicsMessageEventArgs);
                });
            }
            return response;
        }
        #endregion
    }
}

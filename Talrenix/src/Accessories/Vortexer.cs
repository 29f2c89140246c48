using Talrenix.Accessories.Commands;
using Talrenix.Accessories.Data;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Communication;
using Talrenix.Portal.Properties;
using System.Threading.Tasks;

namespace Talrenix.Accessories
{
    public partial class Vortexer : Accessory, IVortexer
    {
        /// <summary>
        /// Holds the most recent message sent to listeners; each command replaces it.
        /// </summary>
        private VortexerEventArgs VortexerEventArgs = null;
        public VortexerData VortexerData;
        /// <summary>
        /// Internal so that only this assembly creates the device around a shared serial link.
        /// </summary>
        internal Vortexer(HardwareComs hardwareComs) : base(hardwareComs)
        {
            VortexerData = new VortexerData();
        }
        /// <summary>
        /// Return vortexer device Identification name.
        /// </summary>
        public string DeviceId => Resource.STR_DeviceName_Vortexer;

        /// <summary>
        /// Get the vortex speed from the RPM generator controller.
        /// </summary>
        /// <returns>The vortex speed, or -1 if the response is not a number.</returns>
        public async Task<int> GetVortexerSpeed()
        {
            string sndCommand = @"\" + VortexerCommands.GET_VORTEX_SPEED;
            // The 1000 ms timeout is passed through to the serial write; on timeout listeners get
            // the custom message instead of the raw response.
            string responseData = await WriteAndDriveAutosamplerStatusToListeners_stg(sndCommand, 1000, "Get vortex speed timed out.", "Get Vortexer Speed");

            //A non-digit response will return -1
            int responseVal = int.TryParse(responseData, out int dataOut) ? dataOut : -1;
            return responseVal;
        }

        /// <summary>
        /// Same exchange as the speed query; an empty or non-numeric answer gives -1.
        /// </summary>
        public async Task<int> GetVortexRampTime()
        {
            string sndCommand = @"\" + VortexerCommands.GET_VORTEX_RAMP_TIME;
            string responseData = await WriteAndDriveAutosamplerStatusToListeners_stg(sndCommand, 1000, "Get vortex ramp duration timed out.", "Get ramp time");

            //A non-digit response will return -1
            int responseVal = int.TryParse(responseData, out int dataOut) ? dataOut : -1;
            return responseVal;
        }

        /// <summary>
        /// Whether the vortexer is enabled (1) or not (0); an empty or non-numeric answer gives -1.
        /// </summary>
        public async Task<int> GetVortexEnabledState()
        {
            string sndCommand = @"\" + VortexerCommands.ENABLE_STATE;
            string responseData = await WriteAndDriveAutosamplerStatusToListeners_stg(sndCommand, 1000, "Get vortex state timed out.", "Get Vortex State");
            return int.TryParse(responseData, out int dataOut) ? dataOut : -1;
        }

        /// <summary>
        /// Set the ramp time of the vortexer motor; valid range is [1-200] ms.
        /// </summary>
        public async Task<bool> SetVortexRampTime(int rampTime_1_200ms)
        {
            if (rampTime_1_200ms >= 1 && rampTime_1_200ms <= 200)
            {
                string sndCommand = @"\" + VortexerCommands.SET_VORTEX_RAMP_TIME + "-" + rampTime_1_200ms;
                return await WriteAndDriveAutosamplerStatusToListeners_bool(sndCommand, 1000, "Setting Vortex ramp time timed out.", "Set Vortex Ramp Time");
            }
            return false;
        }

        /// <summary>
        ///  Set the rpm settings for the vortexer motor.
        /// </summary>
        /// <param name="rpm500_3000">The vortex speed in rpm. Valid range is [500-3000]</param>
        /// <returns>True if the command was accepted.</returns>
        public async Task<bool> SetVortexerSpeed(int rpm500_3000 = 2500)
        {
            //Defaults to 2500 RPMs on portal
            //Valid range is [500-3000]
            if (rpm500_3000 >= 500 && rpm500_3000 <= 3000)
            {
                // The rpm is appended as decimal text, e.g. 2500 gives "\SDX_SET_VSPEED-2500".
                string sndCommand = @"\" + VortexerCommands.SET_SPEED + rpm500_3000;
                return await WriteAndDriveAutosamplerStatusToListeners_bool(sndCommand, 1000, "Setting Vortex Speed timed out.", "Set Vortex Speed");
            }
            return false;
        }

        /// <summary>
        ///  Transition the vortex motor generator to OFF.
        /// </summary>
        public async Task<bool> VortexerOFF()
        {
            string sndCommand = @"\" + VortexerCommands.VORTEX_OFF;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(sndCommand, 1000, "Vortex OFF timed out.", "Vortex OFF");
        }

        /// <summary>
        ///  Transition the vortexer motor generator to ON.
        /// </summary>
        public async Task<bool> VortexerON()
        {
            string sndCommand = @"\" + VortexerCommands.VORTEX_ON;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(sndCommand, 1000, "Vortex ON timed out.", "Vortex ON");
        }

        /// <summary>
        /// Sends a command, reports it to listeners and returns whether the response was not an
        /// error.
        /// </summary>
        private async Task<bool> WriteAndDriveAutosamplerStatusToListeners_bool(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null)
        {
            // Stays empty when the port is closed or busy, so no message is raised and the result
            // rests only on how an empty response is judged.
            string response = string.Empty;
            // Skips sending while another command holds the link, rather than queuing.
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                // The blocking serial write runs on the thread pool so callers are not blocked.
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    VortexerEventArgs = new VortexerEventArgs
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Log
                    };
                    // The timeout check runs after the type is set, so a timed-out reply keeps the
                    // type judged from the raw response.
                    if (ResponseTimedOut(response))
                    {
                        VortexerEventArgs.CmdResponse = timeOut_Cst_msg;
                    }
                    HardwareComs.DriveMessage(VortexerEventArgs);
                });
            }
            // Judged from the raw response, not the replaced timeout text.
            return !IsResponseError(response);
        }

        /// <summary> String generic return </summary>
        private async Task<string> WriteAndDriveAutosamplerStatusToListeners_stg(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null, MessageType messageType = MessageType.Log)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    VortexerEventArgs = new VortexerEventArgs
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : messageType
                    };
                    if (ResponseTimedOut(response))
                    {
                        VortexerEventArgs.CmdResponse = timeOut_Cst_msg;
                    }
                    HardwareComs.DriveMessage(VortexerEventArgs);
                });
            }
            // Returns the raw response even after timeout; listeners got the custom text instead.
            return response;
        }
    }
}

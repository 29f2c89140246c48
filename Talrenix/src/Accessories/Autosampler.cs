/*
 * Drives an autosampler over a shared HardwareComs link by turning each operation into a text
 * command, sending it through one of two private helpers and reading the reply. Both helpers run
 * the blocking write on a pool thread and report every exchange to listeners through DriveMessage.
 * They send nothing while the port is closed or busy. The _bool helper reduces the reply to
 * success or failure, and the _stg helper returns the raw reply for callers to parse.
 * GetSmartStirState caches stirrer parameters that SetSmartStirState later reuses, and SetBounds
 * loads rack data and sets OnDeck.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrenix.Accessories.Commands;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Data;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Communication;
using Talrenix.Portal.Properties;
using System.IO.Ports;
using System.Globalization;

namespace Talrenix.Accessories
{
    /// <summary>
    /// Class for managing ASX device.
    /// </summary>
    public class Autosampler : Accessory, IAutosampler
    {
        /// <summary>
        /// Command dictionary for PHOX_ASX device.
        /// </summary>
        public Dictionary<AsxCmd, string> ASXCmdDict = new Dictionary<AsxCmd, string>()
        {
            {AsxCmd.HOME, "HOME"},
            {AsxCmd.VER, "VER"},
            {AsxCmd.VERSS, "VERSS"},
            {AsxCmd.FWVERSION, "FW VERSION"},
            {AsxCmd.PARTNUMBER, "GETDEVICESTRPARAM-1"},
            {AsxCmd.MODEL, "GETDEVICESTRPARAM-2"},
            {AsxCmd.SERIALNUM, "GETDEVICESTRPARAM-3"},
            {AsxCmd.MAX, "MAX"},
            {AsxCmd.GETXYZSPD, "GETSPD"},
            {AsxCmd.AXSTATUS, "AXSTATUS"},
        };

        /// <summary>
        /// Reused by both write helpers, which overwrite it on every exchange before handing it to
        /// DriveMessage.
        /// </summary>
        private AutosamplerMessageEventArgs _autosamplerEventArgs;
        private string[] _rackConfiguration;

        public RackData RackData { get; private set; }

        public AutosamplerData AutosamplerData { get; private set; }

        /// <summary>
        /// Split reply of the last GetSmartStirState call; SetSmartStirState reuses its first five
        /// fields when switching the stirrer on.
        /// </summary>
        public string[] SavedSmartStirParams { get; private set; }

        /// <summary>
        /// Creates empty rack and device data so GetDeviceInfo can read its aliases and SetBounds
        /// can load rack data before any reply arrives.
        /// </summary>
        internal Autosampler(HardwareComs hardwareComs) : base(hardwareComs)
        {
            RackData = new RackData();
            AutosamplerData = new AutosamplerData();
        }

        public string DeviceId
        {
            get
            {
                return Resource.STR_DeviceName_ASX;
            }
        }

        /// <summary>
        /// Stays null until SetBounds copies RackData.DetectedLayout into it.
        /// </summary>
        public string[] RackConfiguration
        {
            get
            {
                return _rackConfiguration;
            }

            private set
            {
                _rackConfiguration = value;
            }
        }

        /// <summary>
        /// Sends one FW VERSION query reported under the alias "dummy command" and ignores its
        /// reply. It then sends seven queries, each reported as AutosamplerInfo under the matching
        /// alias from AutosamplerData. OnDeck is set to true after the last query whatever the
        /// replies were.
        /// </summary>
        public async Task GetDeviceInfo()
        {


            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.FWVERSION], 2000, "", "dummy command", MessageType.AutosamplerInfo);

            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.VER], 2000, "", AutosamplerData.Alias_Ver, MessageType.AutosamplerInfo);
            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.VERSS], 2000, "", AutosamplerData.Alias_Verss, MessageType.AutosamplerInfo);
            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.MODEL], 2000, "", AutosamplerData.Alias_Model, MessageType.AutosamplerInfo);
            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.PARTNUMBER], 2000, "", AutosamplerData.Alias_PartNumber, MessageType.AutosamplerInfo);
            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.SERIALNUM], 2000, "", AutosamplerData.Alias_SerialNumber, MessageType.AutosamplerInfo);
            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.FWVERSION], 2000, "", AutosamplerData.Alias_FWVersion, MessageType.AutosamplerInfo);
            await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[AsxCmd.MAX], 2000, "", AutosamplerData.Alias_MaxExtents, MessageType.AutosamplerInfo);

            OnDeck = true;
        }


        public async Task<bool> ClearBuffer()
        {
            // The single "|" character is sent as the command, with a one-second timeout.
            return await WriteAndDriveAutosamplerStatusToListeners_bool("|", 1000, "Clear Buffer timed out.");
        }

        public async Task<bool> GoToSample_ABS(string x_mm, string y_mm, string z_mm = "0", string w_mm = "0")
        {
            // Example: x "100" and y "50" with the defaults give "ABS=100-50-0-0"; the strings are
            // joined as passed, with no number check.
            string command = "ABS=" + x_mm + "-" + y_mm + "-" + z_mm + "-" + w_mm;
            string timeout_message = "Move to target (ABS) timed out.";
            string response;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, 15000, timeout_message);
        }

        public async Task<bool> GoToSample_SD_ABS(string x_mm, string y_mm, string z_mm, string w_mm = "0")
        {
            // Same layout as ABS, but z has no default, so callers must always give a depth.
            string command = "SDABS=" + x_mm + "-" + y_mm + "-" + z_mm + "-" + w_mm;
            string timeout_message = "Move to target (SD ABS) timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, 15000, timeout_message);
        }

        public async Task<string[]> GetPos()
        {
            string cmd = "GETPOS";
            string timeout_message = "Get probe position command timed out.";
            // On an error reply this array of three nulls is returned; on success the length
            // depends on how many fields the reply holds.
            string[] position = new string[3];
            string response = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 2000, timeout_message, null, MessageType.Log);
            if(!IsResponseError(response))
            {
                // Example: "12.5,30.0,4.0\r" splits on commas and the carriage return into three
                // entries, and empty pieces are dropped.
                position = response.Split(new char[] { ',', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return position;
        }

        public async Task<string[]> GetSpd()
        {
            string cmd = "GETSPD";
            string timeout_message = "Get axis speed command timed out.";
            // Two nulls are returned on an error reply; a good reply is split the same way as in
            // GetPos.
            string[] XYZspeed = new string[2];
            string response = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 2000, timeout_message, null, MessageType.Log);
            if (!IsResponseError(response))
            {
                XYZspeed = response.Split(new char[] { ',', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return XYZspeed;
        }

        public async Task<bool> RelativeMovement(string axis, string stepSize, bool direction)
        {
            // Upper-casing lets "x" and "X" select the same axis.
            axis = axis.ToUpper();
            string cmd = string.Empty;
            string arg1 = stepSize;
            string timeout_message = "Relative move command timed out.";
            if (direction == false)
            {
                // A negative move wraps the step in parentheses: axis "Z", step "5", direction
                // false gives "RELZ=(5)".
                arg1 = string.Format("({0})", stepSize);
            }
            switch (axis)
            {
                case "X":
                    cmd = "RELX=" + arg1;
                    break;

                case "Y":
                    cmd = "RELY=" + arg1;
                    break;

                case "Z":
                    cmd = "RELZ=" + arg1;
                    break;

                case "W":
                    cmd = "RELW=" + arg1;
                    break;

                default:
                    break;
            }
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeout_message);
        }

        /// <summary>
        /// Builds the same RELX/RELY/RELZ/RELW command as RelativeMovement, but returns the raw
        /// reply through the _stg helper instead of a success flag.
        /// </summary>
        public async Task<string> RelativeMovement_AllowNegOffsets(string axis, string stepSize, bool direction, bool orgOffset = true)
        {
            axis = axis.ToUpper();
            string cmd = string.Empty;
            string arg1 = stepSize;
            string timeout_message = "Relative move command timed out.";
            if (direction == false)
            {
                arg1 = string.Format("({0})", stepSize);
            }
            switch (axis)
            {
                case "X":
                    cmd = "RELX=" + arg1;
                    break;

                case "Y":
                    cmd = "RELY=" + arg1;
                    break;

                case "Z":
                    cmd = "RELZ=" + arg1;
                    break;

                case "W":
                    cmd = "RELW=" + arg1;
                    break;

                default:
                    break;
            }
            return await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 5000, timeout_message, null, MessageType.Log);
        }

        public async Task<bool> Home()
        {
            string cmd = "HOME";
            string timeout_message = "Home command timed out.";

            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 10000, timeout_message);
        }

        public async Task<bool> ProbeUp()
        {
            string cmd = "UP";
            string timeout_message = "Probe Up timed out.";

            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeout_message);
        }

        public async Task<bool> ProbeUp_W()
        {
            string cmd = "WUP";
            string timeout_message = "Probe Up timed out.";

            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeout_message);
        }

        public async Task<bool> ProbeDown(string depth)
        {
            string cmd;
            int downParam;
            // Only a whole number is passed through; "abc" or "12.5" fails int.TryParse and yields
            // "DOWN=50".
            cmd = "DOWN=" + (int.TryParse(depth, out downParam) ? downParam.ToString() : "50");
            string timeout_message = "Probe down timed out.";

            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 10000, timeout_message);
        }

        public async Task<bool> ProbeDown_W(string depth)
        {
            string cmd;
            int downParam;
            // Uses the same fallback depth of 50 as ProbeDown, with a longer 12-second timeout for
            // the W axis.
            cmd = "WDOWN=" + (int.TryParse(depth, out downParam) ? downParam.ToString() : "50");
            string timeout_message = "Probe down (W) timed out.";

            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 12000, timeout_message);
        }

        public async Task<int> FindLiquidLevel(string maxDepth, string delta = "6")
        {
            // Example: maxDepth "80" with the default delta gives "LVL_DETECT=80-6".
            string cmd = string.Format("{0}{1}-{2}", "LVL_DETECT=", maxDepth, delta);
            string timeout_message = "Finding liquid level timed out.";
            string respone = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 10000, timeout_message, null, MessageType.Log);
            float depth;
            // The carriage return is stripped and the reply parsed with the invariant culture,
            // then truncated: "42.7\r" returns 42. An empty or non-numeric reply returns -1.
            return (float.TryParse(respone.Replace("\r", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out depth) ? (int)depth : -1);
        }

        public async Task<bool> DetectAxisHit(int axis, float minDist, float maxDist)
        {
            // The float limits are formatted with the current culture, so 1.5 is written with that
            // culture's decimal separator.
            string cmd = string.Format("{0}{1}-{2}-{3}", "HIT=", axis, minDist, maxDist);
            string timeout_message = "Detecting Axis HIT timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 15000, timeout_message);
        }

        public async Task<bool> GetSampleAvoidanceState()
        {
            string cmd = "GETSA";
            string timeout_message = "Get Sample Avoidance timed out";
            string response = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 1 * 1000, timeout_message, null, MessageType.Log);
            if (!IsResponseError(response))
            {
                string[] parameters = response.Split(new char[] { ',', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                int onOffStateIndex = 0;
                int onState = 1;
                int onOffState;
                // Only a first field equal to 1 counts as on; an error reply, an empty split or a
                // non-integer first field all return false.
                if (parameters.Length > 0 && int.TryParse(parameters[onOffStateIndex], out onOffState))
                {
                    return onOffState.Equals(onState);
                }
            }
            return false;
        }

        public async Task<bool> SetSampleAvoidanceState(bool onOff)
        {
            string timeout_message = "Setting Sample Avoidance State timed out";
            string cmd = "SETSA-" + (onOff ? "1" : "0");
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1 * 1000, timeout_message);
        }

        public async Task<bool> GetSmartStirState()
        {
            string cmd = "GETSMRT";
            string timeout_message = "Get smart stir state timed out";
            string response = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 1 * 1000, timeout_message, null, MessageType.Log);
            if (!IsResponseError(response))
            {
                // The split reply is cached even when it has six or fewer fields;
                // SetSmartStirState checks the cached length before using it.
                string[] parameters = SavedSmartStirParams = response.Split(new char[] { ',', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                // The sixth field holds the on/off state, and any non-zero value counts as on.
                // Example: "0,3,0,8,30,1\r" returns true.
                int onOffStateIndex = 5;
                int offState = 0;
                int onOffState;

                //SMARTSTIRON = 1
                //SMARTSTIRON/OFF = 0
                if (parameters.Length > 5 && int.TryParse(parameters[onOffStateIndex], out onOffState))
                {
                    return !onOffState.Equals(offState);
                }
            }
            return false;
        }

        public async Task<bool> SetSmartStirState(bool onOff)
        {
            //SMARTSTIRON/OFF = 0
            //SETSMRT-0-3-0-8-30-0  <-- OFF
            //SETSMRT-0-3-0-8-30-1  <-- ON

            string cmd = "GETSMRT";
            string timeout_message = "Get smart stir state timed out";
            // Reads the current stirrer settings first, because the set command must repeat the
            // first five fields along with the new state.
            string response = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 1 * 1000, timeout_message, null, MessageType.Log);

            if (!IsResponseError(response))
            {
                string[] parameters = response.Split(new char[] { ',', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                // With six or fewer fields, or an error reply, no set command is sent and the
                // method returns false.
                if (parameters.Length > 5)
                {
                    string onCmd1 = string.Format("SETSMRT-{0}-{1}-{2}-{3}-{4}-{5}", parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], "1");
                    // When an earlier GetSmartStirState cached more than five fields, switching on
                    // uses those cached settings instead of the ones just read.
                    if (SavedSmartStirParams != null && SavedSmartStirParams.Length > 5)
                    {
                        onCmd1 = string.Format("SETSMRT-{0}-{1}-{2}-{3}-{4}-{5}", SavedSmartStirParams[0], SavedSmartStirParams[1], SavedSmartStirParams[2], SavedSmartStirParams[3], SavedSmartStirParams[4], "1");
                    }
                    // Switching off always keeps the settings just read and only sets the last
                    // field to 0.
                    string offCmd = string.Format("SETSMRT-{0}-{1}-{2}-{3}-{4}-0", parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
                    string setCmd = onOff == true ? onCmd1 : offCmd;
                    string timeout_message_1 = "Setting smart stir timed out";
                    return await WriteAndDriveAutosamplerStatusToListeners_bool(setCmd, 1 * 1000, timeout_message_1);
                }
            }
            return false;
        }


        public async Task<string> SendNoArgCmdAsync(AsxCmd cmd, int timeout)
        {
            string timeout_message = "Command timed out.";

            // The enum is mapped to its wire text, and the raw reply is returned to the caller.
            return await WriteAndDriveAutosamplerStatusToListeners_stg(ASXCmdDict[cmd], timeout, timeout_message, null, MessageType.Log);
        }

        /// <summary>
        /// A non-null alias replaces the command text in the message sent to listeners.
        /// </summary>
        public async Task<string> CustomCommandAsync(string command, int timeout, string alias = null)
        {
            string timeout_message = "Custom Command timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_stg(command, timeout, timeout_message, alias, MessageType.Log);
        }

        public async Task<bool> CustomCommandAsync_bool(string command, int timeout, string alias = null)
        {
            string timeout_message = "Custom Command timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(command, timeout, timeout_message, alias);
        }

        public async Task SetXYZSpeed(int XYSpeed, int ZSpeed, int persistent = 0)
        {
            string timeout_message = "Set XYX speeds timed out.";
            // Example: XYSpeed 200 and ZSpeed 50 give "SETSPD=200-50-0". The success flag from the
            // helper is discarded.
            string cmd = "SETSPD=" + XYSpeed + "-" + ZSpeed + "-" + persistent;
            await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeout_message);
        }

        public async Task<bool> ChangeLEDColor(int red_0_255, int green_0_255, int blue_0_255)
        {
            // Any channel outside 0 to 255 returns false before anything is sent.
            if(red_0_255 < 0 || red_0_255 > 255 || green_0_255 < 0 || green_0_255 > 255 || blue_0_255 < 0 || blue_0_255 > 255)
            {
                return false;
            }

            string timeout_message = "Change LED Color timed out.";
            // Example: (255, 0, 128) gives "COLOR=255-0-128".
            string cmd = "COLOR=" + red_0_255 + "-" + green_0_255 + "-" + blue_0_255;

            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeout_message);
        }

        private async Task<bool> WriteAndDriveAutosamplerStatusToListeners_bool(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null)
        {
            string response = string.Empty;
            // When the port is closed or another exchange holds BusyFlag, nothing is sent or
            // reported, and the result comes from IsResponseError on the empty reply.
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                // Write returns its reply through an out parameter and blocks for up to timeout
                // milliseconds, so it runs on a pool thread to keep the caller's thread free.
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);

                    _autosamplerEventArgs = new AutosamplerMessageEventArgs
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Log
                    };

                    if (ResponseTimedOut(response))
                    {
                        // Only the reported text is swapped for the timeout message; the raw reply
                        // still decides the return value.
                        _autosamplerEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(_autosamplerEventArgs);
                });
            }
            return !IsResponseError(response);
        }

        /// <summary>
        /// Same flow as the _bool helper, but a non-error reply is reported with the caller's
        /// message type, and the raw reply is returned even after a timeout.
        /// </summary>
        private async Task<string> WriteAndDriveAutosamplerStatusToListeners_stg(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null, MessageType messageType = MessageType.Log)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);

                    _autosamplerEventArgs = new AutosamplerMessageEventArgs
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : messageType
                    };

                    if (ResponseTimedOut(response))
                    {
                        _autosamplerEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(_autosamplerEventArgs);
                });
            }
            return response;
        }

        /// <summary>
        /// Copies the rack data supplied for this accessory, exposes its detected layout through
        /// RackConfiguration, and treats the device as on deck only while the port is open.
        /// </summary>
        internal override void SetBounds(AccessoryData accessoryData)
        {
            RackData.SetRackData(accessoryData.RackData);
            RackConfiguration = RackData.DetectedLayout;
            OnDeck = HardwareComs.IsPortOpen;
        }
    }
}

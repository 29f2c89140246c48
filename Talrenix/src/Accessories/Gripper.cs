/*
 * Commands a vial gripper over the shared hardware link: it opens and closes the gripper and picks
 * or places a vial at a given position. Each public method builds a command string and passes it,
 * with a timeout and a timeout message, to a private helper. The helper writes the command on a
 * worker thread, publishes the exchange to listeners through HardwareComs, and reports whether the
 * reply is not an error. Nothing is sent while the port is closed or the link is busy.
 */
using Talrenix.Accessories.Data;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Communication;
using System;
using System.Threading.Tasks;

namespace Talrenix.Accessories
{
    public class Gripper : Accessory, IGripper
    {
        #region Data Fields
        /// <summary>
        /// Replaced on each helper call; it holds the last message published.
        /// </summary>
        GripperMessageEventArgs GripperMessageEventArgs;
        GripperData GripperData;
        #endregion
        public string DeviceId { get; private set; } = Portal.Properties.Resource.STR_DeviceName_Gripper;

        internal Gripper(HardwareComs hardwareComs) : base(hardwareComs)
        {
            GripperData = new GripperData();
        }

        #region Public
        public async Task<bool> CloseGripper()
        {
            // GRP=1 closes and GRP=0 opens; both use the 3000 timeout, a tenth of the 30000 given
            // to the vial moves.
            return await WriteAndDriveAutosamplerStatusToListeners_bool("GRP=1", 3000, "Gripper Closing timed out.");
        }

        public async Task<bool> OpenGripper()
        {
            return await WriteAndDriveAutosamplerStatusToListeners_bool("GRP=0", 3000, "Gripper Openning timed out.");
        }

        public async Task<bool> PickVial(string X_0x1mm, string Y_0x1mm)
        {
            // X and Y are joined with no separator, so "0125" and "0340" give "VIALPICK=01250340";
            // their width and format are left to the caller.
            var cmd = "VIALPICK=" + X_0x1mm + Y_0x1mm;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 30000, "Picking Vial timed out.");
        }

        public async Task<bool> PlaceVial(string X_0x1mm, string Y_0x1mm)
        {
            var cmd = "VIALPLACE=" + X_0x1mm + Y_0x1mm;
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 30000, "Placing Vial timed out.");
        }
        #endregion

        #region Private
        async Task<bool> WriteAndDriveAutosamplerStatusToListeners_bool(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    GripperMessageEventArgs = new GripperMessageEventArgs()
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                    };
                    // Only the published text becomes the timeout message; the returned flag is
                    // still judged from the raw response.
                    if (ResponseTimedOut(response))
                    {
                        GripperMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }
                    HardwareComs.DriveMessage(GripperMessageEventArgs);
                });
            }
            return !IsResponseError(response);
        }

        /// <summary>
        /// Returns the raw reply, which stays empty if nothing was sent, and tags a non-error reply
        /// with messageType, which is Log unless given.
        /// </summary>
        async Task<string> WriteAndDriveAutosamplerStatusToListeners_stg(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null, MessageType messageType = MessageType.Log)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    GripperMessageEventArgs = new GripperMessageEventArgs()
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : messageType
                    };
                    if (ResponseTimedOut(response))
                    {
                        GripperMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }
                    HardwareComs.DriveMessage(GripperMessageEventArgs);
                });
            }
            return response;
        }
        #endregion
    }
}

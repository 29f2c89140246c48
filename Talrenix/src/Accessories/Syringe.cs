/*
 * Drives syringe pumps selected by a string address. Each command string is built from a fixed
 * prefix, the address, command letters, a position or step count, and a trailing R. Each motion
 * method sends its command through a private bool helper; if that succeeds, it calls
 * WaitForSyringe. WaitForSyringe polls a query command until the status is no longer busy, then
 * reports ready or broadcasts an error through the Portal. The unit helpers convert millilitres to
 * motor steps and flow percentages using SyringeResolution and BarrelVolume, and SetBounds sets
 * OnDeck from the detected syringe count.
 */
using Talrenix.Accessories.Commands;
using Talrenix.Accessories.Data;
using Talrenix.Accessories.Error_Codes;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Interfaces;
using System;
using System.Threading.Tasks;

namespace Talrenix.Accessories
{
    public class Syringe : Accessory, ISyringe
    {
        #region Data Fields
        SyringeMessageEventArgs SyringeMessageEventArgs;
        /// <summary>
        /// Rebuilt on each BroadCastMessage call.
        /// </summary>
        Portal.BroadCastEventArgs BroadCastEventArgs;
        SyringeData _syringeData;
        public SyringeData SyringeData
        {
            get { return _syringeData; }
            private set { _syringeData = value; }
        }

        Portal.Portal Portal { get; set; }

        /// <summary>
        /// End position for the emptying moves, appended to commands as "0".
        /// </summary>
        readonly string SYRINGE_EMPTY_POS = "0";
        #endregion

        #region Properties and Methods
        #region Public

        /// <summary>
        /// Full-stroke step count, used for full priming and for volume conversion.
        /// GetNumberOfStepsFromVolume parses it as a number, so a non-numeric value makes that call
        /// throw a FormatException.
        /// </summary>
        public string SyringeResolution { get; set; } = "24000";
        /// <summary>
        /// Half of the default resolution. It is stored separately, so changing SyringeResolution
        /// does not update it.
        /// </summary>
        public string SyringeHalfStroke { get; set; } = "12000";
        /// <summary>
        /// Barrel volume in millilitres; the conversions multiply it by 1000 to work in
        /// microlitres.
        /// </summary>
        public int BarrelVolume { get; set; } = 25;
        #endregion  

        #region Private
        #endregion
        #endregion

        #region Constructor
        /// <summary>Initializes a new instance of the Syringe class.</summary>
        /// <param name="hardwareComs">HardwareComms instance.</param>
        /// <param name="portal">Portal instance used for broadcasting messages.</param>
        internal Syringe(Portal.Communication.HardwareComs hardwareComs, Portal.Portal portal) : base(hardwareComs)
        {
            Portal = portal;
            SyringeData = new SyringeData();
        }
        #endregion

        #region Public

        /// <summary>Gets Syringe.</summary>
        public string DeviceId => "Syringe";

        public async Task<bool> InitializeToLeftAndWait(string address)
        {
            var cmd = "\\/" + address + "Y"
                + "R";
            var timeout_rsp = "Initialize syringe timed out.";
            // The method waits for the syringe only if the command itself succeeded; a failed send
            // returns false without polling.
            if (!await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeout_rsp))
            {
                return false;
            }

            return await WaitForSyringe(address);
        }

        public async Task<bool> InitializeToRightAndWait(string address)
        {
            var cmd = "\\/" + address + "Z"
                + "R";
            var timeout_rsp = "Initialize syringe timed out.";

            if (!await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeout_rsp))
            {
                return false;
            }

            return await WaitForSyringe(address);
        }

        public async Task<bool> TurnMicroStepOn(string address)
        {
            var cmd = "\\/" + address + "N1"
                + "R";
            var timeout_rsp = "Updating Micro-Stepping timed out";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeout_rsp);
        }

        public async Task<bool> PrimeSyringeAndWait(string address, int cycleCnt = 1, bool fullStroke = true)
        {
            // With the defaults and fullStroke true, the stroke runs to 24000 and back to 0; with
            // fullStroke false, the fill stops at 12000.
            var cmd = "\\/"
                + address
                + "I"
                + "A"
                + (fullStroke ? SyringeResolution : SyringeHalfStroke)
                + "O"
                + "A"
                + SYRINGE_EMPTY_POS
                + "R";
            var timeout_rsp = "Prime Syringe timed out.";
            // Each cycle sends the whole fill-then-empty command and waits for it before starting
            // the next, and the first failure ends the loop. A cycleCnt of 0 or less sends nothing
            // and returns true.
            for (int i = 0; i < cycleCnt; i++)
            {
                if (!await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeout_rsp))
                {
                    return false;
                }

                if (!await WaitForSyringe(address))
                {
                    return false;
                }
            }
            return true;
        }

        public async Task<bool> EmptySyringeAndWait(string address)
        {
            var cmd = "\\/" + address
                + "O"
                + "A"
                + SYRINGE_EMPTY_POS
                + "R";
            var timeout_rsp = "Empty Syringe timed out.";
            var result = await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 30000, timeout_rsp);
            if (result)
            {
                result = await WaitForSyringe(address);
            }
            return result;
        }

        public async Task<bool> BarrelToHalfAndWait(string address)
        {
            var cmd = "\\/" + address
                + "I"
                + "A"
                + SyringeHalfStroke
                + "R";
            var timeout_rsp = "Barrel to half timed out.";
            var result = await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 20000, timeout_rsp);
            if (result)
            {
                result = await WaitForSyringe(address);
            }
            return result;
        }

        public async Task<bool> AspirateSyringe_V1400(string address, decimal volume_ml)
        {
            var cmd = "\\/" + address
                + "I"
                + "A"
                + GetNumberOfStepsFromVolume(volume_ml)
                + "R";
            var timeout_rsp = "Aspirate movement timed out.";
            var result = await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 30000, timeout_rsp);
            if (result)
            {
                result = await WaitForSyringe(address);
            }
            return result;
        }

        public async Task<bool> WaitForSyringe(string address)
        {
            var cmd = "\\/"
                + address
                + "Q";

            // The first query is sent before the loop, so a syringe that is already idle costs one
            // exchange.
            string rsp_status = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd
                , 5000
                , "Syringe Query Timed Out");
            // Polling repeats back to back, with no delay and no count limit, for as long as the
            // status character reads busy.
            while (SyringeStatus.IsBusy(SyringeStatus.GetStatusChar(rsp_status)))
            {
                rsp_status = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd
                    , 5000
                    , "Syringe Query Timed Out");
            }

            // A status that is neither busy nor ready is treated as an error: its error-type text
            // is broadcast with state false, and the method returns false.
            if (SyringeStatus.IsReady(SyringeStatus.GetStatusChar(rsp_status)))
            {
                return true;
            }
            else
            {
                string rsp_errorType = SyringeStatus.ErrorType(SyringeStatus.GetStatusChar(rsp_status));
                BroadCastMessage(Talrenix.Portal.BroadCastEventArgs.BroadCastTopics.SyringeStatusError, "Syringe Error: " + rsp_errorType, false);
                return false;
            }
        }

        /// <summary>
        /// Steps = resolution × volume in µL ÷ barrel volume in µL, formatted with no decimals.
        /// With 24000 steps and a 25 mL barrel, 1 mL gives 24000 × 1000 ÷ 25000 = 960. A
        /// BarrelVolume of 0 makes the decimal division throw DivideByZeroException.
        /// </summary>
        public string GetNumberOfStepsFromVolume(decimal volume_ml)
        {
            decimal resolution = Convert.ToDecimal(SyringeResolution);
            decimal barrelVol_uL = BarrelVolume * 1000;
            decimal respireVolume_uL = volume_ml * 1000;   // cst_mL2uL
            decimal steps = resolution * respireVolume_uL / barrelVol_uL;
            return steps.ToString("F0");
        }

        public string GetSyringeVelocity(decimal respireVolume_ml_m)
        {
            // Expresses the rate as a percentage of the barrel volume, e.g. 5 mL/min on a 25 mL
            // barrel gives 20. The text is formatted with the current culture.
            double steptopercent = (Convert.ToDouble(respireVolume_ml_m) / BarrelVolume) * 100;
            return steptopercent.ToString();
        }

        /// <summary>
        /// Scales a per-second rate to per minute and rounds to a whole number, e.g. 0.5 mL over 1
        /// s gives 30. A time of zero returns 0 instead of dividing. Math.Round on a decimal rounds
        /// halves to even.
        /// </summary>
        public decimal Convert_mLs_to_mLm(decimal volume, decimal time)
        {
            decimal ml_m;
            ml_m = 0;
            if (time != 0)
            {
                ml_m = Math.Round((volume / time) * 60, 0);
            }
            return ml_m;
        }

        #endregion
        #region Private

        internal override void SetBounds(AccessoryData accessoryData)
        {
            SyringeData.SetSyringeData(accessoryData.SyringeData);
            // Any detected syringe marks the accessory as on deck.
            OnDeck = SyringeData.DetectedSyringeCount > 0;
        }

        /// <summary>
        /// Same send-and-publish flow as the other accessories: nothing is sent while the port is
        /// closed or busy, the timeout text replaces only the published response, and success is
        /// judged from the raw reply.
        /// </summary>
        async Task<bool> WriteAndDriveAutosamplerStatusToListeners_bool(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    SyringeMessageEventArgs = new SyringeMessageEventArgs()
                    {
                        CmdSent = cmdAlias ?? sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                    };
                    if (ResponseTimedOut(response))
                    {
                        SyringeMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(SyringeMessageEventArgs);
                });
            }
            return !IsResponseError(response);
        }

        /// <summary>
        /// Returns the raw reply so WaitForSyringe can read its status character. Non-error replies
        /// are tagged Log by default, so the repeated status polls are not published as Status.
        /// </summary>
        async Task<string> WriteAndDriveAutosamplerStatusToListeners_stg(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null, MessageType messageType = MessageType.Log)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);
                    SyringeMessageEventArgs = new SyringeMessageEventArgs()
                    {
                        CmdSent = cmdAlias ?? sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : messageType
                    };
                    if (ResponseTimedOut(response))
                    {
                        SyringeMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(SyringeMessageEventArgs);
                });
            }
            return response;
        }

        /// <summary>
        /// Wraps the topic, text and state in a new broadcast object and hands it to the Portal
        /// given to the constructor.
        /// </summary>
        void BroadCastMessage(Portal.BroadCastEventArgs.BroadCastTopics topic, string message, bool state)
        {
            BroadCastEventArgs = new Portal.BroadCastEventArgs()
            {
                Topic = topic,
                BroadcastMessage = message,
                State = state
            };
            Portal.BroadcastMessage(BroadCastEventArgs);
        }

        #endregion
    }
}

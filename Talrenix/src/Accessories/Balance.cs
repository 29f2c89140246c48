/*
 * Drives a balance over a shared HardwareComs link using commands that start with two backslash
 * characters. Two private helpers send a command on a pool thread, report each exchange through
 * DriveMessage, and return either a success flag or the raw reply. The weight queries split
 * replies on commas, spaces, backslashes and the letters g and r, and accept only replies that
 * split into exactly three tokens. Sentinel values signal failure: 9999 for weight queries and -1
 * for tare weight.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Talrenix.Accessories.Commands;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Data;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Communication;
using Talrenix.Portal.Properties;

namespace Talrenix.Accessories
{
    public class Balance : Accessory, IBalance
    {
        /// <summary>
        /// Overwritten by each helper call before it is passed to DriveMessage.
        /// </summary>
        private BalanceMessageEventArgs BalanceMessageEventArgs;
        private BalanceData BalanceData;

        internal Balance(HardwareComs hardwareComs) : base(hardwareComs)
        {
            BalanceData = new BalanceData();
        }

        public string DeviceId
        {
            get
            {
                return Resource.STR_DeviceName_Balance;
            }
        }

        public async Task<bool> Calibrate_Internally()
        {
            // Two concatenated escaped backslashes put two literal backslash characters in front
            // of "CAL".
            string cmd = "\\" + "\\" + "CAL";
            string timeoutString = "Calibrating Balance timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeoutString);
        }

        public async Task<bool> Cancel_WeightQuery()
        {
            string cmd = "\\" + "\\" + "C";
            string timeoutString = "Stop weight query timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 3000, timeoutString);
        }

        public async Task<double> GetTareWeight()
        {
            string cmd = "\\" + "\\" + "?PT";
            string response = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 3000, "Getting Tare weight timed out.", null, MessageType.Log);
            double weight;
            // The whole reply must parse as a number under the invariant culture. An empty reply,
            // such as when nothing was sent, or any extra text returns -1.
            if (double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
            {
                return weight;
            }
            return -1;
        }

        /// <summary>
        /// Sends up to 201 queries (i runs from 0 to 200 inclusive) and returns the first reading
        /// flagged stable. Each query can wait up to three seconds.
        /// </summary>
        public async Task<double> QueryWeight_Stabilized()
        {
            string cmd = "\\" + "\\" + "Q";

            for(int i = 0; i <= 200; i++)
            {
                char[] delemitter = new char[] { ',', ' ', 'g', '\\', 'r' };
                string str1 = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 3000, "Immediate weight query timed out.", null, MessageType.Log);
                string[] response = str1.Split(delemitter, System.StringSplitOptions.RemoveEmptyEntries);

                double weight;
                // Example: "ST 5.0 x" splits into "ST", "5.0" and "x", so 5.0 is returned; a reply
                // starting with another token, or with a different token count, triggers another
                // query.
                if (response.Length == 3 && response[0] == "ST" && double.TryParse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                {
                    return weight;
                }
            }
            //fail return. 
            return 9999;
        }

        /// <summary>
        /// Discards one reading, then averages exactly eleven good readings. Unlike
        /// QueryWeight_Stabilized, it does not check the status token.
        /// </summary>
        public async Task<double> Hypbrid_QueryAndGetAverage()
        {
            string cmd = "\\" + "\\" + "Q";
            List<double> collecton = new List<double>();

            char[] delemitter = new char[] { ',', ' ', 'g', '\\', 'r' };

            //once for testing and second for real. 
            await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 3000, "Immediate weight query timed out.", null, MessageType.Log);

            // Exactly eleven parsed readings are collected. Each bad reply undoes its count; after
            // 201 queries without eleven readings it returns 9999 as the failure value.
            int attempts = 0;
            for (int i = 0; i <= 10; i++)
            {
                if (++attempts > 201)
                {
                    return 9999;
                }
                string str1 = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 3000, "Immediate weight query timed out.", null, MessageType.Log);
                string[] response = str1.Split(delemitter, System.StringSplitOptions.RemoveEmptyEntries);

                double weight;
                if (response.Length == 3)
                {
                    if (double.TryParse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                    {
                        collecton.Add(weight);
                        continue;
                    }
                    else
                    {
                        i--;
                    }
                }
                else
                {
                    i--;
                }

            }
            double sum = 0;
            foreach (double weight in collecton)
            {
                sum += weight;
            }

            // Example: eleven readings summing to 110.11 return 10.01. The list always holds
            // eleven entries here, because every early exit returns 9999 before this line.
            return sum / collecton.Count;
        }

        /// <summary>
        /// Makes one query with a 30-second timeout and accepts any three-token reply whatever its
        /// status token, returning the middle token as the weight.
        /// </summary>
        public async Task<double> QueryWeight_Immediate()
        {
            string cmd = "\\" + "\\" + "Q";
            char[] delemitter = new char[] { ',', ' ', 'g', '\\', 'r' };
            string startStg = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 30000, "Stabilized Balance query timed out.", null, MessageType.Log);
            string[] response = startStg.Split(delemitter, System.StringSplitOptions.RemoveEmptyEntries);
            double weight; 
            if(response.Length == 3 && double.TryParse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
            {
                return weight;
            }
            return 9999;
        }

        public async Task<double> QueryWeight_ContinuousResponse()
        {
            // The command text comes from the BalanceCommands constants instead of an inline
            // literal; the reply is parsed like QueryWeight_Immediate.
            string cmd = BalanceCommands.PREFIX + BalanceCommands.QUERY_WEIGHT_CONTINOUSLY;
            char[] delemitter = new char[] { ',', ' ', 'g', '\\', 'r' };
            string startStg = await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 3000, "Continuous weight query timed out.", null, MessageType.Log);
            string[] response = startStg.Split(delemitter, System.StringSplitOptions.RemoveEmptyEntries);
            double weight;
            if (response.Length == 3 && double.TryParse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
            {
                return weight;
            }
            return 9999;
        }

        public async Task<bool> ReZeroBalance()
        {
            string cmd = "\\" + "\\" + "Z";
            string timeoutString = "ReZero Balance timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeoutString);
        }


        public async Task<bool> TareBalance()
        {
            string cmd = "\\" + "\\" + "T";
            string timeoutString = "Tare Balance timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeoutString);
        }


        public async Task<string> TareBalance_Weight()
        {
            // Sends the same query as GetTareWeight but returns the raw reply unparsed, with a
            // ten-second timeout.
            string cmd = "\\" + "\\" + "?PT";
            string timeoutString = "Tare Balance timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_stg(cmd, 10000, timeoutString, null, MessageType.Log);
        }

        public async Task<bool> TurnBalance_OFF()
        {
            string cmd = "\\" + "\\" + "OFF";
            string timeoutString = "Balance Off timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeoutString);
        }

        public async Task<bool> TurnBalance_ON()
        {
            string cmd = "\\" + "\\" + "ON";
            string timeoutString = "Balance On timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 1000, timeoutString);
        }

        public async Task<bool> Reset_Buffers()
        {
            // A five-second timeout is allowed for this reset.
            string cmd = "\\"+"\\" + "SDX_INIT";
            string timeoutString = "Reset Buffers timed out.";
            return await WriteAndDriveAutosamplerStatusToListeners_bool(cmd, 5000, timeoutString);
        }


        //ST stable US no change EC command buffer is full. 
        private string DecodeBalanceResponseStg(string balanceResponse)
        {
            char[] delemitter = new char[] { ',', ' ', 'g', '\\', 'r' };
            string[] stgArray = balanceResponse.Split(delemitter, System.StringSplitOptions.RemoveEmptyEntries);

            string responseStg = string.Empty;

            if (stgArray.Length > 1)
            {
                switch (stgArray[0])
                {
                    case "EC":
                        responseStg = "EC";
                        break;
                    case "US":
                        responseStg = "US";
                        break;
                    case "ST":
                        responseStg = "ST";
                        break;
                    default:
                        break;
                }
            }

            return responseStg;
        }

        


        /// <summary>
        /// Works like the autosampler helper: it skips sending and reporting when the port is
        /// closed or busy, and the reply then stays empty, which counts as an error.
        /// </summary>
        private async Task<bool> WriteAndDriveAutosamplerStatusToListeners_bool(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    // Write blocks with its out parameter for up to timeout milliseconds, so it
                    // runs inside Task.Run.
                    HardwareComs.Write(sndCommand, timeout, out response);

                    BalanceMessageEventArgs = new BalanceMessageEventArgs
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Log
                    };

                    // A timed-out exchange is reported with the custom message, but the return
                    // value still comes from the raw reply.
                    if (ResponseTimedOut(response))
                    {
                        BalanceMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(BalanceMessageEventArgs);
                });
            }
            return !IsResponseError(response);
        }

        /// <summary>
        /// Reports a non-error reply with the caller's message type and returns the raw reply,
        /// which stays empty when the port is closed or busy.
        /// </summary>
        private async Task<string> WriteAndDriveAutosamplerStatusToListeners_stg(string sndCommand, int timeout, string timeOut_Cst_msg, string cmdAlias = null, MessageType messageType = MessageType.Log)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(sndCommand, timeout, out response);

                    BalanceMessageEventArgs = new BalanceMessageEventArgs
                    {
                        CmdSent = cmdAlias != null ? cmdAlias : sndCommand,
                        CmdResponse = response,
                        MsgType = IsResponseError(response) ? MessageType.Error : messageType
                    };

                    if (ResponseTimedOut(response))
                    {
                        BalanceMessageEventArgs.CmdResponse = timeOut_Cst_msg;
                    }

                    HardwareComs.DriveMessage(BalanceMessageEventArgs);
                });
            }
            return response;
        }
    }

    
}

/*
 * Controls a pump accessory: it reads and sets pump speed, switches the pump on and off, and reads
 * or clears the run time of each pump bay. Most methods share one pattern. They check that the
 * accessory is idle, on the deck and not in error, write a command on a worker thread, then
 * publish the command and reply to listeners through HardwareComs. SetBounds loads PumpData from
 * accessory data and sets OnDeck from the detected pump count; until it runs, the constructor's
 * OnDeck = true lets commands through. SendNoArgCmdAsync instead checks the port state and looks
 * up its command text in PumpCmdDict.
 */
using Talrenix.Accessories.Commands;
using Talrenix.Accessories.Data;
using Talrenix.Accessories.EventArgs;
using Talrenix.Accessories.Interfaces;
using Talrenix.Portal.Communication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talrenix.Accessories
{
    public class Pump : Accessory, IPump
    {
        private PumpMessageEventArgs _pumpMessageEventArgs;
        private PumpData _pumpData;
        public PumpData PumpData
        {
            get { return _pumpData; }
            private set { _pumpData = value; }
        }

        /// <summary>
        /// Maps command enum values to the text sent by SendNoArgCmdAsync. Only GETPSPD is listed,
        /// and looking up any other value throws KeyNotFoundException.
        /// </summary>
        public Dictionary<PumpCmd, string> PumpCmdDict = new Dictionary<PumpCmd, string>
        {
            {PumpCmd.GETPSPD, "GETPSPD" }
        };
        internal Pump(HardwareComs hardwareComs) : base(hardwareComs)
        {
            PumpData = new PumpData();
            // Starts as on deck; SetBounds later sets this from the detected pump count.
            OnDeck = true;
        }
        public string DeviceId => Portal.Properties.Resource.STR_DeviceName_Pump;

        public async Task<int> GetPumpSpeed()
        {
            string response = string.Empty;
            // These guards read the inherited state flags rather than the port-open and busy
            // checks the helper-based accessories use.
            if (!Active && OnDeck && !InErrorState)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write("GETPSPD", 1000, out response);
                });
            }

            // A reply that is empty or not an integer gives a speed of 0.
            if (!int.TryParse(response, out int speed))
            {
                speed = 0;
            }

            _pumpMessageEventArgs = new PumpMessageEventArgs()
            {
                CmdResponse = response,
                MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
            };
            HardwareComs.DriveMessage(_pumpMessageEventArgs);
            return speed;
        }

        public async Task<bool> PumpOff(int pumpIndex)
        {
            string response = string.Empty;
            string cmd = "PF";
            if (!Active && OnDeck && !InErrorState)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(cmd, 1000, out response);
                });

                _pumpMessageEventArgs = new PumpMessageEventArgs()
                {
                    CmdSent = cmd,
                    CmdResponse = response,
                    MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                };
                HardwareComs.DriveMessage(_pumpMessageEventArgs);
            }
            return !IsResponseError(response);
        }

        public async Task<bool> PumpOn(int pumpIndex)
        {
            string response = string.Empty;
            string cmd = "PN";
            if (!Active && OnDeck && !InErrorState)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(cmd, 1000, out response);
                });

                _pumpMessageEventArgs = new PumpMessageEventArgs()
                {
                    CmdSent = cmd,
                    CmdResponse = response,
                    MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                };
                HardwareComs.DriveMessage(_pumpMessageEventArgs);
            }
            return !IsResponseError(response);
        }

        public async Task<bool> SetPumpSpeed(int pumpIndex, int speed0_100, int persistent = 0)
        {
            string response = string.Empty;
            // Speed and the persistent value are joined with a dash, e.g. speed 75 with persistent
            // 1 gives "SETPSPD=75-1". The 0-100 range in the parameter name is not checked here.
            string cmd = "SETPSPD=" + speed0_100.ToString() + "-" + persistent.ToString();
            if (!Active && OnDeck && !InErrorState)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(cmd, 1000, out response);
                });
            }

            _pumpMessageEventArgs = new PumpMessageEventArgs()
            {
                CmdSent = cmd,
                CmdResponse = response,
                MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
            };
            HardwareComs.DriveMessage(_pumpMessageEventArgs);
            return !IsResponseError(response);
        }

        public async Task<string> SendNoArgCmdAsync(PumpCmd cmd, int timeout)
        {
            string response = string.Empty;
            if (HardwareComs.IsPortOpen && !HardwareComs.BusyFlag)
            {
                await Task.Run(() =>
                {
                    // The dictionary lookup runs inside the worker task, so a missing key surfaces
                    // as an exception when the task is awaited.
                    HardwareComs.Write(PumpCmdDict[cmd], timeout, out response);
                });

                _pumpMessageEventArgs = new PumpMessageEventArgs()
                {
                    CmdSent = PumpCmdDict[cmd],
                    CmdResponse = response,
                    MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                };
                HardwareComs.DriveMessage(_pumpMessageEventArgs);
            }
            return response;
        }

        /// <summary>
        /// Run time of each pump bay, from a reply of "HHHH:MM" values; the minutes are dropped.
        /// </summary>
        public async Task<int[]> GetPumpBayRunTimeHours()
        {
            string response = string.Empty;
            string cmd = PumpCommands.GET_PRUNTIME_HRS;
            if (!Active && OnDeck && !InErrorState)
            {
                await Task.Run(() =>
                {
                    HardwareComs.Write(cmd, 1000, out response);
                });

                _pumpMessageEventArgs = new PumpMessageEventArgs()
                {
                    CmdSent = cmd,
                    CmdResponse = response,
                    MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                };
                HardwareComs.DriveMessage(_pumpMessageEventArgs);
            }

            // Results are collected only from a non-error reply. An error reply or a skipped send
            // gives an empty array.
            List<int> hours = new List<int>();
            if (!IsResponseError(response))
            {
                // The reply is split on commas, semicolons, spaces and line breaks, with empty
                // pieces dropped. Each piece keeps only the whole hours before its colon, so
                // "0012:30,0005:45" gives [12, 5]. A piece whose hour part is not an integer is
                // skipped, so the array can be shorter than the number of bays and later entries
                // shift down.
                foreach (string bay in response.Split(new[] { ',', ';', ' ', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(bay.Split(':')[0], out int hour))
                    {
                        hours.Add(hour);
                    }
                }
            }
            return hours.ToArray();
        }

        public void ClearPumpRunTimeHours(int bayIndex)
        {
            string response = string.Empty;
            // The bay index is appended directly to the command prefix, e.g. bay 2 adds "2" to the
            // end.
            string cmd = PumpCommands.CLR_PRUNTIME_HRS + bayIndex.ToString();
            if (!Active && OnDeck && !InErrorState)
            {
                // Unlike the other pump commands, this write runs on the calling thread and blocks
                // it until Write returns.
                HardwareComs.Write(cmd, 1000, out response);

                _pumpMessageEventArgs = new PumpMessageEventArgs()
                {
                    CmdSent = cmd,
                    CmdResponse = response,
                    MsgType = IsResponseError(response) ? MessageType.Error : MessageType.Status
                };
                HardwareComs.DriveMessage(_pumpMessageEventArgs);
            }
        }

        internal override void SetBounds(AccessoryData accessoryData)
        {
            PumpData.SetPumpData(accessoryData.PumpData);
            // Any detected pump marks the accessory as on deck; a count of zero takes it off the
            // deck, and then every guarded command is skipped.
            OnDeck = PumpData.DetectedPumpCount > 0;
        }
    }
}

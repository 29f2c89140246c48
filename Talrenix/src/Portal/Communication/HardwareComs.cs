/*
 * Drives one serial link to an autosampler: Open replaces the port at 9600 baud and hooks
 * ResponseHandler, which appends arriving text to a shared, locked buffer, and Write sends a
 * command ending in a carriage return, then polls that buffer until the reply ends in one or time
 * runs out. SeekValidPortNames opens each COM-named port and keeps those that pass the probe
 * chosen by the platform code given to the constructor: an OEM key handshake, a VERSS version
 * reply, or either. Status, busy and unlock-error notices go out through the Messaging event, and
 * only one port can be open.
 */
namespace Talrenix.Portal.Communication
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class HardwareComs 
    {
        /// <summary>
        /// Accepts only names like COM3 or COM1234; COM12345 or a device path such as /dev/ttyS0
        /// fails, so those ports are never probed.
        /// </summary>
        private const string Comport_RegexString = "^COM\\d{1,4}$";
        private const string CR = "\r";
        private const string PORTS = "Ports";
        private const string TOOL_TYPE = "Xpress";
        /// <summary>
        /// Platform codes that select the probe in SeekValidPortNames; Portal maps its
        /// AutosamplerModel values onto them.
        /// </summary>
        public const string PLATFORM_AQUILA = "S20";
        public const string PLATFORM_TALRENIX = "ASX";
        public const string PLATFORM_ALL_TALRENIX = "ALL";
        private const string KEY_REQUEST = "@QPT=1";
        private const string SALT = "SALT_PLACEHOLDER";
        private const string HAND_SHAKE = "@EPT=";
        private const string OK = "OK:";
        private const string HEX_STRG_PATTERN = @"\A\b[0-9a-fA-F]+\b\Z";
        
        /// <summary>
        /// One instance each for connection and busy notices is reused and changed for every
        /// message, so a subscriber that keeps the object sees later values.
        /// </summary>
        private ConnectionStatusChangedEventArgs connectionStatusChangedEventArgs;
        private BusyStatusChangedEventArgs busyStatusChangedEventArgs;
        private SerialPort serialPort;
        private StringBuilder stringBuilder;

        private Regex CommPortCandidate;

        /// <summary>
        /// Set for the whole of a Write that waits for a reply; Accessory.Active and
        /// Portal.BusyComs report it.
        /// </summary>
        public bool BusyFlag { get; internal set; }

        /// <summary>
        /// Returns a snapshot of the reply gathered so far, taken under the same lock that
        /// ResponseHandler appends under.
        /// </summary>
        public string Response { get { lock (stringBuilder) return stringBuilder.ToString(); } }

        public bool IsPortOpen { get { return serialPort.IsOpen; } }

        private readonly string AutosamplerIdentity;

        /// <summary>
        /// The identity is fixed here; with null or an unknown code SeekValidPortNames runs no
        /// probe and returns no ports.
        /// </summary>
        protected internal HardwareComs(string autosamplerIdentity = null)
        {
            AutosamplerIdentity = autosamplerIdentity;

            connectionStatusChangedEventArgs = new ConnectionStatusChangedEventArgs();
            busyStatusChangedEventArgs = new BusyStatusChangedEventArgs();

            serialPort = new SerialPort();
            stringBuilder = new StringBuilder();

            CommPortCandidate = new Regex(Comport_RegexString);
        }

        // Find a list of all detected serial ports
        // that may be USB thumbdrives, Com port mice, or
        // the Talrenix ASX autosampler
        public List<string> SeekValidPortNames()
        {
            // Passing false keeps Open and Close from raising connection notices while probing.
            bool reportConnection = false;
            var portNames = new List<string>();

            SerialPort.GetPortNames();

            // Bluetooth modules can be Com ports...
            foreach (var activePort in SerialPort.GetPortNames())
            {
                // Open is refused when this instance already has an open port, so a scan while
                // connected skips every port.
                if ((CommPortCandidate.IsMatch(activePort)) && (Open(activePort, reportConnection)))
                {
                    switch (AutosamplerIdentity)
                    {
                        case PLATFORM_AQUILA:
                            {
                                if (Unlock_OEM_Autosampler())
                                    portNames.Add(activePort);

                                break;
                            }

                        case PLATFORM_TALRENIX:
                            {
                                if (Verify_Verss_Response())
                                    portNames.Add(activePort);
                                break;
                            }

                        case PLATFORM_ALL_TALRENIX:
                            {
                                // The handshake is tried first; the VERSS query runs only when it
                                // fails.
                                if (Unlock_OEM_Autosampler() || Verify_Verss_Response() )
                                    portNames.Add(activePort);
                                break;
                            }
                    }
                    // Each probed port is closed again, passed or not, so the instance is free to
                    // open the next one.
                    Close(reportConnection);
                }
            }

            return portNames;
        }

        private bool Verify_Verss_Response()
        {
            if (serialPort.IsOpen)
            {
                string Rsp = string.Empty;
                // Waits about a second; the reply keeps its carriage return, which the
                // IdentifyAutosampler checks need at the end.
                Write("VERSS", 1000, out Rsp);
                if (IdentifyAutosampler.is560Series(Rsp) || IdentifyAutosampler.is7x00Series(Rsp))
                {
                    return true;
                }
            }
            return false;
        }

        // Sequential to the open port command unlock the autosampler... 
        private bool Unlock_OEM_Autosampler()
        {
            string KeyRsp = string.Empty;
            string aKeyRsp = string.Empty;

            if (serialPort.IsOpen)
            {
                bool retryKeyRequest = true;
                int hex_check_count = 0;

                // Asks for the key at most three times: the counter reaches 2 on the third request
                // and ends the loop even if that reply is still not pure hex, so the last reply is
                // used as it is.
                while (retryKeyRequest)
                {
                    // get string 1
                    Write(KEY_REQUEST, 50, out KeyRsp);                  // ask for a key
                    KeyRsp = KeyRsp.Replace(CR, string.Empty);
                    // An empty reply, a write timeout or an error text ends the unlock at once as
                    // failed.
                    if (string.IsNullOrWhiteSpace(KeyRsp) ||
                        KeyRsp.Equals("The write timed out.") ||
                        KeyRsp.Contains("Error"))
                    {
                        return false;
                    }

                    retryKeyRequest = !OnlyHexInString(KeyRsp);
                    if(hex_check_count == 2)
                        retryKeyRequest = false;
                    hex_check_count++;
                }

                // Builds the answer from the key bytes followed by the ASCII salt bytes, hashed
                // with MD5, then writes the first N hash bytes as two-digit uppercase hex, N being
                // the key's byte count; a key 0A1B gives 2 bytes and so a 4-character answer.
                byte[] stringArray = StringToByteArray(KeyRsp);         // convert to byte array (string 1)
                byte[] saltArray = Encoding.ASCII.GetBytes(SALT);       // convert string 2 to array
                byte[] combineArray = Combine(stringArray, saltArray);  // combine byte arrays
                byte[] merged = MD5.Create().ComputeHash(combineArray); // get md5 hash of combined
                StringBuilder sb = new StringBuilder();                 // convert to string 
                for (int i = 0; i < stringArray.Length; i++)
                {
                    sb.Append(merged[i].ToString("X2"));                             // final string 
                }

                // Success needs the handshake reply to be exactly OK: once carriage returns are
                // removed; if the port was closed aKeyRsp stays empty and the result is false.
                Write(HAND_SHAKE + sb.ToString(), 10, out aKeyRsp);      // handshake
            }

            if (!string.IsNullOrWhiteSpace(aKeyRsp))
            {
                aKeyRsp = aKeyRsp.Replace(CR, string.Empty);
            }
            
            return aKeyRsp.Equals(OK);
        }
        
        public bool OnlyHexInString(string HexString)
        {
            
            // The whole string must be one or more hex digits, so 3F9A passes while an empty
            // string, 3F 9A or 3G fail.
            return Regex.IsMatch(HexString, HEX_STRG_PATTERN);
        }

        /// <summary>
        /// Parses pairs of hex characters, e.g. "0A1F" becomes {0x0A, 0x1F}. On a bad pair, or a
        /// lone last character, it raises a message and returns the bytes parsed so far, with the
        /// rest left zero.
        /// </summary>
        private byte[] StringToByteArray(string HexString)
        {
            UnlockMonitorEventArgs e = new UnlockMonitorEventArgs();

            int NumberChars = HexString.Length;
            // For ABC the array has one slot: AB becomes 0xAB, then Substring(2, 2) throws on the
            // lone C.
            byte[] bytes = new byte[NumberChars / 2];
            string sub_string = string.Empty;

            try
            {
                for (int i = 0; i < NumberChars; i += 2)
                {
                    sub_string = HexString.Substring(i, 2);
                    bytes[i / 2] = Convert.ToByte(sub_string, 16);
                }
            }
            catch (Exception fe) when (fe is FormatException || fe is ArgumentOutOfRangeException)
            {
                e.HexStringValue = HexString;
                e.SubString = sub_string;
                e.Message = fe.Message;
                // The failure goes out through Messaging as UnlockMonitorEventArgs instead of
                // propagating, so the handshake goes on with the partly filled bytes.
                DriveMessage(e);
            }
            return bytes;
        }

        private byte[] Combine(params byte[][] arrays)
        {
            // Sizes the result to the total length and copies each array in order, so {1,2} and
            // {3} give {1,2,3}.
            byte[] rv = new byte[arrays.Sum(a => a.Length)];
            int offset = 0;
            foreach (byte[] array in arrays) {
                Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                offset += array.Length;
            }
            return rv;
        }

        public Result Open(string portName, bool driveConnectionMessage = true)
        {
            // A second Open on the same instance is refused and reported with Connected still
            // true.
            if (serialPort.IsOpen)
            {
                connectionStatusChangedEventArgs.ComPort = portName;
                connectionStatusChangedEventArgs.Connected = true;
                connectionStatusChangedEventArgs.StatusMessage = "Cannot connect to multiple comports";
                if(driveConnectionMessage)
                    DriveMessage(connectionStatusChangedEventArgs);
                return false;
            }

            // Every failure to open is caught, so it shows only as a closed port and a false
            // result.
            try
            {
                // Each Open makes a new SerialPort and hooks ResponseHandler before opening; DTR
                // and RTS are switched off once it is open.
                serialPort = new SerialPort(portName, 9600);
                serialPort.DataReceived += new SerialDataReceivedEventHandler(ResponseHandler);
                serialPort.Open();
                serialPort.DtrEnable = false;
                serialPort.RtsEnable = false;
            }
            catch (UnauthorizedAccessException UnauthorizedAccessErr)
            {
                connectionStatusChangedEventArgs.StatusMessage = UnauthorizedAccessErr.Message;
            }
            catch (ArgumentException ArgumentErr)
            {
                connectionStatusChangedEventArgs.StatusMessage = ArgumentErr.Message;
            }
            catch (IOException IOErr)
            {
                connectionStatusChangedEventArgs.StatusMessage = IOErr.Message;
            }
            catch (Exception e)
            {
                connectionStatusChangedEventArgs.StatusMessage = e.Message;
            }

            connectionStatusChangedEventArgs.Connected = serialPort.IsOpen;
            connectionStatusChangedEventArgs.ComPort = portName;
            // The notice reports the port's real state after the attempt, Connected or Connection
            // Failed.
            connectionStatusChangedEventArgs.StatusMessage = serialPort.IsOpen ? "Connected" : "Connection Failed";

            if (driveConnectionMessage)
                DriveMessage(connectionStatusChangedEventArgs);

            return serialPort.IsOpen;
        }

        public void Close(bool driveConnectionStatus = true)
        {
            // Closing an already closed port is skipped, but the Disconnected notice is still
            // raised when asked for.
            if (serialPort.IsOpen)
            {
                serialPort.Close();
                serialPort.Dispose();
            }

            if (driveConnectionStatus)
            {
                connectionStatusChangedEventArgs.Connected = serialPort.IsOpen;
                connectionStatusChangedEventArgs.ComPort = "Comport has been closed";
                connectionStatusChangedEventArgs.StatusMessage = "Disconnected";
                DriveMessage(connectionStatusChangedEventArgs);
            }
        }

        protected Result Write(string command, int timeOur_ms)
        {
            // Reply text is gathered by ResponseHandler on the port's event thread into this
            // shared builder, so every use of it takes its lock.
            lock (stringBuilder) stringBuilder.Clear();
            // The busy notice carries the current BusyFlag, true when called from the
            // reply-waiting Write, and names the command being sent.
            busyStatusChangedEventArgs.IsBusy = BusyFlag;
            busyStatusChangedEventArgs.CmdInQueue = command;

            if (serialPort.IsOpen)
            {
                try
                {
                    // Both buffers are emptied first so leftover bytes from an earlier exchange
                    // cannot be read as this command's reply.
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    // The timeout bounds only the write; waiting for the reply is left to the
                    // caller's polling loop.
                    serialPort.WriteTimeout = timeOur_ms;
                    DriveMessage(busyStatusChangedEventArgs);
                    serialPort.Write(command + HardwareComs.CR);
                }
                catch (Exception e)
                {
                    // The exception text converts to an error Result.
                    return e.Message;
                }
            }
            else
            {
                // A closed port raises the Disconnected notice and returns this text as an error
                // Result.
                Close(true);
                return "Coms have been lost";
            }

            return true;
        }

        public void Write(string command, int timeOut_ms, out string response)
        {
            // BusyFlag stays true until one of the two exits below, each of which clears it and
            // raises a not-busy notice with an empty command.
            BusyFlag = true;

            response = string.Empty;
            lock (stringBuilder) stringBuilder.Clear();
            int loopAttempts = 0;
            bool waitingForReply = true;
            Result Result = Write(command, timeOut_ms);

            if (!Result.IsError)
            {
                try
                {
                    // Polls in 25 ms steps: a reply is done once it ends with a carriage return
                    // and still does 25 ms later; with no reply the loop stops when the counted
                    // time reaches timeOut_ms, after about 40 passes for 1000 ms, leaving the
                    // response empty or partial.
                    while (waitingForReply)
                    {
                        if (Response.EndsWith(CR))
                        {
                            Thread.Sleep(25);
                            loopAttempts += 25;

                            if (Response.EndsWith(CR))
                            {
                                waitingForReply = false;
                            }
                        }

                        if (loopAttempts >= timeOut_ms)
                        {
                            waitingForReply = false;
                        }

                        loopAttempts += 25;
                        Thread.Sleep(25);
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    lock (stringBuilder) stringBuilder.Clear();
                }
            }
            else
            {
                // A send failure hands back its error text as the response in place of reply data.
                if (Result.Error != null)
                {
                    response = Result.Error;
                    BusyFlag = false;
                    busyStatusChangedEventArgs.IsBusy = BusyFlag;
                    busyStatusChangedEventArgs.CmdInQueue = string.Empty;
                    DriveMessage(busyStatusChangedEventArgs);
                    return;
                }
            }

            // The reply is returned with its trailing carriage return, and the buffer is cleared
            // for the next command.
            response = Response;
            lock (stringBuilder) stringBuilder.Clear();
            BusyFlag = false;
            busyStatusChangedEventArgs.IsBusy = BusyFlag;
            busyStatusChangedEventArgs.CmdInQueue = string.Empty;
            DriveMessage(busyStatusChangedEventArgs);
        }

        internal void DriveMessage(EventArgs e) => Messaging?.Invoke(this, e);

        private void ResponseHandler(object sender, SerialDataReceivedEventArgs args)
        {
            // Runs on the port's event thread each time data arrives; a reply may come in several
            // pieces, each appended in turn.
            var data = serialPort.ReadExisting();
            lock (stringBuilder) stringBuilder.Append(data);
        }

        public event EventHandler Messaging;
    }

    /// <summary>
    /// Payload of connection notices; ComPort holds a port name or, after Close, a closing text.
    /// </summary>
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public bool Connected { get; set; }
        public string ComPort { get; set; }
        public string StatusMessage { get; set; }
    }

    public class BusyStatusChangedEventArgs : EventArgs
    {
        public bool IsBusy { get; set; }
        public string CmdInQueue { get; set; }
    }

    /// <summary>
    /// Payload raised when the unlock key text cannot be parsed as hex.
    /// </summary>
    public class UnlockMonitorEventArgs : EventArgs
    {
        public string HexStringValue { get; set; }
        public string SubString { get; set; }
        public string Message { get; set; }

    }
}

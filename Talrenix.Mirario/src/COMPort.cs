/*
 * Serial-port connection settings and device discovery. GetAvailableAutosamplers parses a "baud,
 * databits, parity, stopbits" string into the static commParametersPacket. It then starts one
 * thread per port, each running its own AcquireAvailablePorts probe, and joins them all. Each
 * probe opens its port with that packet and writes a version command and then a serial-number
 * command; its receive handler adds a COMPort to the shared static pAvailables list or appends to
 * the last entry. For a single connection, initializeConnection tries either the designated port
 * or each available port through attemptToOpenConnection, which configures and opens the
 * CommHandler's port under its serial-port lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using System.Text.RegularExpressions;
using TALRENIX.Mirario.RS232Comm;

namespace Talrenix.Mirario
{
    using extensionsSpace;

    /// <summary>
    /// Serial Port Autosampler class derivative
    /// </summary>
    public class COMPort : ConnectionParams
    {
        /// <summary>
        /// Holds the text from logAvailables after the last discovery run whose settings string
        /// parsed.
        /// </summary>
        internal static string availablesStg;
        /// <summary>
        /// Shared by every probe thread; cleared at the start of each GetAvailableAutosamplers call
        /// and filled by dataReceived_Handler.
        /// </summary>
        internal static lockableList pAvailables = new lockableList();
        static private object listLock = new object();

        /// <summary>
        /// Set by GetAvailableAutosamplers before any probe thread starts; probes and their receive
        /// handlers read it, so it must be non-null while they run. It becomes null when the
        /// settings string fails to parse.
        /// </summary>
        internal static commParamPacket commParametersPacket = null;
        /// <summary>
        /// Keys are uppercase because parsePropertiesString upper-cases its tokens before lookup.
        /// </summary>
        static private Dictionary<string, Parity> parityDictionary = new Dictionary<string, Parity>();
        static private Dictionary<string, StopBits> stopBitsDictionary = new Dictionary<string, StopBits>();
        /// <summary>
        /// Assigns the regex fragments once, before any constructor or static method of the class
        /// reads them.
        /// </summary>
        static COMPort()
        {
            // These fragments are used alone by the constructors' IsMatch checks and joined with
            // comma separators in parsePropertiesString.
            acceptableBaudRate = @"(9600|14400|19200|28800|38400|57600|115200)";
            acceptableDatabits = @"(5|6|7|8)";
            // A character class matching one letter; it matches lower case only inside
            // parsePropertiesString, which adds IgnoreCase.
            acceptableParity = @"[NOMES]";
            // The "." is unescaped, so "1.5" also matches "1x5". Stop-bit tokens are only accepted
            // if they are also keys of stopBitsDictionary.
            acceptableStopBits = @"(1|2|1.5)";

            // Each letter of acceptableParity needs a key here; otherwise a token could pass the
            // regex and still fail lookup, making the parse return null.
            parityDictionary.Add("E", Parity.Even);
            parityDictionary.Add("M", Parity.Mark);
            parityDictionary.Add("N", Parity.None);
            parityDictionary.Add("O", Parity.Odd);
            parityDictionary.Add("S", Parity.Space);

            stopBitsDictionary.Add("1", StopBits.One);
            stopBitsDictionary.Add("1.5", StopBits.OnePointFive);
            stopBitsDictionary.Add("2", StopBits.Two);
        }

        /// <summary>
        /// Regex segments used to infer the platform type from a device's version response
        /// </summary>
        private const string OptionalCompanyName = @"(TALRENIX Technologies|Zenritro TALRENIX)?";
        /// <summary>
        /// The greedy ".*" backtracks to where the version lookahead succeeds. For "ASX-7100
        /// V2.10", dvcType is "ASX-7100 ", keeping the trailing space.
        /// </summary>
        private const string FollowedByPlatformType = @"\s*(?<dvcType>ASX-7[x\d]00.*)";
        /// <summary>
        /// A lookahead, so the version text must follow but is not part of the match or the dvcType
        /// group.
        /// </summary>
        private const string PosLookaheadSegmentedVersion = @"(?=V\s?\d{1,3}(\.\d{1,3}){0,2})";
        private static string acceptableBaudRate { get; set; }
        private static string acceptableDatabits { get; set; }
        private static string acceptableParity { get; set; }
        private static string acceptableStopBits { get; set; }

        /// <summary>
        /// The company-name group is optional, so a response that begins directly with the platform
        /// type also matches.
        /// </summary>
        const string inference = OptionalCompanyName + FollowedByPlatformType + PosLookaheadSegmentedVersion;

        /// <summary>
        /// Gets the regular expression pattern that may be used to extract the platform type from a serial-port connection
        /// </summary>
        internal static string dvcTypeInferenceRgxString { get { return inference.Trim(); } }

        /// <summary>
        /// Copies the serial settings from cp.commParameters. When overrides are given, it writes
        /// all four delegates into cp.pDelegateOverrides, changing the caller's object. Only data
        /// bits, baud and the address are checked for constructedProperly; parity and stop bits are
        /// not.
        /// </summary>
        public COMPort(ConnectionParams cp, DelegateList dlgOverrides = null) : base(cp)
        {
            DelegateList overrides = dlgOverrides;

            parity = cp.commParameters.parity;
            stopbits = cp.commParameters.stopbits;
            databits = cp.commParameters.dataBits;
            baud = cp.commParameters.baud;
            
            UserIntfc = null;
            // With no overrides, cp keeps whatever delegates it already had.
            if (overrides != null) //then
            {
                cp.pDelegateOverrides.logger = overrides.logger;
                cp.pDelegateOverrides.messageDisplayRequest = overrides.messageDisplayRequest;
                cp.pDelegateOverrides.serialSeveranceSubscriber = overrides.serialSeveranceSubscriber;
                cp.pDelegateOverrides.transmissionAlert = overrides.transmissionAlert;
            }
            // Example: databits 8, baud 19200 and an address that CommPortCandidate accepts give
            // true; databits 9 gives false whatever the other values are.
            this.constructedProperly = Regex.IsMatch(this.databits.ToString(), acceptableDatabits) &&
                                       Regex.IsMatch(this.baud.ToString(), acceptableBaudRate) &&
                                       TALRENIX.Mirario.ASX7x00Common.common.CommPortCandidate.IsMatch(cp.address);
        }

        /// <summary>
        /// Used by dataReceived_Handler for each device found. Its defaults match the default
        /// settings string "9600, 8, N, 1".
        /// </summary>
        internal COMPort(string addr, int baudRate = 9600, int dataBits = 8, Parity pearity = Parity.None, StopBits stopBits = StopBits.One) : base(addr)
        {
            parity = pearity;
            stopbits = stopBits;
            UserIntfc = null;
            
            // The databits and baud assignments happen inside the checks. If databits fails, baud
            // is never assigned and keeps its default; if baud fails, the address is not checked.
            if (Regex.IsMatch((this.databits = dataBits).ToString(), acceptableDatabits) )
                constructedProperly = Regex.IsMatch((this.baud = baudRate).ToString(), acceptableBaudRate) &&
                                      TALRENIX.Mirario.ASX7x00Common.common.CommPortCandidate.IsMatch(address);
            else
                this.constructedProperly = false;
        }

        public string VER_response { get; set; }
        internal int           baud { get; private set; }
        internal int       databits { get; private set; }
        internal Parity      parity { get; private set; }
        internal StopBits  stopbits { get; private set; }
        /// <summary>
        /// Appended to by initializeConnection and never reset here, so reports from repeated calls
        /// pile up.
        /// </summary>
        internal string   PortReport { get; private set; }
        internal ASX_7000         UI { get; set; }

        /// <summary>
        /// Returns null unless the whole pattern matches, the split gives exactly four tokens and
        /// both dictionary lookups succeed. Example: "19200,7,e,2" gives 19200, 7, Parity.Even and
        /// StopBits.Two, because of IgnoreCase and ToUpper.
        /// </summary>
        private static commParamPacket parsePropertiesString(string properties)
        {
            string interposedSeparator = @",\s*";
            Regex rgx = new Regex(acceptableBaudRate + interposedSeparator + acceptableDatabits + interposedSeparator +
                                  acceptableParity + interposedSeparator + acceptableStopBits, RegexOptions.IgnoreCase);

            commParamPacket ctrlPacket = null;

            if (rgx.IsMatch(properties))
            {
                string[] tokens = null;
                // A string with extra fields, such as "9600, 8, N, 1, X", still matches the regex
                // but splits into five tokens and yields null.
                if ((tokens = Regex.Split(properties, interposedSeparator)).Length == 4)
                {
                    int bawd = int.Parse(tokens[0]),
                        dtabits = int.Parse(tokens[1]);
                    Parity pearity;
                    StopBits stpbits;

                    // Stop-bit tokens are digits, so ToUpper leaves them unchanged; "1.5" must
                    // match its key exactly.
                    if ( parityDictionary.TryGetValue(tokens[2].ToUpper(), out pearity) && stopBitsDictionary.TryGetValue(tokens[3].ToUpper(), out stpbits) )
                        ctrlPacket = new commParamPacket(bawd, dtabits, pearity, stpbits);
                }
            }
            return ctrlPacket;
        }

        /// <summary>
        /// Returns the name of the port that opened, or an empty string. With no ports found, it
        /// only adds a line to PortReport and opens nothing.
        /// </summary>
        internal override string initializeConnection(CommHandler pComm)
        {
            string comPortSelected = string.Empty;
            string[] portNames = null;
            if ((portNames = System.IO.Ports.SerialPort.GetPortNames().RemoveVCPs()).Length > 0)
            {
                PortReport += "Ports available: ";
                int i;
                // Stops one short of the end so the last name gets a newline instead of a comma.
                // Example: COM1 and COM3 give "Ports available: COM1, COM3\n".
                for ( i = 0; i < portNames.Length-1; i++)
                    PortReport += portNames[i] + ", ";
                PortReport += portNames[i] + "\n";
                PortReport += "COMM: Port Designated: \"" + address + "\"\n";

                // When the designated address qualifies, only that port is tried, even if it is
                // not among portNames.
                if (this.address != null && CommHandler.CommPortCandidate.IsMatch(this.address) == true)
                {//then try to connect on the designated port... ignoring the rest of the available port names
                    comPortSelected = attemptToOpenConnection(pComm);
                }
                else
                {//try all available ports that were found, stopping at the first one that opens
                    foreach (string pname in portNames)
                    {
                        // attemptToOpenConnection keeps the name set here, because this.address
                        // is not a port candidate on this path.
                        pComm.serialPort.PortName = pname;
                        // An empty return means the open failed, so scanning moves on; the first
                        // port that opens ends the loop.
                        if ((comPortSelected = attemptToOpenConnection(pComm)).Length > 0)
                            break;
                    }
                }
                PortReport += "COMM: Port Selected: \"" + comPortSelected + "\"\n";
            }
            else
                PortReport += "(No Serial Ports detected on this machine)\n";
            return comPortSelected; 
        }
        /// <summary>
        /// Attempts to open the commPort that is specified within the serialPort object, as instantiated by the caller.
        /// </summary>
        /// <returns>Upon success, returns the name of the port; otherwise, returns empty string</returns>
        internal override string attemptToOpenConnection(CommHandler pComm)
        {            
            // Stays empty when serialPort is null or Open throws, which callers treat as failure.
            string portOpened = string.Empty;
            // Held across configuration and Open so no other user of the serial port lock can touch the
            // port while it is half set up.
            lock (pComm.CommLocks[(int)CommHandler.lox.MS_serialPortClass])
            {
                if (pComm.serialPort != null)
                {
                    // A qualifying address replaces any PortName the caller set, so the scan path
                    // depends on address not qualifying.
                    if (this.address != null && CommHandler.CommPortCandidate.IsMatch(this.address) == true)
                        pComm.serialPort.PortName = this.address;

                    // All settings are applied before Open, so the port opens with this object's
                    // settings.
                    pComm.serialPort.DataBits = this.databits;
                    pComm.serialPort.Parity   = this.parity;
                    pComm.serialPort.StopBits = this.stopbits;
                    pComm.serialPort.BaudRate =      this.baud;

                    try
                    {
                        pComm.serialPort.Open();
                        // Drops any bytes already buffered in either direction so the first
                        // exchange starts clean.
                        pComm.serialPort.DiscardOutBuffer();    pComm.serialPort.DiscardInBuffer();
                        // Reports the port's own name, which on the scan path is the name the
                        // caller set.
                        portOpened = pComm.serialPort.PortName;
                    }
                    catch (Exception e)
                    {
                        // The exception is swallowed in every case; a message is sent only when
                        // validMessenger is true.
                        if (validMessenger == true)
                            deliverMessage(new object[] { "Exception thrown while opening port: " + this.address + "\n" + e.Message, "E R R O R  msg" });
                    }
                }
            }
            return portOpened; 
        }
        /// <summary>
        /// True only for a non-empty name present in the operating system's current port list.
        /// </summary>
        private static bool validUserDesignatedCOMPort(string x)
        {
            return !string.IsNullOrEmpty(x) && SerialPort.GetPortNames().Contains(x);
        }
        /// <summary>
        /// The port list depends on designatedCOMPort. A valid one probes only that port; a
        /// non-empty invalid one probes nothing; null or empty probes every port. The result is
        /// whatever pAvailables holds after the run.
        /// </summary>
        public static ConnectionParams[] GetAvailableAutosamplers(string designatedCOMPort = null, string SerialPortParams = @"9600, 8, N, 1", DelegateList UsersPreferredDelegates = null)
        {
            string[] serialPortNames = validUserDesignatedCOMPort(designatedCOMPort) ? new string[] { designatedCOMPort } : !string.IsNullOrEmpty(designatedCOMPort) ? new string[] { } : SerialPort.GetPortNames();
            serialPortNames = serialPortNames.RemoveVCPs();

            int arrayIndex = 0;

            // One thread per port, so all ports are probed at the same time.
            Thread[] threads = new Thread[serialPortNames.Length];
            AcquireAvailablePorts enumerator = null;

            // Without caller delegates, an empty DelegateList is used so InsertInEachInstance
            // never receives null.
            DelegateList passPrefStngs = UsersPreferredDelegates != null ? UsersPreferredDelegates : new DelegateList();

            // Cleared first so the returned array reflects only this run.
            pAvailables.ClearLocked();

            if ((commParametersPacket = parsePropertiesString(SerialPortParams)) != null)
            {
                foreach (string portName in serialPortNames)
                {
                    // A fresh enumerator per port gives each probe its own candidate, buffer,
                    // flags and SerialPort; only pAvailables and the packet are shared.
                    enumerator = new AcquireAvailablePorts();
                    (threads[arrayIndex++] = new Thread(enumerator.launchCOMportViabilityTest)).Start(portName);
                }

                // Waits for every probe before anything reads pAvailables, so no entry is still
                // being added when delegates and settings are inserted.
                foreach (Thread thrd in threads)
                    thrd.Join();

                // Runs only after all entries exist, so each discovered COMPort receives the same
                // delegates and settings.
                pAvailables.InsertInEachInstance(passPrefStngs, commParametersPacket);

                availablesStg = AcquireAvailablePorts.logAvailables();
            }
            return pAvailables.ToArray();
        }
    }

    /// <summary>
    /// Plain holder for the four serial settings. The second constructor copies each field from a
    /// template.
    /// </summary>
    internal class commParamPacket
    {
        internal int baud, dataBits;
        internal Parity parity;
        internal StopBits stopbits;
        internal commParamPacket(int bawd, int dtabits, Parity pearity, StopBits stpbits)
        {
            baud = bawd; dataBits = dtabits; parity = pearity; stopbits = stpbits;
        }
        internal commParamPacket(commParamPacket template)
        {
            baud = template.baud; dataBits = template.dataBits; parity = template.parity; stopbits = template.stopbits;
        }
    }
    /// <summary>
    /// logs all "good hits" on devices
    /// </summary>
    public class AcquireAvailablePorts
    {
        /// <summary>
        /// Only meaningful after testComportAvailability has started stopwatch; each command gets a
        /// 1000 ms reply window.
        /// </summary>
        private bool timerExhausted
        {
            get { return stopwatch.ElapsedMilliseconds >= 1000; }
        }
        /// <summary>
        /// Forwards to the shared list, attaching a serial-number line to the most recently added
        /// device.
        /// </summary>
        internal bool AddToLastEntry(string serno)
        {
            return COMPort.pAvailables.AddToLastEntry(serno);
        }
        
        /// <summary>
        /// Each instance has its own lock and runs one probe, so this lock does not make probes of
        /// different ports wait for each other.
        /// </summary>
        private object listLock = new object();
        /// <summary>
        /// Both commands end in a carriage return; dataReceived_Handler likewise waits for a reply
        /// ending in "\r".
        /// </summary>
        string verssCommand = @"VERSS" + "\r";    //lineTerm
        string snCommand    = @"GETDEVICESTRPARAM-3" + "\r";

        private string candidate;
        /// <summary>
        /// Set by the receive handler when a version line registers a device; it ends the retry
        /// loop.
        /// </summary>
        private bool validResponseReceived;
        /// <summary>
        /// Written by the DataReceived handler, which SerialPort raises on a secondary thread, and
        /// polled by the probe loop.
        /// </summary>
        bool responseReceived;  string lineReadIn;
        System.Diagnostics.Stopwatch stopwatch;
        SerialPort localPort;


        internal AcquireAvailablePorts() 
        {
            listLock = new object();
            candidate = lineReadIn = string.Empty;
            responseReceived = false;
        }
        /// <summary>
        /// Check the port designated to see if the Autosampler responds.
        /// 
        /// If so, register the port as a valid autosampler connection.
        /// </summary>
        /// <param name="designatedCOMport"></param>
        internal void launchCOMportViabilityTest(object designatedCOMport)
        {
            // Any exception is swallowed, so a port that fails to open or respond just adds
            // nothing and its thread still ends, letting Join return.
            try
            {
                lock (listLock)
                {
                    testComportAvailability(designatedCOMport);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Opens the port with the shared packet, then asks for the version and, after a timely
        /// non-error reply, the serial number. Each wait is capped at 1000 ms.
        /// </summary>
        internal void testComportAvailability(object designatedCOMport)
        {
            candidate = (string)designatedCOMport;

            // The loop runs while attempt <= attempts, so one means up to two passes.
            int attempts = 1;
            validResponseReceived = false;
            
            localPort = new SerialPort((string)designatedCOMport);
            try
            {
                if (localPort.IsOpen == false)
                {
                    localPort.BaudRate = COMPort.commParametersPacket.baud;
                    localPort.DataBits = COMPort.commParametersPacket.dataBits;
                    localPort.Parity = COMPort.commParametersPacket.parity;
                    localPort.StopBits = COMPort.commParametersPacket.stopbits;
                    // The handler is attached before Open, so no reply bytes arrive unobserved.
                    localPort.DataReceived += new SerialDataReceivedEventHandler(dataReceived_Handler);

                    localPort.Open();
                    localPort.DiscardInBuffer(); localPort.DiscardOutBuffer();
                    // A pass ends the loop when a device was registered or a wait ran out. Only a
                    // timely reply that registered nothing, such as an "Error" line, leads to a
                    // second pass.
                    for (int attempt = 0; attempt <= attempts; attempt++)
                    {
                        responseReceived = false;
                        lineReadIn = string.Empty;
                        stopwatch = System.Diagnostics.Stopwatch.StartNew();
                        localPort.Write(verssCommand);
                        while (responseReceived == false && timerExhausted == false)
                            Thread.Sleep(TALRENIX.Mirario.ASX7x00Common.common.remainderOfTimeSlice);
                        // Inside the window, the serial-number query is sent only if the version
                        // reply did not start with "Error".
                        if (timerExhausted == false && lineReadIn.StartsWith("Error") == false)
                        {
                            stopwatch.Restart();
                            responseReceived = false;
                            lineReadIn = string.Empty;
                            localPort.Write(snCommand);
                            while (responseReceived == false && timerExhausted == false)
                                Thread.Sleep(TALRENIX.Mirario.ASX7x00Common.common.remainderOfTimeSlice);
                        }
                        if (validResponseReceived == true || timerExhausted == true)
                            break;
                    }

                    // Removing with a new delegate works because delegates compare equal when
                    // target and method match.
                    localPort.DataReceived -= new SerialDataReceivedEventHandler(dataReceived_Handler);
                }
            }
            catch (Exception){}
            finally
            {
                // Disposing closes the port on every path, including after exceptions.
                if (localPort != null)
                    localPort.Dispose();
            }
        }
        /// <summary>
        /// async call for this application: 
        ///     executed when data arrives on the port under test
        /// </summary>
        private void dataReceived_Handler(object sender, SerialDataReceivedEventArgs args)
        {
            // Builds the reply from chunks: "TALRE" and then "NIX...\r" arrive as two events, and
            // only the second completes a line. Until a "\r" ends the text, nothing is processed.
            COMPort newCandidate = null;

            if ((lineReadIn += localPort.ReadExisting()).EndsWith("\r") == true)
            {
                // A completed line from any port other than the one under test throws instead of
                // being recorded.
                if (((SerialPort)sender).PortName.Equals(candidate))
                {
                    // A version line starting with "TALRENIX" registers a new device. Any other
                    // non-error line is taken as the serial number of the last entry added.
                    if (lineReadIn.StartsWith("TALRENIX", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // Each device gets the shared settings, and its FirmwareVersion keeps the
                        // whole line, including the trailing "\r".
                        newCandidate = new COMPort(candidate, COMPort.commParametersPacket.baud, COMPort.commParametersPacket.dataBits, COMPort.commParametersPacket.parity, COMPort.commParametersPacket.stopbits);
                        newCandidate.FirmwareVersion = lineReadIn;
                        COMPort.pAvailables.AddLocked(newCandidate);
                        validResponseReceived = true;
                    }
                    else if (lineReadIn.StartsWith(@"Error") == false && COMPort.pAvailables.lockedCount > 0)
                        AddToLastEntry(lineReadIn);
                }
                else
                    throw (new Exception(@"Port mismatch during Get Availables"));
                
                // Set only once a full line has been handled, releasing the probe loop's wait.
                responseReceived = true;
            }
        }
        /// <summary>
        /// The list text plus three newlines, stored in availablesStg after discovery.
        /// </summary>
        internal static string logAvailables()
        {
            return COMPort.pAvailables.ToString() + "\n\n\n";
        }
    }//end class AcquireAvailablePorts

    /// <summary>
    /// Carries four optional callbacks. The parameterless constructor leaves all four null, and the
    /// public COMPort constructor copies all four into the connection's overrides.
    /// </summary>
    public class DelegateList
    {
        public ASX_7000.StringLogger logger { get; set; }
        public ASX_7000.MsgDisplayRequest messageDisplayRequest { get; set; }
        public ASX_7000.TransmitNotificationFunction transmissionAlert { get; set; }
        public ASX_7000.SerialSeveranceHndlr serialSeveranceSubscriber { get; set; }
        public DelegateList()
        {
            logger = null;
            messageDisplayRequest = null;
            transmissionAlert = null;
            serialSeveranceSubscriber = null;
        }
        public DelegateList(ASX_7000.StringLogger Logger, ASX_7000.MsgDisplayRequest MessageDisplayRequest, ASX_7000.TransmitNotificationFunction TransmissionAlert, ASX_7000.SerialSeveranceHndlr SerialSeveranceSubscriber)
        {
            logger = Logger; 
            messageDisplayRequest = MessageDisplayRequest; 
            transmissionAlert = TransmissionAlert; 
            serialSeveranceSubscriber = SerialSeveranceSubscriber;
        }
    }  // end class delegateList
}

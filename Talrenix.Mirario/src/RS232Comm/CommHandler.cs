using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using TALRENIX.Mirario.WatchdogTimer;
using TALRENIX.Mirario.FTDI_D2xx;

namespace TALRENIX.Mirario.RS232Comm
{
    /// <summary>
    /// Each instance is registered under its port name in CommRegistry by the constructor and
    /// removed again by ShutDownInProgress, so only one instance can hold a given port name at a
    /// time.
    /// </summary>
    class CommHandler
    {
        //  These overloaded properties permit us to set the timerInterval and also adjust the
        //  resulting Responses Expected values of 60 seconds and 5 seconds correspondingly.

        #region ClassMembers

        private string[] dvcCharacteristics;

        /// <summary>
        /// Number of timer ticks in five seconds; the FiveSecondsInTimerResolution setter
        /// recomputes it as 5000 / timerInterval, e.g. 5000 / 100 = 50. It is static, so the last
        /// instance to set it decides the value for every instance.
        /// </summary>
        private static int fiveSecondsInTimerResolution = 50;

        /// <summary>
        /// Ticks in sixty seconds, recomputed by its setter as 60000 / timerInterval, e.g. 60000 /
        /// 100 = 600; static and shared like the five-second value.
        /// </summary>
        private static int sixtySecondsInTimerResolution = 600;

        /// <summary>
        /// Milliseconds per timer tick. The constructor assigns it before either resolution setter
        /// runs, because both setters divide by it and a zero here would throw
        /// DivideByZeroException.
        /// </summary>
        private int timerInterval;

        #endregion ClassMembers

        #region VariblesAndConstants
        internal const int CmdExecutionArgs_4 = 4;
        internal const int serialLineTestArgs_3 = 3;
        /// <summary>
        /// Base timer interval in milliseconds; half of it (50 ms) also becomes the pause between
        /// serial port reads.
        /// </summary>
        private const int defaultTimerInterval = 100;
        /// <summary>
        /// Passed to removeHeadOfListCmd so that removing a completed command also sends the next
        /// queued one.
        /// </summary>
        private const bool initiateNextCommand = true;
        private const bool avoidInitiatingNextCommand = false;
        /// <summary>
        /// Device family handed to the constructor; Comm_targetDvcType.dvcPointer turns it into the
        /// device-specific handler kept in dvcSpecific.
        /// </summary>
        internal enum connectedToDvc
        {
            ASX_8x00, ASX_7x00, count
        };

        internal delegate void DissociatedString(object sender, System.EventArgs e);
        internal delegate void SerialLineTest(object sender, System.EventArgs e);
        /// <summary>
        /// SerialStateChangeEventArguments is built from an object array whose first two booleans
        /// tell transmit from receive and before from after.
        /// </summary>
        internal delegate void SerialStateChange(object sender, SerialStateChangeEventArguments e);
        /// <summary>
        /// Receives the running count of reported format errors.
        /// </summary>
        internal delegate void errDetected_delegate(int n);
        /// <summary>
        /// Receives the number of commands still queued after an insertion or removal.
        /// </summary>
        internal delegate void queuedCommands_delegate(object sender, int queuedCmdsCount);
        /// <summary>
        /// Bound to serialPort_DataReceived_PROCESSING_BODY and always called through BeginInvoke,
        /// so each received item is processed on a thread-pool thread and the receive handler does
        /// not wait for it.
        /// </summary>
        private delegate void receivedDataProcessing(string x);

        /// <summary>
        /// One lock object per lox member, created in the constructor: MS_serialPortClass guards
        /// serial port reads, writes and Close, FTDI_chip guards FTDI writes, and codelock guards
        /// the buffer append and dispatch in the serial receive handler.
        /// </summary>
        internal Object[] CommLocks;

        private enum lockIDs
        {
            transmissibles, item2, item3, item4, count
        }
        /// <summary>
        /// Indices into CommLocks; count sizes that array, so a new lock needs a new member placed
        /// before count.
        /// </summary>
        internal enum lox
        {
            codelock,
            MS_serialPortClass,
            FTDI_chip,
            count
        }

        /// <summary>
        /// Result of the current command's ResponseAnalysis; it selects the switch case in the
        /// processing body and whether the head of the queue is removed afterwards.
        /// </summary>
        private string analyticalResponseString;

        #region PTR_CMD__LOCK
        //  This lockbox is to afford atomic variable operations

        private static Object pCmdAccess = new Object();


        #endregion PTR_CMD__LOCK

        /// <summary>
        /// The command sent and awaiting its reply; null means nothing is in flight. It is read and
        /// written only through the pCommand property.
        /// </summary>
        private CommCompliantClass pCmdPtr;
        /// <summary>
        /// Snapshot of the command being sent, taken in initiateTransmission and cleared on its way
        /// out; removeHeadOfListCmd waits for it to become null before sending again.
        /// </summary>
        private CommCompliantClass pCmdCopy;
        #region transmisibles_semaphores
        /// <summary>
        /// Besides being a possible analysis result, it is substituted when ResponseAnalysis
        /// throws, so the failed command is still removed and the queue keeps moving.
        /// </summary>
        internal const string response_Proceed = "Response: Proceed";
        internal const string response_FORMAT_proceed = "FORMAT_ERR";
        #endregion transmisibles_semaphores


        private const bool xmitCmd = true;
        private const bool initiate = true;


        /// <summary>
        /// Set by ShutDownInProgress; once true, initiateTransmission, insertNewCmd and
        /// insert_IMMEDIATE_EXECUTION_RESTRICTED_USE stop sending or queueing, and
        /// launchSerialLineTest returns.
        /// </summary>
        private bool ShutdownMode;
        private bool COM_lnk_Estab;

        /// <summary>
        /// Created once in the constructor and given to every WatchDogTimer started for a command
        /// that expects a reply.
        /// </summary>
        internal TALRENIX.Mirario.WatchdogTimer.WatchDogTimer.WDT_ExpirationHandler timerExpiration_delegate;

        /// <summary>
        /// Both receive handlers and the processing body declare a local or parameter with this
        /// same name, which hides this field inside them.
        /// </summary>
        private string lineReadIn;
        /// <summary>
        /// Matches a STAT() reply: "STAT()!", a carriage return, seven comma-separated integers and
        /// a closing carriage return, e.g. "STAT()!\r1,2,3,4,5,6,7\r"; the {6,6} counts the six
        /// numbers that are followed by a comma.
        /// </summary>
        private static Regex US_1SFG = new Regex(@"(?<statData>STAT\(\)!\r(\d+,){6,6}\d+\r)");


        /// <summary>
        /// Matches two consecutive carriage returns, i.e. an empty line.
        /// </summary>
        internal static Regex blankLine = new Regex(@"\r\r");

        /// <summary>
        /// Holds the same STAT pattern; it is assigned once in the static constructor, before any
        /// instance exists.
        /// </summary>
        internal static Regex STAT_Regex { get; private set; }

        static CommHandler()
        {
            STAT_Regex = new Regex(@"(?<statData>STAT\(\)!\r(\d+,){6,6}\d+\r)");
        }

        /// <summary>
        /// Sequence number of the command last sent; the processing body compares it with the head
        /// of the queue before storing a reply there.
        /// </summary>
        private int currentCommandSequenceNo;
        /// <summary>
        /// Line-test commands are not counted; a FORMAT_ERR result is reported only once this
        /// exceeds one.
        /// </summary>
        private int commandsTransmittedCnt;
        /// <summary>
        /// Counts replies to commands that are not line tests and is passed with each receive-side
        /// state change.
        /// </summary>
        private int responsesReceivedCnt;
        /// <summary>
        /// Pre-incremented before it is passed to serialFormatErrDetected, so the first report
        /// carries 1.
        /// </summary>
        private int reportedErrorsCnt;

        /// <summary>
        /// Command queue whose head is the current command; commands that expect no reply leave it
        /// as soon as they are sent.
        /// </summary>
        internal commBuffer transmissibles;


        private const string failureToRespond = "Instrument has failed to respond in the allotted time" +
                                                "\n" +
                                                "Is the instrument powered ?" +
                                                "\n" +
                                                "Is the RS-232 cable in place ?";
        private const string RS232_Fault = @"RS-232 Connection fault";

        /// <summary>
        /// A reply starting with these characters is logged together with the text of the command
        /// that provoked it.
        /// </summary>
        private const string ErrorResponseInitialChars = "Error:";

        internal const string ExceptionCaught = @"Exception:  Caught by """;

        /// <summary>
        /// Device-specific handler that splits received text into items and supplies the
        /// configuration text shown in CommConfiguration.
        /// </summary>
        private Comm_targetDvcType dvcSpecific;

        private const string pCommand_NULL = "   In COMM.serialPort_DataReceived" +
                                              "\n" +
                                              "\t   The current instrument command pointer is null" +
                                              "\n" +
                                              "\t   Has the instrument just powered-up ?";

        private const string ErrorCaption = "E R R O R  msg";

        /// <summary>
        /// Built by the constructor from the address, the FTDI device text when used, the DLL
        /// version and the device configuration.
        /// </summary>
        internal string CommConfiguration;
        private Talrenix.Mirario.ASX_7000 Autosampler;

        /// <summary>
        /// Used to strip line feeds and carriage returns from a command before it is logged.
        /// </summary>
        private const string nl_OR_cr = @"[\n\r]";
        /// <summary>
        /// An address equal to this, in any letter case, selects the FTDI path; initializeFTDIComm
        /// returns it on success, and ShutDownInProgress uses it as the registry key.
        /// </summary>
        private const string USB_FTDI_Connection = @"USB";
        private const string CommPort_RegexString = @"^COM\d{1,2}$";
        /// <summary>
        /// Matches "COM" followed by one or two digits and nothing else, e.g. "COM3" or "COM12",
        /// but not "COM123" or "com3".
        /// </summary>
        internal static Regex CommPortCandidate = new Regex(CommPort_RegexString);
        #endregion VariblesAndConstants

        #region DelegatesAndEventHandlers

        /// <summary>
        /// ArbitraryCmdExecutionDelayInMS stores this instead of any value that is zero or below.
        /// </summary>
        private const int minDelay_1_MS = 1;
        private const int seconds_5_in_MS = 5000;
        private const int seconds_60_in_MS = 60000;
        
        /// <summary>
        /// Passed to resetSLT_timer whenever a reply arrives.
        /// </summary>
        private const int serialLineTestInitiated = 0;
        /// <summary>
        /// Sent as the sender of the serialLineTest event by extinguishLineTestLED.
        /// </summary>
        private const int serialLineTestTerminated = 1;
        private const int seconds_30_IN_SECS = 30;
        private const int seconds_10_IN_SECS = 10;

        /// <summary>
        /// Assigned only when the constructor obtains a port name; the receive handlers call
        /// BeginInvoke on it.
        /// </summary>
        private receivedDataProcessing processingBody;
        /// <summary>
        /// Items from the latest lexical analysis; both receive handlers overwrite this one field.
        /// </summary>
        private string[] itemsToBeProcessed;



        #endregion DelegatesAndEventHandlers

        #region StructuralConstants
        private const int insertionRequest = 0;
        private const int removalRequest = 1;
        private const int acquireIntervalRequest = 2;
        private const int maxLoggingLineLength = 125;
        #endregion StructuralConstants

        #region UPPERS

        internal object[] timedOutCmd;

        /// <summary>
        /// Raised with the received text as the sender when data arrives while no command is
        /// current.
        /// </summary>
        internal event CommHandler.DissociatedString unsolicitedResponse;
        internal event CommHandler.SerialLineTest serialLineTest;

        /// <summary>
        /// Raised four times per exchange: before and after a write, and before and after a reply
        /// is handled.
        /// </summary>
        internal event CommHandler.SerialStateChange SerialStateChanging;

        internal event CommHandler.errDetected_delegate serialFormatErrDetected;

        internal event CommHandler.queuedCommands_delegate queuedCommandsServicing;



        /// <summary>
        /// True when the constructor's address is "USB" in any case; from then on every open check,
        /// read and write goes to ftdi instead of serialPort.
        /// </summary>
        internal bool USB { get; private set; }

        /// <summary>
        /// Created only on the serial path; SerialPortShutDown closes it and sets it back to null.
        /// </summary>
        internal System.IO.Ports.SerialPort serialPort { get; private set; }


        /// <summary>
        /// Static, so one FTDI device object is shared by every instance.
        /// </summary>
        internal static FTDI_D2xx.ftdi_d2xx ftdi { get; set; }


        /// <summary>
        /// Starts as a fixed prefix set in the constructor and is appended to the error message
        /// shown when no port name is obtained.
        /// </summary>
        internal string PortReport { get; private set; }


        /// <summary>
        /// False whenever the object for the chosen path is null, so callers may test it before the
        /// port exists or after it is released.
        /// </summary>
        internal bool venueOpen
        {
            get
            {
                if (!USB)
                {
                    if (serialPort == null)
                        return false;

                    return serialPort.IsOpen;
                }
                else
                {
                    if (ftdi == null)
                        return false;
                    
                   return ftdi.IsOpen;
                }
            }
        }

        /// <summary>
        /// Attaches FTDI_serialPort_DataReceived to the device before checking for hardware, then
        /// opens device index 0 with the given settings string. Returns "USB" when the open
        /// succeeds and an empty string otherwise, so an empty result is what sends the constructor
        /// to its error branch.
        /// </summary>
        private string initializeFTDIComm()
        {
            string rv = string.Empty;

            ftdi.receivedString_Handler += new TALRENIX.Mirario.FTDI_D2xx.ftdi_d2xx.receivedStringProcessor(
                                                        this.FTDI_serialPort_DataReceived);
                
            if (ftdi.ftdiDevicesAboard > 0)
            {
                // Stored for the constructor, which later reads element 1 as the device text
                // appended to CommConfiguration.
                dvcCharacteristics = ftdi.deviceInfo(0);

                if (ftdi.openByIndex(0, "57600, 8, n, 1"))
                    rv = USB_FTDI_Connection;
                else
                {
                    // The open-failure message is queued only when a display handler is attached.
                    if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                        Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                            new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[13] });
                }
            }
            else
            {
                // No device was found, so a different message is queued and the empty result is
                // returned.
                Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                               new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[14] });
            }

            return rv;
        }

        #endregion Uppers



        #region ParameterEncapsulation
        private bool ExceptionThrownDuringConstruction { get; set; }

        /// <summary>
        /// The setter ignores the assigned value and recomputes from timerInterval, which must
        /// therefore be set first.
        /// </summary>
        private int SixtySecondsInTimerResolution
        {
            get
            {
                return sixtySecondsInTimerResolution;
            }
            set
            {
                sixtySecondsInTimerResolution = seconds_60_in_MS / this.timerInterval;
            }
        }

        /// <summary>
        /// Like the sixty-second property, the value assigned is ignored and 5000 / timerInterval
        /// is stored in the shared static field.
        /// </summary>
        private int FiveSecondsInTimerResolution
        {
            get
            {
                return fiveSecondsInTimerResolution;
            }
            set
            {
                fiveSecondsInTimerResolution = seconds_5_in_MS / this.timerInterval;
            }
        }

        internal string CommPortName { get; private set; }
        /// <summary>
        /// Each get and set takes pCmdAccess on its own, so code that tests pCommand for null and
        /// then uses it reads it twice and holds no lock in between.
        /// </summary>
        private CommCompliantClass pCommand
        {
            get
            {
                lock (pCmdAccess)
                {
                    return pCmdPtr;
                }
            }
            set
            {
                lock (pCmdAccess)
                {
                    pCmdPtr = value;
                }
            }
        }

        /// <summary>
        /// The field is assigned inside the event argument, so COM_lnk_Estab changes only when
        /// Autosampler.severanceAlert is non-null, and each change raises the serial-severance
        /// event.
        /// </summary>
        internal bool CommLink_Established
        {
            get
            {
                return COM_lnk_Estab;
            }
            private set
            {
                if (Autosampler.severanceAlert != null)
                    Autosampler.events.sequesterSerialSeverance(new object[] {COM_lnk_Estab = value});
            }
        }
        /// <summary>
        /// Values of zero or below become 1 ms, e.g. 0 → 1, -20 → 1, 250 → 250; the starting value
        /// is 5000 ms.
        /// </summary>
        internal int ArbitraryCmdExecutionDelayInMS
        {
            get
            {
                return this.whileInstrumentExecutesCommand;
            }
            set
            {
                whileInstrumentExecutesCommand = (value > 0) ? value : minDelay_1_MS;
            }
        }
        #endregion ParameterEncapsulation


        private int whileInstrumentExecutesCommand = seconds_5_in_MS;
        /// <summary>
        /// 100 / 2 = 50 ms pause between serial reads, giving the rest of a reply time to arrive.
        /// </summary>
        private readonly int arbitrarySerialPortReadDelay_inMS = defaultTimerInterval / 2;
        /// <summary>
        /// Raw text gathered from both receive paths; it is only appended to here, and the
        /// device-specific lexicalAnalysis is handed this instance and can read it.
        /// </summary>
        internal string textSegmentsFromSource = string.Empty;

        #region Constructor_Dispose

        /// <summary>
        /// Runs in a fixed order: queue and locks, device handler, transport choice, then
        /// venue.initializeConnection, which receives this half-built instance and returns the port
        /// name. With no name an error message is shown and constructedSatisfactorily stays false;
        /// a name already in CommRegistry throws ArgumentException.
        /// </summary>
        internal CommHandler(Talrenix.Mirario.ConnectionParams venue, connectedToDvc dvcType, Talrenix.Mirario.ASX_7000 UI_Layer)
        {
            string argData = venue.address;
            this.constructedSatisfactorily = false;

            this.Autosampler = UI_Layer;

            #region TxmitsBuff
            this.transmissibles = new commBuffer(this.Autosampler);
            #endregion TxmitsBuff

            this.PortReport = "COMM: Ports available: ";


            // Creates one object per lox member before count, i.e. three locks.
            this.CommLocks = new Object[(int)lox.count];
            int count = 0;
            while (count < this.CommLocks.Length)
            {
                this.CommLocks[count] = new Object();
                count++;
            }

            this.dvcSpecific = Comm_targetDvcType.dvcPointer(dvcType);

            // An empty or null address selects the serial port; otherwise only "USB" in any case
            // selects FTDI.
            if (String.IsNullOrEmpty(argData))
                this.USB = false;
            else
                this.USB = argData.ToUpper().Equals(USB_FTDI_Connection);

            // The SerialPort must exist before initializeConnection runs, since that call is given
            // this instance.
            if (!this.USB)
                this.serialPort = new System.IO.Ports.SerialPort();

            this.CommPortName = null;
            // Both the registration and the event wiring below depend on a non-empty name.
            this.CommPortName = venue.initializeConnection(this);

            if (!String.IsNullOrEmpty(this.CommPortName))
            {
                // A failed registration throws, so constructedSatisfactorily stays false and the
                // caller gets no instance.
                if (!CommRegistry.Register(this.CommPortName, this))
                    throw new ArgumentException("Comm Port \"" + this.CommPortName + "\" already registered ?");

                timerExpiration_delegate = new TALRENIX.Mirario.WatchdogTimer.WatchDogTimer.WDT_ExpirationHandler(timerExpirationServiceFunction);

                lineReadIn = String.Empty;
                // Goes through the property setter, so the severance event can fire here too.
                this.CommLink_Established = false;


                processingBody = new receivedDataProcessing(serialPort_DataReceived_PROCESSING_BODY);

                #region SERIAL_PORT_EVENT_WIREUPS

                // Only the serial path is wired here; the FTDI handler is attached in
                // initializeFTDIComm.
                if (!this.USB)
                    serialPort.DataReceived += new SerialDataReceivedEventHandler(this.Microsoft_serialPort_DataReceived);
                
                #endregion SERIAL_PORT_EVENT_WIREUPS

                // Must come before the two setters below, which divide by timerInterval and ignore
                // the value passed to them.
                this.timerInterval = defaultTimerInterval;
                
                this.FiveSecondsInTimerResolution = this.timerInterval;
                this.SixtySecondsInTimerResolution = this.timerInterval;
                this.ShutdownMode = false;

                // Matches the address exactly, unlike the case-insensitive USB test above, and
                // reads element 1 of the array stored by initializeFTDIComm.
                string devChars = argData.Equals(USB_FTDI_Connection) ? " (" + dvcCharacteristics[1] + ")" : string.Empty;

                this.CommConfiguration = argData +
                                         devChars +
                                         @"; CommPackageDLL_VerNo: " + Talrenix.Mirario.ASX_7000.DLL_AssemblyVersionNumber +
                                         @": " + dvcSpecific.CommConfiguration;
                // Reached only on the success branch, so a true value means a port name was
                // obtained and registered.
                this.constructedSatisfactorily = true;
            }
            else
            {
                // The message joins a fixed text with PortReport and uses the error caption; the
                // instance is still returned, with constructedSatisfactorily false.
                Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                    new object[]{Talrenix.Mirario.ASX_7000.messagesOutbound[7] + 
                                 this.PortReport,
                    CommHandler.ErrorCaption});
            }
        }


        /// <summary>
        /// Returns the whole accumulated text as a one-element array, e.g. "A\rB\r" gives
        /// ["A\rB\r"], without splitting it or emptying the buffer.
        /// </summary>
        internal string[] lexicalAnalysis(CommCompliantClass pCmd)
        {
            new ASCIIEncoding();
            Stack<string> transientSeg = new Stack<string>();
            int charCount = textSegmentsFromSource.Length;

            transientSeg.Push(textSegmentsFromSource);
            return transientSeg.ToArray();
        }

        //  A delegated call gets you out of this pickle.
        private void Microsoft_serialPort_DataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            // Declared here so the read below builds up a local copy and the field of the same
            // name is left alone.
            string lineReadIn = string.Empty;

            #region ZeroordingHamming_Comm
            // Reading happens under the serial port lock, the same lock that writes and
            // SerialPortShutDown take.
            Object thisLock = CommLocks[(int)lox.MS_serialPortClass];
            lock (thisLock) // SERIAL_PORT_LOCK == 1,
            {
                // Keeps reading while bytes are waiting and sleeps 50 ms after each read, so text
                // that arrives in bursts is joined into one string before dispatch; the loop ends
                // only when a pause passes with nothing new.
                while (this.venueOpen && this.serialPort.BytesToRead > 0)
                {
                    lineReadIn += this.serialPort.ReadExisting();
                    System.Threading.Thread.Sleep(this.arbitrarySerialPortReadDelay_inMS);
                }
            }

            thisLock = CommLocks[(int)lox.codelock];
            // A second lock covers appending and dispatching, so two arrivals cannot interleave
            // their updates of the shared buffer and item list.
            lock (thisLock)  // code integrity critical
            {
                // An empty read produces no processing.
                if (lineReadIn.Length > 0)
                {
                    this.textSegmentsFromSource += lineReadIn;

                    if (this.pCommand != null)
                    {
                        // Each item that matches the current command's terminating regex is
                        // dispatched separately; items that do not match are skipped here.
                        this.itemsToBeProcessed = this.dvcSpecific.lexicalAnalysis(this.pCommand, this);

                        if (this.itemsToBeProcessed.Length > 0)
                        {
                            foreach (string item in this.itemsToBeProcessed)
                            {
                                if (this.pCommand.terminatingRegex.IsMatch(item))
                                {
                                    lineReadIn = item;
                                    // BeginInvoke returns at once, so the lock is released without
                                    // waiting for the reply to be handled.
                                    this.processingBody.BeginInvoke(lineReadIn, null, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no command current, the whole read is logged and dispatched; the
                        // processing body then treats it as unsolicited unless a command has
                        // become current in the meantime.
                        Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.loggerMessages[18] +
                                                        lineReadIn.render_CRs_visible());
                        this.processingBody.BeginInvoke(lineReadIn, null, null);
                    }
                }
            }
            #endregion ZeroordingHamming_Comm
        }


        /// <summary>
        /// Called from the FTDI device's receive event. The text is appended to the shared buffer
        /// first and then split and dispatched like the serial path, except that each matched item
        /// is logged only when a logger is attached and unmatched text with no current command is
        /// dispatched without logging.
        /// </summary>
        internal void FTDI_serialPort_DataReceived(string lineReadIn)
        {
            object somelock = new object();
            textSegmentsFromSource += lineReadIn;

            lock (somelock) // code integrity critical
            {
                if (this.pCommand != null)
                {
                    this.itemsToBeProcessed = this.dvcSpecific.lexicalAnalysis(this.pCommand, this);

                    if (this.itemsToBeProcessed.Length > 0)
                    {
                        foreach (string item in this.itemsToBeProcessed)
                        {
                            if (this.pCommand.terminatingRegex.IsMatch(item))
                            {
                                lineReadIn = item;

                                if (Autosampler.p7x00_DLL.events.logger != null)
                                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                                             Talrenix.Mirario.ASX_7000.loggerMessages[19] +
                                                             lineReadIn.render_CRs_visible());
                                this.processingBody.BeginInvoke(lineReadIn, null, null);
                            }
                        }
                    }
                }
                else
                    this.processingBody.BeginInvoke(lineReadIn, null, null);
            }
        }


        #endregion Constructor_Dispose

        #region themGuts
        /// <summary>
        /// Handles one received item. A non-empty item marks the link as up, resets the line-test
        /// timer and is logged; then, when a command is current, its timer is acknowledged, the
        /// reply is stored on the head of the queue, the completion callback and waiting thread are
        /// released, and ResponseAnalysis decides whether the head is removed and the next command
        /// sent. Any exception is only logged.
        /// </summary>
        private void serialPort_DataReceived_PROCESSING_BODY(Object x)
        {
            string lineReadIn = (string)x;

            try
            {
                // The first state change is raised before the item is checked, so it fires even
                // for an empty string.
                if (this.SerialStateChanging != null)
                    this.SerialStateChanging(this, new SerialStateChangeEventArguments(new object[]{false, true, pCommand,
                                                                                    responsesReceivedCnt, string.Empty}));
                if (!String.IsNullOrEmpty(lineReadIn))
                {
                    // The first non-empty reply after the link was marked down sets it up again
                    // and raises the severance event a second time with the new value.
                    if (!this.CommLink_Established)
                    {
                        this.CommLink_Established = true;
                        Autosampler.p7x00_DLL.events.sequesterSerialSeverance(new object[] { this.CommLink_Established });
                    }

                    // Every non-empty reply restarts the serial line-test timer.
                    Autosampler.pSerialLineTest.resetSLT_timer(serialLineTestInitiated);

                    if (Autosampler.p7x00_DLL.events.logger != null)
                    {
                        string trailer = string.Empty;
                        // For error replies the command text, with carriage returns removed, is
                        // added to the log line.
                        if (lineReadIn.StartsWith(ErrorResponseInitialChars) && this.pCommand != null)
                            trailer = Talrenix.Mirario.ASX_7000.loggerMessages[22] +
                             Regex.Replace(this.pCommand.CommandAsTransmitted, @"\r", "") + "\")";

                        string rendition = lineReadIn;

                        // Text holding a control or non-ASCII character is logged as hex, e.g.
                        // "OK\x01" becomes "0x: 4f4b01"; other text has its carriage returns made
                        // visible.
                        rendition = suspiciousCharPresent(rendition) ? ToHex(rendition) : rendition.render_CRs_visible();

                        Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.loggerMessages[20] +
                                                        rendition + Talrenix.Mirario.ASX_7000.loggerMessages[21] +
                                                        trailer.render_CRs_visible());
                    }

                    if (this.pCommand != null)
                    {
                        ((WatchDogTimer)this.pCommand.timerPkt).responseAcknowledgement(this);

                        if (!this.pCommand.lineTestInProgress)
                            responsesReceivedCnt++;

                        if (this.SerialStateChanging != null)
                            this.SerialStateChanging(this, new SerialStateChangeEventArguments(new object[]{false, false, pCommand,
                                                                                                  responsesReceivedCnt, lineReadIn}));
                        // The reply is stored on the head of the queue only if that head still has
                        // the sequence number recorded at send time; otherwise a mismatch message
                        // is shown for 10 seconds.
                        if (transmissibles.cmdCount() > 0)
                        {
                            if (currentCommandSequenceNo == this.transmissibles.Peek().SequenceNumber)
                                transmissibles.Peek().ResponseAsReceived = lineReadIn;
                            else
                            {
                                if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                                    Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                                        new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[8],
                                            CommHandler.ErrorCaption, CommHandler.seconds_10_IN_SECS});
                            }
                        }

                        // The callback runs on a new thread, which starts yet another thread in
                        // launch_CompletionAlert, so this body does not wait for client code.
                        if (this.pCommand.completionCallBack != null)
                            new Thread(launch_CompletionAlert).Start(this.pCommand);

                        try
                        {
                            // An exception from the analysis is logged, shown for 30 seconds and
                            // then treated as Proceed.
                            analyticalResponseString = this.pCommand.ResponseAnalysis();
                        }
                        catch (Exception _err)
                        {
                            if (Autosampler.p7x00_DLL.events.logger != null)
                                Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                    CommHandler.ExceptionCaught + Talrenix.Mirario.ASX_7000.loggerMessages[23] +
                                    Talrenix.Mirario.ASX_7000.loggerMessages[7] + _err.Message + "\n" +
                                    Talrenix.Mirario.ASX_7000.loggerMessages[8] + _err.StackTrace);

                            if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                                Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                                    new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[9],
                                            ErrorCaption, seconds_30_IN_SECS});
                            analyticalResponseString = response_Proceed;
                        }
                        // Wakes the thread recorded on the command and then unsubscribes
                        // InterruptWaitingThread, matching the single subscription made when the
                        // command was sent.
                        if (CommandCompletionEvent != null)
                        {
                            CommandCompletionEvent(((TALRENIX.Mirario.ASX7x00CommandSet.InstCommand)this.pCommand).threadAwaitingCmdCompletion,
                                   new System.EventArgs());
                            CommandCompletionEvent -= Autosampler.InterruptWaitingThread;
                        }

                        if (!String.IsNullOrEmpty(this.analyticalResponseString))
                        {
                            // The listed results need no action here; "Response: awaitResponse"
                            // leaves the command current so a later reply is analysed again.
                            switch (this.analyticalResponseString)
                            {
                                case "null":
                                case CommHandler.response_Proceed:
                                case "Response: HALT!":
                                case "response_DEBUG_HALT":
                                case "Response: awaitResponse":  //  Response timing is handled within CommCompliantClass. Response
                                    break;                       //  will be reinvoked (awaitResponse) without transmissibles list update #RespTimeOut#
                                case "Response: FORMAT_ERR":
                                    // A format error is reported only after more than one command
                                    // has been sent, e.g. a FORMAT_ERR on the very first command
                                    // is not reported.
                                    if (this.commandsTransmittedCnt > 1)
                                    {
                                        if (this.serialFormatErrDetected != null)
                                            this.serialFormatErrDetected(++reportedErrorsCnt);
                                    }
                                    break;
                                case "RemoveChained":
                                    // Clears the current command first, because
                                    // initiateTransmission sends nothing while pCommand is set,
                                    // then drops the head with its chain and sends what remains.
                                    pCommand = null;
                                    remove_FAILED_CommandChain();
                                    initiateTransmission();
                                    break;
                                default:
                                    // Any other result is only logged with the command's text.
                                    if (Autosampler.p7x00_DLL.events.logger != null)
                                        Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                            Talrenix.Mirario.ASX_7000.loggerMessages[24] + this.pCommand.ToString());
                                    break;
                            }
                        }

                        // For every result except awaitResponse and RemoveChained the head is
                        // checked against the current command; a mismatch is shown and logged, and
                        // the head is removed anyway.
                        if (!this.analyticalResponseString.Equals("Response: awaitResponse") && !this.analyticalResponseString.Equals("RemoveChained"))   //  Response timing is handled within CommCompliantClass. Response
                        {                                                                        //  will be reinvoked (awaitResponse) #RespTimeOut#
                            if (this.transmissibles.Peek().SequenceNumber != pCommand.SequenceNumber)
                            {
                                if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                                    Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                                        new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[(int)Talrenix.Mirario.messageIDX.SequenceNoMISMATCH], "PANIC condition" });
                                
                                    if (Autosampler.p7x00_DLL.events.logger != null)
                                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.messagesOutbound[(int)Talrenix.Mirario.messageIDX.SequenceNoMISMATCH]);
                            }

                            lineReadIn = string.Empty;

                            // Must be cleared before removeHeadOfListCmd, which may call
                            // initiateTransmission, and that call refuses to send while a command
                            // is current.
                            pCommand = null;
                            removeHeadOfListCmd(initiateNextCommand);
                        }
                    }
                    else
                    {
                        // No command is current, so the text is logged with the queue content and
                        // handed to unsolicitedResponse subscribers.
                        if (this.transmissibles != null &&
                            Autosampler.p7x00_DLL.events.logger != null)
                        {
                            Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                Talrenix.Mirario.ASX_7000.loggerMessages[25] + lineReadIn.render_CRs_visible() + "\n" + this.transmissibles.Content());
                        }

                        if (unsolicitedResponse != null)
                            unsolicitedResponse(lineReadIn, new System.EventArgs());
                    }
                }
            }
            catch (Exception _err)
            {
                // The exception is only logged; the current command is left as it was, so the next
                // send waits for another reply or for the timer.
                if (Autosampler.p7x00_DLL.events.logger != null)
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                                    CommHandler.ExceptionCaught + Talrenix.Mirario.ASX_7000.loggerMessages[23] +
                                                    Talrenix.Mirario.ASX_7000.loggerMessages[7] + _err.Message + "\"\n" +
                                                    Talrenix.Mirario.ASX_7000.loggerMessages[8] + _err.StackTrace);
            }
        }
    #endregion themGuts

        #region ManagedStateControl

        #region TransmissibleQzBuffer
        /// <summary>
        /// Removes the finished head command. If an abort was flagged the whole queue is cleared
        /// instead and nothing is sent. Otherwise, when transmitNext is set and commands remain, it
        /// waits in 20 ms steps until pCmdCopy is null, which initiateTransmission sets on its way
        /// out, and then sends. The remaining count is reported in every case.
        /// </summary>
        internal void removeHeadOfListCmd(Boolean transmitNext)
        {
            if (transmissibles.cmdCount() > 0)
            {
                if (transmissibles.abortHasBeenIssued)
                    transmissibles.Clear();
                else
                {
                    transmissibles.removeHeadOfList();

                    if (transmitNext)
                        if (transmissibles.cmdCount() > 0)
                        {
                            while (pCmdCopy != null)
                                Thread.Sleep(20);
                            initiateTransmission();
                        }
                }
            }

            if (this.queuedCommandsServicing != null)
                this.queuedCommandsServicing(this, transmissibles.cmdCount());
        }

        /// <summary>
        /// Writes the text followed by a carriage return, taking the lock of whichever transport is
        /// in use.
        /// </summary>
        internal void respondToInstrumentPrompt(string x)
        {
            Object thisLock;
            
            if (this.USB)
            {
                thisLock = this.CommLocks[(int)CommHandler.lox.FTDI_chip];
                lock (thisLock) // critical code integrity
                {
                    ftdi.write(x + "\r", 0);
                }
            }
            else
            {
                thisLock = this.CommLocks[(int)CommHandler.lox.MS_serialPortClass];
                lock (thisLock) // critical code integrity
                {
                    serialPort.Write(x + "\r");
                }
            }
        }
        #endregion TransmissibleQzBuffer

        /// <summary>
        /// Returns only once ShutdownMode becomes true, so the calling thread is held until
        /// ShutDownInProgress runs on another thread.
        /// </summary>
        internal void launchSerialLineTest()
        {
            do
            {
            } while (ShutdownMode == false);
        }

        /// <summary>
        /// Sends the terminated value as the event sender, e.g. 1.
        /// </summary>
        private void extinguishLineTestLED()
        {
            if (serialLineTest != null)
            {
                serialLineTest(serialLineTestTerminated, new System.EventArgs());
            }
        }

        /// <summary>
        /// Closes the serial port first when that path is used, then sets ShutdownMode so no
        /// further command is queued or sent, marks the link down and removes the registry entry
        /// under "USB" or the port name.
        /// </summary>
        internal void ShutDownInProgress()
        {
            string cmmPrtName;

            if (this.USB)
                cmmPrtName = USB_FTDI_Connection;
            else
            {
                // Read before SerialPortShutDown, which sets serialPort to null.
                cmmPrtName = this.serialPort.PortName;
                SerialPortShutDown();

                if (this.venueOpen)
                    serialPort.DataReceived -= new SerialDataReceivedEventHandler(Microsoft_serialPort_DataReceived);
            }
            ShutdownMode = true;
            CommLink_Established = false;

            CommRegistry.RemoveFromRegistry(cmmPrtName);
            if (Autosampler.p7x00_DLL.events.logger != null)
                Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                                Talrenix.Mirario.ASX_7000.loggerMessages[26]);
        }
        #endregion ManagedStateControl

        #region doNotChange
        /// <summary>
        /// Takes the same lock as serial reads and writes, so closing cannot happen in the middle
        /// of one; afterwards venueOpen reports false because serialPort is null.
        /// </summary>
        internal void SerialPortShutDown()
        {
            Object thisLock = this.CommLocks[(int)CommHandler.lox.MS_serialPortClass];

            lock (thisLock)
            {
                serialPort.Close();
                serialPort = null;
            }
        }
        #endregion doNotChange

        #region FUTURE_DIRECTION

        /// <summary>
        /// Returns the buffer's own result for removing the head together with its chained
        /// commands.
        /// </summary>
        internal bool remove_FAILED_CommandChain()
        {
            return transmissibles.removeHOL_AND_ChainedCommands();
        }

        /// <summary>
        /// Sets a flag only; the queue is emptied the next time removeHeadOfListCmd runs while
        /// commands are present.
        /// </summary>
        internal void clearCommandBuffer()
        {
            transmissibles.abortHasBeenIssued = true;
        }

        internal string cmdBufferContent()
        {
            return transmissibles.Content();
        }

        /// <summary>
        /// Returns the same count as BufferedCmdsCount.
        /// </summary>
        internal int cmdBufferEntries
        {
            get
            {
                return transmissibles.cmdCount();
            }
        }

        internal int BufferedCmdsCount
        {
            get
            {
                return transmissibles.cmdCount();
            }
        }

        /// <summary>
        /// Reads through pCommand, so it throws NullReferenceException when no command is current.
        /// </summary>
        internal object CurrentCommand_TimerPkt
        {
            get
            {
                return pCommand.timerPkt;
            }
        }

        /// <summary>
        /// True only when the constructor reached the end of its success branch.
        /// </summary>
        internal bool constructedSatisfactorily { get; private set; }

        /// <summary>
        /// Returns an empty string whatever the version.
        /// </summary>
        internal string CommPackageDLL_VersionNo
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs when a command's watchdog expires. pCommand is read once into a local because other
        /// threads can clear it. The fault is displayed for 30 seconds, the command's transmission
        /// alert is called with false, the command is marked analysed, the head with its chain is
        /// dropped and the link is reported as down; no next command is sent from here.
        /// </summary>
        private void timerExpirationServiceFunction(object sender, WatchDogTimerArgs e)
        {
            CommCompliantClass lclPrt_CMD_BLK = this.pCommand;
            string currentCommandType = "(" + (lclPrt_CMD_BLK != null ? lclPrt_CMD_BLK.CmdName : "unknown") + ")";

            if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                    new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[11], RS232_Fault + currentCommandType,
                                                                                                seconds_30_IN_SECS});
            #region InvokeTransmissionAlertHandler
            if (lclPrt_CMD_BLK != null && lclPrt_CMD_BLK.TransmissionAlert != null)
                Autosampler.p7x00_DLL.events.sequesterTransmissionAlertHandler(new object[] { lclPrt_CMD_BLK.TransmissionAlert,
                                                                                              lclPrt_CMD_BLK.CommandAsTransmitted,
                                                                                              false});
            #endregion InvokeTransmissionAlertHandler

            if (lclPrt_CMD_BLK != null)
                lclPrt_CMD_BLK.instCmd.AnalysisCompleted = true;
            pCommand = null;
            transmissibles.removeHOL_AND_ChainedCommands();

            CommLink_Established = false;
            Autosampler.p7x00_DLL.events.sequesterSerialSeverance(new object[] { this.CommLink_Established });
        }

        /// <summary>
        /// Renders each character as two or more hex digits after "0x: ", e.g. "A\r" gives "0x:
        /// 410d"; characters above 127 are set off with brackets, e.g. 0xE9 gives " &gt;e9&lt; ".
        /// </summary>
        private string ToHex(string x)
        {
            StringBuilder builder = new StringBuilder("0x: ");
            {
                int pos = 0;
                while (pos < x.Length)
                {
                    builder.Append((x[pos] <= 127) ? ((short)x[pos]).ToString("x2") : " >" + ((short)x[pos]).ToString("x2") + "< ");
                    pos++;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Stops at the first character that is non-ASCII or a control character.
        /// </summary>
        private bool suspiciousCharPresent(string x)
        {
            bool rv = false;

            for (int i = 0; i < x.Length; i++)
            {
                if (IsExtendedCharCode(x[i]) || IsControlChar(x[i]))
                {
                    rv = true;
                    break;
                }
            }

            return rv;
        }


        /// <summary>
        /// Any code above 127 counts as extended.
        /// </summary>
        private bool IsExtendedCharCode(char x)
        {
            return (short)x > 127;
        }


        /// <summary>
        /// DEL and codes below 32 count, except tab, line feed and carriage return, e.g. 0x01 is
        /// true and '\t' is false.
        /// </summary>
        internal static bool IsControlChar(char x)
        {
            short u = (short)x;
            return (u == 127) ||
                   ((u < 32) && (u != 9) && (u != 10) && (u != 13));
        }


        /// <summary>
        /// InterruptWaitingThread is subscribed once per command sent that expects a reply and
        /// removed after it is raised.
        /// </summary>
        internal event CommandCompletionHandler CommandCompletionEvent;
        internal delegate void CommandCompletionHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Sends the head of the queue when the transport is open, shutdown has not begun and no
        /// command is current. It records the command as current and in pCmdCopy, starts a watchdog
        /// for commands that expect a reply, and removes commands that expect none at once. A write
        /// failure is logged and marks the link down. A closed transport or shutdown only shows a
        /// message for 10 seconds.
        /// </summary>
        private void initiateTransmission()
        {
            if (this.venueOpen && (ShutdownMode == false))
            {
                try
                {
                    if (transmissibles.cmdCount() > 0)
                    {
                        // A command still current means a reply is outstanding, so nothing is sent
                        // and an error is logged.
                        if (pCommand != null)
                        {
                            if (Autosampler.p7x00_DLL.events.logger != null)
                                Autosampler.p7x00_DLL.events.sequesterCallToLogger("\n\nCOMMAND HANDLING ERROR: pCommand NOT NULL\n");
                        }
                        else
                        {
                            // Peek leaves the command in the queue; it is removed when its reply
                            // is handled or its timer expires.
                            pCommand = transmissibles.Peek();
                            #region ForSerLineTestRestoration
                            // The copy stays usable for alerts and logging after pCommand has been
                            // cleared by another thread.
                            pCmdCopy = pCommand;
                            #endregion ForSerLineTestRestoration

                            pCommand.ResponseAsReceived = String.Empty;

                            // Recorded so an arriving reply can be checked against the head of the
                            // queue.
                            currentCommandSequenceNo = pCommand.SequenceNumber;

                            if (this.SerialStateChanging != null)
                                this.SerialStateChanging(this, new SerialStateChangeEventArguments(new object[]{true, true, pCommand, commandsTransmittedCnt}));

                            if (!pCommand.lineTestInProgress)
                                commandsTransmittedCnt++;

                            if (pCommand.ResponseExpected)
                            {
                                // The timer runs for the command's CmdExecutionTime and calls
                                // timerExpirationServiceFunction if no reply acknowledges it
                                // first.
                                pCommand.timerPkt = new WatchDogTimer(timerExpiration_delegate, null, pCommand.CmdExecutionTime);

                                CommandCompletionEvent += new CommandCompletionHandler(Autosampler.InterruptWaitingThread);
                            }
                            else
                            {
                                // No reply will arrive to remove it, so it leaves the queue as
                                // soon as it is sent.
                                transmissibles.removeHeadOfList();
                                pCommand.timerPkt = null;
                            }

                            if (ShutdownMode == false)
                            {
                                Object thisLock;

                                if (this.USB)
                                {
                                    thisLock = this.CommLocks[(int)lox.FTDI_chip];
                                    lock (thisLock)
                                    {
                                        if (CommHandler.ftdi != null)
                                            CommHandler.ftdi.write(this.pCommand.CommandAsTransmitted, 0);
                                    }
                                }
                                else
                                {
                                    thisLock = this.CommLocks[(int)lox.MS_serialPortClass];
                                    lock (thisLock)
                                    {
                                        // Re-checks the port and command under the lock, because
                                        // another thread may have shut the port down or cleared
                                        // the command since the outer test.
                                        if ((serialPort != null) && (this.venueOpen) && (pCommand != null))
                                            serialPort.Write(pCommand.CommandAsTransmitted);
                                        else
                                        {
                                            if (Autosampler.p7x00_DLL.events.logger != null)
                                                Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                                        Talrenix.Mirario.ASX_7000.loggerMessages[27]);
                                        }
                                    }
                                }
                                #region TransmissionAlertCallbackWithBundleOnly
                                // The transmission alert runs on its own thread, and only when the
                                // DLL reports that it opened properly.
                                if (Autosampler.p7x00_DLL.openedProperly)
                                {
                                    if (pCmdCopy.TransmissionAlert != null)
                                        new Thread(launch_TransmissionAlert).Start(new object[] { pCmdCopy.TransmissionAlert,
                                                                                                  pCmdCopy.CommandAsTransmitted,
                                                                                                  true});
                                }
                                #endregion TransmissionAlertCallbackWithBundleOnly

                                if (Autosampler.p7x00_DLL.events.logger != null)
                                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(
                                                    Talrenix.Mirario.ASX_7000.loggerMessages[28] +
                                                    Regex.Replace(pCmdCopy.CommandAsTransmitted, nl_OR_cr, "") +
                                                    Talrenix.Mirario.ASX_7000.loggerMessages[29] + pCmdCopy.SequenceNumber + ")");
                                // The copy is passed so that clients never receive the cleared
                                // current command.
                                if (this.SerialStateChanging != null)
                                    this.SerialStateChanging(this, new SerialStateChangeEventArguments(new object[]{true, false, pCmdCopy, commandsTransmittedCnt}));  //  We pass a copy to hide the "DISPOSED"  condition from the client.  (pCommand would merely be flagged as null to express this)
                            }
                        }
                    }
                }
                catch (Exception _err)
                {
                    if (Autosampler.p7x00_DLL.events.logger != null)
                    {
                        Autosampler.p7x00_DLL.events.sequesterCallToLogger("Exception thrown during serial port Write attempt on " +
                                                          Autosampler.CommVenue + " ...\n" + _err.Message + "\n" + _err.StackTrace);
                        string x = "SerialPort viable: " + ((serialPort != null) ? "true" : "false") +
                                   " SerialPort Open:   " + (this.venueOpen ? "true " : "false ") +
                                   " Command viable:    " + ((pCmdCopy != null) ? "true" : "false");
                        Autosampler.p7x00_DLL.events.sequesterCallToLogger(x);
                    }
                    // A failed write marks the link down, which raises the severance event when a
                    // severance handler is attached.
                    CommLink_Established = false;
                }
                // A command with no reply left the queue above; nothing will clear it as current,
                // so that is done here and the next queued command is sent.
                if (pCmdCopy != null && !pCmdCopy.ResponseExpected)
                {
                    // Each command that expects no reply triggers one nested call, e.g. three such
                    // commands followed by one that expects a reply send all four in four nested
                    // calls, the last leaving that command current.
                    pCommand = pCmdCopy = null;
                    initiateTransmission();
                }
                // Clearing the copy releases removeHeadOfListCmd, which waits for it before
                // sending.
                pCmdCopy = null;
            }
            else if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(
                    new object[] { Talrenix.Mirario.ASX_7000.messagesOutbound[12], ErrorCaption, seconds_10_IN_SECS});
            // Cleared again so the copy is also null after the closed-transport branch.
            pCmdCopy = null;

        }

        /// <summary>
        /// Inserts the command and every command reached through chainedTo, in chain order, and
        /// starts transmission when any insertCmd call returns true. The queue count is reported
        /// afterwards, and nothing is queued once shutdown has begun.
        /// </summary>
        internal void insertNewCmd(CommCompliantClass instance)
        {
            string msg = String.Empty;
            int preInsertCmdCount = 0;
            bool initialChaining = false;
            CommCompliantClass segmentOfChaining = instance;

            if (ShutdownMode == false)
            {
                while (segmentOfChaining != null)
                {
                    // The OR keeps the flag true once any link of the chain has returned true.
                    initialChaining |= transmissibles.insertCmd(segmentOfChaining);
                    segmentOfChaining = (CommCompliantClass)segmentOfChaining.chainedTo;
                }

                if (initialChaining)
                    this.initiateTransmission();

                if (Autosampler.p7x00_DLL.events.logger != null)
                {
                    msg = Talrenix.Mirario.ASX_7000.loggerMessages[30] + instance.CmdName +
                          Talrenix.Mirario.ASX_7000.loggerMessages[31] + instance.SequenceNumber +
                          Talrenix.Mirario.ASX_7000.loggerMessages[32] + (preInsertCmdCount - 1);
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(msg);
                }
                if (this.queuedCommandsServicing != null)
                    this.queuedCommandsServicing(this, transmissibles.cmdCount());
            }
        }

        /// <summary>
        /// Inserts the command at index 1 of the queue through ILLICIT_InsertCmd and returns the
        /// buffer's result, which the log line shows minus one. The queue count is reported even
        /// during shutdown.
        /// </summary>
        internal int insert_IMMEDIATE_EXECUTION_RESTRICTED_USE(CommCompliantClass instance)
        {
            int preInsertCmdCount = 0;

            if (this.ShutdownMode == false)
            {
                preInsertCmdCount = transmissibles.ILLICIT_InsertCmd(1, instance);

                if (Autosampler.p7x00_DLL.events.logger != null)
                {
                    string msg = "Cmd: Inserted for IMMEDIATE EXECUTION: " +
                                                    instance.CmdName + "  (" + instance.SequenceNumber + ")  PRIOR cmd cnt: " + (preInsertCmdCount - 1);
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(msg);
                }
            }

            if (this.queuedCommandsServicing != null)
                this.queuedCommandsServicing(this, transmissibles.cmdCount());

            return preInsertCmdCount;
        }

        /// <summary>
        /// Runs on its own thread with a bundle of the alert handler, the transmitted text and
        /// true. An exception from the handler is logged with the name of whatever command is
        /// current at that moment, or "unknown".
        /// </summary>
        private void launch_TransmissionAlert(object TX_AlertArgs)
        {
            string cmd = string.Empty;
            object[] argBundle = (object[])TX_AlertArgs;

            try
            {
                Autosampler.p7x00_DLL.events.sequesterTransmissionAlertHandler(argBundle);
            }
            catch (Exception _err)
            {
                CommCompliantClass lclCmd = this.pCommand;
                Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.loggerMessages[33] +
                                                Talrenix.Mirario.ASX_7000.loggerMessages[34] +
                                                (lclCmd != null ? lclCmd.CmdName : "unknown") +
                                                Talrenix.Mirario.ASX_7000.loggerMessages[35] + _err.Message + "\n");
            }
        }

        /// <summary>
        /// This catch block is to handle exceptions that can arise in handling commands without a response option, or those that encounter a response timeout.
        /// </summary>
        /// <param name="pCommCompliantClass"></param>
    #endregion FUTURE_DIRECTION
    private void launch_CompletionAlert(object pCommCompliantClass)
        {
            // A second thread is started, so the callback is isolated from both the processing
            // body and the thread that launched this one.
            Thread thd = new Thread(exceptionCatcher);
            thd.Start(pCommCompliantClass);  // Task initiation is asynchronous, so the command can be discarded now.
        }

        /// <summary>
        /// Copies the transmitted and received texts into a two-element array, transmitted first,
        /// and passes it to the command's completion callback. Exceptions from the callback are
        /// logged with both texts and not rethrown.
        /// </summary>
        private void exceptionCatcher(object pCommCompliantClass)
        {
            CommCompliantClass pCom = (CommCompliantClass)pCommCompliantClass;
            string[] xmitRcvdStrings = new string[2]{ string.Copy(pCom.CommandAsTransmitted), 
                                                      string.Copy(pCom.ResponseAsReceived) };
            try
            {
                pCom.completionCallBack(xmitRcvdStrings);
            }
            catch (Exception _err)
            {
                Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.loggerMessages[36] + "\n" + xmitRcvdStrings[0] + " : " +
                               xmitRcvdStrings[1] + Talrenix.Mirario.ASX_7000.loggerMessages[37] + _err.Message + "\n");
            }
        }
    }
}

namespace TALRENIX.Mirario.FTDI_D2xx
{
    using Talrenix.Mirario;
    using FTD2XX_NET;
    using System;
    using System.Text.RegularExpressions;
    using System.Threading;
    using extensibles;

    public class ftdi_d2xx
    {
        #region fields - general operation
        //---------------------------------------------------general operation
        //---------------------------------------non-source-code constructions
        /// <summary>
        /// Used to call back the P7x00 instrument proper containing this control for the purpose 
        /// of informing it of strings received over the serial line; particularly useful for
        /// processing notifications (otherwise noticed most markedly during diagnostic testing)
        /// and calibration responses (which are no longer firmware-constantly-blocked by the
        /// vagaries of console interactions)
        /// </summary>
        internal ftdi_d2xx.receivedStringProcessor receivedString_Handler {
            get;
            set;
        }
        /// <summary>
        /// FTDI-DLL may also need some way of presenting information to the operator user, 
        /// in addition to depositing diagnostic data in a log file; thus, event
        /// messageDisplayEvent
        /// </summary>
        internal static event ftdi_d2xx.messageDisplay messageDisplayEvent;	// Everyone wants messages displayed

        //---------------------------------------------source-code constructions
        private readonly Talrenix.Mirario.ASX_7000 UserIntfc;
        private Thread pReadThread;
        private FTDI ftdiChip;
        private FTDI.FT_STATUS ftdiStatus;
        private uint ftdiDvcCount;
        #endregion

        #region delegated parts (serial line test, calibration, timer, matching UI functions)
        //--------------------------------------------------delegated parts

        #region --------------diagnostic serial line test---------------
        internal ftdi_d2xx.Targeting_Void_NoArgs launchSerialLineTest_delegate;
        /// <summary>
        /// Request codes for the serial line test; the values themselves are the protocol between
        /// this class and its host.
        /// </summary>
        internal const int insertionRequest = 0;
        internal const int removalRequest = 1;
        internal const int acquireIntervalRequest = 2;
        #endregion

        #region --------------------timing resolutions--------------------
        /// <summary>
        /// These are timer units of one tenth of a second; 200 is twenty seconds.
        /// </summary>
        internal const int FTDI_twentySecondDelay = 200;    // Tenth's of second
        internal const int FTDI_fiveSecondDelay = 50;       // Tenth's of second
        internal const int FTDI_twoSecondDelay = 20;        // Tenth's of second
        internal const int FTDI_oneSecondDelay = 10;        // Tenth's of second
        internal const int FTDI_zeroSecondDelay = 0;        //   Second's of second
        #endregion

        #region event to defer timer instantiation and definition to higher-level context
        //--------------------something we need: a timer

        /// <summary>
        /// (2) generates call to the externally-defined Serial Line Test timerExpirationServiceFunction() for the purpose of
        /// either determining the Mirario type or presenting an error message
        /// </summary>
        internal event ftdi_d2xx.timerSupport_delegate TimerSupport;
        internal ftdi_d2xx.Targeting_Void_NoArgs timerExpiration_delegate;
        private object currentTimerPacket;
        #endregion
        #endregion

        #region general local functionality
        //--------------------------------------------general local functionality

        /// <summary>
        /// Flag indicating that we are in shutdown mode; in shutdown mode, 
        /// threaded operations are (a) no longer started, or (b) terminated
        /// if they had been started
        /// </summary>
        internal bool shutdownMode {
            get;
            private set;
        }
        internal bool CommLink_Established {
            get;
            private set;
        }
        internal uint ftdiDevicesAboard {
            get {
                return ftdiDvcCount;
            }
        }
        internal bool IsOpen {
            get {
                if (ftdiChip == null)
                {
                    return false;
                }
                return ftdiChip.IsOpen;
            }
        }

        /// <summary>
        /// Given an index (which, presumably, was one of the choices provided by this class through
        /// its populated ftdiDeviceArray...) this function opens the specified Mirario with the
        /// CSV-specified baud, dataBits, parity and stopBits.
        /// 
        /// The Boolean returned is true if the Mirario is presently open, or false if it is not. 
        /// </summary>
        /// <param name="index">number between zero and ftdiDevicesAboard - 1</param>
        /// <returns></returns>
        internal bool openByIndex(int index, string CSV_baud_dataBits_parity_stopBits)
        {
            bool isOpen = false;

            // The valid range is 0 to ftdiDvcCount - 1; with no devices counted the upper bound is
            // -1, so every index is refused.
            if (index.inRange(0, (int)ftdiDvcCount - 1))
            {  // We have a hit, and can proceed with opening the porthole
                isOpen = openByArgumentAppropriateMeans(index, CSV_baud_dataBits_parity_stopBits);
            }   // We have a hit, and can proceed with opening the porthole
            return isOpen;
        }
        internal bool openBySerialNo(string serialNo, string CSV_baud_dataBits_parity_stopBits)
        {
            bool isOpen = false;
            // A null or empty serial number is refused without touching the chip.
            if (!string.IsNullOrEmpty(serialNo))
            {
                isOpen = openByArgumentAppropriateMeans(serialNo, CSV_baud_dataBits_parity_stopBits);
            }   // We have a hit and can proceed with opening the porthole
            return isOpen;
        }
        private bool openByArgumentAppropriateMeans(object serialNo_OR_index, string CSV_baud_dataBits_parity_stopBits)
        {
            FTDI.FT_STATUS openStatus = FTDI.FT_STATUS.FT_OTHER_ERROR;
            Regex CSV_extract = new Regex(@",\s*");

            // If it is well formed, then we can CSV-adjust the open to proceed as required
            string[] configArgs;
            if (!string.IsNullOrEmpty(CSV_baud_dataBits_parity_stopBits))
            {
                configArgs = CSV_extract.Split(CSV_baud_dataBits_parity_stopBits.Trim());
                // All four fields must match or the open is not attempted at all; e.g. "9600, 8,
                // n, 1" splits on comma plus optional whitespace into four parts that pass, while
                // "9600,8,n,1.5" or "+9600,8,n,1" fails here.
                if (configArgs.Length == 4 &&
                    Regex.IsMatch(configArgs[0], @"^\d+$") &&       // 1: baud (there shall not be a plus)
                    Regex.IsMatch(configArgs[1], @"^[78]$") &&      // 2: dataBits
                    Regex.IsMatch(configArgs[2], @"^[nemos]$") &&   // 3: parity
                    Regex.IsMatch(configArgs[3], @"^[12]$")       // 4: stopBits (no 1.5) 
                    )
                {
                    // Only a string or an int selects the device; any other argument leaves
                    // openStatus at FT_OTHER_ERROR, so nothing is opened and the return reflects
                    // whatever state ftdiChip already had.
                    openStatus = (serialNo_OR_index is string) ? ftdiChip.OpenBySerialNumber((string)serialNo_OR_index) :
                                 ((serialNo_OR_index is int) ? ftdiChip.OpenByIndex(Convert.ToUInt32(serialNo_OR_index)) : openStatus);

                    if (openStatus == FTDI.FT_STATUS.FT_OK)
                    {
                        // Each setting runs only if the one before returned FT_OK; the first
                        // failure skips the rest and the port is closed, so a half-configured port
                        // is never left open.
                        if (ftdiChip.SetBaudRate(uint.Parse(configArgs[0])) == FTDI.FT_STATUS.FT_OK &&
                            ftdiChip.SetDataCharacteristics(byte.Parse(configArgs[1]), byte.Parse(configArgs[3]).ToFTDI_StopBits(), configArgs[2].ToFTDI_Parity()) == FTDI.FT_STATUS.FT_OK &&
                            ftdiChip.SetFlowControl(0, 0x11, 0x13) == FTDI.FT_STATUS.FT_OK &&
                            ftdiChip.SetTimeouts(ftdi_d2xx.FTDI_fiveSecondDelay, 0) == FTDI.FT_STATUS.FT_OK
                            ){
                            // The link is marked up before the receive thread starts;
                            // timerExpirationServiceFunction is what sets it back to false when a
                            // reply deadline lapses.
                            CommLink_Established = true;     // Flag can be set or reset by matching timer-strobed function and serial message check
                            launchReceiveThread();
                        }
                        else
                        {  // An error occurred
                            ftdiChip.Close();        // Close the porthole and assure return code of false
                        }   // An error occurred
                    }
                }   // It is well formed and can proceed with CSV-adjusted open
            }

            // The result comes from the chip itself rather than openStatus, so a failed
            // configuration that was closed above reports false.
            return ftdiChip.IsOpen;
        }

        internal ftdi_d2xx(Talrenix.Mirario.ASX_7000 UI_ptr)
        {
            this.UserIntfc = UI_ptr;
            this.receivedString_Handler = null;
            pReadThread = null;
            shutdownMode = false;

            this.launchSerialLineTest_delegate = null;

            this.timerExpiration_delegate += new ftdi_d2xx.Targeting_Void_NoArgs(this.timerExpirationServiceFunction);
            CommLink_Established = false;

            this.ftdiChip = new FTDI();
            this.ftdiDvcCount = 0;
            // The device count and list are captured once, at construction; adapters plugged in
            // later are not seen by openByIndex or deviceInfo until a new instance is built.
            ftdiChip.GetNumberOfDevices(ref this.ftdiDvcCount);
            // With no devices, ftdiDeviceArray stays null, which deviceInfo checks before
            // indexing.
            if (this.ftdiDevicesAboard > 0)
            {   // array not yet needed unless we have at least one device aboard
                this.ftdiDeviceArray = new FTDI.FT_DEVICE_INFO_NODE[this.ftdiDvcCount];
                ftdiChip.GetDeviceList(this.ftdiDeviceArray);
            }
        }
        /// <summary>
        /// Same setup as the one-argument constructor, except the received-string handler is
        /// supplied up front rather than assigned later.
        /// </summary>
        internal ftdi_d2xx(Talrenix.Mirario.ASX_7000 UI_ptr, ftdi_d2xx.receivedStringProcessor designee)
        {
            this.UserIntfc = UI_ptr;
            this.receivedString_Handler = designee;
            pReadThread = null;
            shutdownMode = false;

            this.launchSerialLineTest_delegate = null;
            
            this.timerExpiration_delegate += new ftdi_d2xx.Targeting_Void_NoArgs(this.timerExpirationServiceFunction);
            CommLink_Established = false;

            this.ftdiChip = new FTDI();
            this.ftdiDvcCount = 0;
            ftdiChip.GetNumberOfDevices(ref this.ftdiDvcCount);
            if (this.ftdiDevicesAboard > 0)
            {   // array not yet needed unless we have at least one device aboard
                this.ftdiDeviceArray = new FTDI.FT_DEVICE_INFO_NODE[this.ftdiDvcCount];
                ftdiChip.GetDeviceList(this.ftdiDeviceArray);
            }
        }

        /// <summary>
        /// Signal to all threaded or serialized operations that we have shut down and 
        /// need to exit.  First, we set shutdownMode, and then, we give the receive thread a chance to see it by
        /// sleeping for a short while, and finally we call ::Close() on our current Mirario Porthole
        /// </summary>
        internal void shutdown()
        {
            // The flag is raised first so the receive loop, which checks it on every pass, stops
            // on its own; the 250 ms sleep gives it a chance to do so before Abort is tried.
            shutdownMode = true;
            Thread.Sleep(250);
            if (pReadThread != null)
            {
                // Abort is only a fallback for a thread that did not stop within the sleep.
                if (pReadThread.ThreadState != ThreadState.Stopped)
                {
                    try
                    {   // There is an issue that the thread returned by ThreadState has not yet recorded its condition of sleep - at this point
                        pReadThread.Abort();
                    }
                    catch (ThreadAbortException) { }
                }
                pReadThread = null;
            }

            if (ftdiChip != null)
            {
                ftdiChip.Close();
            }
            // After shutdown ftdiChip is null; read then reports a program error instead of
            // reading, and IsOpen returns false.
            ftdiChip = null;
        }

        /// <summary>
        /// Reads the data which have been received on the Mirario serial line
        /// </summary>
        /// <returns>data read from serial line</returns>
        internal string read()
        {
            uint numRead = 0;
            string dataRead = string.Empty;
			string err_msg = "PROGRAM ERROR: class ftdi_d2xx: ftdiChip is null";

            // During shutdown an empty string is returned, which the receive loop also treats as
            // no data.
            if (!shutdownMode)
            {
                if (ftdiChip != null)
                {
                    // The 2500 is the requested byte count; the call returns within the port's
                    // read timeout with whatever has arrived, possibly nothing, which the receive
                    // loop treats as "try again".
                    ftdiStatus = ftdiChip.Read(out dataRead, 2500, ref numRead);
                }
                else
                {
                    // The error text itself is returned as data, so the receive loop passes it on
                    // to the handler like a received line.
                    dataRead = err_msg;
                    if (messageDisplayEvent != null)
                    {   // Display the message to the operator
                        messageDisplayEvent(this, new string[] { err_msg, "PROGRAM ERROR" });
                    }
                }
            }

            return dataRead;
        }

        /// <summary>
        /// Write a block of data to the mirario's serial line, and timing-validate the serial line
        /// for a response, if a timer is present.  
        /// </summary>
        /// <param name="ToBeWritten">constant character string to be written to serial line of the designated instrument</param>
        /// <param name="responseTime_InTimerResolution">time in units of timer's unit of resolution within which a response is expected to a write</param>
        /// <returns>true if everything written, else false if not</returns>
        internal bool write(string ToBeWritten, int responseTime_InTimerResolution)
        {
            uint numWritten = 0;
            // A null or empty string, or shutdown mode, skips both the timer and the write.
            if (!shutdownMode && !string.IsNullOrEmpty(ToBeWritten))
            {
                #region timer support if host supports it
                // If the timer is present, and we're considering that this serial
                //line is one which initially has no communication up, then we should start
                //the timer to record the channel as being down when death becomes imminent,
                //rather than when 'tain't already arrived

                // If there is a timer to deal with, pop all of its bolts on, 
                //especially it's timer expiration callback function!
                if (this.TimerSupport != null)
                {   // Note current timer packet
                    // The packet layout handed to the host's timer is { 0, response time,
                    // expiration callback, null }; the host is expected to call
                    // timerExpiration_delegate if no reply arrives in time.
                    object[] parameter_assignment = new object[] { 0, responseTime_InTimerResolution, this.timerExpiration_delegate, null };
                    this.TimerSupport(this, new TimerSupportArgs(parameter_assignment));
                    // Element 1, the response time, is what is kept as the current packet.
                    currentTimerPacket = parameter_assignment[1];
                }

                // FINALLY! Now that we know the clock's ticking, write it!!!
                ftdiChip.Write(ToBeWritten, ToBeWritten.Length, ref numWritten);
                #endregion timer support if host supports it
            }

            // ToBeWritten.Length is read even when the write was skipped, so a null argument
            // throws here; an empty string compares 0 to 0 and returns true.
            return (numWritten == (uint)ToBeWritten.Length);
        }
        private void timerExpirationServiceFunction()
        {
            #region report the missing response and note the link as down
            if (messageDisplayEvent != null)
            {
                // Raised only from the host timer's callback; it both tells the operator and marks
                // the link down.
                messageDisplayEvent(this, new string[] { "FAILED TO RECEIVE RESPONSE FROM INSTRUMENT", "Serial-link FAULT" });
            }
            CommLink_Established = false;
            #endregion
        }
        
        /// <summary>
        /// Entry is  simply the stubbed-off entry point, since 
        /// the threadproc delegate does not permit us to pass parameters when
        /// instantiating this thread
        /// </summary>
        private void launchReceiveThread()
        {
            pReadThread = new System.Threading.Thread(this.stubbedEntryToReceiveThread);
            pReadThread.Start();
        }

        /// <summary>
        /// This is the un-stubbed entry into the serial line receive thread; we do
        /// not pass the index of this Mirario because we are handling it globally
        /// (because one thread is enough to handle all Mirarios)
        /// </summary>
        private void stubbedEntryToReceiveThread()
        {
            // Any exception escaping the receive loop ends the thread here; it is shown to the
            // operator and logged, and the loop is not restarted.
            try
            {   // This will get caught there as opposed to a higher level try block only if no thread.Abort() is used...
                // But are there other means to bring a thread's tale to an end...?
                this.ReceiveDataThreadRoutine();
            }
            catch (Exception x)
            {
                if (messageDisplayEvent != null)
                {
                    messageDisplayEvent(this, new string[] { "LastDitchException: DataReceived thread.\n" + x.Message, "PROGRAM ERROR" });
                }

                #region error logging effected by call to the UI
                // UserIntfc and the path to the logger are assumed non-null; only the logger
                // itself is checked.
                if (UserIntfc.p7x00_DLL.events.logger != null)
                {	// Log the stack and current state: Place the call into the interpreted arena for safe responses, 
                    //because string useage, caching, and garbage might mean confusion on the more Duff-y device level...
                    UserIntfc.p7x00_DLL.events.sequesterCallToLogger("\nLastDitchException: DataReceived thread.\n" + x.Message + "\n" + x.StackTrace);
                }
                #endregion error logging effected by call to the UI
            }
        }
        private void ReceiveDataThreadRoutine()
        {
            for (; ; )
            {
                #region thread exit requested
                if (shutdownMode)
                {	// User has tapped-out, and we should follow suit
                    break;
                }
                #endregion thread exit requested

                string dataBuffer = string.Empty;

                #region read data at KHz rates, till it arrives
                // Polls read every 25 ms until it returns text or shutdown is requested; each read
                // also waits up to the port's read timeout.
                for (; ; )
                {	// msec delay is OBE until streaming means "serial" lines end up with precisely one string in the buffer per newline-terminated line of text...
                #region thread exit requested
                    if (shutdownMode)
                    {	// User has tapped-out, and we should follow suit
                        break;
                    }
                    #endregion thread exit requested
                    // Read at KHz rates until we get something
                    if (!string.IsNullOrEmpty(dataBuffer = read()))
                    {	// Received serial line data - validation is left up to the quintuplets
                        break;
                    }
                    // Let it rest before trying again...
                    Thread.Sleep(25);
                }	// msec delay is OBE until streaming means "serial" lines end up with precisely one string in the buffer per newline-terminated line of text...
                #endregion read data at KHz rates, till it arrives

                #region thread exit requested
                // Checked again so a string read just as shutdown began is not delivered.
                if (shutdownMode)
                {	// User has tapped-out, and we should follow suit
                    break;
                }
                #endregion thread exit requested

                // Bounce back data buffer as a copy instead of the actual reference, 
                //so the caller will use the string, and not find it modified on
                //the next possibly in-progress string acquisition cycle (by the 
                //read() caller...)
                #region 'dataReceived' implementation -- a blind function pointer
                if (receivedString_Handler != null)
                {	// If there is a receiver of strings (which ought to always be the case)
                    // The handler runs on this receive thread before the next read starts, so
                    // strings are delivered one at a time and in the order they arrived.
                    receivedString_Handler(string.Copy(dataBuffer));
                }
                #endregion 'dataReceived' implementation -- a blind function pointer
            }
        }

        #region generators of suppliers of port listings
        //---------------------------------------------------------------device-info suppliers
        //-------generator of hardware description-bearing ComboBoxItem objects for the 
        //-------benefit of any clients which need such a list, of simple type List<string>
        /// <summary>
        /// Provides three data items for the specified FTDI device, in the order, 
        /// serial number, description, and device type.
        /// </summary>
        /// <param name="index">host-identified index of the device about which information is sought</param>
        /// <returns>[serNo desc type] triple if there are targets available; otherwise,
        /// if this.ftdiDeviceArray is null, then index associations are not available, and
        /// all return is empty
        /// </returns>
        internal readonly FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceArray;
        internal string[] deviceInfo(int index)
        {
            string[] rval = new string[3];
            // An out-of-range index, or no device list, leaves all three entries null rather than
            // throwing.
            if (ftdiDeviceArray != null && index.inRange(0, ftdiDeviceArray.Length - 1))
            {   // We have a result and can return it
                rval[0] = ftdiDeviceArray[index].SerialNumber;
                rval[1] = ftdiDeviceArray[index].Description;
                // Order of the triple is serial number, description, device type.
                rval[2] = ftdiDeviceArray[index].Type.ToString();
            }
            return rval;
        }
        #endregion
        #endregion

        internal delegate void StringLogger(object sender, EventArgs e);
        internal delegate void Targeting_Void_NoArgs();
        internal delegate void messageDisplay(object sender, string[] x);
        internal delegate void receivedStringProcessor(string x);
        internal delegate void timerSupport_delegate(object sender, TimerSupportArgs x);
    }

    /// <summary>
    /// 1.1.1.24: AVRT_RESPONSE_TIME and messageParts data objects are eliminated and the data objects contained 
    /// and descriptive of their functions are simply added in here, to better express the notion that there is 
    /// obviously always a one-to-one correspondence between them thanks to list.Add(msgParts1) and list.Remove(msgParts1)...
    /// </summary>
    public class msgPacket
    {
        internal string cmdToBeIssued;
        internal int expirationDelayIn_MS;
        /// <summary>
        /// The delay is held in milliseconds, unlike the tenth-second units used by the write
        /// timer.
        /// </summary>
        internal msgPacket(string cmd, int delay_IN_MS)
        {
            this.cmdToBeIssued = cmd;
            this.expirationDelayIn_MS = delay_IN_MS;
        }
    }
}

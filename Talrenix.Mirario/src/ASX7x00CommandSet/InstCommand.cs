/*
 * Turns typed instrument commands into command objects, checks their tokens, formats their wire
 * text and queues them on the serial comm handler. processUserEntry replaces separators with
 * spaces, splits the input into tokens and passes them to processUserDesignatedCommand. That
 * method picks a subclass from the first token, applies count and value checks, and attaches the
 * completion callback, transmission alert and pass-through record. When auto-submit is on, it
 * calls SubmitForTransmission, which builds CommandAsTransmitted and inserts the object into the
 * queue. Reply analysis sets AnalysisCompleted, which WaitForCommandCompletion reads from the last
 * command of a chain. Each instance takes the next sequence number from the instrument object it
 * is built for.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using TALRENIX.Mirario.RS232Comm;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    /// <summary>
    /// Base type for every command class in this set. CmdName, ResponseAsReceived,
    /// CommandAsTransmitted, chainedTo, ResponseExpected, TransmissionAlert and the other members
    /// used here without a declaration come from CommCompliantClass, since this class is not
    /// partial. Subclasses override SubmitForTransmission to format their parameters and
    /// AnalyzeInstrumentResponse to read their reply.
    /// </summary>
    public class InstCommand : CommCompliantClass
    {
        #region instance variable
        /// <summary>
        /// Holds the thread sleeping in WaitForCommandCompletion on this command, and is null
        /// otherwise. It is set only on the last command of a chain. It is reset to null after an
        /// interrupt but is left set when the sleep runs to its full length.
        /// </summary>
        internal Thread threadAwaitingCmdCompletion;
        /// <summary>
        /// Case-insensitive and unanchored, so it matches anywhere inside a token. "Dummy_Command =
        /// 7" matches. "DUMMY_COMMAND=123" also matches, because the first two digits are enough
        /// and the trailing 3 is never examined.
        /// </summary>
        private const string        rgxstgDummyCmd    = @"(?i)DUMMY_COMMAND\s*=\s*\d{1,2}";
        /// <summary>
        /// Static, so one Regex object built from the constant is shared by all instances; the
        /// CUSTOMCMD branch of the factory runs it over every token.
        /// </summary>
        private static Regex        rgxDummyCmdPattern = new Regex(rgxstgDummyCmd);
        #endregion

        #region public properties
        /// <summary>
        /// The instrument object the command was built for. The comm handler, the event sinks, the
        /// timing table, the axis extents and the sequence counter are all reached through it. The
        /// constructor sets it before the timing lookup that reads it.
        /// </summary>
        public Talrenix.Mirario.ASX_7000 Autosampler
        {
            get;
            internal set;
        }
        #endregion

        #region implementation properties and methods
        internal  delegate void MsgDisplayRequest(object sender, object[] args);

        internal Talrenix.Mirario.ASX_7000.TransmitNotificationFunction generic_TX_Alert;

        internal delegate void transmissionQueueDelegate(TALRENIX.Mirario.RS232Comm.CommCompliantClass x);
        /// <summary>
        /// CustomCmd binds this to the comm handler's insertNewCmd and submits through it. The base
        /// SubmitForTransmission and the other subclasses in this file call insertNewCmd directly,
        /// so the delegate stays null for them.
        /// </summary>
        internal transmissionQueueDelegate queueForTransmission
        {
            get;
            set;
        }


        /// <summary>
        /// The object array is ordered as text, caption, then form option, the same order every
        /// other display request in this file uses. The caption is fixed, and the form option
        /// closes the message after 15 seconds.
        /// </summary>
        protected void attemptToIssueMessage(string x)
        {
            Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(new Object[] { x, "message from command set", TALRENIX.Mirario.ASX7x00Common.common.MsgForm_SELF_DESTRUCT_in_15_Secs });
        }

        /// <summary>
        /// Starts false in the constructor. It becomes true when the reply is analysed, when a
        /// transmission reports failure, or in WaitForCommandCompletion, either for a command that
        /// expects no reply or when the sleep is interrupted.
        /// </summary>
        internal bool AnalysisCompleted
        {
            get;
            set;
        }

        /// <summary>
        /// A new one-element array per instance. DOWN passes it to FollowOn_Procedure, so the
        /// follow-on step is described by GETPOS tokens.
        /// </summary>
        protected string[] GETPOS_tokens = new string[] { "GETPOS" };
        /// <summary>
        /// A const initializer must be a compile-time constant, so GETPOS.ALIAS is itself a const
        /// string, and this value always equals it.
        /// </summary>
        protected const string GETPOS_cmd = GETPOS.ALIAS;

        /// <summary>
        /// Each construction increments the shared sequence number on the instrument object, so
        /// numbers are unique per instrument and increase in creation order.
        /// </summary>
        protected InstCommand(string name, Talrenix.Mirario.ASX_7000 UI_Layer)
        {
            CmdName =                   name;
            // Both strings start empty rather than null, so the regex match and StartsWith checks
            // in the analysis methods can run even before any reply has been stored.
            CommandAsTransmitted =      ResponseAsReceived = string.Empty;
            // This is a pre-increment on the shared counter. If SeqNo is 4 before construction,
            // this command gets 5 and the counter is left at 5, so the next command gets 6.
            SequenceNumber =            ++(UI_Layer.p7x00_DLL.instSpecific.SeqNo );
            // Only VER and VERSS set this to true, and the factory does it after construction,
            // when the extra TestInProgress token was given.
            lineTestInProgress =        false;
            AnalysisCompleted =         false;

            // Defaults to true. The CUSTOMCMD branch clears it for dummy or '|' input, and
            // WaitForCommandCompletion skips its sleep when it is false.
            ResponseExpected =          true;

            timerPkt =                 null;

            // Response analysis is bound to the virtual method, so subclasses that override
            // AnalyzeInstrumentResponse are used without rebinding.
            ResponseAnalysis =         new ResponseAnalysisFunction(this.AnalyzeInstrumentResponse);
            // generic_TX_Alert is never assigned before this point in the constructor, so it stays
            // at its default; the factory replaces TransmissionAlert after construction.
            TransmissionAlert =        this.generic_TX_Alert;
            // This must come before the CmdExecutionTime lookup below, which reaches the timing
            // table through Autosampler.
            Autosampler =                UI_Layer;
            // The timeout comes from a per-name table, so CmdName must already be set at this
            // point.
            CmdExecutionTime =        Autosampler.cmdExecutionTimes.timerExpirationDelayIn_MS(CmdName);

            instCmd =                   this;
            // No thread waits on a new command; WaitForCommandCompletion fills this in only on the
            // last command of a chain.
            threadAwaitingCmdCompletion= null;
        }

        /// <summary>
        /// Only a reply matching the common error pattern is treated as a failure; any other reply
        /// proceeds. AnalysisCompleted is set either way so a waiting thread can finish.
        /// </summary>
        protected virtual string AnalyzeInstrumentResponse()
        {
            // This default is kept whenever the reply does not match the error pattern, including
            // an empty reply.
            string AnalysisResult = "Response: Proceed";

            if ( TALRENIX.Mirario.ASX7x00Common.common.ErrorResponse.IsMatch(ResponseAsReceived) )            // either an error, or an unrecognizable response
            {
                AnalysisResult = "Response: FORMAT_ERR";

                // The log entry is the command name, a fixed outbound message text, and the raw
                // reply, joined without separators.
                string logEntry = CmdName + Talrenix.Mirario.ASX_7000.messagesOutbound[6] + ResponseAsReceived;

                // Each sink is checked before the call, so with no logger attached the entry is
                // simply dropped and analysis still completes.
                if (Autosampler.p7x00_DLL.events.logger != null)
                {
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(logEntry);
                }

                // The same log text is shown to the user with an error caption and the 15-second
                // self-closing form.
                if (Autosampler.p7x00_DLL.events.messageDisplayRequest != null)
                {
                    Autosampler.p7x00_DLL.events.sequesterMessageDisplayRequest(new Object[] { logEntry, "E R R O R  msg", TALRENIX.Mirario.ASX7x00Common.common.MsgForm_SELF_DESTRUCT_in_15_Secs });
                }
            }

            AnalysisCompleted = true;
            return AnalysisResult;
        }

        /// <summary>
        /// A failed transmission marks analysis complete so waiters are released instead of timing
        /// out.
        /// </summary>
        protected virtual void TransmissionNotification(bool bearerOfGladTidings)
        {
            // A successful send changes nothing here. Completion is then left to the reply
            // analysis or to the waiter's timeout.
            if (bearerOfGladTidings == false)
            {
                AnalysisCompleted = true;
            }
        }

        /// <summary>
        /// Replaces the alert after construction. The factory sets the same property directly when
        /// it picks the handler for a new command.
        /// </summary>
        internal void setTransmissionAlertTo(Talrenix.Mirario.ASX_7000.TransmitNotificationFunction x)
        {
            this.TransmissionAlert = x;
        }
 
        /// <summary>
        /// Waiting applies to the last command in the chain, since it finishes last. The thread
        /// sleeps the full delay unless interrupted; the interrupt is the normal completion signal.
        /// When the delay expires without an interrupt, the current AnalysisCompleted value is
        /// returned, which may be false.
        /// </summary>
        internal bool WaitForCommandCompletion(int maxDelay_IN_MS)
        {
                // This is called on the first command of a chain. The flag and the recorded thread
                // are both those of the last command, found by lastChained.
                InstCommand lastCommand = this.lastChained();

            // A command with no reply is complete as soon as it is sent, so no sleep is taken.
            if (lastCommand.ResponseExpected == false)
            {
                lastCommand.AnalysisCompleted = true;
            }
            else
            {
                // The waiting thread is recorded so the completion side can interrupt it.
                lastCommand.threadAwaitingCmdCompletion = Thread.CurrentThread;
                // Thread.Interrupt on the recorded thread surfaces here as
                // ThreadInterruptedException. An interrupt sent before Sleep begins still takes
                // effect, because the runtime raises it at the thread's next blocking call.
                try
                {
                    // maxDelay_IN_MS is in milliseconds. A value of 0 returns at once and
                    // Timeout.Infinite (-1) sleeps until interrupted. Any other negative value
                    // makes Sleep throw ArgumentOutOfRangeException, which is not caught here.
                    Thread.Sleep(maxDelay_IN_MS);
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt counts as completion whatever the analysis found, and the
                    // thread reference is cleared so it is not interrupted again.
                    lastCommand.AnalysisCompleted = true;
                    lastCommand.threadAwaitingCmdCompletion = null;
                }

            }
            // Suppose the delay is 2000 ms and the reply is analysed after 500 ms with the thread
            // interrupted; this returns true. If no interrupt comes, it returns after 2000 ms with
            // whatever the flag holds at that moment.
            return lastCommand.AnalysisCompleted;
        }

        /// <summary>
        /// For a chain A to B to C, called on A, this returns C. With no link it returns this. The
        /// chain has to end, since a link back to an earlier command would keep the loop running.
        /// </summary>
        internal InstCommand lastChained()
        {
            InstCommand targetCmd = this;
            // The walk stops at the first link that is not an InstCommand, including null.
            while (targetCmd.chainedTo is InstCommand)
            {
                targetCmd = (InstCommand)targetCmd.chainedTo;
            }

            return targetCmd;
        }

        /// <summary>
        /// Returns null when there is no comm link and no test marker, when the input is empty, or
        /// when the factory builds nothing. The callback defaults to null, and autoSubmit defaults
        /// to true, so the command is queued at once.
        /// </summary>
        internal static InstCommand processUserEntry(Talrenix.Mirario.ASX_7000 UI_Layer, string userEntry, TALRENIX.Mirario.RS232Comm.CommCompliantClass.CommandCompletionCallback toBeCalledUponCompletion = null, bool autoSubmit = true)
        {
             string[]        cmdTokens;
             string          strAdjustUserInput = userEntry;
            // The comm handler is used here only to check whether the serial link is up.
            TALRENIX.Mirario.RS232Comm.CommHandler comm_port = UI_Layer.p7x00_DLL.grantDirectAccessToCommHandler;
             InstCommand     instanceCommand= null;
             // The separator class holds ',', '-', '=' and line breaks, which become spaces
             // before tokenizing.
             Regex           regexSeperator       = new Regex(@"[,\-=\r\n]");
             // The "TestInProgress" marker lets a command be built and handled with no serial link
             // established, so line tests can run offline.
             bool            testInProgress      = strAdjustUserInput.Contains("TestInProgress");

            // A line without the marker is ignored when the link is down; nothing is logged, and
            // null is returned.
            if ( comm_port.CommLink_Established || testInProgress )
            {
                if ( !string.IsNullOrEmpty(strAdjustUserInput))
                {
                    // "SETSPD,1,200" becomes "SETSPD 1 200" and "DOWN=50" becomes "DOWN 50". A
                    // minus sign is also a separator, so "X -5" becomes the two tokens X and 5.
                    strAdjustUserInput = regexSeperator.Replace(strAdjustUserInput, " ");       // replace punctuation with spaces
                    // Leading whitespace gives an empty first token, which then fails every alias
                    // and falls to the default branch; Split never returns an empty array, so the
                    // length test below always passes.
                    cmdTokens = Regex.Split(strAdjustUserInput, @"\s+");

                    if ( cmdTokens.Length != 0 )
                    {
                        // Null is passed as the alert handler, so the factory falls back to the
                        // instrument's event-level transmissionAlert.
                        instanceCommand = processUserDesignatedCommand(UI_Layer, cmdTokens, null, toBeCalledUponCompletion, autoSubmit);
                    }
                }
            }

            return instanceCommand;

        }

        #endregion

        /// <summary>
        /// Returns the built command, or null when the tokens are null or empty, the name is
        /// unknown, validation fails, or any step throws. Each branch checks its own counts and
        /// values, constructs the subclass and sets the completion callback. A shared tail then
        /// sets the alert and pass-through record, and it submits and logs when AutoSubmit is true.
        /// </summary>
        internal static InstCommand processUserDesignatedCommand(
                                                Talrenix.Mirario.ASX_7000    UI_Layer, 
                                                string[]              cmdTokens, 
                                                Talrenix.Mirario.ASX_7000.TransmitNotificationFunction cmdSpecific_TX_AlertHandler, 
                                                TALRENIX.Mirario.RS232Comm.CommCompliantClass.CommandCompletionCallback toBeCalledUponCompletion = null, 
                                                bool AutoSubmit=true)
        {
            // This stays null unless a branch both validates and constructs; the shared tail tests
            // it to choose between submitting and logging a parameter error.
            InstCommand                                     finalCmdInstance = null;
            int                                             tokenCount;
            bool                                            testInProgress;
            string messageToLog;
            string[] axisCompliantTokens;
            // Only the multi-axis relative branch fills this, through the out parameter of its
            // validation.
            int[]                                           channelIdx;

            // The pass-through record is built from the tokens before the name is upper-cased and
            // before any validation, and it is attached only when a command is actually created.
            passThruSpace.PassThruInstance passThruInst = new passThruSpace.PassThruInstance(cmdTokens);

            // tokenCount is assigned inside the condition, and the null check comes first, so a
            // null array returns null without touching Length and without logging.
            if (  (cmdTokens != null) && ( (tokenCount = cmdTokens.Length) > 0 )  )
            {
                try
                {
                     // Only the HOME branch changes this later; the no-command path logs
                     // parameterError instead.
                     messageToLog = "\n" + cmdTokens[0] + ": Parameter error prevented transmission\n" ;
                    // assign an appropriate command candidate to the instance encompassing the command..

                        cmdTokens[0] = cmdTokens[0].ToUpper();
                    // Labels are matched against the upper-cased name, so "ver" selects VER. The
                    // caller's array is changed in place, so constructors, validators and the
                    // caller all see the upper-case name.
                    switch (cmdTokens[0].ToUpper())
                        {
                            #region VER
                            case VER.ALIAS:
                                // A line test adds one extra "TestInProgress" token, so it is
                                // accepted at ParameterCount + 1 tokens as well as the normal
                                // count.
                                testInProgress = (tokenCount == (VER.ParameterCount + 1)) && cmdTokens[1].Equals("TestInProgress");
                                // cmdTokens[1] is read only after the count test succeeds, so a
                                // lone VER token never indexes past the array.
                                if ( testInProgress || (tokenCount == VER.ParameterCount) )
                                {
                                    // Every branch sets the callback right after construction, so
                                    // constructors never see it.
                                    finalCmdInstance = new VER(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                    ( ( VER ) finalCmdInstance ).lineTestInProgress = testInProgress;
                                }
                                break;
                            #endregion
                            #region VERSS
                            case VERSS.ALIAS:
                                // The TestInProgress form is counted from VERSS's own count,
                                // unlike the normal form.
                                testInProgress = (tokenCount == (VERSS.ParameterCount + 1)) && cmdTokens[1].Equals("TestInProgress");
                                // This test uses VER.ParameterCount rather than
                                // VERSS.ParameterCount, so the accepted normal token count follows
                                // VER.
                                if (testInProgress || (tokenCount == VER.ParameterCount))
                                {
                                    finalCmdInstance = new VERSS(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                    ((VERSS)finalCmdInstance).lineTestInProgress = testInProgress;
                                }

                                break;
                            #endregion
                            #region MAX
                            case MAX.ALIAS:
                                // MAX is checked by token count only; its parameter values are not
                                // examined here.
                                if (tokenCount == MAX.ParameterCount)
                                {
                                    finalCmdInstance = new MAX(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region AUX
                            case AUX.ALIAS:
                                // AUX also requires the instrument to report a gripper or I/O
                                // card. Without one, no command is built and the parameter error
                                // is logged.
                                if (UI_Layer.GripperOrIOcardAboard && tokenCount == AUX.ParameterCount)
                                {

                                    finalCmdInstance = new AUX(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region STATUS
                            case STATUS.ALIAS:
                                // STATUS is checked by token count only.
                                if (tokenCount == STATUS.ParameterCount)
                                {
                                    finalCmdInstance = new STATUS(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region GETSPD
                            case GETSPD.ALIAS:
                                // GETSPD leaves both count and value checks to its own validator,
                                // which takes only the tokens.
                                if (GETSPD.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new GETSPD(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;

                            #endregion
                            #region SETSPD
                            case SETSPD.ALIAS:

                                // SETSPD validation also receives the instrument, so its limits
                                // can depend on the installed hardware.
                                if (SETSPD.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new SETSPD(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                    // SETSPD can pass validation and still flag itself as not
                                    // constructed properly; such an instance is dropped and the
                                    // parameter error path is logged instead.
                                    if (((SETSPD)finalCmdInstance).constructedProperly == false)
                                    {
                                        finalCmdInstance = null;

                                    }    
                                }
                                break;

                            #endregion


                            #region GETDEVICEPARAM
                            case GETDVCPARAM.ALIAS:
                                // Parameter get and set commands are validated against the
                                // instrument as well as the tokens.
                                if (GETDVCPARAM.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new GETDVCPARAM(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region SETDEVICEPARAM
                            case SETDVCPARAM.ALIAS:
                                // The set form has its own validator with the same inputs as the
                                // get form.
                                if (SETDVCPARAM.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new SETDVCPARAM(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region SETDEVICESTRPARAM
                            case SETDVCSTRPARAM.ALIAS:
                                // The string-parameter set form is validated separately from the
                                // numeric one.
                                if (SETDVCSTRPARAM.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new SETDVCSTRPARAM(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region GETDEVICESTRPARAM
                            case GETDVCSTRPRM.ALIAS:
                                // The string-parameter get form uses its own validator in the same
                                // way.
                                if (GETDVCSTRPRM.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new GETDVCSTRPRM(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;

                                }
                                break;
                            #endregion

                            #region SN
                            case SN.ALIAS:
                                // SN validation takes only the tokens; no count check is made
                                // here.
                                if (SN.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new SN(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region ABS
                            case ABS.ALIAS:
                                // ABS needs both the exact count and element validation. The count
                                // is tested first, so the validator never sees a wrongly sized
                                // array.
                                if (tokenCount == ABS.ParameterCount &&  ABS.validCommandElements(cmdTokens, UI_Layer))
                                {
                                    // ABS and HRABS are constructed from the axis-compliant token
                                    // array rather than the raw tokens; both use ABS's conversion.
                                    axisCompliantTokens = ABS.axisCompliantTokensArray(cmdTokens);
                                      // Construction and callback assignment sit inside a narrower
                                      // try than the outer one, which catches ArgumentException
                                      // only.
                                      try
                                    {
                                        finalCmdInstance = new ABS(UI_Layer, axisCompliantTokens);
                                        finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                    }
                                    catch (ArgumentException)
                                    {
                                        // finalCmdInstance is still null when the constructor
                                        // throws, so this logging branch dereferences null and the
                                        // outer catch handles the result.
                                        if (finalCmdInstance.Autosampler.p7x00_DLL.events.logger != null)
                                        {
                                            finalCmdInstance.Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.loggerMessages[13]);
                                        }
                                    }
                                }
                                break;
                            #endregion

                            #region HRABS
                            case HRABS.ALIAS:
                                // Unlike ABS, HRABS has no separate count test here; its validator
                                // handles the tokens alone.
                                if (HRABS.validCommandElements(cmdTokens, UI_Layer))
                                {
                                    axisCompliantTokens = ABS.axisCompliantTokensArray(cmdTokens);
                                    try
                                    {
                                        finalCmdInstance = new HRABS(UI_Layer, axisCompliantTokens);
                                        finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                    }
                                    catch (ArgumentException)
                                    {
                                        if (finalCmdInstance.Autosampler.p7x00_DLL.events.logger != null)
                                        {
                                            finalCmdInstance.Autosampler.p7x00_DLL.events.sequesterCallToLogger(Talrenix.Mirario.ASX_7000.loggerMessages[14]);
                                        }

                                    }
                                }
                                break;
                            #endregion

                            #region ABSOLUTEMOVE
                            case ABS_Meta.ALIAS:

                                // The multi-axis absolute command is built from the raw tokens,
                                // without the axis-compliant conversion.
                                if ( ABS_Meta.validCommandElements(cmdTokens, UI_Layer) )
                                {
                                    finalCmdInstance = new ABS_Meta(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                                 #endregion

                            #region RELATIVE MOVES (single axis)
                            case REL_FAMILY.X_AXIS:
                            case REL_FAMILY.Y_AXIS:
                            case REL_FAMILY.Z_AXIS:
                            case REL_FAMILY.W_AXIS:
                                // The four axis names share one validator and one class; the
                                // chosen name reaches the constructor as token 0.
                                if (REL_FAMILY.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new REL_FAMILY(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region RELATIVE MOVES(multi-axis)
                            case REL_Meta.ALIAS:
                                // The validator fills channelIdx through out, and that array goes
                                // straight into the constructor.
                                if (REL_Meta.validCommandElements(cmdTokens, UI_Layer, out channelIdx))
                                {
                                    finalCmdInstance = new REL_Meta(UI_Layer, cmdTokens, channelIdx);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region ABSOLUTE_FAMILY
                            case ABS_FAMILY.ABSXY:
                                // This name is checked with the shared ABS_FAMILY validator but
                                // builds a separate ABSXY object.
                                if (ABS_FAMILY.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new ABSXY(UI_Layer, cmdTokens);    // Simultaneous  motion along 2 axis
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            case ABS_FAMILY.X_AXIS:
                            case ABS_FAMILY.Y_AXIS:
                            case ABS_FAMILY.Z_AXIS:
                            case ABS_FAMILY.W_AXIS:
                                // The four single-axis names share the validator used for the
                                // two-axis name just above.
                                if (ABS_FAMILY.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new ABS_FAMILY(UI_Layer, cmdTokens);    // Axes variants X,Y ,Z,W 
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region GETPOS
                            case GETPOS.ALIAS:

                                // GETPOS is checked by token count only.
                                if( tokenCount == GETPOS.ParameterCount)
                                {
                                    finalCmdInstance = new GETPOS(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region WAIT
                            case WAIT.ALIAS:
                                // WAIT is checked by token count only.
                                if (tokenCount == WAIT.ParameterCount)
                                {
                                    finalCmdInstance = new WAIT(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region HOME family
                            case HOME.ALIAS:
                            case HOME.X_AXIS:
                            case HOME.Y_AXIS:
                            case HOME.Z_AXIS:
                            case HOME.W_AXIS:
                                // The general name and all four axis names share one count test.
                                if (tokenCount == HOME.ParameterCount)
                                {
                                    // HOME on the W axis is refused when no W axis is installed;
                                    // the message is only prepared here, and the parameter error
                                    // is what gets logged.
                                    if ((cmdTokens[0].Equals(HOME.W_AXIS)) && (!UI_Layer.W_axis_installed))
                                    {

                                        if ( UI_Layer.p7x00_DLL.events.logger != null)
                                        {
                                            messageToLog = cmdTokens[0] + ":  No W-axis installed";
                                        }

                                    }
                                    else
                                    {
                                        // The axis name typed is passed to the constructor as
                                        // token 0, so one class serves all five names.
                                        finalCmdInstance = new HOME(UI_Layer, cmdTokens);
                                        finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                    }

                                }
                                break;
                            #endregion

                            #region PARK
                            case PARK.ALIAS:
                                // PARK is checked by token count only.
                                if (tokenCount == PARK.ParameterCount)
                                {
                                    finalCmdInstance = new PARK(UI_Layer, cmdTokens);    
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region FC_SOL
                            case FcSolCmd.ALIAS:
                                // The count test is evaluated before the validator, so the
                                // validator sees only correctly sized arrays.
                                if (tokenCount == (FcSolCmd.ParameterCount) && FcSolCmd.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new FcSolCmd(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region PN || PF || PMP
                            case PmpCmd.PARAM_ON:
                            case PmpCmd.PARAM_OFF:
                            case PmpCmd.ALIAS : 
                                // Pump commands accept the full count or one fewer, so the
                                // trailing parameter may be omitted.
                                if ((tokenCount == PmpCmd.ParameterCount || tokenCount == PmpCmd.ParameterCount-1) && (PmpCmd.validCommandElements(cmdTokens))   )
                                {
                                    // Any of the three names builds the same class, with the typed
                                    // name as token 0.
                                    finalCmdInstance = new PmpCmd(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region PMPSPD
                            case PmpSpdCmd.ALIAS:
                                // Both the exact count and the element checks must pass.
                                if (tokenCount == PmpSpdCmd.ParameterCount && PmpSpdCmd.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new PmpSpdCmd(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;

                            #endregion

                            #region IN
                            case AUX_IO_IN.ALIAS:
                                // Input commands are validated on the tokens alone.
                                if (AUX_IO_IN.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new AUX_IO_IN(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }

                                break;
                            #endregion


                            #region  SET_AUX family
                            case SET_AUX.SET_OUT:
                            case SET_AUX.RESET_OUT:
                                // Both output names share one validator and one class; the name
                                // typed stays in token 0.
                                if (SET_AUX.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new SET_AUX(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region SETINJO
                            case SETINJO.ALIAS:
                                // Validation receives the instrument as well as the tokens.
                                if (SETINJO.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new SETINJO(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
								}	
                                break;
                            #endregion

                            #region GETINJO
                            case GETINJO.ALIAS:
                                // Validation receives the instrument as well as the tokens.
                                if (GETINJO.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new GETINJO(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region Move_INJ
                            case MOV_INJ.ALIAS:
                                // Validation receives the instrument as well as the tokens.
                                if (MOV_INJ.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new MOV_INJ(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region GET_VALVE
                            case GET_VALVE.ALIAS:
                                // GET_VALVE uses element validation, while SET_VALVE below checks
                                // the count only.
                                if (GET_VALVE.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new GET_VALVE(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region SET_VALVE
                            case SET_VALVE.ALIAS:

                                // Only the token count is tested; the values are passed to the
                                // constructor unchecked.
                                if (tokenCount == SET_VALVE.ParameterCount)
                                {
                                    finalCmdInstance = new SET_VALVE(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region RINSE
                            case RINSE.ALIAS:
                                // RINSE is checked by token count only.
                                if (tokenCount == RINSE.ParameterCount)
                                {
                                    finalCmdInstance = new RINSE(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }


                                break;
                            #endregion

                            #region COLOR
                            case COLOR.ALIAS:
                                // The count and the element validator must both pass.
                                if (tokenCount == COLOR.ParameterCount && COLOR.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new COLOR(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region ERRORDUMP
                            case ERRORDUMP.ALIAS:
                                // The count and the element validator must both pass.
                                if (tokenCount == ERRORDUMP.ParameterCount && ERRORDUMP.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new ERRORDUMP(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region LASTERR
                            case LASTERR.ALIAS:
                                // LASTERR is checked by token count only.
                                if (tokenCount == LASTERR.ParameterCount)
                                {
                                    finalCmdInstance = new LASTERR(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }

                                break;
                            #endregion
                            #region SETTIMEOUT
                            case SetPassThruTimeOut.ALIAS:
                                // The count and the element validator must both pass.
                                if (tokenCount == SetPassThruTimeOut.ParameterCount && SetPassThruTimeOut.validCommandElements(cmdTokens))
                                {
                                    finalCmdInstance = new SetPassThruTimeOut(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }

                                break;

                            #endregion
                            #region ENREAD



                            case ENcoderREAD.ALIAS:
                                // The count is tested first, then the axis value against the
                                // installed axes; see ENcoderREAD.validCommandElements.
                                if (tokenCount == ENcoderREAD.ParameterCount && ENcoderREAD.validCommandElements(UI_Layer,cmdTokens))
                                {
                                    finalCmdInstance = new ENcoderREAD(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;

                                }
                                break;
                            #endregion
                            #region VIALPICK

                            case VIALPICK.ALIAS:
                                // Validation takes the tokens first and the instrument second, the
                                // reverse of most validators here.
                                if (VIALPICK.validCommandElements(cmdTokens, UI_Layer))
                                {
                                    finalCmdInstance = new VIALPICK(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region VIALPLACE

                            case VIALPLACE.ALIAS:
                                // Validation has the same argument order as VIALPICK's.
                                if (VIALPLACE.validCommandElements(cmdTokens, UI_Layer))
                                {
                                    finalCmdInstance = new VIALPLACE(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion
                            #region GRP
                            case Gripper.ALIAS:
                                // Validation receives the instrument as well as the tokens.
                                if (Gripper.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new Gripper(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }

                                break;
                            #endregion

                            #region DNZ family
                            case DNZ.ALIAS:
                            case DNZ.HR_NAME:
                            case DNZ.UP_NAME:
                            case DNZ.HR_UP_NAME:
                                // The instrument is passed twice, as the first and the last
                                // argument of the validator.
                                if (tokenCount == DNZ.ParameterCount && DNZ.validCommandElements(UI_Layer, cmdTokens, UI_Layer))
                                {
                                    // The DNZ family uses a factory, so the concrete type depends
                                    // on which of the four names was typed.
                                    finalCmdInstance = DNZ.CommandFactory(UI_Layer, cmdTokens);
                                    // The callback is set on whatever object the factory returned.
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;

                                }
                                break;
                            #endregion

                            #region Res_ALL
                            case RES_ALL.ALIAS_RA:
                            case RES_ALL.FORMAL_NAME:
                                // Either name builds the same RES_ALL command.
                                if (RES_ALL.validCommandElements(UI_Layer, cmdTokens))
                                {
                                    finalCmdInstance = new RES_ALL(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;

                                }
                                break;
                            #endregion
                            #region DOWN family
                            // These labels are literals that match the values DOWN's static
                            // constructor assigns to its name properties.
                            case "DOWN":
                            case "HRDOWN":
                            // "SET DOWN" contains a space and tokenizing splits on whitespace, so
                            // this label cannot match a token produced by processUserEntry; it is
                            // reachable only when the caller supplies tokens directly.
                            case "SET DOWN":
                            case "WDOWN":

                                // DOWN's validator also rejects WDOWN when no W axis is installed.
                                if (DOWN.validCommandElements(UI_Layer, cmdTokens))
                                {
                                        finalCmdInstance = new DOWN(UI_Layer, cmdTokens);
                                        finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }
                                break;
                            #endregion

                            #region UP family
                            case UP.ALIAS:
                            case UP.W_VARIANT:
                                if (UP.validCommandElements(cmdTokens))
                                {
                                    // Both names build the same class, with the name typed as
                                    // token 0.
                                    finalCmdInstance = new UP(UI_Layer, cmdTokens);
                                    finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                }

                                break;
                            #endregion
                            #region CUSTOMCMD

                            // A literal label is used here; it equals CustomCmd.CustomCmdName,
                            // which is a static field and not a constant.
                            case "CUSTOMCMD":
                                 // CUSTOMCMD bypasses validation; its tokens are forwarded as
                                 // given.
                                 finalCmdInstance = new CustomCmd(UI_Layer, cmdTokens);
                                finalCmdInstance.completionCallBack = toBeCalledUponCompletion;
                                // A dummy command or a "|" token marks a custom command that gets
                                // no reply, so completion waiting does not block on it.
                                if (  Array.Exists(cmdTokens, x=> rgxDummyCmdPattern.IsMatch(x)) ||  Array.Exists(cmdTokens, x => x.Equals("|"))   )
                                {
                                    // Only this flag changes; the command is still built and
                                    // returned as usual.
                                    finalCmdInstance.ResponseExpected = false;
                                }


                                break;
                            #endregion

                            // The name is logged here, and finalCmdInstance stays null, so the
                            // else branch of the tail also logs a parameter error. An unknown name
                            // therefore gives two log entries.
                            default :
                             
                                if (UI_Layer.p7x00_DLL.events.logger != null)
                                {
                                         messageToLog = Talrenix.Mirario.ASX_7000.loggerMessages[15] + cmdTokens[0];
                                    UI_Layer.p7x00_DLL.events.sequesterCallToLogger(messageToLog);
                                }

                                break;
                                
                        }       // end of TOKENS switch

                    if (finalCmdInstance != null)         //  a valid instance has been created.
                    {
                        // if a  command has limited scope - submit accordingly
                        finalCmdInstance.TransmissionAlert = (cmdSpecific_TX_AlertHandler != null) ? cmdSpecific_TX_AlertHandler : finalCmdInstance.Autosampler.p7x00_DLL.events.transmissionAlert;
                        // The pass-through record was built from the tokens before they were
                        // upper-cased, and it is attached whether or not the command is submitted.
                        finalCmdInstance.passThroughCmd = passThruInst;

                        // With AutoSubmit false, the caller receives an unsent command, must call
                        // SubmitForTransmission itself, and no queued entry is logged for it.
                        if (AutoSubmit)
                        {
                            // Submission happens before the log entry, so the log records the
                            // command only after it has been queued.
                            finalCmdInstance.SubmitForTransmission();

                            if (UI_Layer.p7x00_DLL.events.logger != null)
                            {
                                // The entry is the command name, a fixed text, the sequence
                                // number, and a second fixed text.
                                messageToLog = finalCmdInstance.CmdName + Talrenix.Mirario.ASX_7000.loggerMessages[16] + finalCmdInstance.SequenceNumber + Talrenix.Mirario.ASX_7000.loggerMessages[17];

                                UI_Layer.p7x00_DLL.events.sequesterCallToLogger(messageToLog);
                            }
                        }
                    }
                    else
                    {
                        if (UI_Layer.p7x00_DLL.events.logger != null)
                        {
                            // The entry is built by parameterError from the upper-cased tokens.
                            UI_Layer.p7x00_DLL.events.sequesterCallToLogger(parameterError(cmdTokens));
                        }
                    }
                }
                catch (Exception e)
                {
                    if (UI_Layer.p7x00_DLL.events.logger != null)
                    {
                        messageToLog = "\nUserDesignatedCommand FAILURE:...\nFailed Command String: " +
                                        TALRENIX.Mirario.ASX7x00Common.common.ToFailedCommandString(cmdTokens) + "\n" +
                                        e.Message + '\n' +
                                        e.StackTrace;
                        UI_Layer.p7x00_DLL.events.sequesterCallToLogger(messageToLog);
                        // The display request here is gated by the logger check, not by a check of
                        // messageDisplayRequest.
                        UI_Layer.p7x00_DLL.events.sequesterMessageDisplayRequest(new object[] { "Command Tokens FAILED - consult Log.", "Command Failed to Construct", TALRENIX.Mirario.ASX7x00Common.common.MsgForm_SELF_DESTRUCT_in_15_Secs });

                    }
                    // Clearing here ensures a command that threw after construction is never
                    // returned.
                    finalCmdInstance = null;
                }
            }

            // Null here means nothing was queued by this call.
            return finalCmdInstance;

        }

        /// <summary>
        /// For {"MAX","a","b"} the result is "MAX:: Parameter Error:  a b". There are two spaces
        /// before a, because the fixed text ends in a space and each parameter adds its own leading
        /// space.
        /// </summary>
        private static string parameterError(string[] tokens)
        {

            // An empty array therefore gives an empty message; a null array throws at the Length
            // test.
            string parameterErrorMsg = string.Empty;

            // With no tokens the message stays empty; otherwise it shows the name followed by each
            // parameter separated by spaces.
            if (tokens.Length != 0)
            {
                parameterErrorMsg = tokens[0] + ":: Parameter Error: ";

                for (int i = 1; i < tokens.Length; i++)
                {
                    parameterErrorMsg += " " + tokens[i];

                }

            }
            return parameterErrorMsg;
        }

        #region implementation functions



        internal virtual void SubmitForTransmission()
        {
            // The base form sends the bare name ended by a carriage return; subclasses with
            // parameters override this.
            CommandAsTransmitted = this.CmdName + "\r";
            // The command object itself is queued, so CommandAsTransmitted must be set before this
            // call.
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }

        /// <summary>
        /// This is the same text as the default result in AnalyzeInstrumentResponse; ENcoderREAD
        /// returns it after its own analysis.
        /// </summary>
        protected virtual string instanceAppropriate_SerialPortResponse()
        {
            return "Response: Proceed";
        }


        /// <summary>
        /// An error reply is passed on as an empty string, so callers cannot confuse it with data.
        /// </summary>
        internal virtual string targetCompliant_Response_To_8K()
        {
            return  ASX_7x00ResponseIndicates_ERROR() ? string.Empty : ResponseAsReceived;
        }

        /// <summary>
        /// This is a plain prefix test on the stored reply. It is separate from the ErrorResponse
        /// regex that the base analysis uses to set FORMAT_ERR.
        /// </summary>
        protected virtual bool ASX_7x00ResponseIndicates_ERROR()
        {

            // For "Error: 12\r" this is true; for "OK:\r" or an empty reply it is false.
            return ResponseAsReceived.StartsWith("Error:");
        }

        /// <summary>
        /// Passing null clears the chain and returns false.
        /// </summary>
        internal bool chainTo(InstCommand followingCommand)
        {
            // Any earlier link is replaced, and lastChained follows only the new one.
            chainedTo = followingCommand;

            return (followingCommand != null);
        }

        /// <summary>
        /// A VER command with sequence number 5 gives "(VER Cmd;   Seq No: 5)".
        /// </summary>
        internal static string returnCommandIdentityString(object cmdAsObject)
        {
                string     identityString       = "?";
            // A hard cast throws for a non-InstCommand object; a null input yields "?".
            InstCommand cmd          = (InstCommand)cmdAsObject;

            if ( cmd != null )
            {
                identityString = "(" + cmd.CmdName + " Cmd;   Seq No: " + cmd.SequenceNumber + ")";
            }

            return identityString;
        }
        #endregion

    }

    #region custom Command Sub-Class

    ///////////  CustomCmd family //////////////////  

    internal class CustomCmd : InstCommand
    {

        /// <summary>
        /// Every CustomCmd gets this as its CmdName, whatever the first token was.
        /// </summary>
        internal static string CustomCmdName = "CUSTOMCMD";
        /// <summary>
        /// Holds the whole token array, including the name at index 0.
        /// </summary>
        private string[] argument;

        internal CustomCmd(
                                    Talrenix.Mirario.ASX_7000 UI_ptr,
                                    string[]           tokens) : base(CustomCmdName, UI_ptr)
        {
            // The array reference itself is stored, so later changes to the caller's array are
            // seen at submission.
            this.argument          = tokens;
            // The delegate is bound to the comm handler's insertNewCmd, so submission through it
            // queues this object just as the base class does.
            this.queueForTransmission = this.Autosampler.p7x00_DLL.pComm.insertNewCmd;
        }

        /// <summary>
        /// Tokens after the name are joined with '-' and the last one is ended by '\r'; with only
        /// the name present argument[1] does not exist and an exception is thrown.
        /// </summary>
        internal override void SubmitForTransmission()
        {
           // Index 0 holds the command name and is not sent.
           int    tokenIdx        = 1;

            // The name token at index 0 is skipped; for tokens {CUSTOMCMD, A, B} the text sent is
            // "A-B\r".
            for (; tokenIdx < (argument.Length - 1); tokenIdx++)
            {
                // Appends to CommandAsTransmitted, which the base constructor set to empty.
                CommandAsTransmitted += argument[tokenIdx] + '-';
            }

            // With tokens {CUSTOMCMD, X} the loop does not run and the text sent is "X\r".
            CommandAsTransmitted += argument[tokenIdx] + '\r';

            // This goes through the bound delegate and not through a direct insertNewCmd call.
            queueForTransmission(this);

        }
    }

    #endregion

    #region IMPLEMENTATION OF  DOWN Family of commands

    ///////////  DOWN family //////////////////  

    public class DOWN : InstCommand
    {
        /// <summary>
        /// This is 2, the same as parameter.count: the name and one distance.
        /// </summary>
        internal static int ParameterCount { get { return 2; } }
        /// <summary>
        /// The index of the Z axis in the extents array, fixed by the static constructor.
        /// </summary>
        private static int Z_idx;
        internal static string ALIAS { get; private set; }
        internal static string FORMAL_NAME { get; private set; }
        internal static string HR_NAME { get; private set; }
        internal static string W_VARIANT { get; private set; }

        /// <summary>
        /// The values are name = 0, displacementInMM = 1 and count = 2.
        /// </summary>
        internal enum parameter : int { name, displacementInMM, count }
        /// <summary>
        /// Holds the distance exactly as typed; it is checked in validCommandElements before any
        /// instance is made.
        /// </summary>
        private string argument;
        /// <summary>
        /// The same instrument object as Autosampler, kept for the follow-on call at submission.
        /// </summary>
        private Talrenix.Mirario.ASX_7000 dvcSpecific;
        /// <summary>
        /// Runs before the first use of any static member, so the names are set before a factory
        /// case label or a validator reads them.
        /// </summary>
        static DOWN()
        {
            Z_idx = (int)Talrenix.Mirario.ASX_7000.AXES.Z;
            FORMAL_NAME = "SET DOWN";
            ALIAS = "DOWN";
            HR_NAME = "HRDOWN";
            W_VARIANT = "WDOWN";
        }

        /// <summary>
        /// This reads tokens[1], so the array needs at least two elements; the factory builds a
        /// DOWN only after validation has passed.
        /// </summary>
        internal DOWN(
                                    Talrenix.Mirario.ASX_7000 UI_ptr,
                                    string[] tokens) : base(tokens[(int)parameter.name], UI_ptr)
        {
            this.argument = tokens[(int)parameter.displacementInMM];
            this.dvcSpecific = UI_ptr;
        }

        /// <summary>
        /// Exactly two tokens are required: the name and a whole-number distance from 0 to the Z
        /// extent divided by the scalar. The W variant is accepted only when a W axis is installed.
        /// </summary>
        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UserIntfc, string[] tokens)
        {
            bool valid = false;

            // An array of any other length is rejected before any element is read.
            if (tokens.Length == (int)parameter.count)
            {
                string name = tokens[(int)parameter.name];

                // Equals and == give the same result for these strings; the W name also needs the
                // installed W axis.
                if (name.Equals(DOWN.ALIAS) || name.Equals(DOWN.FORMAL_NAME) ||  name == HR_NAME || (name == W_VARIANT && UserIntfc.W_axis_installed))
                {
                    // The digit pattern rules out signs and decimals before int.Parse runs.
                    if ( TALRENIX.Mirario.ASX7x00Common.common.one_to_ten_digits.IsMatch(tokens[(int)parameter.displacementInMM].ToString()) )
                    {

                        // The HR variant uses the e-5 to e-6 scalar and all other variants use the
                        // e-3 to e-6 scalar, so the limit depends on the variant's units.
                        int scalar = name == HR_NAME ? TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus5_To_eMinus6_scalar : TALRENIX.Mirario.ASX7x00.Scaling.scaling.MUL_for_eMinus3_To_eMinus6_scalar;

                        // Integer division truncates. With an extent of 150000 and a scalar of
                        // 1000, the limit would be 150.
                        int travelLimit_IN_microMeters = UserIntfc.p7x00_DLL.instSpecific.extents_IN_MicroMeters[Z_idx] / scalar;
                        // A digit string past int.MaxValue makes int.Parse throw
                        // OverflowException, which the factory's outer catch logs.
                        int distance_IN_microMeters = int.Parse(tokens[(int)parameter.displacementInMM]);
                        // The distance is tested against 0 and the truncated limit computed above.
                        if (TALRENIX.Mirario.ASX7x00Common.common.inRange(distance_IN_microMeters, 0, travelLimit_IN_microMeters))
                        {
                            valid = true;
                        }

                    }

                }

            }
            return valid;
        }

        internal override void SubmitForTransmission()
        {

            // A name outside these four sets nothing and queues nothing.
            if (this.CmdName.Equals(ALIAS) || CmdName.Equals(FORMAL_NAME) || CmdName == HR_NAME || CmdName == W_VARIANT)
            {
                // Here the name and argument are joined by '=', unlike custom commands. For "DOWN
                // 50" the text sent is "DOWN=50\r".
                CommandAsTransmitted = CmdName + '=' + argument + '\r';
                InstCommand lastCmdInSeries;
                // The follow-on procedure is arranged before this command is queued, with GETPOS
                // tokens for it.
                this.dvcSpecific.FollowOn_Procedure(this, out lastCmdInSeries, GETPOS_tokens);
                // The command is queued only after the follow-on procedure has been arranged.
                Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
            }
        }
    }
    #endregion

    #region IMPLEMENTATION OF ENcoderREAD Family of commands

    ///////////  ENcoder READ family //////////////////  

    public class ENcoderREAD : InstCommand
    {
        /// <summary>
        /// A const, so it can serve directly as a case label in the factory.
        /// </summary>
        internal const string ALIAS = "ENREAD";
        internal static int ParameterCount { get { return requiredParameterCount; } }

        /// <summary>
        /// Holds the axis number as typed until submission clears it.
        /// </summary>
        private string designatedAxis;
        /// <summary>
        /// Slot 0 is meant for the axis and slot 1 holds the count read from the reply.
        /// </summary>
        private object[] encoderStepCount;
        /// <summary>
        /// The values are name = 0, axis = 1 and count = 2.
        /// </summary>
        private enum parameter : int { name, axis, count }

        /// <summary>
        /// Initialised from parameter.count, so it is 2: the name and one axis.
        /// </summary>
        private static int requiredParameterCount = (int)parameter.count;

        internal ENcoderREAD(
                                Talrenix.Mirario.ASX_7000 UI_ptr,
                                string[] tokens) : base(tokens[(int)parameter.name], UI_ptr)
        {
            // designatedAxis is still null at this point, so the first slot holds null rather than
            // the axis.
            encoderStepCount = new object[2] { this.designatedAxis, 0 };
            // A reply is complete only once "OK:" and a carriage return arrive.
            this.terminatingRegex = new Regex(@"OK:\r");
                // The text is stored unparsed; Enum.Parse reads it at submission.
                designatedAxis = tokens[(int)parameter.axis];
        }

        /// <summary>
        /// Requires exactly two tokens, with the axis as a digit string whose value lies between
        /// AXES.X and the highest installed axis.
        /// </summary>
        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UI_Layer,string[] tokens)
        {
            bool result = false;

            // The upper axis bound is W only when a W axis is installed, otherwise Z.
            AXES     axisDestMax = (UI_Layer.W_axis_installed) ? AXES.W : AXES.Z;

            // The length is tested before the axis token is read, so a short array cannot be
            // indexed past its end.
            if ( tokens.Length == requiredParameterCount )
            {
                if (TALRENIX.Mirario.ASX7x00Common.common.one_to_ten_digits.IsMatch(tokens[(int)parameter.axis].ToString()))
                {
                    // The number is compared against the enum's numeric values for X and the
                    // chosen upper axis.
                    if (TALRENIX.Mirario.ASX7x00Common.common.inRange(int.Parse(tokens[(int)parameter.axis]), (int)AXES.X, (int)axisDestMax))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        internal override void SubmitForTransmission()
        {
            // Enum.Parse accepts the numeric text that validation checked. The axis is cleared
            // after use, so a second submit would fail to parse.
            AXES axis = (AXES)Enum.Parse(typeof(AXES), designatedAxis);
            // The axis text is cleared once it has been read.
            designatedAxis = string.Empty;
            // For axis text "2" the text sent is "ENREAD=2\r", with the axis as its numeric enum
            // value.
            CommandAsTransmitted = CmdName + '=' + ((int)axis).ToString() + '\r';
            Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
        }

        protected override string AnalyzeInstrumentResponse()
        {
            Match targetMatch;

            // The reply must start with optional whitespace and digits that are followed by a
            // carriage return; any other reply leaves the error value in place.
            Regex reDeviceIdentity = new Regex(@"^\s*(?<encoderCount>\d+)\s*\r");

            // -13 marks a missing or bad count, so readers can tell it from a real reading.
            int   retvalForErrorSituations = -13;

            // The slot is reset before parsing, so a reply that is not an error but does not match
            // still reads as the error value.
            encoderStepCount[1] = retvalForErrorSituations;

            if (!ASX_7x00ResponseIndicates_ERROR())
            {

                // Only the first match is used, and only when the reply is not an error.
                if ((targetMatch = reDeviceIdentity.Match(ResponseAsReceived)).Success == true)
                {
                    // Match.Value includes the leading whitespace and the carriage return;
                    // int.Parse tolerates both, so a reply such as " 1234\r" gives 1234.
                    encoderStepCount[1] = int.Parse(targetMatch.Value);
                }
            }
            else
            {
                // A reply starting with "Error:" is logged with the command name and the raw
                // reply, when a logger is attached.
                if (Autosampler.p7x00_DLL.events.logger != null)
                {
                    Autosampler.p7x00_DLL.events.sequesterCallToLogger(CmdName + Talrenix.Mirario.ASX_7000.loggerMessages[2] +  this.ResponseAsReceived);
                }

            }

            // The flag is set on every path, so a waiting caller is not held by a reply that
            // failed to parse.
            AnalysisCompleted = true;

            // The reply is always reported as proceed, even on error; errors show up only in the
            // -13 count and in the log.
            return this.instanceAppropriate_SerialPortResponse();

        }
    }
    #endregion

}

using System;
using System.Threading;
using Talrenix.Mirario;
using TALRENIX.Mirario.ExtensionsSpace;

namespace TALRENIX.Mirario.lineTestSpace
{
    /// <summary>
    /// Class which periodically launches a mnemonic on a timer, either through a user supplied
    /// launch handler or through the launch command event handlers
    /// </summary>
    public class SerialLineTest
    {
        private Timer cmdLaunchTimer;

        public const int defaultOneMinuteDelay = 1000 * 60;

        /// <summary>
        /// Range on cycle time in MS, min=10s,max=(long)~25 days
        /// </summary>
        private const int rangeMinimum = 10000, rangeMaximum = int.MaxValue;

        /// <summary>
        /// Controls when the mnemonic invocation is first called
        /// kicks-in after this number of ms
        /// </summary>
        private const int initiateSLT_immediately = 0;

        private object timerLock, codeLock;
        private ASX_7000 UI_Layer;
     
        public delegate void CmdLaunchNotificationEvent(object sender, EventArgs x);

        public event CmdLaunchNotificationEvent cmdLaunchNotificationEvtHndlr;
       

        #region launching_Specific_handler
        public delegate void SLT_USER_LaunchHandler(Object commandToBeIssued, EventArgs placeholder);
        public event SLT_USER_LaunchHandler SLT_USER_LaunchHandlerFunction;
        #endregion

        #region ditto public qualities
        public int cycleTime_InMS { get; private set; }
        public bool continueOperation { get; private set; }
        public String cmdMnemonic { get; private set; }
        #endregion

        #region operation_ Event_Handler

        public delegate void launchCommandEvent(Object sender, EventArgs x);
        public event launchCommandEvent launchCommandEventHndlr;

        private const string exceptionHdr = "SLT reports Exception: ", SLT_MsgCaption = "Serial Line Test report";

        /// <summary>
        /// First parameter designates cycle time, second parameter is actual command to be executed in the SLT
        /// code will copy it, and execute that command
        /// </summary>
        /// <param name="cycleTime_In_MS"></param>
        /// <param name="cmdMnemonicEnum"></param>
        /// <param name="notify"></param>
        /// <param name="pUI"></param>
        internal SerialLineTest(int cycleTime_In_MS, SLT_Candidate cmdMnemonicEnum,
            launchCommandEvent notify, ASX_7000 pUI)
        {
            String cmdItem = cmdMnemonicEnum.ToString();

            UI_Layer = pUI;
            
                continueOperation = true;

                // Out-of-range values fall back to one minute rather than failing, e.g. 5000 ms
                // becomes 60000 ms.
                cycleTime_InMS = (cycleTime_In_MS.InRange(rangeMinimum, rangeMaximum)) ?
                                        cycleTime_In_MS : defaultOneMinuteDelay;


                // An enum's ToString is never empty, so in practice this leaves continueOperation
                // true.
                if (String.IsNullOrEmpty(cmdItem.ToString()))
                    continueOperation = false;

                cmdMnemonic = cmdItem;

                if (notify != null) launchCommandEventHndlr += notify;

                codeLock = new object();
                timerLock = new object();
                UI_Layer.pSerialLineTest = this;
                // The timer starts immediately with a due time of zero, so the first launch can
                // run on a pool thread before the constructor returns; every field it reads is
                // therefore assigned above this line.
                cmdLaunchTimer = new Timer
                (
                    interfaceTwixtCallingConventions, null, initiateSLT_immediately, cycleTime_InMS
                );
            

        }

        /// <summary>
        /// Called by cmdLaunchTimer on a thread pool thread
        /// </summary>
        /// <param name="notused"></param>
        private void interfaceTwixtCallingConventions(Object notused)
        {
            // The mnemonic is read once so that a concurrent newOperationalItem cannot change it
            // partway through one launch.
            var savedCmd = cmdMnemonic;

            // While paused the timer keeps ticking; each tick simply does nothing until operation
            // is resumed.
            if (continueOperation)
            {
                try
                {

                    // A user launch handler takes over completely; when one is attached, neither
                    // event raised by launchNewSLT fires.
                    if (SLT_USER_LaunchHandlerFunction != null)
                    {
                        SLT_USER_LaunchHandlerFunction(savedCmd, EventArgs.Empty);
                        return;
                    }


                    launchNewSLT(savedCmd);
                }


                catch (Exception E)
                {
                    // displaying the error message requires the UI thread, so hand the request over.
                    UI_Layer.p7x00_DLL.events.sequesterMessageDisplayRequest(
                        new Object[]
                {exceptionHdr+E.Message+"\n"+E.StackTrace,SLT_MsgCaption}
                    );

                }
            }



        }

        private void launchNewSLT(Object sender)
        {
            var cmdItem = ((String)sender);
            // codeLock serialises launches with newOperationalItem, so a pause or mnemonic change
            // takes effect between launches, not during one.
            lock (codeLock)
            {


                // Nothing is launched until the DLL layer exists, so early ticks are silently
                // skipped.
                if (UI_Layer.p7x00_DLL != null)
                {

                    if (launchCommandEventHndlr != null)
                        launchCommandEventHndlr(cmdItem, EventArgs.Empty);



                    if (cmdLaunchNotificationEvtHndlr != null)
                        cmdLaunchNotificationEvtHndlr(cmdItem, EventArgs.Empty);
                }

            }


        }


        /// <summary>
        /// a Boolean item pauses or resumes operation, an SLT_Candidate item replaces the mnemonic to execute
        /// </summary>
        /// <param name="trueToContinue_OR_cmdEnum"></param>
        public void newOperationalItem(Object trueToContinue_OR_cmdEnum)
        {

            // A null argument throws here, before the lock is taken.
            System.Type typeOfItem = trueToContinue_OR_cmdEnum.GetType();

            lock (codeLock)
            {
                // The switch is on the runtime type name; a Boolean boxes as "Boolean", and any
                // other type is ignored without error.
                switch (typeOfItem.Name)
                {
                    case "bool":
                    case "Boolean":
                        {
                            continueOperation = (bool)trueToContinue_OR_cmdEnum;
                            break;
                        }

                    case "SLT_Candidate":
                        {
                            cmdMnemonic = trueToContinue_OR_cmdEnum.ToString();
                            break;
                        }


                }

            }

        }
        /// <summary>
        /// Restarts the timer with the given cycle time when it is in range,
        /// otherwise with the current cycle time
        /// </summary>
        /// <param name="OPTIONAL_cycleTime_InMS"></param>
        public void resetSLT_timer(int OPTIONAL_cycleTime_InMS = 0)
        {
            int t;
            // The assignment inside the conditional also stores an in-range value as the new cycle
            // time; the default of 0 is out of range and restarts with the current cycle.
            t = (OPTIONAL_cycleTime_InMS.InRange(rangeMinimum, rangeMaximum)) ?
                   cycleTime_InMS = OPTIONAL_cycleTime_InMS : cycleTime_InMS;


            lock (timerLock)
            {
                if (cmdLaunchTimer != null)
                    cmdLaunchTimer.Change(t, t);

            }


        }

        public void shutdown()
        {

            // cmdLaunchTimer is not set to null, so a second shutdown or a later reset will still
            // act on the disposed timer.
            lock (timerLock)
            {
                if (cmdLaunchTimer != null)
                {
                    // Stopping the timer before disposing keeps further callbacks from being
                    // scheduled; one already running may still complete.
                    cmdLaunchTimer.Change(-1, -1);


                    cmdLaunchTimer.Dispose();

                    if (launchCommandEventHndlr != null)
                        additionalExtensions.Clear(ref launchCommandEventHndlr);

                    if (cmdLaunchNotificationEvtHndlr != null)
                        additionalExtensions.Clear(ref cmdLaunchNotificationEvtHndlr);

                }

            }
        }
        #endregion

    }
}

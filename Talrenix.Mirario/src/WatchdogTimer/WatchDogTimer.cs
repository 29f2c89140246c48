using System;
using System.Linq;
using System.Threading;

namespace TALRENIX.Mirario.WatchdogTimer
{
    /// <summary>
    /// This WatchdogTimer solution provides boilerplate for the following task flow:
    /// 
    /// System ID{ idle }--executes--|
    /// 4    Initiate
    /// 3    Issue and Immediately Go 2 Idle
    /// 2    Maybe Wait for Reply
    /// 1    Acknowledge Wait and Go to idle
    /// 
    /// request identification--req cmd recvd-->response away--response recvd-->idle
    ///                                   |                                   ^
    /// <--could timeout--<watchdog timer>--EXPIRATION EVENT--idle--<--transition from idle is mutex
    /// </summary>
    public class WatchDogTimer
    {

        #region private / internal facility / support

        /// <summary>
        /// Length of the countdown in milliseconds.
        /// </summary>
        internal int idlePeriod { get; private set; }

        /// <summary>
        /// True only when the constructor's range check passed, since that is the only place a
        /// recovery handler is attached.
        /// </summary>
        internal bool constructedProperly { get { return idleStateRecovery != null; } }

        /// <summary>
        /// True while a countdown runs; cleared on expiry and on acknowledgement.
        /// </summary>
        internal bool IsCountingDown { get { return WatchDog != null; } }

        internal bool IsActive { get; private set; }

        private System.Threading.Timer WatchDog;


        private const int TimerMinMS = 50;
        private const int TimerMaxMS = 2147483647;
        private const int Minutes5_InMS = 300000;

        private const bool newState_IDLE = false, attemptingRecoveryFromIdle = true;

        #endregion

        #region Event declarations

        internal delegate void WDT_ExpirationHandler(object sender, WatchDogTimerArgs e);

        private event WDT_ExpirationHandler WatchDogTimerHandler;


        internal delegate void idleRecoveryHandler(object sender, WatchDogTimerArgs e);

        private event idleRecoveryHandler idleStateRecovery;

        #endregion

        /// <summary>
        /// timerDelay must lie between 50 ms and int.MaxValue ms (default 300000 = 5 minutes);
        /// outside that nothing is set and no countdown starts. A null handler is replaced by an
        /// empty default, so expiry never invokes null.
        /// </summary>
        internal WatchDogTimer (
            WDT_ExpirationHandler handler, idleRecoveryHandler idleState, int timerDelay = Minutes5_InMS)
        {
            if (ExtensionsSpace.additionalExtensions.InRange(timerDelay, TimerMinMS, TimerMaxMS))
            {
                idlePeriod = timerDelay;
                WatchDogTimerHandler += handler != null ? handler : default_WDT_Handler;
                IsActive = true;
                idleStateRecovery += idleState != null ? idleState : default_IDLE_Handler;
                newWatchDog();
            }
        }

        private void newWatchDog()
        {
            // One-shot: period -1, so it fires once after idlePeriod and must be rebuilt to run
            // again.
            WatchDog = new Timer(WDT_expiration, null, idlePeriod, -1);
        }

        private void WDT_expiration(object unused)
        {
            Timer dog = Interlocked.Exchange(ref WatchDog, null);
            if (dog == null)
            {
                return;
            }
            dog.Dispose();
            try
            {
                if (WatchDogTimerHandler != null)
                {
                    // IsActive is cleared before the handler runs, and that false is passed as
                    // sender.
                    WatchDogTimerHandler(IsActive = false, new WatchDogTimerArgs(new object[] { this }));
                }
            }
            catch (Exception e)
            {
                // Catching here keeps a handler's exception from escaping the timer's pool thread,
                // which would end the process.
                System.Windows.Forms.MessageBox.Show("An exception was caught in the WDT expiration handler\nIt is likely that the exception was thrown in User's handler\n" + e.Message + "\n" + e.StackTrace); 
            }
        }

        private void default_WDT_Handler(object attemptingRecovery, EventArgs e)
        {
        }

        private void default_IDLE_Handler(object attemptingRecovery, EventArgs e)
        {
        }

        #region "External Interface"

        /// <summary>
        /// Goes "Non-Live" while in endeavor of processing
        /// (stops the WDT counting while remaining prepared to RE-START it)
        /// (leakage of execution against expiration may render the expiration moot,
        /// UNLESS the user makes the WDT handler touch both/either user interface Button(s)
        /// and/or user interface Labels / etc.
        /// </summary>
        /// <param name="reporter"></param>
        public void responseAcknowledgement(object reporter)
        {
            // After expiry IsActive is false, so acknowledging then leaves the already-disposed
            // timer alone.
            if (IsActive)
            {
                Timer dog = Interlocked.Exchange(ref WatchDog, null);
                if (dog != null)
                {
                    dog.Dispose();
                }
            }
            // no else -- user's handler WILL reset WDT as needed
        }
        #endregion
    }



}

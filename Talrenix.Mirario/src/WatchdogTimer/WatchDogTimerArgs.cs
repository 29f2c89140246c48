/*
 * Event data carrying an object array to watchdog timer handlers.
 */
using System;

namespace TALRENIX.Mirario.WatchdogTimer {
    public class WatchDogTimerArgs : EventArgs {
        public Object[] args;

        public WatchDogTimerArgs(Object[] x) {
            // Keeps the caller's array itself, not a copy, and accepts null.
            this.args = x;
        }
    }
}

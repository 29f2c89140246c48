/*
 * Eases a displayed progress value toward a target on each Update call and latches a final success
 * or failure. Callers set targets, then call Update repeatedly; the return value says whether the
 * displayed state changed.
 */
using Talrenix;
using System;

namespace ASX_Programming_Utility.Models
{
    public class SmoothProgress
    {
        public string Status { get; set; }
        public double ProgressTarget { get; set; }
        public bool? SuccessTarget { get; set; }

        public double Progress { get; private set; }
        public bool? Success { get; private set; }
        
        private double lastProgress = 0;

        public bool Update(bool? successTarget) { SuccessTarget = successTarget; return Update(); }
        public bool Update(double progressTarget) { ProgressTarget = progressTarget; return Update(); }
        public bool Update(bool? successTarget, double progressTarget) { SuccessTarget = successTarget; ProgressTarget = progressTarget; return Update(); }

        public bool Update()
        {
            // Clearing SuccessTarget unlatches Success so a finished bar can run again; while
            // Success is set, Update changes nothing and returns false.
            if (SuccessTarget == null) { Success = null; }
            if (Success == null)
            {
                if (SuccessTarget == false)
                {
                    Success = false;
                }
                else if (SuccessTarget == true)
                {
                    // On success the value moves toward 100 and is snapped to exactly 100 at
                    // 99.99, the value ProgrammingViewModel waits for.
                    Progress = Progress.Lerp(100, 1);
                    if (Progress >= 99.99)
                    {
                        Progress = 100;
                        Success = true;
                    }
                }
                else
                {
                    Progress = Progress.Lerp(ProgressTarget, 0.075);
                    // A move under 0.01 since the last recorded value reports no change, so a
                    // settled bar stops triggering redraws.
                    if (Math.Abs(Progress - lastProgress) < 0.01) { return false; }
                    lastProgress = Progress;
                }
                return true;
            }
            return false;
        }

        public void Reset()
        {
            Status = "\n\n\n";
            ProgressTarget = 0;
            SuccessTarget = null;
            Progress = 0;
            Success = null;
            lastProgress = 0;
        }
    }
}

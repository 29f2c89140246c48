/*
 * PipeProgress remembers the last numeric value, drops repeated values, forwards each report to a
 * single handler, and then throws OperationCanceledException if its token has been canceled, which
 * is how Pipeline cancellation reaches running steps. PipeProgressTimer drives a PipeProgress from
 * a timer for steps that cannot measure their own progress.
 */
using System;
using System.Timers;
using System.Threading;
using Timer = System.Timers.Timer;

namespace Talrenix.Pipelines
{
    public class PipeProgress : IProgress<double>
    {
        private readonly Action<(double? value, string message)> handler;
        private readonly Action<double> doubleHandler;
        private readonly Action<string> stringHandler;
        /// <summary>
        /// Pipeline assigns this before a run; left at its default, the token never cancels, so
        /// Report never throws for cancellation.
        /// </summary>
        internal CancellationToken Token { get; set; }
        public double Last { get; set; }

        public PipeProgress(Action<(double? value, string message)> handler = null)
        {
            this.handler = handler;
        }
        public PipeProgress(Action<double> handler, CancellationToken? token = null)
        {
            doubleHandler = handler;
        }
        public PipeProgress(Action<string> handler, CancellationToken? token = null)
        {
            stringHandler = handler;
        }

        public void Report(double value) => Report((value, null));
        public void Report(string message) => Report((null, message));
        public void Report(double value, string message) => Report((value, message));
        /// <summary>
        /// For example, after Report(40) a second Report(40) with no message returns early, while
        /// Report((40, "x")) still goes through. A message-only report passes the remembered Last
        /// as the value to the tuple and double handlers.
        /// </summary>
        public void Report((double? value, string message) value)
        {
            if (value.value.HasValue)
            {
                if (value.value == Last && value.message == null)
                {
                    return;
                }
                else
                {
                    Last = (double)value.value;
                }
            }

            // Each constructor sets only one handler; the tuple handler wins, then the double one,
            // and the string handler is called only when there is a message.
            if (handler != null)
            {
                handler((Last, value.message));
            }
            else if (doubleHandler != null)
            {
                doubleHandler(Last);
            }
            else if (stringHandler != null && value.message != null)
            {
                stringHandler(value.message);
            }

            // This is checked after the handler has run, so the report is delivered even when it
            // then throws; an early return above skips the check.
            Token.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// Helper for calculating progress on a timer
    /// </summary>
    public class PipeProgressTimer : IDisposable
    {
        private readonly PipeProgress progress;
        private readonly Timer timer;
        private readonly double increment;
        private double percent;

        /// <summary>
        /// step is added every interval milliseconds, so step 10 with the default 1000 ms reaches
        /// 100 after ten ticks, about ten seconds.
        /// </summary>
        public PipeProgressTimer(PipeProgress p, double step, double interval = 1000)
        {
            progress = p;
            increment = step;
            timer = new Timer(interval);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }

        /// <summary>
        /// This runs on a timer thread. percent is clamped at 100 and the timer stops there, and if
        /// Report throws, as on cancellation, the timer is stopped before the exception is
        /// rethrown.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            percent += increment;

            if (percent >= 100)
            {
                percent = 100;
                timer.Stop();
            }

            try
            {
                progress.Report(percent);
            }
            catch
            {
                timer.Stop();
                throw;
            }
        }
    }
}

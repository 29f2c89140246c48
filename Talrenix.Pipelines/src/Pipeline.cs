/*
 * Runs an ordered list of steps against a shared context on a dedicated background thread,
 * applying each step's RetryPolicy when it fails and folding per-step progress into one weighted
 * overall percentage. The async Execute resets state, starts the thread and polls until the thread
 * ends. The thread runs the synchronous Execute, which loops over the steps and may move its index
 * backward to retry. Each entry pairs a step with its own PipeProgress, whose Last value
 * CalculateProgress reads. Because Pipeline is itself an IPipeAction<T>, pipelines nest: the outer
 * loop resets and links an inner pipeline before running it like any other step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Talrenix.Pipelines
{
    /// <summary>
    /// Inheriting List lets steps be added, inserted and indexed directly, and each element keeps
    /// the step together with the reporter that receives its progress.
    /// </summary>
    public class Pipeline<T> : List<(IPipeAction<T> action, PipeProgress progress)>, IPipeAction<T>
        where T : new()
    {
        private Thread thread;
        private CancellationTokenSource cts;
        /// <summary>
        /// This is the sum of step weights; Reset recomputes it and CalculateProgress divides by
        /// it.
        /// </summary>
        private double totalWeight;

        public int ID { get; }
        public string Name { get; }
        public RetryPolicy Policy { get; }
        public int Retries { get; }
        public double Weight { get; }

        public int Attempt {get;set;}
        public PipeActionState State {get;set;}
        /// <summary>
        /// Milliseconds the pipeline thread sleeps before a Retry, GoBack or GoToStart.
        /// </summary>
        public int RetryDelay { get; set; } = 3000;

        private readonly PipeCanExecute<T> canExecute;
        private readonly PipeOnError<T> onError;

        /// <summary>
        /// The defaults are the Retry policy with two retries, which apply when this pipeline is
        /// itself nested as a step.
        /// </summary>
        public Pipeline(string name, PipeCanExecute<T> canExecute, PipeOnError<T> onError, RetryPolicy policy = RetryPolicy.Retry, int retries = 2, double weight = 1)
        {
            ID = GetHashCode();
            Name = name;
            this.canExecute = canExecute;
            this.onError = onError;
            Policy = policy;
            Retries = retries;
            Weight = weight;
            cts = new CancellationTokenSource();
        }
        public Pipeline(string name, PipeCanExecute<T> canExecute, RetryPolicy policy = RetryPolicy.Retry, int retries = 2, double weight = 1) : this(name, canExecute, null, policy, retries, weight) { }
        public Pipeline(string name, PipeOnError<T> onError, RetryPolicy policy = RetryPolicy.Retry, int retries = 2, double weight = 1) : this(name, null, onError, policy, retries, weight) { }
        public Pipeline(string name, RetryPolicy policy = RetryPolicy.Retry, int retries = 2, double weight = 1) : this(name, null, null, policy, retries, weight) { }

        /// <summary>
        /// A missing reporter is replaced by an empty one, so Reset and CalculateProgress can
        /// always read Last.
        /// </summary>
        public void Add(IPipeAction<T> action, PipeProgress progress = null)
        {
            if (progress == null)
            {
                progress = new PipeProgress();
            }

            Add((action, progress));
        }
        public void Add(IPipeAction<T> action, Action<double> handler) => Add(action, new PipeProgress(handler));
        public void Add(IPipeAction<T> action, Action<string> handler) => Add(action, new PipeProgress(handler));
        public void Add(IPipeAction<T> action, Action<(double? value, string message)> handler) => Add(action, new PipeProgress(handler));
        public void Insert(int index, IPipeAction<T> action, PipeProgress progress = null)
        {
            if (progress == null)
            {
                progress = new PipeProgress();
            }

            Insert(index, (action, progress));
        }
        public void Insert(int index, IPipeAction<T> action, Action<double> handler) => Insert(index, action, new PipeProgress(handler));
        public void Insert(int index, IPipeAction<T> action, Action<string> handler) => Insert(index, action, new PipeProgress(handler));
        public void Insert(int index, IPipeAction<T> action, Action<(double? value, string message)> handler) => Insert(index, action, new PipeProgress(handler));

        public async Task<bool> Execute(T context, Action<double> handler) => await Execute(context, new PipeProgress(handler)).ConfigureAwait(false);
        public async Task<bool> Execute(T context, Action<string> handler) => await Execute(context, new PipeProgress(handler)).ConfigureAwait(false);
        public async Task<bool> Execute(T context, Action<(double? value, string message)> handler) => await Execute(context, new PipeProgress(handler)).ConfigureAwait(false);

        /// <summary>
        /// Each call starts from a fresh cancellation source and cleared step states, and a null
        /// context is replaced with new T(). The context is captured by value into the thread, so
        /// changes to a struct stay inside the run while a class instance is shared. The method
        /// returns true only when the thread ended with State Finished.
        /// </summary>
        public async Task<bool> Execute(T context = default, PipeProgress progress = null)
        {
            Reset();

            if (context == null)
            {
                context = new T();
            }

            if (progress == null)
            {
                progress = new PipeProgress();
            }

            progress.Token = cts.Token;

            thread = new Thread(() => ExecuteThread(context, progress)){Name = $"Pipeline->{Name}", IsBackground = true};
            thread.Start();

            // This polls every 500 ms instead of blocking, so an awaiting caller does not tie up a
            // thread.
            while (thread.IsAlive)
            {
                await Task.Delay(500).ConfigureAwait(false);
            }

            if (thread.IsAlive)
            {
                thread.Join(5000);
            }

            return State == PipeActionState.Finished;
        }
        /// <summary>
        /// The outcome is mapped to State: PipelineException and other exceptions give Error, and
        /// cancellation gives Canceled. The failure message and OnError are attempted, and any
        /// exception from them is swallowed so the thread always ends.
        /// </summary>
        private void ExecuteThread(T context, PipeProgress progress)
        {
            try
            {
                State = PipeActionState.Executing;
                Execute(ref context, progress);
                State = PipeActionState.Finished;
            }
            catch (PipelineException e)
            {
                State = PipeActionState.Error;
                try
                {
                    progress.Report("\n" + Name + " Failed");
                    OnError(ref context, e);
                }
                catch { }
            }
            catch (Exception e) when (e is ThreadAbortException || e is OperationCanceledException)
            {
                State = PipeActionState.Canceled;

                try
                {
                    progress.Report("\n" + Name + " Canceled");
                }
                catch { }//Progress was canceled too

                try
                {
                    OnError(ref context, e);
                }
                catch { }
            }
            catch (Exception ex)
            {
                State = PipeActionState.Error;
                try
                {
                    progress.Report("\n" + Name + " Exception: " + ex.Message);
                    OnError(ref context, ex);
                }
                catch { }
            }
        }
        /// <summary>
        /// Cancellation takes effect the next time a step reports through a reporter whose Token
        /// comes from this source.
        /// </summary>
        public void Cancel()
        {
            cts.Cancel();
        }
        /// <summary>
        /// This replaces the source with one linked to the parent's token, so canceling either side
        /// cancels it.
        /// </summary>
        private void Link(CancellationToken token)
        {
            cts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token);
        }
        /// <summary>
        /// This recurses into nested pipelines and reports 0 to each step's reporter; that report
        /// is dropped when the reporter's Last is already 0.
        /// </summary>
        private void Reset()
        {
            cts = new CancellationTokenSource();
            totalWeight = 0;
            State = PipeActionState.NotStarted;
            foreach (var (action, progress) in this)
            {
                action.Attempt = 0;
                action.State = PipeActionState.NotStarted;
                totalWeight += action.Weight;

                if(action is Pipeline<T> p)
                {
                    p.Reset();
                }

                progress.Report(0);
            }
        }

        /// <summary>
        /// This is the weighted mean of each step's last value; for example, weights 1 and 3 with
        /// steps at 100 and 50 give 100*1/4 + 50*3/4 = 62.5.
        /// </summary>
        private double CalculateProgress()
        {
            double sum = 0;
            foreach (var (action, progress) in this)
            {
                sum += progress.Last * action.Weight / totalWeight;
            }
            return sum;
        }

        private static readonly string INDENT = new string(' ', 4);

        public bool CanExecute(ref T context) => canExecute == null || canExecute(ref context);
        public void OnError(ref T context, Exception ex) => onError?.Invoke(ref context, ex);

        /// <summary>
        /// This runs on the pipeline thread, with i as the cursor: a success moves on to i+1, while
        /// Retry, GoBack and GoToStart rewrite i before the loop's increment.
        /// </summary>
        public void Execute(ref T context, PipeProgress mainProgress)
        {
            mainProgress.Report(0);

            for (int i = 0; i < Count; i++)
            {
                var (action, actionProgress) = this[i];

                // A nested pipeline gets fresh state and a source linked to this run's token
                // before it runs.
                if (action is Pipeline<T> p)
                {
                    p.Reset();
                    p.Link(mainProgress.Token);
                }

                // This wrapper is handed to the step. A value update goes to the step's own
                // reporter and then becomes the recomputed overall percentage, and a message is
                // indented and forwarded. Reporting to mainProgress inside it is where
                // cancellation is raised into the step.
                var progress = new PipeProgress(value =>
                {
                    actionProgress.Report(value);
                    (double? value, string message) mainValue = (null, null);

                    if (value.value.HasValue)
                    {
                        mainValue.value = CalculateProgress();
                    }

                    if (value.message != null)
                    {
                        mainValue.message = INDENT + value.message;
                    }

                    mainProgress.Report(mainValue);
                });

                mainProgress.Report(action.Name ?? "");
                // The attempt is counted before CanExecute, so a step that cannot run also uses up
                // an attempt.
                action.Attempt++;

                var success = false;
                try
                {
                    // An exception from CanExecute leaves success false, so it is treated like a
                    // refusal.
                    success = action.CanExecute(ref context);
                }
                catch (Exception ex)
                {
                    progress.Report("CanExecute Exception: " + ex.Message);
                }

                if (success)
                {
                    try
                    {
                        action.State = PipeActionState.Executing;
                        action.Execute(ref context, progress);
                        action.State = PipeActionState.Finished;
                        // A success clears the attempt count, so a later loop back to this step
                        // starts its retries over.
                        action.Attempt = 0;
                        progress.Report(100);
                        continue;
                    }
                    catch (OperationCanceledException)
                    {
                        action.State = PipeActionState.Canceled;
                        throw;
                    }
                    catch (Exception ex)
                    {
                        action.State = PipeActionState.Error;

                        progress.Report("Exception: " + ex.Message);

                        try
                        {
                            action.OnError(ref context, ex);
                        }
                        catch (Exception e)
                        {
                            progress.Report("OnError Exception: " + e.Message);
                        }
                    }
                }
                else if (action.Policy == RetryPolicy.Continue)
                {
                    action.Attempt = 0;
                    action.State = PipeActionState.Skipped;
                    progress.Report("Warning: Can't execute. Skipping...");
                }
                else
                {
                    progress.Report("Error: Can't execute");
                }

                // Only Retry, GoBack and GoToStart are limited here; with Retries 2, attempts 1
                // and 2 get a retry, and the third failure has Attempt 3 > 2 and throws.
                if (action.Policy != RetryPolicy.None && action.Policy != RetryPolicy.Continue && action.Attempt > action.Retries)
                {
                    throw new PipelineException("Error: Retries exceeded");
                }

                switch (action.Policy)
                {
                    case RetryPolicy.Retry:
                        progress.Report("Retrying...");
                        i--;
                        break;
                    case RetryPolicy.GoBack:
                        progress.Report("Going back...");
                        action.State = PipeActionState.AwaitingRetry;
                        // i - 2 plus the loop increment reruns the previous step, while at the
                        // first step -1 reruns step 0 itself.
                        i = i == 0 ? -1 : i - 2;
                        break;
                    case RetryPolicy.GoToStart:
                        progress.Report("Going to start...");
                        action.State = PipeActionState.AwaitingRetry;
                        // After the increment the loop restarts at step 0, so steps that already
                        // finished run again.
                        i = -1;
                        break;
                    case RetryPolicy.Continue:
                        progress.Report("Continuing...");
                        action.State = PipeActionState.Error;
                        // This moves on to the next step without the retry delay.
                        continue;
                    case RetryPolicy.None:
                    default:
                        // None stops the run, and ExecuteThread records this as Error.
                        throw new PipelineException("Failed");
                }

                // This resets the step's progress to 0 before the delay, so the overall percentage
                // drops back.
                progress.Report(0);
                Thread.Sleep(RetryDelay);
            }

            mainProgress.Report(100);
        }
    }
}

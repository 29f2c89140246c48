/*
 * Wraps caller-supplied delegates as one pipeline step, along with the retry policy, retry limit
 * and progress weight that Pipeline reads when it runs the step. Pipeline calls CanExecute first,
 * then Execute with a progress reporter, and calls OnError when Execute throws. Attempt and State
 * are written by Pipeline during a run, not by the step itself. IPipeAction<T> is the contract
 * shared by these steps and by Pipeline, which lets a whole pipeline be nested as a step of
 * another. The context is passed by ref, so a struct T can be changed in place by each delegate.
 */
namespace Talrenix.Pipelines
{
    /// <summary>
    /// Returning false means the step is not run, and Pipeline then handles it under the step's
    /// RetryPolicy as it would a failure.
    /// </summary>
    public delegate bool PipeCanExecute<T>(ref T context);
    public delegate void PipeExecute<T>(ref T context, PipeProgress progress);
    public delegate void PipeOnError<T>(ref T context, System.Exception ex);
    public class PipeAction<T> : IPipeAction<T>
    {
        /// <summary>
        /// These delegate fields share names with the interface methods, so those methods are
        /// implemented explicitly below and can only be reached through IPipeAction&lt;T&gt;.
        /// </summary>
        private readonly PipeCanExecute<T> CanExecute;
        private readonly PipeExecute<T> Execute;
        private readonly PipeOnError<T> OnError;

        public int ID { get; }
        public string Name { get; }
        public RetryPolicy Policy { get; }
        public int Retries { get; }
        public double Weight { get; }

        /// <summary>
        /// Pipeline resets this to 0 before a run, increments it before each CanExecute and clears
        /// it after a success.
        /// </summary>
        public int Attempt {get;set;}
        public PipeActionState State {get;set;}

        /// <summary>
        /// Every other overload chains to this constructor, and its default of two retries differs
        /// from the overloads, which default to one.
        /// </summary>
        public PipeAction(string name, PipeCanExecute<T> canExecute, PipeExecute<T> execute, PipeOnError<T> onError, RetryPolicy policy = RetryPolicy.None, int retries = 2, double weight = 1)
        {
            // ID is the default hash code, taken once at construction, and nothing here checks it
            // for uniqueness.
            ID = GetHashCode();
            // A null name becomes empty, so Name is never null for this class.
            Name = name ?? string.Empty;
            CanExecute = canExecute;
            Execute = execute;
            OnError = onError;
            Policy = policy;
            Retries = retries;
            Weight = weight;
        }
        //================================================================================
        //================================================================================
        public PipeAction(string name, PipeExecute<T> execute, RetryPolicy policy = RetryPolicy.None, int retries = 1, double weight = 1)
            : this(name, null, execute, null, policy, retries, weight) { }
        /// <summary>
        /// Overloads that omit a delegate pass null for it, so a missing canExecute means the step
        /// always runs and a missing onError is ignored.
        /// </summary>
        public PipeAction(string name, PipeCanExecute<T> canExecute, PipeExecute<T> execute, RetryPolicy policy = RetryPolicy.None, int retries = 1, double weight = 1)
            : this(name, canExecute, execute, null, policy, retries, weight) { }
        public PipeAction(string name, PipeExecute<T> execute, PipeOnError<T> onError, RetryPolicy policy = RetryPolicy.None, int retries = 1, double weight = 1)
            : this(name, null, execute, onError, policy, retries, weight) { }
       //--------------------------------------------------------------------------------
        public PipeAction(PipeExecute<T> execute, RetryPolicy policy = RetryPolicy.None, int retries = 1, double weight = 1)
            : this(null, null, execute, null, policy, retries, weight) { }
        public PipeAction(PipeCanExecute<T> canExecute, PipeExecute<T> execute, RetryPolicy policy = RetryPolicy.None, int retries = 1, double weight = 1)
            : this(null, canExecute, execute, null, policy, retries, weight) { }
        public PipeAction(PipeExecute<T> execute, PipeOnError<T> onError, RetryPolicy policy = RetryPolicy.None, int retries = 1, double weight = 1)
            : this(null, null, execute, onError, policy, retries, weight) { }
        //================================================================================
        //================================================================================
        public PipeAction(string name, PipeExecute<T> execute, double weight)
            : this(name, null, execute, null, RetryPolicy.None, 0, weight) { }
        /// <summary>
        /// The weight-only overloads fix the policy to None and retries to 0, so a failure or a
        /// false CanExecute stops the enclosing Pipeline with a PipelineException.
        /// </summary>
        public PipeAction(string name, PipeCanExecute<T> canExecute, PipeExecute<T> execute, double weight)
            : this(name, canExecute, execute, null, RetryPolicy.None, 0, weight) { }
        public PipeAction(string name, PipeExecute<T> execute, PipeOnError<T> onError, double weight)
            : this(name, null, execute, onError, RetryPolicy.None, 0, weight) { }
       //--------------------------------------------------------------------------------
        public PipeAction(PipeExecute<T> execute, double weight)
            : this(null, null, execute, null, RetryPolicy.None, 0, weight) { }
        public PipeAction(PipeCanExecute<T> canExecute, PipeExecute<T> execute, double weight)
            : this(null, canExecute, execute, null, RetryPolicy.None, 0, weight) { }
        public PipeAction(PipeExecute<T> execute, PipeOnError<T> onError, double weight)
            : this(null, null, execute, onError, RetryPolicy.None, 0, weight) { }

        /// <summary>
        /// With no CanExecute delegate, the step is always allowed to run.
        /// </summary>
        bool IPipeAction<T>.CanExecute(ref T context) => CanExecute == null || CanExecute(ref context);
        void IPipeAction<T>.Execute(ref T context, PipeProgress progress) => Execute(ref context, progress);
        void IPipeAction<T>.OnError(ref T context, System.Exception ex)
        {
            if (OnError != null)
            {
                OnError(ref context, ex);
            }
        }
    }
    //====================================================================================
    //====================================================================================
    public interface IPipeAction<T>
    {
        /// <summary>
        /// Pipeline reads these: Weight scales the step's share of overall progress, and Policy
        /// together with Retries decides what happens after a failure.
        /// </summary>
        int ID { get; }
        string Name { get; }
        RetryPolicy Policy { get; }
        int Retries { get; }
        double Weight { get; }

        /// <summary>
        /// The running Pipeline sets these, so implementations need writable storage.
        /// </summary>
        int Attempt {get;set;}
        PipeActionState State {get;set;}

        bool CanExecute(ref T context);
        void Execute(ref T context, PipeProgress progress);
        void OnError(ref T context, System.Exception ex);
    }
}

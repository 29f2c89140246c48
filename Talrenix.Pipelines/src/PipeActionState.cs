/*
 * Lifecycle states that Pipeline assigns to each step and to itself.
 */
namespace Talrenix.Pipelines
{
    public enum PipeActionState
    {
        NotStarted,
        Executing,
        Finished,
        AwaitingRetry,
        Skipped,
        Canceled,
        Error
    }
}

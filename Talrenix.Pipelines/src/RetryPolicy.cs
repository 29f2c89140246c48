namespace Talrenix.Pipelines
{
    /// <summary>
    /// Retry policy indicating how to deal with execution exception
    /// </summary>
    public enum RetryPolicy
    {
        /// <summary>No retry, throw an exception</summary>
        None,

        /// <summary>Simple retry of this step</summary>
        Retry,

        /// <summary>Go back to the previous step, and retry that step and this one</summary>
        GoBack,

        /// <summary>Go all the way back to the start</summary>
        GoToStart,

        /// <summary>Don't retry, continue onto the next step</summary>
        Continue
    }
}

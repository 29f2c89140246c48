namespace Talrenix.Pipelines
{
    /// <summary>
    /// Exception indicating the issue is not recoverable, and the pipline should terminate
    /// </summary>
    public class PipelineException : System.Exception
    {
        public PipelineException() { }
        public PipelineException(string message) : base(message) { }
    }
}

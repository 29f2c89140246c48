namespace ASX_Programming_Utility.Views
{
    /// <summary>
    /// Defines Tags matching a specific TransitionPage
    /// in all TransitionControl views.
    /// </summary>
    public enum Page
    {
        /// <summary>
        /// Values are used as page Tags, which LookupPage matches by value through object.Equals.
        /// </summary>
        Loading,
        Connect,
        SelectDevice,
        SelectConfig,
        CustomerSetup,
        SerialNumber,
        Program,
        Success,
        Failure
    };
}

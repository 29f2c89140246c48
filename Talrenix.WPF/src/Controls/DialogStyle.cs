/*
 * Lists the dialog layouts, from no buttons through confirm-and-cancel, including custom,
 * busy-indicator, error and warning kinds.
 */
namespace Talrenix.WPF.Controls
{
    public enum DialogStyle
    {
        None,
        Okay,
        OkayCancel,
        OkayRetry,
        YesNo,
        YesNoCancel,
        AgreeDisagree,
        Custom,
        Cancel,
        Message,
        BusyIndicator,
        Error,
        Warning,
        ConfirmCancel
    }
}

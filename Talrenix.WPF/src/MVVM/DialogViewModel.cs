namespace Talrenix.WPF.MVVM
{
    /// <summary>
    /// Base of the view models set as a Talrenix.WPF.Controls.Dialog's DataContext; the dialog
    /// calls OnLoad when it is shown and OnClose with its result when it closes.
    /// </summary>
    public abstract class DialogViewModel : Observable
    {
        public virtual void OnLoad()
        {
        }

        public virtual void OnClose(bool? result)
        {
        }
    }
}

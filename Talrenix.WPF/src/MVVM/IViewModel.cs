using System.ComponentModel;

namespace Talrenix.WPF.MVVM
{
    /// <summary>
    /// Interfaces that provide built-in protocol extensions for view models
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Called when the associated view has loaded.
        /// </summary>
        void OnLoad();
        /// <summary>
        /// Setting e.Cancel lets the view model keep the view open.
        /// </summary>
        void OnClosing(CancelEventArgs e);
        void OnClose();
    }
}

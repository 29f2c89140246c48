using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Talrenix.WPF.Controls;

namespace Talrenix.WPF.Framework
{
    /// <summary>
    /// Represents a factory used to manage multiple dialogs at a window level.
    /// </summary>
    public static class DialogManager
    {
        /// <summary>
        /// Entries are held strongly until UnRegister, and keys are compared with the view model's
        /// own Equals.
        /// </summary>
        private static readonly Dictionary<object, Controls.Window> _windows = new Dictionary<object, Controls.Window>();
        private static readonly Dictionary<object, List<object>> _subviewmodels = new Dictionary<object, List<object>>();
        
        /// <summary>
        /// Registers the specified view-model to place its dialogs in the specified window.
        /// </summary>
        /// <param name="viewmodel">Any arbitrary non-null object.</param>
        /// <param name="window">The <see cref="Controls.Window" /> to host the dialogs.</param>
        internal static void Register(object viewmodel, Controls.Window window)
        {
            // The first registration wins, and later calls for the same view model are ignored
            // without error.
            if (!_windows.ContainsKey(viewmodel))
            {
                _windows.Add(viewmodel, window);
            }
        }
        internal static void UnRegister(object viewmodel)
        {
            if (_windows.ContainsKey(viewmodel))
            {
                _windows.Remove(viewmodel);
                if (_subviewmodels.ContainsKey(viewmodel))
                {
                    // UnRegisterSubViewModel removes items from this same list and may delete its
                    // dictionary entry, so the loop must run over a copy.
                    var collection = _subviewmodels[viewmodel].ToArray();
                    foreach (var item in collection) // without ToArray here, we succeed in UnRegister and then fail on RemoveRange, crash, yawn
                    {
                        // This recurses through UnRegister, so nested sub-view-models are removed
                        // as well.
                        UnRegisterSubViewModel(viewmodel, item);
                    }
                }
            }
        }
        /// <summary>
        /// Registers the specified sub-view-model to the window of the parent view-model.
        /// </summary>
        /// <param name="viewmodel">The parent view-model.</param>
        /// <param name="subViewmodel">Any arbitrary non-null object.</param>
        public static void RegisterSubViewModel(object viewmodel, object subViewmodel)
        {
            if (!_windows.ContainsKey(viewmodel))
            {
                throw new ArgumentException("ViewModel is not registered!");
            }
            // Duplicate sub-view-models throw here, unlike Register, which ignores duplicates.
            if (_subviewmodels.ContainsKey(viewmodel) && _subviewmodels[viewmodel].Contains(subViewmodel))
            {
                throw new ArgumentException("Sub-ViewModel is already registered!");
            }
            if (!_subviewmodels.ContainsKey(viewmodel))
            {
                _subviewmodels.Add(viewmodel, new List<object>());
            }
            _subviewmodels[viewmodel].Add(subViewmodel);
            // A sub-view-model that already has its own window keeps it, because Register ignores
            // keys already present.
            Register(subViewmodel, _windows[viewmodel]);
        }
        public static void UnRegisterSubViewModel(object viewmodel, object subViewmodel)
        {
            if (!_subviewmodels.ContainsKey(viewmodel))
            {
                throw new ArgumentException("ViewModel is not registered!");
            }
            if (!_subviewmodels[viewmodel].Contains(subViewmodel))
            {
                throw new ArgumentException("Sub-ViewModel is not registered!");
            }
            _subviewmodels[viewmodel].Remove(subViewmodel);
            // The empty list is dropped so that a later unregister of this parent throws "not
            // registered".
            if (_subviewmodels[viewmodel].Count == 0)
            {
                _subviewmodels.Remove(viewmodel);
            }
            // The sub-view-model's window entry and its own sub-view-models are released too.
            UnRegister(subViewmodel);
        }
        /// <summary>
        /// Enqueues the specified dialog for display in the overlay of the registered window of the specified view-model.
        /// </summary>
        /// <param name="sender">The view-model.</param>
        /// <param name="dialog">The <see cref="Dialog" /> to show.</param>
        public static void Show(object sender, Dialog dialog)
        {
            // The indexer throws KeyNotFoundException when the sender has no registered window.
            _windows[sender].EnqueueDialog(dialog);
        }
        public async static Task<bool?> ShowDialog(object sender, Dialog dialog)
        {
            _windows[sender].EnqueueDialog(dialog);
            // This completes only when the dialog closes; after that the dialog's Result holds the
            // outcome.
            await dialog.Task;
            return dialog.Result;
        }
        /// <summary>
        /// Enqueues the specified content for display in the overlay of the registered window of the specified view-model.
        /// </summary>
        /// <param name="sender">The view-model.</param>
        /// <param name="message">The content to present in the dialog message area. (Use <see cref="System.Windows.Documents.Run"/>|<see cref="System.Windows.Documents.Span"/> for rich text.)</param>
        /// <param name="title">The text to use for the dialog title, or Application.Title if not specified.</param>
        /// <param name="style">The style to show the dialog, i.e. the dialog buttons.</param>
        /// <param name="cancelable">A flag whether the message allows the user to cancel the window using the escape key.</param>
        public static void Show(object sender, string message, string title = null, DialogStyle style = DialogStyle.Okay, bool cancelable = false)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = About.Title;
            }
            Show(sender, new Dialog { DialogStyle = style, Title = title, Content = message, IsCancelable = cancelable });
        }
        public static async Task<bool?> ShowDialog(object sender, string message, string title = null, DialogStyle style = DialogStyle.Okay, bool cancelable = false)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = About.Title;
            }
            return await ShowDialog(sender, new Dialog { DialogStyle = style, Title = title, Content = message, IsCancelable = cancelable });
        }

        public static void Show(System.Windows.Window window, Dialog dialog)
        {
            new DialogWindow(dialog) { Owner = window }.Show();
        }
        public static void ShowDialog(System.Windows.Window window, Dialog dialog)
        {
            new DialogWindow(dialog) { Owner = window }.ShowDialog();
        }
        // fallback
        public static void Show(Dialog dialog)
        {
            // Without a running application the window has no owner.
            new DialogWindow(dialog) { Owner = Application.Current?.MainWindow }.Show();
        }
        public static bool? ShowDialog(Dialog dialog)
        {
            return new DialogWindow(dialog) { Owner = Application.Current?.MainWindow }.ShowDialog();
        }
        // fallback
        public static void Show(string message, string title = null, DialogStyle style = DialogStyle.Okay)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = About.Title;
            }
            if (Application.Current != null)
            {
                // InvokeAsync lets this be called from any thread and returns before the dialog is
                // shown.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Show(new Dialog { DialogStyle = style, Title = title, Content = message, IsCancelable = true });
                });
            }
            else
            {
                // With no WPF application running, a plain MessageBox is used instead.
                Fallback(message, title, style);
            }
        }
        public static bool? ShowDialog(string message, string title = null, DialogStyle style = DialogStyle.Okay)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = About.Title;
            }
            bool? dialogresult = null;
            if (Application.Current != null)
            {
                // Invoke blocks the calling thread until the modal dialog closes, so the captured
                // result is set before the return.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    dialogresult = ShowDialog(new Dialog { DialogStyle = style, Title = title, Content = message, IsCancelable = true });
                });
            }
            else
            {
                dialogresult = Fallback(message, title, style);
            }

            return dialogresult;
        }
        private static bool? Fallback(string message, string title, DialogStyle style)
        {
            // Styles without an exact MessageBox match fall back to the nearest button set;
            // AgreeDisagree shows Yes and No.
            MessageBoxButton b;
            switch (style)
            {
                case DialogStyle.Okay:
                    b = MessageBoxButton.OK;
                    break;
                case DialogStyle.OkayCancel:
                case DialogStyle.Warning:
                case DialogStyle.ConfirmCancel:
                    b = MessageBoxButton.OKCancel;
                    break;
                case DialogStyle.YesNo:
                case DialogStyle.AgreeDisagree:
                    b = MessageBoxButton.YesNo;
                    break;
                case DialogStyle.YesNoCancel:
                    b = MessageBoxButton.YesNoCancel;
                    break;
                default:
                    b = MessageBoxButton.OK;
                    break;
            }
            var r = MessageBox.Show(message, title, b);
            switch (r)
            {
                case MessageBoxResult.None:
                    return null;
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.Cancel:
                    // For the OK/Cancel styles, Cancel means false. For YesNoCancel it means null,
                    // so it stays distinct from No.
                    if (style == DialogStyle.OkayCancel || style == DialogStyle.Warning || style == DialogStyle.ConfirmCancel)
                    {
                        return false;
                    }
                    return null;
                case MessageBoxResult.No:
                    return false;
                default:
                    // Any other result counts as confirmation.
                    return true;
            }
        }
    }
}

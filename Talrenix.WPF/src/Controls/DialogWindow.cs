using System;
using System.Windows;

namespace Talrenix.WPF.Controls
{
    /// <summary>
    /// A window that hosts one Dialog and closes with it.
    /// </summary>
    public class DialogWindow : System.Windows.Window
    {
        private readonly Dialog _dialog;
        private bool _closed;

        static DialogWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        public DialogWindow(Dialog dialog)
        {
            _dialog = dialog;
            Content = dialog;
            Title = dialog.Title;
            dialog.Open();
            dialog.Closed += (s, e) =>
            {
                if (!_closed)
                {
                    Close();
                }
            };
        }

        /// <summary>
        /// Shows the window modally and returns the dialog's result.
        /// </summary>
        public new bool? ShowDialog()
        {
            base.ShowDialog();
            return _dialog.Result;
        }

        /// <summary>
        /// Closing the window itself closes the dialog with a null result. When the dialog's own
        /// close closed the window, it is no longer open, and its result stays.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            base.OnClosed(e);
            if (_dialog.IsOpen)
            {
                _dialog.Close();
            }
        }
    }
}

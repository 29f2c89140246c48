using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;

namespace Talrenix.WPF.Controls
{
    /// <summary>
    /// Base of the program windows. It brings in the theme resources, registers its DataContext
    /// with DialogManager, shows queued dialogs one at a time in its overlay, and calls the view
    /// model's OnLoad, OnClosing and OnClose.
    /// </summary>
    public class Window : System.Windows.Window
    {
        private static readonly DependencyPropertyKey ActiveDialogPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ActiveDialog), typeof(Dialog), typeof(Window), new PropertyMetadata(null));
        public static readonly DependencyProperty ActiveDialogProperty = ActiveDialogPropertyKey.DependencyProperty;

        private readonly Queue<Dialog> _dialogs = new Queue<Dialog>();

        static Window()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(typeof(Window)));
        }

        public Window()
        {
            var app = Application.Current;
            if (app != null)
            {
                ThemeManager.Initialize();
                if (!app.Resources.MergedDictionaries.Contains(ThemeManager.Resources))
                {
                    app.Resources.MergedDictionaries.Add(ThemeManager.Resources);
                }
            }
            DataContextChanged += (s, e) =>
            {
                if (e.OldValue != null)
                {
                    DialogManager.UnRegister(e.OldValue);
                }
                if (e.NewValue != null)
                {
                    DialogManager.Register(e.NewValue, this);
                }
            };
            Loaded += (s, e) => (DataContext as IViewModel)?.OnLoad();
        }

        /// <summary>
        /// The dialog shown in the overlay, or null when none is.
        /// </summary>
        public Dialog ActiveDialog
        {
            get => (Dialog)GetValue(ActiveDialogProperty);
            private set => SetValue(ActiveDialogPropertyKey, value);
        }

        /// <summary>
        /// Queues the dialog; it is shown once the dialogs before it have closed.
        /// </summary>
        public void EnqueueDialog(Dialog dialog)
        {
            dialog.Open();
            dialog.Closed += Dialog_Closed;
            _dialogs.Enqueue(dialog);
            if (ActiveDialog == null)
            {
                ShowNextDialog();
            }
        }

        private void Dialog_Closed(object sender, System.EventArgs e)
        {
            ((Dialog)sender).Closed -= Dialog_Closed;
            if (sender == ActiveDialog)
            {
                ShowNextDialog();
            }
        }

        /// <summary>
        /// Dialogs closed while still queued are skipped.
        /// </summary>
        private void ShowNextDialog()
        {
            Dialog next = null;
            while (next == null && _dialogs.Count > 0)
            {
                next = _dialogs.Dequeue();
                if (!next.IsOpen)
                {
                    next = null;
                }
            }
            ActiveDialog = next;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            (DataContext as IViewModel)?.OnClosing(e);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            if (DataContext != null)
            {
                (DataContext as IViewModel)?.OnClose();
                DialogManager.UnRegister(DataContext);
            }
        }
    }
}

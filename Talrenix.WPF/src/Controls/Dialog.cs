using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talrenix.WPF.MVVM;

namespace Talrenix.WPF.Controls
{
    /// <summary>
    /// A dialog shown in a Window's overlay or in a DialogWindow. Its buttons follow DialogStyle:
    /// button one closes it with true, button two with false and button three with null.
    /// </summary>
    [TemplatePart(Name = "PART_ButtonOne", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonTwo", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonThree", Type = typeof(Button))]
    public class Dialog : ContentControl
    {
        /// <summary>
        /// Button texts of each style, in the order one (true), two (false), three (null); null
        /// hides the button.
        /// </summary>
        private static readonly Dictionary<DialogStyle, string[]> ButtonTexts = new Dictionary<DialogStyle, string[]>
        {
            { DialogStyle.Okay, new[] { "OK" } },
            { DialogStyle.OkayCancel, new[] { "OK", "CANCEL" } },
            { DialogStyle.OkayRetry, new[] { "OK", "RETRY" } },
            { DialogStyle.YesNo, new[] { "YES", "NO" } },
            { DialogStyle.YesNoCancel, new[] { "YES", "NO", "CANCEL" } },
            { DialogStyle.AgreeDisagree, new[] { "AGREE", "DISAGREE" } },
            { DialogStyle.Cancel, new[] { null, "CANCEL" } },
            { DialogStyle.Error, new[] { "OK" } },
            { DialogStyle.Warning, new[] { "OK", "CANCEL" } },
            { DialogStyle.ConfirmCancel, new[] { "CONFIRM", "CANCEL" } },
        };
        private static readonly bool?[] ButtonResults = { true, false, null };

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Dialog));
        public static readonly DependencyProperty DialogStyleProperty =
            DependencyProperty.Register(nameof(DialogStyle), typeof(DialogStyle), typeof(Dialog),
                new PropertyMetadata(DialogStyle.Okay, (d, e) => ((Dialog)d).UpdateButtons()));
        public static readonly DependencyProperty IsProgressProperty =
            DependencyProperty.Register(nameof(IsProgress), typeof(bool), typeof(Dialog));
        public static readonly DependencyProperty ButtonOneProperty =
            DependencyProperty.Register(nameof(ButtonOne), typeof(string), typeof(Dialog),
                new PropertyMetadata(null, (d, e) => ((Dialog)d).UpdateButtons()));

        private readonly TaskCompletionSource<bool?> _closed = new TaskCompletionSource<bool?>();
        private Button[] _buttons = new Button[0];
        private volatile bool _isOpen;

        static Dialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Dialog), new FrameworkPropertyMetadata(typeof(Dialog)));
        }

        public Dialog()
        {
            Loaded += (s, e) =>
            {
                (DataContext as DialogViewModel)?.OnLoad();
                Focus();
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public DialogStyle DialogStyle
        {
            get => (DialogStyle)GetValue(DialogStyleProperty);
            set => SetValue(DialogStyleProperty, value);
        }

        /// <summary>
        /// Shows an indeterminate progress bar.
        /// </summary>
        public bool IsProgress
        {
            get => (bool)GetValue(IsProgressProperty);
            set => SetValue(IsProgressProperty, value);
        }

        /// <summary>
        /// Replaces the text of the first button.
        /// </summary>
        public string ButtonOne
        {
            get => (string)GetValue(ButtonOneProperty);
            set => SetValue(ButtonOneProperty, value);
        }

        /// <summary>
        /// Lets the Escape key close the dialog with a false result.
        /// </summary>
        public bool IsCancelable { get; set; }

        /// <summary>
        /// Called with the result once the dialog has closed.
        /// </summary>
        public Action<bool?> OnClosed { get; set; }

        /// <summary>
        /// True from the moment the dialog is handed to its host until it closes; safe to read
        /// from any thread.
        /// </summary>
        public bool IsOpen => _isOpen;

        public bool? Result { get; private set; }

        /// <summary>
        /// Completes when the dialog closes.
        /// </summary>
        public Task Task => _closed.Task;

        /// <summary>
        /// Raised for the host, which then removes the dialog.
        /// </summary>
        internal event EventHandler Closed;

        internal void Open()
        {
            _isOpen = true;
        }

        /// <summary>
        /// Closes the dialog with a null result.
        /// </summary>
        public void Close()
        {
            Finish(null);
        }

        public void Close(bool result)
        {
            Finish(result);
        }

        private void Finish(bool? result)
        {
            if (_closed.Task.IsCompleted)
            {
                return;
            }
            _isOpen = false;
            Result = result;
            (DataContext as DialogViewModel)?.OnClose(result);
            Closed?.Invoke(this, EventArgs.Empty);
            OnClosed?.Invoke(result);
            _closed.TrySetResult(result);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _buttons = new[] { "PART_ButtonOne", "PART_ButtonTwo", "PART_ButtonThree" }
                .Select(name => GetTemplateChild(name) as Button).ToArray();
            for (int i = 0; i < _buttons.Length; i++)
            {
                var result = ButtonResults[i];
                if (_buttons[i] != null)
                {
                    _buttons[i].Click += (s, e) => Finish(result);
                }
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            ButtonTexts.TryGetValue(DialogStyle, out var texts);
            for (int i = 0; i < _buttons.Length; i++)
            {
                var text = texts != null && i < texts.Length ? texts[i] : null;
                if (i == 0 && text != null && ButtonOne != null)
                {
                    text = ButtonOne;
                }
                if (_buttons[i] != null)
                {
                    _buttons[i].Content = text;
                    _buttons[i].Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsCancelable)
            {
                e.Handled = true;
                Close(false);
            }
            base.OnKeyDown(e);
        }
    }
}

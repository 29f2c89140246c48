using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Autosampler_Alignment_Utility.ViewModels;

namespace Autosampler_Alignment_Utility.Views
{
    /// <summary>
    /// The main window. MainViewModel.RitchText holds only the latest line (an empty value clears the
    /// log), so the window appends each line to the message box; the mouse wheel over the Movement
    /// box jogs Z, or X with Shift, or Y with Ctrl.
    /// </summary>
    public partial class MainWindow : Talrenix.WPF.Controls.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is MainViewModel viewModel)
                    viewModel.PropertyChanged += ViewModel_PropertyChanged;
            };
        }

        private MainViewModel ViewModel => (MainViewModel)DataContext;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainViewModel.RitchText))
                return;
            // Read on the raising thread: the next line may replace the value before the UI runs.
            // The sender is the view model; DataContext can only be read on the UI thread.
            var line = ((MainViewModel)sender).RitchText;
            Dispatcher.InvokeAsync(() =>
            {
                if (string.IsNullOrEmpty(line))
                    Messages.Clear();
                else
                {
                    Messages.AppendText(line);
                    Messages.ScrollToEnd();
                }
            });
        }

        private void Movement_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var down = e.Delta < 0;
            ICommand command;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                command = down ? ViewModel.MouseScrollRelXRightCommand : ViewModel.MouseScrollRelXLeftCommand;
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                command = down ? ViewModel.MouseScrollRelYDownCommand : ViewModel.MouseScrollRelYUPCommand;
            else
                command = down ? ViewModel.MouseScrollRelZDownCommand : ViewModel.MouseScrollRelZUPCommand;
            command.Execute(null);
            e.Handled = true;
        }
    }
}

using Talrenix.WPF.Controls;

namespace Launcher.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : Dialog
    {
        public SettingsDialog() => InitializeComponent();
    }
}

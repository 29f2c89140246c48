using System.Windows;
using Autosampler_Alignment_Utility.ViewModels;
using Autosampler_Alignment_Utility.Views;

namespace Autosampler_Alignment_Utility
{
    /// <summary>
    /// The start: shows the main window bound to a new MainViewModel.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow { DataContext = new MainViewModel() }.Show();
        }
    }
}

using Talrenix.WPF.Framework;
using Talrenix.WPF.Themes;
using System;
using System.Windows;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // The theme is read before the App exists, so the splash matches the saved theme.
            var splash = ThemeManager.Theme == AppTheme.Dark ? new SplashScreen("images/splash_dark.png") : new SplashScreen("images/splash.png");
            splash.Show(true, true);

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

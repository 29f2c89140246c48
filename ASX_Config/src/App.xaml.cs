/*
 * Starts the WPF application from a custom Main that shows a splash image chosen by the current
 * theme before it builds and runs the App.
 */
using Talrenix.WPF.Framework;
using System;
using System.Windows;

namespace ASX_Config
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            SplashScreen splash;
            if (ThemeManager.Theme == Talrenix.WPF.Themes.AppTheme.Dark)
            {
                splash = new SplashScreen("images/splash_dark.png");
            }
            else
            {
                splash = new SplashScreen("images/splash.png");
            }

            // Both flags true: the splash closes itself automatically and stays topmost.
            splash.Show(true, true);

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning disable

namespace ASX_IQOQ {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Windows;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {

        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            
            #line 5 "..\..\App.xaml"
            this.StartupUri = new System.Uri("Views/MainWindow.xaml", System.UriKind.Relative);
            
            #line default
            #line hidden
            System.Uri resourceLocater = new System.Uri("/ASX IQ-OQ;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            System.Windows.SplashScreen splashScreen;
            if (Talrenix.WPF.Framework.ThemeManager.Theme == Talrenix.WPF.Themes.AppTheme.Dark) {
                splashScreen = new System.Windows.SplashScreen("images/splash_dark.png");
            } else {
                splashScreen = new System.Windows.SplashScreen("images/splash.png");
            }
            splashScreen.Show(true, true);
            ASX_IQOQ.App app = new ASX_IQOQ.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore

using Talrenix.CUP;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;

namespace ASX_Programming_Utility
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		internal static readonly string AppData;
		public static bool IsInternalUser { get; }
		public static bool IsEngineeringUser { get; }
		public static bool IsProductionUser { get; }
		internal static string LogPath { get => Path.Combine(AppData, "Logs"); }
		internal static string UpgradeFilePath { get => Path.Combine(AppData, "UpgradeFiles"); }
		internal static string SettingsPath { get => Path.Combine(AppData, "Settings.config"); }

		public static new App Current => (App)Application.Current;
		public bool ProductionMode { get; internal set; }
		public bool AllowRS232 { get; internal set; }
		public Settings Settings { get; set; } = new Settings(SettingsPath);

		static App()
		{
			AppData = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Talrenix.WPF.About.Company, Talrenix.WPF.About.Title);
			Directory.CreateDirectory(LogPath);
			Directory.CreateDirectory(UpgradeFilePath);
			IsInternalUser = System.Environment.UserDomainName == "CORPDOMAIN";
			try
			{
				var groups = UserPrincipal.Current.GetGroups().Select(x => x.SamAccountName);
				IsInternalUser = IsInternalUser && groups.Contains("SITE_All_Users");
				IsProductionUser = IsInternalUser && (groups.Contains("SITE-MFG") || groups.Contains("SITE-ME"));
				IsEngineeringUser = IsInternalUser && groups.Contains("SITE-Engineering");
			}
			catch { IsProductionUser = IsInternalUser; }
		}

		public App()
		{
			Settings.Load();
			ProductionMode = IsInternalUser && Settings.ProductionMode;
			AllowRS232 = IsInternalUser && Settings.AllowRS232;
		}

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            
            #line 5 "..\..\App.xaml"
            this.StartupUri = new System.Uri("Views/MainWindow.xaml", System.UriKind.Relative);
            
            #line default
            #line hidden
            System.Uri resourceLocater = new System.Uri("/ASX Programming Utility;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
			var splash = Talrenix.WPF.Framework.ThemeManager.Theme == Talrenix.WPF.Themes.AppTheme.Dark ? new SplashScreen("images/splash_dark.png") : new SplashScreen("images/splash.png");
			splash.Show(true, true);

			var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

/*
 * Lets the settings dialog switch between dark and light themes, starting from the current theme;
 * the choice is applied and saved only when the dialog closes with a true result.
 */
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using Talrenix.WPF.Themes;

namespace Launcher.ViewModels
{
    public class SettingsViewModel : DialogViewModel
    {
        public bool DarkTheme { get; set; }

        public SettingsViewModel()
        {
            DarkTheme = ThemeManager.Theme == AppTheme.Dark;
        }

        public override void OnClose(bool? result)
        {
            if(result == true)
            {
                ThemeManager.SetTheme(DarkTheme ? AppTheme.Dark : AppTheme.Light);
                ThemeManager.SaveGlobalTheme();
            }
        }
    }
}

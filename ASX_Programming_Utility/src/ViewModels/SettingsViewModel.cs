/*
 * Edits a copy of the application settings, and replaces and saves the live ones only when the
 * dialog closes with a true result.
 */
using Talrenix.WPF.Controls;
using Talrenix.WPF.MVVM;

namespace ASX_Programming_Utility.ViewModels
{
	public class SettingsViewModel : DialogViewModel
	{
		public Settings Settings { get; set; }

		public override void OnLoad()
		{
			Settings = new Settings(App.Current.Settings);
			// An empty property name tells bindings to refresh every property.
			OnPropertyChanged("");
		}

		public override void OnClose(bool? result)
		{
			if (result == true)
			{
				App.Current.Settings = Settings;
				App.Current.Settings.Save();
			}
		}
	}
}

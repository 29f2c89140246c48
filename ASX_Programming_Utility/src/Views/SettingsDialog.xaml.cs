/*
 * Code-behind for the settings dialog, which only loads its XAML-defined layout through
 * InitializeComponent.
 */
using Talrenix.WPF.Controls;

namespace ASX_Programming_Utility.Views
{
	/// <summary>
	/// Interaction logic for SettingsDialog.xaml
	/// </summary>
	public partial class SettingsDialog : Dialog
	{
		public SettingsDialog() => InitializeComponent();

		private void PathPicker_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
		{
		}
	}
}

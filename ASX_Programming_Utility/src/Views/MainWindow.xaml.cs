/*
 * Code-behind for keyboard and focus behaviour on the main window. Focusing a page selects all
 * text in its box. Up and Down in the config filter box move the config list selection and keep it
 * in view. The filter box accepts only typed digits.
 */
using Talrenix.CUP;
using Talrenix.Mirario;
using Talrenix.Mirario.Programming;
using Talrenix.USB;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics.Contracts;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASX_Programming_Utility.Views
{
	using Controls;
	using Models;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Talrenix.WPF.Controls.Window
	{
		public MainWindow() => InitializeComponent();

		private void SerialNumberPage_GotFocus(object sender, RoutedEventArgs e) => SerialNumberBox.SelectAll();
		private void SelectConfigPage_GotFocus(object sender, RoutedEventArgs e) => ConfigFilterBox.SelectAll();

		/// <summary>
		/// Up and Down are marked handled even at the list ends, so the text box never acts on
		/// them.
		/// </summary>
		private void FilterBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					// Stops at the first item; with no selection (index -1), Up does nothing.
					if (ConfigListBox.SelectedIndex > 0)
					{
						--ConfigListBox.SelectedIndex;
						ConfigListBox.ScrollIntoView(ConfigListBox.SelectedItem);
					}
					e.Handled = true;
					break;
				case Key.Down:
					// With no selection, index -1 is below the last index, so Down selects the
					// first item.
					if (ConfigListBox.SelectedIndex < ConfigListBox.Items.Count - 1)
					{
						++ConfigListBox.SelectedIndex;
						ConfigListBox.ScrollIntoView(ConfigListBox.SelectedItem);
					}
					e.Handled = true;
					break;
			}
		}

		private void ConfigListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ConfigListBox.ScrollIntoView(ConfigListBox.SelectedItem);

		/// <summary>
		/// Typed text without any digit is rejected; "a" is blocked while "7" passes.
		/// </summary>
		private void ConfigFilterBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = !Regex.IsMatch(e.Text, "[0-9]+");
		/// <summary>
		/// All pastes are cancelled, so clipboard text cannot bypass the digit check.
		/// </summary>
		private void ConfigFilterBox_Pasting(object sender, DataObjectPastingEventArgs e) => e.CancelCommand();
	}
}

/*
 * Main window code-behind; it derives from Talrenix.WPF.Controls.Window instead of the standard
 * WPF Window.
 */
using System.Windows;
using Application = System.Windows.Application;
using Talrenix.WPF.Controls;

namespace XpressConfig
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Talrenix.WPF.Controls.Window
  {
    public MainWindow()
    {
      // Loads the XAML layout; named elements are null until this runs.
      InitializeComponent();
    }
  }
}

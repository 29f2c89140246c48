using System.Runtime.CompilerServices;
using System.Windows;

// Default control templates live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
// SplashGenerator renders the internal AboutDialog constructor with ThemeManager.Resources.
[assembly: InternalsVisibleTo("SplashGenerator")]

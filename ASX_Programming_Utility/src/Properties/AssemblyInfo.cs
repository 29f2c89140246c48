using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: AssemblyTitle("ASX Programming Utility")]
[assembly: AssemblyDescription("Programs ASX instrument boards from CUP upgrade packages")]
[assembly: AssemblyCompany("Zenritro TALRENIX")]
[assembly: AssemblyProduct("ASX Programming Utility")]
[assembly: AssemblyCopyright("Copyright © Zenritro TALRENIX")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
// TransitionControl and TransitionPage take their default styles from Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("Talrenix.Tests")]

using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("Launcher")]
[assembly: AssemblyDescription("Starts the installed programs of the suite")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Talrenix")]
[assembly: AssemblyProduct("Launcher")]
[assembly: AssemblyCopyright("Copyright © Talrenix")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0")]

using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Launcher")]
[assembly: AssemblyDescription("Starts the installed programs of the suite")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Zenritro TALRENIX")]
[assembly: AssemblyProduct("Launcher")]
[assembly: AssemblyCopyright("Copyright © Zenritro TALRENIX")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

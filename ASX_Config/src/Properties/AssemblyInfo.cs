using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("ASX Config")]
[assembly: AssemblyDescription("Reads and writes the configuration of ASX autosamplers")]
[assembly: AssemblyCompany("Zenritro TALRENIX")]
[assembly: AssemblyProduct("ASX Config")]
[assembly: AssemblyCopyright("Copyright © Zenritro TALRENIX")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
// The tests reach the setting commands, which are internal.
[assembly: InternalsVisibleTo("Talrenix.Tests")]

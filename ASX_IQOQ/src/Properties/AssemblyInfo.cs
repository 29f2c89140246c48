using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("ASX IQ-OQ")]
[assembly: AssemblyDescription("Installation and operational qualification of ASX autosamplers")]
[assembly: AssemblyCompany("Zenritro TALRENIX")]
[assembly: AssemblyProduct("ASX IQ-OQ")]
[assembly: AssemblyCopyright("Copyright © Zenritro TALRENIX")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
// The tests reach the report text and the unit picking.
[assembly: InternalsVisibleTo("Talrenix.Tests")]

using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("XpressConfig")]
[assembly: AssemblyDescription("Configures an Xpress sample-introduction unit over a serial port")]
[assembly: AssemblyCompany("Zenritro TALRENIX")]
[assembly: AssemblyProduct("Xpress Configuration App")]
[assembly: AssemblyCopyright("Copyright © Zenritro TALRENIX")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Talrenix.Tests")]

using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Autosampler Alignment Utility")]
[assembly: AssemblyDescription("Aligns an autosampler's zones from an alignment file")]
[assembly: AssemblyCompany("Zenritro TALRENIX")]
[assembly: AssemblyProduct("Autosampler Alignment Utility")]
[assembly: AssemblyCopyright("Copyright © Zenritro Labworks")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

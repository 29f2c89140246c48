using System.Runtime.CompilerServices;

// The bindings that AdvancedDLSupport emits implement the internal native interfaces.
[assembly: InternalsVisibleTo(AdvancedDLSupport.NativeLibraryBuilder.BindingAssemblyName)]
[assembly: InternalsVisibleTo("Talrenix.Tests")]

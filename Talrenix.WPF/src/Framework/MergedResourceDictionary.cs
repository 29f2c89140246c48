using System;
using System.Windows;

namespace Talrenix.WPF.Framework
{
    /// <summary>
    /// A named resource dictionary that merges XAML dictionaries compiled into an assembly.
    /// </summary>
    public class MergedResourceDictionary : ResourceDictionary
    {
        public string Name { get; }

        /// <summary>
        /// The assembly that Merge loads from; subclasses in other assemblies name their own.
        /// </summary>
        protected virtual string AssemblyName => typeof(MergedResourceDictionary).Assembly.GetName().Name;

        public MergedResourceDictionary(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Merges /{AssemblyName};component/{folder}/{name}.xaml.
        /// </summary>
        protected void Merge(string folder, string name)
        {
            MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri($"/{AssemblyName};component/{folder}/{name}.xaml", UriKind.Relative)
            });
        }
    }
}

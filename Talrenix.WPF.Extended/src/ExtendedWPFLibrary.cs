/*
 * Builds a resource dictionary, labelled with a display name, that merges the ButtonSpinner and
 * UpDown entries under Styles.
 */
using Talrenix.WPF.Framework;


namespace Talrenix.WPF.Extended
{
    public class ExtendedWPFLibrary : MergedResourceDictionary
    {
        private const string Styles = "Styles";

        protected override string AssemblyName
        {
            get
            {
                // Uses typeof instead of GetType, so a subclass in another assembly still reports
                // this library's assembly name.
                return typeof(ExtendedWPFLibrary).Assembly.GetName().Name;
            }
        }

        public ExtendedWPFLibrary() : base("TALRENIX WPF Extended Library")
        {
            this.Merge(Styles, "ButtonSpinner");
            this.Merge(Styles, "UpDown");
        }
    }
}

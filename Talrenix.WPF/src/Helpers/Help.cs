using System.Windows;

namespace Talrenix.WPF.Helpers {

    /// <summary>
    /// Attached help-page name; unset elements read null, since the metadata default is null.
    /// </summary>
    public static class Help {

        public static string GetPage(DependencyObject d) {
            // Cast is safe only because registration fixes the type to string.
            return (string)d.GetValue(PageProperty);
        }

        public static void SetPage(DependencyObject d, string value) {
            d.SetValue(PageProperty, value);
        }

        // Using a DependencyProperty as the backing store for Page.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PageProperty =
            DependencyProperty.RegisterAttached("Page", typeof(string), typeof(Help), new PropertyMetadata(null));

    }
}

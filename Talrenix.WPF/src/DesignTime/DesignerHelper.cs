using System.ComponentModel;
using System.Windows;

namespace Talrenix.WPF.DesignTime
{
    public static class DesignerHelper
    {
        /// <summary>
        /// True when the code runs inside a XAML designer rather than the program.
        /// </summary>
        public static bool IsDesignTime => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}

using System.Windows;
using System.Windows.Controls;

namespace ASX_Programming_Utility.Controls
{
    /// <summary>
    /// View used by TransitionControl
    /// </summary>
    public class TransitionPage : TabItem
    {
        /// <summary>
        /// Whether the page is the currently visible TransitionControl page
        /// </summary>
        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.Register("Active", typeof(bool),
                typeof(TransitionPage), new PropertyMetadata(false));

        /// <summary>
        /// Used by animations to elevate the given page in the z order.
        /// </summary>
        public static readonly DependencyProperty ElevationProperty =
            DependencyProperty.Register("Elevation", typeof(double),
                typeof(TransitionPage), new PropertyMetadata(0.0));

        /// <summary>
        /// Static TransitionPage constructor
        /// </summary>
        static TransitionPage()
        {
            // Lets the page use its own default style in place of the TabItem style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TransitionPage), new FrameworkPropertyMetadata(typeof(TransitionPage)));
        }


        /// <summary>
        /// Gets or sets whether the page is the currently visible TransitionControl page.
        /// </summary>
        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }


        /// <summary>
        /// Used by animations to elevate the given page in the z order.
        /// </summary>
        public double Elevation
        {
            get { return (double)GetValue(ElevationProperty); }
            set { SetValue(ElevationProperty, value); }
        }
    }
}

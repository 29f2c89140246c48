/*
 * Provides an attached Index property that gives elements a staggered slide-up and fade-in
 * entrance. Setting Index on a FrameworkElement that has not loaded yet hides it and hooks its
 * Loaded event. When the element loads, one storyboard moves it from 50 units below up to its
 * place and fades its opacity from 0 to 1 over 400 ms. The storyboard starts (Index - 1) × 100 ms
 * later, so items with higher indexes follow one after another.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ASX_Config

{
    /// <summary>
    /// Attached property that animates the entrance of an element
    /// </summary>
    public class Entrance
    {
        /// <summary>
        /// Return Candidat Index
        /// </summary>

        public static int GetIndex(DependencyObject d)
        {
            return (int)d.GetValue(IndexProperty);
        }
        public static void SetIndex(DependencyObject d, int value)
        {
            d.SetValue(IndexProperty, value);
        }
        public static readonly DependencyProperty IndexProperty = DependencyProperty.RegisterAttached("Index", typeof(int), typeof(Entrance), new FrameworkPropertyMetadata(0, OnIndexChanged));
        private static void OnIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Elements already loaded when Index is set are left as they are, with no
                // animation.
                if (!element.IsLoaded)
                {
                    element.Loaded += Element_Loaded;
                    // The element stays hidden until the storyboard's fade raises its opacity, so
                    // it doesn't appear before its delayed start.
                    element.Opacity = 0;
                }
            }
        }
        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            var item = sender as UIElement;

            // For example, Index 1 starts at once and Index 4 starts after 300 ms.
            var beginTime = TimeSpan.FromMilliseconds((GetIndex(item) - 1) * 100);

            //setup the transform
            var storyboard = new Storyboard() { BeginTime = beginTime };
            var transform = new TranslateTransform();
            // Replaces any RenderTransform the element already had.
            item.RenderTransform = transform;

            // animate the transform
            {
                var animation = new DoubleAnimation(50, 0, new Duration(TimeSpan.FromMilliseconds(400)))
                {
                    EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut }

                };

                storyboard.Children.Add(animation);
                // Targets the Y offset of the transform assigned above, reached through the
                // element's RenderTransform.
                Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

            }

            {   // animate properties
                var animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(400)))
                {
                    EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut }
                };

                storyboard.Children.Add(animation);
                Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            }

            Storyboard.SetTarget(storyboard, item);

            storyboard.Begin();
        }



    }
}

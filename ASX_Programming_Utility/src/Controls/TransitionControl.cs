using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using Talrenix.WPF.DesignTime;

namespace ASX_Programming_Utility.Controls
{
    /// <summary>
    /// A tab control with fancy transitions
    /// </summary>
    public class TransitionControl : TabControl
    {
        /// <summary>
        /// Used when a map transition leaves Duration unset, and also as the Duration property
        /// default, so both paths agree.
        /// </summary>
        static readonly TimeSpan DefaultDuration = TimeSpan.FromMilliseconds(350);
        /// <summary>
        /// Used when a map transition leaves Linked unset, and also as the Linked property default.
        /// </summary>
        static readonly bool DefaultLinked = true;

        /// <summary>
        /// Whether the control has been loaded
        /// </summary>
        bool initialized;

        /// <summary>
        /// Tag of the page to select once the control is loaded
        /// </summary>
        object initPageTag;

        /// <summary>
        /// Whether a page was requested before the control was loaded
        /// </summary>
        bool initPageSet;

        /// <summary>
        /// Index of the currently visible page
        /// </summary>
        int currentPage;

        /// <summary>
        /// Whether a transition animation is running
        /// </summary>
        bool transitioning;

        #region Map Dependency Property

        /// <summary>
        /// Map Dependency Property
        /// </summary>
        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register("Map", typeof(NavigationMap), typeof(TransitionControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Map property.
        /// </summary>
        public NavigationMap Map
        {
            get { return (NavigationMap)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        #endregion


        #region SelectedPage Dependency Property

        /// <summary>
        /// SelectedPage Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectedPageProperty =
            DependencyProperty.Register("SelectedPage", typeof(object), typeof(TransitionControl),
                new UIPropertyMetadata(null, OnSelectedPageChanged));

        /// <summary>
        /// Gets or sets the SelectedPage property.
        /// </summary>
        public object SelectedPage
        {
            get { return GetValue(SelectedPageProperty); }
            set { SetValue(SelectedPageProperty, value); }
        }

        /// <summary>
        /// Handles changes to the SelectedPage property.
        /// </summary>
        private static async void OnSelectedPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitionControl control = d as TransitionControl;

            // Without a map, or on the very first page, no per-pair settings are looked up and the
            // current Animation, Direction, Easing, Duration and Linked values are used as they
            // stand.
            if (control.Map != null && control.CurrentPage != null)
            {
                // A new selection waits for a running transition to finish, so the next transition
                // never starts while the previous storyboard still owns the pages.
                if (control.transitioning)
                {
                    // The wait polls every 100 ms on a pool thread; after the await, the handler
                    // resumes on the UI thread, which still lets the Completed handler clear the
                    // flag.
                    await Task.Run(() =>
                    {
                        while (control.transitioning)
                        {
                            Task.Delay(100).Wait();
                        }
                    });
                }

                // The map is indexed by the page being left and then by the page being entered, so
                // every pair used at run time needs an entry in both levels.
                Transition transition = control.Map[control.CurrentPage][control.SelectedPage];
                // An unset field gives 0 as its enum, so the fallbacks are FadeIn, Left and Sine,
                // the first member of each enum, and not the property defaults.
                control.Animation = transition.Animation.HasValue ? transition.Animation.Value : 0;
                control.Direction = transition.Direction.HasValue ? transition.Direction.Value : 0;
                control.Easing = transition.Easing.HasValue ? transition.Easing.Value : 0;
                control.Duration = transition.Duration.HasValue ? transition.Duration.Value : DefaultDuration;
                control.Linked = transition.Linked.HasValue ? transition.Linked.Value : DefaultLinked;
            }

            // Setting CurrentPage drives SetPage, which changes SelectedIndex and starts the
            // transition with the values just applied.
            control.CurrentPage = control.SelectedPage;
        }

        #endregion


        #region CurrentPage Dependency Property

        /// <summary>
        /// CurrentPage Read-only Dependency Property
        /// </summary>
        private static readonly DependencyPropertyKey CurrentPagePropertyKey
            = DependencyProperty.RegisterReadOnly("CurrentPage", typeof(object), typeof(TransitionControl),
                new UIPropertyMetadata(null, OnCurrentPageChanged));

        /// <summary>
        /// CurrentPage Dependency Property
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty
            = CurrentPagePropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the currently visible TransitionControl page.
        /// </summary>
        public object CurrentPage
        {
            get { return GetValue(CurrentPageProperty); }
            private set { SetValue(CurrentPagePropertyKey, value); }
        }


        /// <summary>
        /// Updates currently visible TransitionControl page to match set value.
        /// </summary>
        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitionControl control = d as TransitionControl;
            // A tag set before load is only stored here, and is applied in the Loaded handler.
            control.SetPage(e.NewValue);
        }

        #endregion


        #region Animation Dependency Property

        /// <summary>
        /// Animation Dependency Property
        /// </summary>
        public static readonly DependencyProperty AnimationProperty =
            DependencyProperty.Register("Animation", typeof(TransitionAnimation), typeof(TransitionControl),
                new UIPropertyMetadata(TransitionAnimation.FadeIn));

        /// <summary>
        /// Gets or sets the method used to animate this TransitionControl.
        /// </summary>
        public TransitionAnimation Animation
        {
            get { return (TransitionAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        #endregion


        #region Direction Dependency Property

        /// <summary>
        /// Direction Dependency Property
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(TransitionDirection), typeof(TransitionControl),
                new UIPropertyMetadata(TransitionDirection.Left));

        /// <summary>
        /// Gets or sets the direction of the TransitionControl animation.
        /// </summary>
        public TransitionDirection Direction
        {
            get { return (TransitionDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        #endregion


        #region Duration Dependency Property

        /// <summary>
        /// Duration Dependency Property
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(TransitionControl),
                new UIPropertyMetadata(DefaultDuration));

        /// <summary>
        /// Gets or sets the amount of time the TransitionControl animation will last.
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        #endregion


        #region Linked Dependency Property

        /// <summary>
        /// Linked Dependency Property
        /// </summary>
        public static readonly DependencyProperty LinkedProperty =
            DependencyProperty.Register("Linked", typeof(bool), typeof(TransitionControl),
                new UIPropertyMetadata(DefaultLinked));

        /// <summary>
        /// Gets or sets whether the before and after pages movements are linked together.
        /// </summary>
        public bool Linked
        {
            get { return (bool)GetValue(LinkedProperty); }
            set { SetValue(LinkedProperty, value); }
        }

        #endregion


        #region Easing Dependency Property

        /// <summary>
        /// Easing Dependency Property
        /// </summary>
        public static readonly DependencyProperty EasingProperty =
            DependencyProperty.Register("Easing", typeof(TransitionEase), typeof(TransitionControl),
                new UIPropertyMetadata(TransitionEase.Sine));

        /// <summary>
        /// Gets or sets the easing of the TransitionControl animation.
        /// </summary>
        public TransitionEase Easing
        {
            get { return (TransitionEase)GetValue(EasingProperty); }
            set { SetValue(EasingProperty, value); }
        }

        #endregion


        /// <summary>
        /// Static TransitionControl constructor
        /// </summary>
        static TransitionControl()
        {
            // Lets the control pick up its own default style in place of the TabControl style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TransitionControl), new FrameworkPropertyMetadata(typeof(TransitionControl)));
        }


        /// <summary>
        /// When selection is changed and the next TransitionPage has been
        /// instantiated in the DOM, perform the set transition type animation
        /// between the two.
        /// </summary>
        /// <param name="e">SelectionChangedEventArgs</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Every change of SelectedIndex, whether made by SetPage or directly, goes through
            // Transition.
            Transition();
        }


        /// <summary>
        /// Require that all items added to TransitionControl are derived from
        /// TransitionPage 
        /// </summary>
        /// <param name="value">Object to be added as a child</param>
        protected override void AddChild(Object value)
        {
            // Pages declared as content are sized and reset as they are added, and are set up
            // again on load.
            if (value is TransitionPage page)
            {
                InitializePage(page);
            }
            else
            {
                // Any other child is rejected, because the animation code casts every item to
                // TransitionPage.
                throw new ArgumentException("Child of TransitionControl must be a TransitionPage");
            }

            base.AddChild(value);
        }


        /// <summary>
        /// View is always present, so a default non-displaying tag is
        /// used for when SelectedItem is set to -1 
        /// </summary>
        readonly TransitionPage Empty = new TransitionPage();


        /// <summary>
        /// TransitionControl constructor
        /// </summary>
        public TransitionControl()
        {
            Loaded += TransitionControl_Loaded;
        }


        /// <summary>
        /// In load, prepare visual anceters, and setup conditions for when 
        /// the size of TransitionControl changes so that all TransitionPages
        /// are laid out properly.
        /// Note: Load is done here to guarentee when the child TransitionPage
        /// are loaded so that their ActualHeight/ActualWidth can be calculated
        /// properly.
        /// </summary>
        private void TransitionControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (initPageSet)
            {
                // A tag requested before load wins over any SelectedIndex set in markup; an
                // unknown tag gives -1, and no page is shown.
                SelectedIndex = currentPage = LookupPage(initPageTag);
            }
            else
            {
                // currentPage is synced without animation, so the first page appears at once and
                // Transition sees no change.
                currentPage = SelectedIndex;
            }

            int index = 0;
            foreach (object item in Items)
            {
                // Items are cast without a check; AddChild has already rejected anything that is
                // not a TransitionPage.
                TransitionPage page = item as TransitionPage;
                InitializePage(page);
                if (index == currentPage)
                {
                    page.Visibility = Visibility.Visible;
                    page.IsEnabled = true;
                    page.Active = true;
                }
                index++;
            }

            // The Empty page stands in for index -1 as the "from" or "to" side of a transition.
            InitializePage(Empty);

            if (DesignerHelper.IsDesignTime)
            {
                ClipToBounds = true;
            }

            // Until this point, SetPage only stores the tag and Transition returns early.
            initialized = true;
        }


        /// <summary>
        /// When adding or resetting a TransitionPage, do the same things for each page
        /// - update width & height of page when TransitionControl size changes
        /// - update background color of page when TransitionControl background changes
        /// - set Canvas.Left and Canvas.Top to match TransitionControl so that the pages
        /// animate onto a blank background
        /// - reset TransitionPage states
        /// </summary>
        /// <param name="page">The transition page to initialize</param>
        private void InitializePage(TransitionPage page)
        {
            // The TransitionPage needs to always match the Width & Height of the control
            Binding widthBinding = new Binding()
            {
                Path = new PropertyPath("ActualWidth"),
                Source = this
            };
            Binding heightBinding = new Binding()
            {
                Path = new PropertyPath("ActualHeight"),
                Source = this
            };
            // The pages are sized to the control and not laid out by a panel, so slide distances
            // equal ActualWidth or ActualHeight.
            BindingOperations.SetBinding(page, WidthProperty, widthBinding);
            BindingOperations.SetBinding(page, HeightProperty, heightBinding);

            // Ensure that the TransitionPage always matches the TransitionControls background
            if (page.Background == null)
            {
                Binding backgroundBinding = new Binding()
                {
                    Path = new PropertyPath("Background"),
                    Source = this
                };
                BindingOperations.SetBinding(page, BackgroundProperty, backgroundBinding);
            }

            // Pages rest at 0,0; the slide animations move Canvas.Left or Canvas.Top and end back
            // at 0.
            page.SetValue(Canvas.TopProperty, 0.0);
            page.SetValue(Canvas.LeftProperty, 0.0);
            ResetPage(page, false);
        }


        /// <summary>
        /// Reset the TransitionPage to it's initial state.
        /// </summary>
        /// <param name="page">Page</param>
        /// <param name="active">Whether the page is the currently visible page</param>
        private void ResetPage(TransitionPage page, bool active = false)
        {
            if (!active)
            {
                page.Visibility = Visibility.Hidden;
            }
            // Pages rest below -1, and an animation raises only the page it needs on top, to 0.
            page.SetValue(Panel.ZIndexProperty, -1);
            page.Elevation = 0;
            page.BorderThickness = new Thickness(0);
            page.RenderTransform = null;
            // Only the active page takes input, so hidden pages cannot receive focus or keyboard
            // input.
            page.IsEnabled = page.Active = active;
            if (active)
            {
                Grid grid = page.Content as Grid;
                // The page's root Grid becomes the focus scope target, and focus moves to its
                // first focusable child, so keyboard input works right after a transition.
                FocusManager.SetFocusedElement(page, grid ?? page as IInputElement);
                if (grid != null)
                {
                    grid.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }
            }
        }


        /// <summary>
        /// Gets the index of the first item in Items matched by the lookup tag
        /// </summary>
        /// <param name="tag">Tag of page to lookup</param>
        /// <returns>Index of the page if found, otherwise -1</returns>
        public int LookupPage(object tag)
        {
            int index = 0;
            foreach (object item in Items)
            {
                // Only TransitionPage items are counted, so the index matches Items only while
                // every item is a page, which AddChild ensures.
                if (item is TransitionPage page)
                {
                    // Tags are compared with object.Equals, so boxed enum tags such as Page values
                    // match by value.
                    if (object.Equals(page.Tag, tag)) return index;
                    index++;
                }
            }
            return -1;
        }


        /// <summary>
        /// Sets the selector to the page with the tag matching the method argument.
        /// If this is done in the Loaded event handler, it will be done in that event along
        /// with the method signaling to the later Loaded event.
        /// If the event handler has been loaded, the selection is changed in the method.
        /// </summary>
        /// <param name="tag">Tag of page to select</param>
        protected void SetPage(object tag)
        {
            if (initialized)
            {
                // An unmatched tag sets -1, which transitions to the blank Empty page.
                SelectedIndex = LookupPage(tag);
            }
            else
            {
                initPageTag = tag;
                initPageSet = true;
            }
        }


        /// <summary>
        /// The primary animation method used by the control.
        /// Transitions two existing pages on the DOM.
        /// </summary>
        protected void Transition()
        {
            // Also skips any change made before load, and re-selecting the same index.
            if (!initialized || currentPage == SelectedIndex) return;
            // Cleared only in the storyboard's Completed handler, so the selected-page handler
            // waits until then.
            transitioning = true;

            // -1 maps to the blank Empty page on either side.
            TransitionPage from =
                (currentPage == -1 ? Empty : Items[currentPage] as TransitionPage);
            TransitionPage to =
                (SelectedIndex == -1 ? Empty : Items[SelectedIndex] as TransitionPage);
            // Updated before the animation runs, so a second change during the animation is
            // measured from the new page.
            currentPage = SelectedIndex;


            // In the Designer, we cannot rely on Storyboard events to fire like in
            // the Runtime.  Therefore, we set their post-Storyboard properties
            // to what the runtime would be if all went well.
            if (DesignerHelper.IsDesignTime)
            {
                // The designer gets the final state at once, so transitioning is never set back to
                // false in design mode.
                from.Visibility = Visibility.Hidden;
                from.IsEnabled = false;
                from.Active = false;
                to.Visibility = Visibility.Visible;
                to.IsEnabled = true;
                to.Active = true;
                return;
            }


            // storyboard and pertinent consants/variables
            Storyboard storyboard = new Storyboard();
            DoubleAnimation fromChange = null;
            PropertyPath fromProperty = null;
            DoubleAnimation toChange = null;
            PropertyPath toProperty = null;


            // determine easing function
            // From https://docs.microsoft.com/en-us/dotnet/framework/wpf/graphics-multimedia/easing-functions
            EasingFunctionBase easingf = null;
            switch (Easing)
            {
                case TransitionEase.Back:
                    easingf = new BackEase();
                    break;
                case TransitionEase.Circle:
                    easingf = new CircleEase();
                    break;
                case TransitionEase.Cubic:
                    easingf = new CubicEase();
                    break;
                case TransitionEase.Exponential:
                    easingf = new ExponentialEase();
                    break;
                case TransitionEase.Quadratic:
                    easingf = new QuadraticEase();
                    break;
                case TransitionEase.Quartic:
                    easingf = new QuarticEase();
                    break;
                case TransitionEase.Quintic:
                    easingf = new QuinticEase();
                    break;
                case TransitionEase.Sine:
                    easingf = new SineEase();
                    break;
                case TransitionEase.None:
                default:
                    easingf = null;
                    break;
            }

            // Every ease runs in and out; with None the animations stay linear.
            if (easingf != null)
            {
                easingf.EasingMode = EasingMode.EaseInOut;
            }


            // setup animation for each array of pages
            switch (Animation)
            {
                case TransitionAnimation.FadeIn:
                    // Raising the incoming page to 0 puts it above the outgoing page at -1 while
                    // it fades in.
                    to.SetValue(Panel.ZIndexProperty, 0);
                    toChange = new DoubleAnimation(
                        0, 1, Duration);
                    toProperty = new PropertyPath(Grid.OpacityProperty);
                    break;

                case TransitionAnimation.FadeOut:
                    from.SetValue(Panel.ZIndexProperty, 0);
                    fromChange = new DoubleAnimation(
                        1, 0, Duration);
                    fromProperty = new PropertyPath(Grid.OpacityProperty);
                    break;

                case TransitionAnimation.Slide:
                    switch (Direction)
                    {
                        // Simple slide
                        case TransitionDirection.Left:
                            // Each page keeps only the border edge facing away from the other
                            // page. For example, sliding left, the old page keeps its right edge
                            // and the new page keeps its left edge, so the two pages show one seam
                            // between them.
                            from.BorderThickness = new Thickness(0, 0, BorderThickness.Right, 0);
                            fromChange = new DoubleAnimation(
                                0, -ActualWidth, Duration);
                            fromProperty = new PropertyPath(Canvas.LeftProperty);

                            to.BorderThickness = new Thickness(BorderThickness.Left, 0, 0, 0);
                            toChange = new DoubleAnimation(
                                ActualWidth, 0, Duration);
                            toProperty = new PropertyPath(Canvas.LeftProperty);
                            break;
                        case TransitionDirection.Right:
                            from.BorderThickness = new Thickness(BorderThickness.Left, 0, 0, 0);
                            fromChange = new DoubleAnimation(
                                0, ActualWidth, Duration);
                            fromProperty = new PropertyPath(Canvas.LeftProperty);

                            to.BorderThickness = new Thickness(0, 0, BorderThickness.Right, 0);
                            toChange = new DoubleAnimation(
                                -ActualWidth, 0, Duration);
                            toProperty = new PropertyPath(Canvas.LeftProperty);
                            break;
                        case TransitionDirection.Up:
                            from.BorderThickness = new Thickness(0, 0, 0, BorderThickness.Bottom);
                            fromChange = new DoubleAnimation(
                                0, -ActualHeight, Duration);
                            fromProperty = new PropertyPath(Canvas.TopProperty);

                            to.BorderThickness = new Thickness(0, BorderThickness.Top, 0, 0);
                            toChange = new DoubleAnimation(
                                ActualHeight, 0, Duration);
                            toProperty = new PropertyPath(Canvas.TopProperty);
                            break;
                        case TransitionDirection.Down:
                            from.BorderThickness = new Thickness(0, BorderThickness.Top, 0, 0);
                            fromChange = new DoubleAnimation(
                                0, ActualHeight, Duration);
                            fromProperty = new PropertyPath(Canvas.TopProperty);

                            to.BorderThickness = new Thickness(0, 0, 0, BorderThickness.Bottom);
                            toChange = new DoubleAnimation(
                                -ActualHeight, 0, Duration);
                            toProperty = new PropertyPath(Canvas.TopProperty);
                            break;
                    }
                    break;

                // Slide the new page in on top of the old one
                // Use Panel.ZIndex and Elevation to simulate card elevation
                case TransitionAnimation.CardIn:
                    to.SetValue(Panel.ZIndexProperty, 0);
                    // Elevation is only raised on the incoming card; ResetPage sets it back to 0
                    // when the transition completes.
                    to.Elevation = 16;
                    switch (Direction)
                    {
                        // Simple slide
                        case TransitionDirection.Left:
                            toChange = new DoubleAnimation(
                                ActualWidth + 40, 0, Duration);
                            toProperty = new PropertyPath(Canvas.LeftProperty);
                            break;
                        case TransitionDirection.Right:
                            toChange = new DoubleAnimation(
                                -ActualWidth - 40, 0, Duration);
                            toProperty = new PropertyPath(Canvas.LeftProperty);
                            break;
                        case TransitionDirection.Up:
                            toChange = new DoubleAnimation(
                                ActualHeight + 40, 0, Duration);
                            toProperty = new PropertyPath(Canvas.TopProperty);
                            break;
                        case TransitionDirection.Down:
                            toChange = new DoubleAnimation(
                                -ActualHeight - 40, 0, Duration);
                            toProperty = new PropertyPath(Canvas.TopProperty);
                            break;
                    }
                    break;

                // Slide the old page out on top of the new one
                // Use Panel.ZIndex and Elevation to simulate card elevation
                case TransitionAnimation.CardOut:
                    from.SetValue(Panel.ZIndexProperty, 0);
                    from.Elevation = 16;
                    switch (Direction)
                    {
                        // Simple slide
                        case TransitionDirection.Left:
                            fromChange = new DoubleAnimation(
                                0, -ActualWidth - 40, Duration);
                            fromProperty = new PropertyPath(Canvas.LeftProperty);
                            break;
                        case TransitionDirection.Right:
                            fromChange = new DoubleAnimation(
                                0, ActualWidth + 40, Duration);
                            fromProperty = new PropertyPath(Canvas.LeftProperty);
                            break;
                        case TransitionDirection.Up:
                            fromChange = new DoubleAnimation(
                                0, -ActualHeight - 40, Duration);
                            fromProperty = new PropertyPath(Canvas.TopProperty);
                            break;
                        case TransitionDirection.Down:
                            fromChange = new DoubleAnimation(
                                0, ActualHeight + 40, Duration);
                            fromProperty = new PropertyPath(Canvas.TopProperty);
                            break;
                    }
                    break;

                // Use both opacity and position animations for the new page
                case TransitionAnimation.RiseIn:
                    to.SetValue(Panel.ZIndexProperty, 0);

                    DoubleAnimation fade = new DoubleAnimation(0, 1, Duration);
                    Storyboard.SetTarget(fade, to);
                    Storyboard.SetTargetProperty(fade, new PropertyPath(Grid.OpacityProperty));
                    storyboard.Children.Add(fade);

                    toChange = new DoubleAnimation(
                        ActualHeight * 0.4, 0, Duration);
                    toProperty = new PropertyPath(Canvas.TopProperty);
                    break;

                // Use both opacity and position animations for the old page
                case TransitionAnimation.FallOut:
                    from.SetValue(Panel.ZIndexProperty, 0);

                    DoubleAnimation fadeOut = new DoubleAnimation(1, 0, Duration);
                    Storyboard.SetTarget(fadeOut, from);
                    Storyboard.SetTargetProperty(fadeOut, new PropertyPath(Grid.OpacityProperty));
                    storyboard.Children.Add(fadeOut);

                    fromChange = new DoubleAnimation(
                        0, ActualHeight * 0.08, Duration);
                    fromProperty = new PropertyPath(Canvas.TopProperty);
                    break;

                // Scale the new page from "zero" size (center) to intended size
                case TransitionAnimation.Expand:
                    to.SetValue(Panel.ZIndexProperty, 0);
                    // A new ScaleTransform is set here so the RenderTransform.ScaleX and ScaleY
                    // paths have a target; ResetPage clears it afterward.
                    to.RenderTransform = new ScaleTransform(0, 0);

                    DoubleAnimation scaleXin = new DoubleAnimation(0, 1, Duration);
                    Storyboard.SetTarget(scaleXin, to);
                    Storyboard.SetTargetProperty(scaleXin,
                        new PropertyPath("RenderTransform.ScaleX"));
                    storyboard.Children.Add(scaleXin);

                    DoubleAnimation scaleYin = new DoubleAnimation(0, 1, Duration);
                    Storyboard.SetTarget(scaleYin, to);
                    Storyboard.SetTargetProperty(scaleYin,
                        new PropertyPath("RenderTransform.ScaleY"));
                    storyboard.Children.Add(scaleYin);
                    break;

                // Scale the old page from intended size to "zero" size (center)
                case TransitionAnimation.Collapse:
                    from.SetValue(Panel.ZIndexProperty, 0);
                    from.RenderTransform = new ScaleTransform(1, 1);

                    DoubleAnimation scaleXout = new DoubleAnimation(1, 0, Duration);
                    Storyboard.SetTarget(scaleXout, from);
                    Storyboard.SetTargetProperty(scaleXout,
                        new PropertyPath("RenderTransform.ScaleX"));
                    storyboard.Children.Add(scaleXout);

                    DoubleAnimation scaleYout = new DoubleAnimation(1, 0, Duration);
                    Storyboard.SetTarget(scaleYout, from);
                    Storyboard.SetTargetProperty(scaleYout,
                        new PropertyPath("RenderTransform.ScaleY"));
                    storyboard.Children.Add(scaleYout);
                    break;

                case TransitionAnimation.None:
                    break;
            }

            // Assign the from and to page animations to their pages
            if (fromChange != null && fromProperty != null)
            {
                Storyboard.SetTarget(fromChange, from);
                Storyboard.SetTargetProperty(fromChange, fromProperty);
                storyboard.Children.Add(fromChange);
            }
            if (toChange != null && toProperty != null)
            {
                Storyboard.SetTarget(toChange, to);
                Storyboard.SetTargetProperty(toChange, toProperty);
                storyboard.Children.Add(toChange);
            }


            // Set easing function and completion behavior for all animations
            foreach (DoubleAnimation child in storyboard.Children)
            {
                // Do not keep the bounced position after the animation
                child.EasingFunction = easingf;
                // FillBehavior.Stop drops the animated values after completion, so pages return to
                // their base values, which ResetPage then sets.
                child.FillBehavior = FillBehavior.Stop;
            }

            // Unlink animations if called for
            if (!Linked && fromChange != null && toChange != null)
            {
                // The new page starts one Duration later. For example, with 350 ms it moves from
                // 350 ms to 700 ms.
                toChange.BeginTime = fromChange.BeginTime + Duration;

                // Add a pseudo-animation to make sure that 'to' has isEnabled = true
                // when completed is fired, but that it stays in place until after
                // 'from' p is done
                DoubleAnimation doNothing = new DoubleAnimation()
                {
                    From = toChange.From,
                    To = toChange.From,
                    Duration = Duration,
                    FillBehavior = FillBehavior.Stop
                };
                Storyboard.SetTarget(doNothing, to);
                Storyboard.SetTargetProperty(doNothing, toProperty);
                storyboard.Children.Add(doNothing);
            }

            // Clean-up after ourselves by removing all added layout but Canvas.Left and Canvas.Top
            storyboard.Completed += (s, e) =>
            {
                // The old page is hidden and the new one is kept visible, focused and enabled.
                ResetPage(from);
                ResetPage(to, true);
                storyboard.Remove();
                // Cleared last, so a waiting selection change sees the pages already reset.
                transitioning = false;
            };


            // Initiate the transition
            to.IsEnabled = true;
            to.Visibility = Visibility.Visible;
            // The storyboard begins with this control as its containing object, and the animations
            // target each page directly.
            storyboard.Begin(this);
        }
    }
}

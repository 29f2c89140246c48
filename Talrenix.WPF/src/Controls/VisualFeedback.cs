namespace Talrenix.WPF.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  ///<summary>
  ///Provides visual feedback when interacting with its parent control.
  ///</summary>
  [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
  [TemplateVisualState(GroupName = "CommonStates", Name = "Pressed")]
  public class VisualFeedback : Control
  {
    /// <summary>The name of the reusable "Normal" state.</summary>
    public const string TemplateStateNormal = "Normal";
    /// <summary>The name of the reusable "Pressed" state.</summary>
    public const string TemplateStatePressed = "Pressed";

    #region Properties

    /// <summary>
    /// Read-only key: the setter below goes through it, so templates and bindings can read the
    /// value but only this class can change it. The other read-only properties follow the same
    /// pattern.
    /// </summary>
    private static readonly DependencyPropertyKey ReactionSizePropertyKey = DependencyProperty.RegisterReadOnly("ReactionSize", typeof(double), typeof(VisualFeedback), new PropertyMetadata(0.0));
    /// <summary>The identifier of the "ReactionSize" dependency property.</summary>
    public static readonly DependencyProperty ReactionSizeProperty = ReactionSizePropertyKey.DependencyProperty;

    /// <summary>Gets or sets the size of the reaction element, in device independent units (1/96th inch per unit).</summary>
    public double ReactionSize
    {
      get => (double)this.GetValue(ReactionSizeProperty);
      private set => this.SetValue(ReactionSizePropertyKey, value);
    }

    private static readonly DependencyPropertyKey ReactionXPropertyKey = DependencyProperty.RegisterReadOnly("ReactionX", typeof(double), typeof(VisualFeedback), new PropertyMetadata(0.0));
    /// <summary>The identifier of the "ReactionX" dependency property.</summary>
    public static readonly DependencyProperty ReactionXProperty = ReactionXPropertyKey.DependencyProperty;

    /// <summary>Gets or sets the "x" coordinate of the reaction element, in device independent units (1/96th inch per unit).</summary>
    public double ReactionX
    {
      get => (double)this.GetValue(ReactionXProperty);
      private set => this.SetValue(ReactionXPropertyKey, value);
    }

    private static readonly DependencyPropertyKey ReactionYPropertyKey = DependencyProperty.RegisterReadOnly("ReactionY", typeof(double), typeof(VisualFeedback), new PropertyMetadata(0.0));
    /// <summary>The identifier of the "ReactionY" dependency property.</summary>
    public static readonly DependencyProperty ReactionYProperty = ReactionYPropertyKey.DependencyProperty;

    /// <summary>Gets or sets the "y" coordinate of the reaction element, in device independent units (1/96th inch per unit).</summary>
    public double ReactionY
    {
      get => (double)this.GetValue(ReactionYProperty);
      private set => this.SetValue(ReactionYPropertyKey, value);
    }

    private static readonly DependencyPropertyKey FocusSizePropertyKey = DependencyProperty.RegisterReadOnly("FocusSize", typeof(double), typeof(VisualFeedback), new PropertyMetadata(0.0));
    /// <summary>The identifier of the "FocusSize" dependency property.</summary>
    public static readonly DependencyProperty FocusSizeProperty = FocusSizePropertyKey.DependencyProperty;

    /// <summary>Gets or sets the size of the focus element, in device independent units (1/96th inch per unit).</summary>
    public double FocusSize
    {
      get => (double)this.GetValue(FocusSizeProperty);
      private set => this.SetValue(FocusSizePropertyKey, value);
    }

    private static readonly DependencyPropertyKey FocusXPropertyKey = DependencyProperty.RegisterReadOnly("FocusX", typeof(double), typeof(VisualFeedback), new PropertyMetadata(0.0));
    /// <summary>The identifier of the "FocusX" dependency property.</summary>
    public static readonly DependencyProperty FocusXProperty = FocusXPropertyKey.DependencyProperty;

    /// <summary>Gets or sets the "x" coordinate of the focus element, in device independent units (1/96th inch per unit).</summary>
    public double FocusX
    {
      get => (double)this.GetValue(FocusXProperty);
      private set => this.SetValue(FocusXPropertyKey, value);
    }

    private static readonly DependencyPropertyKey FocusYPropertyKey = DependencyProperty.RegisterReadOnly("FocusY", typeof(double), typeof(VisualFeedback), new PropertyMetadata(0.0));
    /// <summary>The identifier of the "FocusY" dependency property.</summary>
    public static readonly DependencyProperty FocusYProperty = FocusYPropertyKey.DependencyProperty;

    /// <summary>Gets or sets the "y" coordinate of the focus element, in device independent units (1/96th inch per unit).</summary>
    public double FocusY
    {
      get => (double)this.GetValue(FocusYProperty);
      private set => this.SetValue(FocusYPropertyKey, value);
    }

    /// <summary>The identifier of the "IsCentered" dependency property.</summary>
    public static readonly DependencyProperty IsCenteredProperty = DependencyProperty.Register("IsCentered", typeof(bool), typeof(VisualFeedback), new PropertyMetadata(false));

    /// <summary>Gets or sets a value indicating whether the reaction element is centered within the focus element or to the point where it was triggered.</summary>
    public bool IsCentered
    {
      get => (bool)this.GetValue(IsCenteredProperty);
      set => this.SetValue(IsCenteredProperty, value);
    }

    /// <summary>The identifier of the "IsManullySized" dependency property.</summary>
    public static readonly DependencyProperty IsManullySizedProperty = DependencyProperty.Register("IsManullySized", typeof(bool), typeof(VisualFeedback), new PropertyMetadata(false));

    /// <summary>Gets or sets a value indicating whether the reaction element is manually sized or set to the size of the focus element.</summary>
    public bool IsManullySized
    {
      get => (bool)this.GetValue(IsManullySizedProperty);
      set => this.SetValue(IsManullySizedProperty, value);
    }

    /// <summary>The identifier of the "IsFocused" dependency property.</summary>
    public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.Register("IsFocused", typeof(bool), typeof(VisualFeedback), new PropertyMetadata(false, StateChanged));

    /// <summary>Gets or sets a value indicating whether the parent control has focus.</summary>
    public bool IsFocused
    {
      get => (bool)this.GetValue(IsFocusedProperty);
      set => this.SetValue(IsFocusedProperty, value);
    }

    /// <summary>The identifier of the "IsMouseOver" dependency property.</summary>
    public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register("IsMouseOver", typeof(bool), typeof(VisualFeedback), new PropertyMetadata(false, StateChanged));

    /// <summary>Gets or sets a value indicating whether the mouse pointer is over the parent control.</summary>
    public bool IsMouseOver
    {
      get => (bool)this.GetValue(IsMouseOverProperty);
      set => this.SetValue(IsMouseOverProperty, value);
    }

    /// <summary>The identifier of the "IsPressed" dependency property.</summary>
    public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(VisualFeedback), new PropertyMetadata(false, StateChanged));

    /// <summary>Gets or sets a value indicating whether the parent control has been clicked.</summary>
    public bool IsPressed
    {
      get => (bool)this.GetValue(IsPressedProperty);
      set => this.SetValue(IsPressedProperty, value);
    }

    private static readonly DependencyPropertyKey IsHighlightedPropertyKey = DependencyProperty.RegisterReadOnly("IsHighlighted", typeof(bool), typeof(VisualFeedback), new PropertyMetadata(false));
    /// <summary>The identifier of the "IsHighlighted" dependency property.</summary>
    public static readonly DependencyProperty IsHighlightedProperty = IsHighlightedPropertyKey.DependencyProperty;

    /// <summary>Gets a value indicating whether the visual feedback is mouse highlighted or keyboard focused.</summary>
    public bool IsHighlighted
    {
      get => (bool)this.GetValue(IsHighlightedProperty);
      private set => this.SetValue(IsHighlightedPropertyKey, value);
    }

    /// <summary>
    /// Shared change callback for IsFocused, IsMouseOver and IsPressed. Any of them changing
    /// re-evaluates the highlight and the visual state.
    /// </summary>
    private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (e.OldValue != e.NewValue)
      {
        (d as VisualFeedback).UpdateState();
      }
    }

    #endregion Properties

    #region Constructors

    /// <summary>Initializes the <see cref="VisualFeedback"/> class.</summary>
    static VisualFeedback()
    {
      // Without this override the control keeps Control's default style key, and the theme style
      // keyed to VisualFeedback would not be applied.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualFeedback), new FrameworkPropertyMetadata(typeof(VisualFeedback)));
    }

    /// <summary>
    ///Initializes a new instance of the <see cref="VisualFeedback"/> class.
    ///</summary>
    public VisualFeedback()
    {
      // Register with the SizeChanged event to update the element bounds
      this.SizeChanged += OnSizeChanged;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Layout values cached by OnSizeChanged. They stay zero until the first size change, so a
    /// press before layout gives a zero-sized reaction.
    /// </summary>
    private double CenterX { get; set; } = 0;
    private double CenterY { get; set; } = 0;
    private double ParentWidth { get; set; } = 0;
    private double ParentHeight { get; set; } = 0;
    private double ParentDiagonal { get; set; } = 0;

    /// <summary>
    ///Triggers an update of the visual state for the visual feedback.
    ///</summary>
    public void UpdateState()
    {
      // Determine the remaining common state variables
      var isKeyboardDevice = InputManager.Current.MostRecentInputDevice is KeyboardDevice;

      // Focus counts as a highlight only when the last input came from the keyboard. A click that
      // focuses the parent therefore stops highlighting once the mouse leaves.
      this.IsHighlighted = this.IsMouseOver || (this.IsFocused && isKeyboardDevice);

      if (this.IsPressed)
      {
        // When centered, the reaction's size and position come from OnSizeChanged, so a press only
        // switches the state.
        if (!this.IsCentered)
        {
          if (isKeyboardDevice)
          {
            // A keyboard press has no pointer position, so the reaction is centred on the control
            // and uses the focus size from OnSizeChanged as its diameter.
            this.ReactionSize = this.FocusSize;
            this.ReactionX = this.CenterX - this.ReactionSize / 2.0;
            this.ReactionY = this.CenterY - this.ReactionSize / 2.0;
          }
          else
          {
            Point position = Mouse.GetPosition(this);
            // h and k are the distances to the farthest vertical and horizontal edge, so r reaches
            // the farthest corner. For 100x40 with the pointer at (30,10), h = 70, k = 30 and r ≈
            // 76.16.
            double h = Math.Max(position.X, this.ParentWidth - position.X);
            double k = Math.Max(position.Y, this.ParentHeight - position.Y);
            double r = Math.Sqrt(Math.Pow(h, 2) + Math.Pow(k, 2));

            // A diameter of 2r lets a circle centred on the pointer cover the whole control
            // wherever it was pressed. In the example the size is ≈ 152.3.
            this.ReactionSize = 2 * r;
            // ReactionX/Y are the top-left of the reaction's square, so half the size is
            // subtracted to centre it on the pointer. In the example this gives (-46.16, -66.16),
            // which is outside the control's bounds.
            this.ReactionX = position.X - this.ReactionSize / 2.0;
            this.ReactionY = position.Y - this.ReactionSize / 2.0;
          }
        }

        // Go to the "Pressed" visual state
        VisualStateManager.GoToState(this, TemplateStatePressed, true);
      }
      else
      {
        // Go to the "Normal" visual state
        VisualStateManager.GoToState(this, TemplateStateNormal, true);
      }
    }

    /// <summary>
    /// Only a size change runs this method. A later change to IsCentered or IsManullySized takes
    /// effect at the next resize.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.ParentWidth = e.NewSize.Width;
      this.ParentHeight = e.NewSize.Height;
      this.CenterX = this.ParentWidth / 2.0;
      this.CenterY = this.ParentHeight / 2.0;
      if (this.IsManullySized)
      {
        // Manual sizing uses the longer side for both elements. For 100x40 that is 100.
        var maximum = Math.Max(this.ParentWidth, this.ParentHeight);
        this.FocusSize = maximum;
        this.ReactionSize = maximum;
      }
      else
      {
        // A circle with the plain diagonal as its diameter only touches the corners; the extra 5%
        // makes sure it covers them. For 100x40: √11600 ≈ 107.70, times 1.05 ≈ 113.09.
        this.ParentDiagonal = Math.Sqrt(Math.Pow(this.ParentWidth, 2) + Math.Pow(this.ParentHeight, 2)) * 1.05;
        this.FocusSize = this.ParentDiagonal;
        // A reaction that is not centered is sized on each press in UpdateState, so it is left
        // alone here.
        if (this.IsCentered)
        {
          this.ReactionSize = this.ParentDiagonal;
        }
      }

      // The focus square is centred on the control. For 100x40 with a size of 113.09, FocusX = 50
      // − 56.55 = −6.55, so the square extends past the edges.
      var focusRadius = this.FocusSize / 2.0;
      this.FocusX = this.CenterX - focusRadius;
      this.FocusY = this.CenterY - focusRadius;
      // A reaction that is not centered is positioned from the pointer on each press, so it is
      // only placed here when centered.
      if (this.IsCentered)
      {
        var reactionRadius = this.ReactionSize / 2.0;
        this.ReactionX = this.CenterX - reactionRadius;
        this.ReactionY = this.CenterY - reactionRadius;
      }
    }

    #endregion Methods
  }
}

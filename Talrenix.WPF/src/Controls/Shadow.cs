namespace Talrenix.WPF.Controls
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>Represents a shadow effect.</summary>
  public class Shadow : ContentControl
  {
    #region Properties
    /// <summary>The identifier of the <see cref="Elevation"/> dependency property.</summary>
    public static readonly DependencyProperty ElevationProperty = DependencyProperty.Register(
      nameof(Elevation),
      typeof(double),
      typeof(Shadow),
      new UIPropertyMetadata(
        0.0,
        OnElevationChanged));

    /// <summary>
    /// Derived shadow values are read-only from outside and are only written by OnElevationChanged.
    /// </summary>
    private static readonly DependencyPropertyKey KeyDepthPropertyKey = DependencyProperty.RegisterReadOnly(
      nameof(KeyDepth),
      typeof(double),
      typeof(Shadow),
      new UIPropertyMetadata(0.0));
    /// <summary>The identifier of the <see cref="KeyDepth"/> dependency property.</summary>
    public static readonly DependencyProperty KeyDepthProperty = KeyDepthPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey KeyRadiusPropertyKey = DependencyProperty.RegisterReadOnly(
      nameof(KeyRadius),
      typeof(double),
      typeof(Shadow),
      new UIPropertyMetadata(0.0));
    /// <summary>The identifier of the <see cref="KeyRadius"/> dependency property.</summary>
    public static readonly DependencyProperty KeyRadiusProperty = KeyRadiusPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey AmbientRadiusPropertyKey = DependencyProperty.RegisterReadOnly(
      nameof(AmbientRadius),
      typeof(double),
      typeof(Shadow),
      new UIPropertyMetadata(0.0));
    /// <summary>The identifier of the <see cref="AmbientRadius"/> dependency property.</summary>
    public static readonly DependencyProperty AmbientRadiusProperty = AmbientRadiusPropertyKey.DependencyProperty;


    /// <summary>Gets or sets a value indicating the elevation of the <see cref="Shadow"/> effect.</summary>
    public double Elevation
    {
      get => (double)this.GetValue(ElevationProperty);
      set => this.SetValue(ElevationProperty, value);
    }

    /// <summary>Gets the depth of the key/directional shadow effect.</summary>
    public double KeyDepth
    {
      get => (double)this.GetValue(KeyDepthProperty);
      private set => this.SetValue(KeyDepthPropertyKey, value);
    }

    /// <summary>Gets the radius of the key/directional shadow effect.</summary>
    public double KeyRadius
    {
      get => (double)this.GetValue(KeyRadiusProperty);
      private set => this.SetValue(KeyRadiusPropertyKey, value);
    }

    /// <summary>Gets the radius of the ambient shadow effect.</summary>
    public double AmbientRadius
    {
      get => (double)this.GetValue(AmbientRadiusProperty);
      private set => this.SetValue(AmbientRadiusPropertyKey, value);
    }
    #endregion Properties


    #region Constructors

    /// <summary>Initializes the <see cref="Shadow"/> class.</summary>
    static Shadow()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(Shadow), new FrameworkPropertyMetadata(typeof(Shadow)));
    }

    /// <summary>Initializes a new instance of the <see cref="Shadow"/> class.</summary>
    public Shadow()
    {
    }
    #endregion Constructors



    #region Methods
    /// <summary>
    /// All three values scale linearly with elevation and are not clamped. Elevation 4 gives
    /// KeyDepth 3.68, KeyRadius 5.2 and AmbientRadius 4.6, and a negative elevation gives negative
    /// values. At the default elevation of 0 the callback does not run, and the derived values keep
    /// their matching default of 0.
    /// </summary>
    private static void OnElevationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // The property is registered on Shadow, so the callback only ever receives a Shadow or a
      // subclass of it.
      var shadow = d as Shadow;
      var elevation = (double)e.NewValue;
      shadow.KeyDepth = elevation * 0.92;
      shadow.KeyRadius = elevation * 1.30;
      shadow.AmbientRadius = elevation * 1.15;
    }
    #endregion Methods
  }
}

namespace Talrenix.WPF.Themes
{
    /// <summary>
    /// Enum describing the available accent colors.
    /// </summary>
    public enum AccentColor
    {
        /// <summary>
        /// The first member is the default for an unset value; the DependencyTheme default is Amber
        /// as well.
        /// </summary>
        Amber,
        Red,
        Pink,
        Purple,
        DeepPurple,
        Indigo,
        Blue,
        LightBlue,
        Cyan,
        Teal,
        Green,
        LightGreen,
        Lime,
        Yellow,
        Orange,
        DeepOrange,
    };
}

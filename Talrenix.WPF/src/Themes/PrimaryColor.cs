/*
 * Lists the primary colors a theme can use. Blue is the first member, value 0, and is also the
 * DependencyTheme default for Primary.
 */
namespace Talrenix.WPF.Themes
{
    /// <summary>
    /// Enum describing the available primary colors.
    /// </summary>
    public enum PrimaryColor
    {
        Blue,
        Red,
        Pink,
        Purple,
        DeepPurple,
        Indigo,
        LightBlue,
        Cyan,
        Teal,
        Green,
        LightGreen,
        Lime,
        Yellow,
        Amber,
        Orange,
        DeepOrange,
        Brown,
        Gray,
        BlueGray,
        NavyGray,
    };
}

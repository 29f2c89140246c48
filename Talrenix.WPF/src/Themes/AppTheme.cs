namespace Talrenix.WPF.Themes
{
    /// <summary>
    /// Enum describing the available theme base values.
    /// </summary>
    public enum AppTheme
    {
        /// <summary>
        /// Persisted by name in the registry, so renaming a member makes saved choices fail to
        /// parse and fall back.
        /// </summary>
        Light,
        Dark
    };
}

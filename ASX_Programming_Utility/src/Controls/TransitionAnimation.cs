namespace ASX_Programming_Utility.Controls
{
    /// <summary>
    /// Animations available to TransitionControl
    /// </summary>
    public enum TransitionAnimation
    {
        /// <summary>
        /// The 0 in the selected-page handler makes FadeIn the fallback when a map entry
        /// has no animation.
        /// </summary>
        FadeIn = 0,
        FadeOut = 1,
        Slide = 2,
        CardIn = 3,
        CardOut = 4,
        RiseIn = 5,
        FallOut = 6,
        Expand = 7,
        Collapse = 8,
        None = 9
    }
}

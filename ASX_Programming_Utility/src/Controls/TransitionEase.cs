namespace ASX_Programming_Utility.Controls
{
    /// <summary>
    /// Easing functions of TransitionControl animations
    /// </summary>
    public enum TransitionEase
    {
        /// <summary>
        /// Sine is the fallback for a map entry with no easing, because it is 0.
        /// </summary>
        Sine = 0,
        Back = 1,
        Circle = 2,
        Cubic = 3,
        Exponential = 4,
        Quadratic = 5,
        Quartic = 6,
        Quintic = 7,
        None = 8
    }
}

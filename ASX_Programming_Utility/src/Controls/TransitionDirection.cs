namespace ASX_Programming_Utility.Controls
{
    /// <summary>
    /// Directions of TransitionControl animations
    /// </summary>
    public enum TransitionDirection
    {
        /// <summary>
        /// Left is the fallback for a map entry with no direction, because it is 0.
        /// </summary>
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3
    }
}

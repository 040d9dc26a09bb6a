namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines the cuff mode for the line styles supported by InsertionAdorner
    /// </summary>
    public enum InsertionAdornerLineCapPosition
    {
        /// <summary>
        /// Draws a cuff on both sides of the line
        /// </summary>
        Both,

        /// <summary>
        /// Draws a cuff only on the end of the line with highest coordinates
        /// </summary>
        Start,

        /// <summary>
        /// Draws a cuff only on the end of the line with lowest coordinates
        /// </summary>
        End,

        /// <summary>
        /// Draws no cuff on either side of the line
        /// </summary>
        None
    }
}

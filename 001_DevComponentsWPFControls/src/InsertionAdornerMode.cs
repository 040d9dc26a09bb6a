namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Where an insertion adorner shows a drop; InsertInto draws nothing itself.
    /// </summary>
    public enum InsertionAdornerMode
    {
        /// <summary>
        /// Draws below the target element
        /// </summary>
        InsertAfter,

        /// <summary>
        /// Draws above the target element
        /// </summary>
        InsertBefore,

        /// <summary>
        /// Intended for target container support but no drawing is performed as the container
        /// is highlighted.
        /// </summary>
        InsertInto
    }
}

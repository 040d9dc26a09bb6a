namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Glyph used for a tree node's expand button.
    /// </summary>
    public enum AdvTreeNodeExpanderButtonType
    {
        /// <summary>
        /// Indicates triangle button style.
        /// </summary>
        Triangle,
        /// <summary>
        /// Indicates +/- button style.
        /// </summary>
        PlusMinus,
    }
}

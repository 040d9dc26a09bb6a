namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// How a rubber-band selection box selects tree nodes.
    /// </summary>
    public enum AdvTreeSelectionBoxType
    {
        /// <summary>
        /// No selection box is displaye.d
        /// </summary>
        None,
        /// <summary>
        /// Nodes that are in selection box area are selected.
        /// </summary>
        Full,
        /// <summary>
        /// Nodes that are completely inside the selection box area are selected.
        /// </summary>
        Contained
    }
}

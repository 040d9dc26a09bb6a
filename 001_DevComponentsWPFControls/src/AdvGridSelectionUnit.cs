namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Granularity of grid selection.
    /// </summary>
    public enum AdvGridSelectionUnit
    {
        /// <summary>
        /// Full cells.
        /// </summary>
        Cell,
        /// <summary>
        /// Full rows.
        /// </summary>
        Row,
        /// <summary>
        /// Cell or row header.
        /// </summary>
        CellOrRowHeader
    }
}

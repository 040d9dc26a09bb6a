namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines how expanders that are displayed in the PropertyGrid are aligned.
    /// </summary>
    public enum PropertyGridExpanderAlignment
    {
        /// <summary>
        /// No indent is applied and expander is aligned to the left-most edge.
        /// </summary>
        LeftMargin,

        /// <summary>
        /// Expander is indented by the amount specified by PropertyGrid.Indent property value.
        /// </summary>
        Indented
    }
}

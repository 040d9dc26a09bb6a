namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// User action that starts editing; every mode except Manual includes a mouse click or
    /// double-click, and the Selected variants require the cell to be selected first.
    /// </summary>
    public enum BeginEditTriggerMode
    {
        /// <summary>
        /// Begins the edit with a single mouse click.
        /// </summary>
        Click,
        /// <summary>
        /// Begins the edit by clicking on cell that is already selected.
        /// </summary>
        ClickSelected,
        /// <summary>
        /// Begins the edit with a single click or a key press of a printable character when control has focus.
        /// </summary>
        ClickOrKeyDown,
        /// <summary>
        /// Begins the edit with a single click or a key press of a printable character when cell is already selected and control has focus.
        /// </summary>
        ClickOrKeyDownSelected,
        /// <summary>
        /// Begins the edit with double-click.
        /// </summary>
        DoubleClick,
        /// <summary>
        /// Begins the edit of the cell with a double-click it is already selected.
        /// </summary>
        DoubleClickSelected,
        /// <summary>
        /// Begins the edit with mouse double-click or a key press of a printable character when control has focus.
        /// </summary>
        DoubleClickOrKeyDown,
        /// <summary>
        /// Begins the edit with a double-click or a key press of a printable character when cell is already selected and control
        /// has focus.
        /// </summary>
        DoubleClickOrKeyDownSelected,

        /// <summary>
        /// Indicates that editor begins editing only when host application calls BeginEdit method.
        /// </summary>
        Manual
    }
}

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines action to take when the RichTextBox or TextBox is focused.
    /// </summary>
    public enum TextBoxFocusAction
    {
        /// <summary>
        /// Indicates no action is taken when text box gets focus.
        /// </summary>
        None,
        /// <summary>
        /// Indicates that all text is selected in text box.
        /// </summary>
        SelectAll,
        /// <summary>
        /// Indicates that all text is deleted in the text box.
        /// </summary>
        DeleteAll
    }
}

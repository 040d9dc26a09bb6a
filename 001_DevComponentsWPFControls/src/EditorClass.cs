namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Indicates type of = built-in classes
    /// </summary>
    public enum EditorClass
    {
        /// <summary>
        /// Indicates no built-in type is specified.
        /// </summary>
        None,
        /// <summary>
        /// Indicates EditStringPickerProvider.
        /// </summary>
        StringEditor
    }
}

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// How validation errors are reported to the user, if at all.
    /// </summary>
    public enum ValidationErrorNotificationType
    {
        /// <summary>
        /// Notifications are disabled
        /// </summary>
        None,
        /// <summary>
        /// Error is shown using MessageBox
        /// </summary>
        MessageBox,
        /// <summary>
        /// Error is shown using ErrorTemplate shown next to the editing control.
        /// </summary>
        ErrorTemplate,
    }
}

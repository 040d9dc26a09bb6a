using System;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Flags: values are distinct bits and combine with OR; Off is zero, so it cannot be tested
    /// with HasFlag.
    /// </summary>
    [Flags()]
    public enum AutoCompleteOptions
    {
        /// <summary>
        /// Indicates that no auto-complete option should be performed. This is default behavior.
        /// </summary>
        Off = 0x0000,
        None = Off,
        /// <summary>
        /// Enables auto-completion for values specified in ItemsSource collection but user can also add new items to the collection
        /// using the provider editing control. When the edit control looses focus and new item is added AutoCompleteValueAdd event is fired
        /// to allow for host application to integrate its data model.
        /// </summary>
        ReadOnly = 0x0001,
        /// <summary>
        /// Enables auto-completion and addition of new values that are specified in ItemsSource collection by the user. Either specify items
        /// using ItemsSource or bind to to the collection.  When the edit control looses focus and new item is added AutoCompleteValueAdd event is fired
        /// to allow for host application to integrate its data model.
        /// </summary>
        FreeText = 0x0002,
        /// <summary>
        /// Disables automatic case conversion
        /// </summary>
        DontConvertCase = 0x0004
    }
}

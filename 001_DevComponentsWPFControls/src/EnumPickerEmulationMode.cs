namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Which standard control an enum picker behaves like, or None for none.
    /// </summary>
    public enum EnumPickerEmulationMode
    {
        /// <summary>
        /// Indicates combobox emulation mode.
        /// </summary>
        ComboBox,
        /// <summary>
        /// Indicates ListBox emulation mode
        /// </summary>
        ListBox,
        /// <summary>
        /// Indicates that emulation is turned off.
        /// </summary>
        None
    }
}

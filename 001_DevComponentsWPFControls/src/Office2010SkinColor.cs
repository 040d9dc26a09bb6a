namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines Office 2010 skin types/colors supported.
    ///</summary>
    public enum Office2010SkinColor
    {
        /// <summary>
        /// Specifies no skin is applied to theme.
        /// </summary>
        None,
        /// <summary>
        /// The Blue scheme is selected.
        /// </summary>
        Blue,
        /// <summary>
        /// The Silver scheme is selected.
        /// </summary>
        Silver,
        /// <summary>
        /// The Black scheme is selected.
        /// </summary>
        Black
    }
}

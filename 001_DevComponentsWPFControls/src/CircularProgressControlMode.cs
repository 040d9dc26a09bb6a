namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Whether a circular progress control shows a percentage or spins endlessly.
    /// </summary>
    public enum CircularProgressControlMode
    {
        /// <summary>
        /// Indicates progress circle visualizes the percentages
        /// </summary>
        Percent,
        /// <summary>
        /// Indictes that the circel is endless (no pending progress)
        /// </summary>
        Endless,
    }
}

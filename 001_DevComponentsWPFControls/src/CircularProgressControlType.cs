namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Appearance preset for a circular progress control; Custom means the style is supplied by
    /// hand instead of a preset.
    /// </summary>
    public enum CircularProgressControlType
    {
        /// <summary>
        /// Indicates that the style is manually specified
        /// </summary>
        Custom,

        /// <summary>
        /// Indicates that basic style is used
        /// </summary>
        Basic,

        /// <summary>
        /// Indicates that the pie style is used for visual appareance
        /// </summary>
        Pie,

        /// <summary>
        /// Indicates that the line style is used for visual appareance
        /// </summary>
        Line,

        /// <summary>
        /// Indicates that the line 3 style is used for visual appareance
        /// </summary>
        Line3,

        /// <summary>
        /// Indicates that the dot style is used for visual appareance
        /// </summary>
        Dot,

        /// <summary>
        /// Indicates that the dot 3 style is used for visual appareance
        /// </summary>
        Dot3,

        /// <summary>
        /// Indicates that the wedge style is used for visual appareance
        /// </summary>
        Wedge,

        /// <summary>
        /// Indicates that the cone style is used for visual appareance
        /// </summary>
        Cone,

        /// <summary>
        /// Indicates that the content style is used for visual appareance
        /// </summary>
        Content,

        /// <summary>
        /// Indicates that the non-cartoonish pod style is used for visual appareance
        /// </summary>
        Pod,

        /// <summary>
        /// Indicates that the non-cartoonish vanishing dot style is used for visual appareance
        /// </summary>
        VanishingDot
    }
}

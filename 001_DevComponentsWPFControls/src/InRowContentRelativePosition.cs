namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines relative position of the category content.
    /// </summary>
    public enum InRowContentRelativePosition
    {
        /// <summary>Indicates that content is placed below the property in same category.</summary>
        BelowProperty,
        /// <summary>Indicates that content is placed at end of the property in same category.</summary>
        CategoryEnd
    }
}

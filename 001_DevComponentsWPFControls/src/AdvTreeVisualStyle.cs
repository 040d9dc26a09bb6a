namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Tree visual styles; VisualStyle has these same first five names in the same order, plus one
    /// more.
    /// </summary>
    public enum AdvTreeVisualStyle
    {
        /// <summary>
        /// Indicates Default style.
        /// </summary>
        Default,
        /// <summary>
        /// Indicates Windows Vista like visual style. Solid back
        /// </summary>
        WindowsExplorer,
        /// <summary>
        /// Indicates style similar to Office 2010 Blue.
        /// </summary>
        Office2010Blue,
        /// <summary>
        /// Indicates style similar to Office 2010 Silver.
        /// </summary>
        Office2010Silver,
        /// <summary>
        /// Indicates style similar to Office 2010 Black.
        /// </summary>
        Office2010Black,
        
    }
}

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Control visual styles; the first five names and order match AdvTreeVisualStyle.
    /// </summary>
    public enum VisualStyle
    {
        /// <summary>
        /// Indicates Default style (non flat)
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
        
        /// <summary>
        /// Indicates Visual Studio 2010 visual style.
        /// </summary>
        VisualStudio2010
    }
}

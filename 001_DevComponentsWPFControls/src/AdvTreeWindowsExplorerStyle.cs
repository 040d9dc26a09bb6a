using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Windows Explorer skin of AdvTree: light blue selection and highlight boxes and triangle
    /// expanders, over the shared visual style resources when asked for.
    /// </summary>
    public class AdvTreeWindowsExplorerStyle : ResourceDictionary
    {
        /// <param name="includeCommon">Whether the shared visual style resources are merged too.</param>
        public AdvTreeWindowsExplorerStyle(bool includeCommon)
        {
            if (includeCommon)
                MergedDictionaries.Add(new VisualStylesDictionary());
            this[AdvTreeNode.FullSelectionBoxBackgroundKey] = AdvTreeOffice2010Style.Brush("#FFCCE8FF");
            this[AdvTreeNode.FullSelectionBoxBorderBrushKey] = AdvTreeOffice2010Style.Brush("#FF99D1FF");
            this[AdvTreeNode.FullHighlightBoxBackgroundKey] = AdvTreeOffice2010Style.Brush("#FFE5F3FF");
            this[AdvTreeNode.FullHighlightBoxBorderBrushKey] = AdvTreeOffice2010Style.Brush("#FFCCE8FF");
            this[AdvTreeNode.ContainedSelectionBoxBackgroundKey] = this[AdvTreeNode.FullSelectionBoxBackgroundKey];
            this[AdvTreeNode.ContainedSelectionBoxBorderBrushKey] = this[AdvTreeNode.FullSelectionBoxBorderBrushKey];
            this[AdvTreeNode.ContainedHighlightBoxBackgroundKey] = this[AdvTreeNode.FullHighlightBoxBackgroundKey];
            this[AdvTreeNode.ContainedHighlightBoxBorderBrushKey] = this[AdvTreeNode.FullHighlightBoxBorderBrushKey];
        }
    }
}

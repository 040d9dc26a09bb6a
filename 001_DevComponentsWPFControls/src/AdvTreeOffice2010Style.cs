using System.Windows;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Office 2010 skin of AdvTree: the border, selection and highlight brushes of the Blue, Silver
    /// or Black color scheme, over the shared visual style resources when asked for.
    /// </summary>
    public class AdvTreeOffice2010Style : ResourceDictionary
    {
        private Office2010SkinColor _SkinColor = Office2010SkinColor.None;

        /// <param name="skinColor">The color scheme.</param>
        /// <param name="includeCommon">Whether the shared visual style resources are merged too.</param>
        public AdvTreeOffice2010Style(Office2010SkinColor skinColor, bool includeCommon)
        {
            if (includeCommon)
                MergedDictionaries.Add(new VisualStylesDictionary());
            this[AdvTreeNode.FullSelectionBoxBackgroundKey] = Brush("#FFFDE49A");
            this[AdvTreeNode.FullSelectionBoxBorderBrushKey] = Brush("#FFE5C365");
            this[AdvTreeNode.FullHighlightBoxBackgroundKey] = Brush("#FFFCF0C4");
            this[AdvTreeNode.FullHighlightBoxBorderBrushKey] = Brush("#FFF2CA58");
            this[AdvTreeNode.ContainedSelectionBoxBackgroundKey] = this[AdvTreeNode.FullSelectionBoxBackgroundKey];
            this[AdvTreeNode.ContainedSelectionBoxBorderBrushKey] = this[AdvTreeNode.FullSelectionBoxBorderBrushKey];
            this[AdvTreeNode.ContainedHighlightBoxBackgroundKey] = this[AdvTreeNode.FullHighlightBoxBackgroundKey];
            this[AdvTreeNode.ContainedHighlightBoxBorderBrushKey] = this[AdvTreeNode.FullHighlightBoxBorderBrushKey];
            SkinColor = skinColor;
        }

        public Office2010SkinColor SkinColor
        {
            get { return _SkinColor; }
            set
            {
                _SkinColor = value;
                this[AdvTree.BorderBrushKey] = Brush(value == Office2010SkinColor.Black ? "#FF6F6F6F" : value == Office2010SkinColor.Silver ? "#FFA5ACB5" : "#FF8BA0BC");
                this[AdvTreeNode.ForegroundKey] = Brush(value == Office2010SkinColor.Black ? "#FF000000" : "#FF1E395B");
            }
        }

        internal static SolidColorBrush Brush(string color)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            brush.Freeze();
            return brush;
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The scroll viewer style of the PropertyGrid under the Office 2010 skins.
    /// </summary>
    public class Office2010UtilityScrollViewerStyle : ResourceDictionary
    {
        public Office2010UtilityScrollViewerStyle()
        {
            Style style = new Style(typeof(ScrollViewer));
            style.Setters.Add(new Setter(Control.BackgroundProperty, AdvTreeOffice2010Style.Brush("#FFFFFFFF")));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
            this[PropertyGrid.ScrollViewerStyleKey] = style;
        }
    }
}

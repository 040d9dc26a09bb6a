using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls.Primitives
{
    /// <summary>
    /// The panel of AdvToolBar's template that holds the items which fit on the bar.
    /// </summary>
    public class AdvToolBarPanel : ToolBarPanel
    {
    }
}

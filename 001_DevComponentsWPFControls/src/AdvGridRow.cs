using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Row container of AdvGrid: one cell per column, in the AdvGridCellPanel of its template.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvGridRow : AdvRowControl
    {
        static AdvGridRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridRow), new FrameworkPropertyMetadata(typeof(AdvGridRow)));
        }
    }
}

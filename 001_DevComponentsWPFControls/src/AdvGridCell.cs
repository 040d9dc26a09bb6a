/*
 * Cell control of an AdvGrid row: its static constructor makes it look up its default style by its
 * own type, and construction passes the row and column on to AdvCellControl.
 */
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Cell of an AdvGrid row.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvGridCell : AdvCellControl
    {
        static AdvGridCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridCell), new FrameworkPropertyMetadata(typeof(AdvGridCell)));
        }

        public AdvGridCell(AdvGridRow parent, ColumnDefinition definition)
            : base(parent, definition)
        {
        }
    }
}

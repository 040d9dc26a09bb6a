/*
 * Keeps track of one selected grid cell so the selection can still be matched after the cell's
 * control is unloaded. While the control is loaded, IsEqual compares by control identity. Once the
 * cell's Unloaded event fires, the control reference is dropped, and matching falls back to the
 * column definition plus the row item. The row item and the cell content are held only through
 * weak references.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows.Controls;
    using System.Windows;

    public class AdvCellSelectionData
    {
        private WeakReference _RowItemReference;
        private WeakReference _CellContentReference;
        public AdvCellSelectionData(AdvCellControl cell)
        {
            this.Definition = cell.ColumnDefinition;
            // When the row has no data item, the row control itself is referenced instead.
            this._RowItemReference = cell.ParentRow.Item != null ? new WeakReference(cell.ParentRow.Item) : new WeakReference(cell.ParentRow);
            this._CellContentReference = new WeakReference(cell.Content);
            this.Cell = cell;
            Cell.Unloaded += new RoutedEventHandler(this.HandleCellUnloaded);
        }

        public AdvCellControl Cell { get; private set; }
        public object CellContent { get { return this._CellContentReference.Target; } }
        public ColumnDefinition Definition { get; private set; }
        public object RowItem { get { return this._RowItemReference.Target; } }

        /// <summary>
        /// Compares by identity while the control is still held; otherwise the column definition
        /// must match first, and only then is the row item compared.
        /// </summary>
        public bool IsEqual(AdvCellControl cell)
        {
            if(this.Cell!=null)
                return cell==this.Cell;

            bool result= cell.ColumnDefinition==this.Definition;
            if(result)
            {
                result= cell.ParentRow.Item==this.RowItem;
            }

            return result;
        }

        private void HandleCellUnloaded(object sender, RoutedEventArgs e)
        {
            // A freshly built delegate still removes the earlier subscription, because delegate
            // equality compares target and method.
            Cell.Unloaded -= new RoutedEventHandler(this.HandleCellUnloaded);
            this.Cell = null;
        }
    }
}
